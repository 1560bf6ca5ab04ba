namespace System.IO.Util
{
	public static class FileUtil
	{
		// Every byte left in the reader's stream, from its current position to the end.
		public static byte[] ReadAllBytes(BinaryReader reader)
		{
			using (MemoryStream ms = new MemoryStream()) {
				byte[] chunk;
				while ((chunk = reader.ReadBytes(4096)).Length > 0) {
					ms.Write(chunk, 0, chunk.Length);
				}

				return ms.ToArray();
			}
		}
	}
}
