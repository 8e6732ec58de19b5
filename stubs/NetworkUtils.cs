// Stand-in for the game's network helpers: gzip decompression.
using System.IO;
using System.IO.Compression;

namespace com.torvinex.network
{
	public static class NetworkUtils
	{
		public static byte[] Decompress(byte[] gzipped)
		{
			using (var input = new GZipStream(new MemoryStream(gzipped), CompressionMode.Decompress))
			using (var output = new MemoryStream())
			{
				input.CopyTo(output);
				return output.ToArray();
			}
		}
	}
}
