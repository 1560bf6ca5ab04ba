/*
 * Writes an 8-byte length, the AES IV and the CBC ciphertext to a temp file, then checks that
 * DecryptedInfo opened from a path or from bytes, with a string or byte key, gives back that
 * length, ciphertext and plaintext.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;

public class DecryptedInfoTests
{
	[Fact]
	public void OpensEncryptedContentFromFileAndBytes()
	{
		string key = "0123456789abcdef";
		byte[] original = Encoding.UTF8.GetBytes("twenty original bytes");
		byte[] data;
		byte[] contents;
		using (Aes aes = Aes.Create()) {
			aes.Key = Encoding.ASCII.GetBytes(key);
			// The 21 text bytes are zero-padded to 32, which is two whole AES blocks, since
			// PaddingMode.None encrypts no partial block.
			byte[] padded = new byte[32];
			original.CopyTo(padded, 0);
			data = aes.EncryptCbc(padded, aes.IV, PaddingMode.None);
			contents = BitConverter.GetBytes((ulong)original.Length).Concat(aes.IV).Concat(data).ToArray();
		}

		string path = Path.GetTempFileName();
		File.WriteAllBytes(path, contents);
		try {
			DecryptedInfo[] opened = {
				new DecryptedInfo(path, key),
				new DecryptedInfo(path, Encoding.ASCII.GetBytes(key)),
				new DecryptedInfo(contents, key),
			};
			foreach (DecryptedInfo info in opened) {
				Assert.Equal((ulong)original.Length, info.OriginFileSize);
				Assert.Equal(data, info.EncryptedData);
				byte[] plain = info.Decryptor.TransformFinalBlock(info.EncryptedData, 0, info.EncryptedData.Length);
				// Decryption returns all 32 bytes, and only the first 21 of them are the text.
				Assert.Equal(original, plain.Take((int)info.OriginFileSize).ToArray());
				((IDisposable)info).Dispose();
			}
		} finally {
			File.Delete(path);
		}
	}
}
