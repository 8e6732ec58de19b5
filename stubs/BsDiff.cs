// Stand-in for the BsDiff library: applies a BSDIFF40 patch as Debian's bsdiff tool writes it.
// Written from the format: a 32-byte header ("BSDIFF40", then the compressed sizes of the control
// and diff blocks and the size of the new file), then the control, diff and extra blocks, each
// bzip2-compressed. Each control entry adds diff bytes to old bytes, copies extra bytes, and moves
// the old position.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.BZip2;

namespace BsDiff
{
	public static class BinaryPatchUtility
	{
		public static void Apply(Stream input, Func<Stream> openPatchStream, Stream output)
		{
			byte[] header = new byte[32];
			using (Stream patch = openPatchStream())
			{
				patch.ReadExactly(header, 0, header.Length);
			}
			if (Encoding.ASCII.GetString(header, 0, 8) != "BSDIFF40")
			{
				throw new InvalidDataException("not a BSDIFF40 patch");
			}
			long controlLength = ReadOffset(header, 8);
			long diffLength = ReadOffset(header, 16);
			byte[] newData = new byte[ReadOffset(header, 24)];

			var old = new MemoryStream();
			input.CopyTo(old);
			byte[] oldData = old.ToArray();

			using (Stream control = OpenBlock(openPatchStream, 32))
			using (Stream diff = OpenBlock(openPatchStream, 32 + controlLength))
			using (Stream extra = OpenBlock(openPatchStream, 32 + controlLength + diffLength))
			{
				byte[] entry = new byte[24];
				int newPos = 0;
				long oldPos = 0;
				while (newPos < newData.Length)
				{
					control.ReadExactly(entry, 0, entry.Length);
					int add = (int)ReadOffset(entry, 0);
					int copy = (int)ReadOffset(entry, 8);

					diff.ReadExactly(newData, newPos, add);
					for (int i = 0; i < add; ++i, ++oldPos)
					{
						if (oldPos >= 0 && oldPos < oldData.Length)
						{
							newData[newPos + i] += oldData[oldPos];
						}
					}
					newPos += add;

					extra.ReadExactly(newData, newPos, copy);
					newPos += copy;
					oldPos += ReadOffset(entry, 16);
				}
			}
			output.Write(newData, 0, newData.Length);
		}

		private static Stream OpenBlock(Func<Stream> openPatchStream, long offset)
		{
			Stream patch = openPatchStream();
			patch.Seek(offset, SeekOrigin.Begin);
			return new BZip2InputStream(patch);
		}

		/// <summary>
		/// Eight bytes, little-endian, the top bit of the last byte being the sign.
		/// </summary>
		private static long ReadOffset(byte[] bytes, int index)
		{
			long value = BinaryPrimitives.ReadInt64LittleEndian(bytes.AsSpan(index)) & long.MaxValue;
			return (bytes[index + 7] & 0x80) != 0 ? -value : value;
		}
	}
}
