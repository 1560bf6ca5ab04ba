// Stand-in for Snappy.NET's SnappyCodec, which is not served here: it hands on to the served Snappier package.
namespace Snappy
{
	public static class SnappyCodec
	{
		public static byte[] Compress(byte[] input)
		{
			return Snappier.Snappy.CompressToArray(input);
		}

		public static byte[] Uncompress(byte[] input)
		{
			return Snappier.Snappy.DecompressToArray(input);
		}
	}
}
