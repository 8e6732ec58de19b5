// Stand-in for the raksha serialization library: a protobuf-like binary encoding. A key is the
// field number shifted left by 3 with the wire type below it (0 varint, 2 length-delimited);
// strings, bytes, nested items and arrays are length-delimited, an array being its items one
// after the other, each length-delimited, under a single key.
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace raksha
{
	public static class RakshaConstants
	{
		public static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	}

	public abstract class ProtoItem
	{
		protected abstract void ReadKey(int _key, ProtoInput _input);
		public abstract void Write(ProtoOutput _output);

		/// <summary>
		/// Reads every key of the encoded bytes into this item.
		/// </summary>
		public void Merge(byte[] bytes)
		{
			Read(new ProtoInput(bytes), bytes.Length);
		}

		internal void Read(ProtoInput input, int end)
		{
			while (input.Position < end)
			{
				ReadKey(input.ReadTag(), input);
			}
		}

		public byte[] ToBytes()
		{
			var output = new ProtoOutput();
			Write(output);
			return output.ToArray();
		}
	}

	public class ProtoInput
	{
		private readonly byte[] data;
		private int wireType;

		public ProtoInput(byte[] data)
		{
			this.data = data;
		}

		public int Position { get; private set; }

		internal int ReadTag()
		{
			int tag = (int)ReadVarint();
			wireType = tag & 7;
			return tag >> 3;
		}

		private ulong ReadVarint()
		{
			ulong value = 0;
			for (int shift = 0; ; shift += 7)
			{
				byte b = data[Position++];
				value |= (ulong)(b & 0x7f) << shift;
				if (b < 0x80)
				{
					return value;
				}
			}
		}

		private int ReadEnd()
		{
			int length = checked((int)ReadVarint());
			return Position + length;
		}

		public long ReadLong() { return (long)ReadVarint(); }
		public uint ReadUint() { return (uint)ReadVarint(); }
		public ulong ReadUlong() { return ReadVarint(); }
		public bool ReadBool() { return ReadVarint() != 0; }

		public byte[] ReadBytes()
		{
			int end = ReadEnd();
			byte[] bytes = new byte[end - Position];
			Array.Copy(data, Position, bytes, 0, bytes.Length);
			Position = end;
			return bytes;
		}

		public string ReadString()
		{
			return Encoding.UTF8.GetString(ReadBytes());
		}

		public ProtoItem ReadObject(Type type)
		{
			var item = (ProtoItem)Activator.CreateInstance(type);
			item.Read(this, ReadEnd());
			return item;
		}

		/// <summary>
		/// Returns an array of the given element type, so that it casts to T[].
		/// </summary>
		public Array ReadObjects(Type type)
		{
			int end = ReadEnd();
			var items = new ArrayList();
			while (Position < end)
			{
				items.Add(ReadObject(type));
			}
			return items.ToArray(type);
		}

		public void Skip()
		{
			switch (wireType)
			{
			case 0:
				ReadVarint();
				break;
			case 2:
				Position = ReadEnd();
				break;
			default:
				throw new InvalidDataException("unknown wire type " + wireType);
			}
		}
	}

	public class ProtoOutput
	{
		private readonly MemoryStream stream = new MemoryStream();

		public byte[] ToArray() { return stream.ToArray(); }

		private void WriteVarint(ulong value)
		{
			for (; value >= 0x80; value >>= 7)
			{
				stream.WriteByte((byte)(value | 0x80));
			}
			stream.WriteByte((byte)value);
		}

		private void WriteVarint(int key, ulong value)
		{
			WriteVarint((ulong)key << 3);
			WriteVarint(value);
		}

		public void Write(int key, long value) { WriteVarint(key, (ulong)value); }
		public void Write(int key, uint value) { WriteVarint(key, value); }
		public void Write(int key, ulong value) { WriteVarint(key, value); }
		public void Write(int key, bool value) { WriteVarint(key, value ? 1UL : 0UL); }
		public void Write(int key, string value) { Write(key, Encoding.UTF8.GetBytes(value)); }

		private void WriteLength(byte[] value)
		{
			WriteVarint((ulong)value.Length);
			stream.Write(value, 0, value.Length);
		}

		public void Write(int key, byte[] value)
		{
			WriteVarint((ulong)key << 3 | 2);
			WriteLength(value);
		}

		/// <summary>
		/// An item that encodes to nothing is left off unless writeEmpty is true.
		/// </summary>
		public void Write(int key, ProtoItem item, bool writeEmpty = false)
		{
			byte[] bytes = item.ToBytes();
			if (bytes.Length > 0 || writeEmpty)
			{
				Write(key, bytes);
			}
		}

		public void Write(int key, ProtoItem[] items)
		{
			var array = new ProtoOutput();
			foreach (ProtoItem item in items)
			{
				array.WriteLength(item.ToBytes());
			}
			Write(key, array.ToArray());
		}
	}
}
