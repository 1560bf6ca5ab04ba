/*
 * Reads an encrypted blob laid out as an 8-byte original size, a 16-byte IV, then ciphertext, and
 * builds a Rijndael CBC decryptor from that IV and a caller-supplied key. Every constructor
 * creates the cipher first, then parses the header, and then sets the IV and key. Because padding
 * is None, the ciphertext must be whole blocks, and OriginFileSize is the only record of the
 * plaintext length.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Security.Cryptography;
using System.IO.Util;
using Snappy;

namespace System.Security.Cryptography
{
	// 암호화되어진 파일을 시작으로 복호화시 사용되는 정보를 보유한 클래스
	public class DecryptedInfo : IDisposable
	{
		/// <summary>
		/// Kept so FreeCipher can clear it once the decryptor is no longer needed.
		/// </summary>
		RijndaelManaged m_RijndaelCipher;
		byte[] m_EncryptedData;
		ulong m_originFileSize;
		ICryptoTransform m_Decryptor;

		public DecryptedInfo(string path, string secretKey)
		{
			SetCipherInfo();

			byte[] Salt;

			using(FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				using (BinaryReader reader = new BinaryReader (fs)) {
					Salt = GetSalt (reader);
				}
			}

			SetCipherInfoPostProcessing(secretKey, Salt);
		}

		public DecryptedInfo(string path, byte[] secretKey)
		{
			SetCipherInfo();

			byte[] Salt;

			using(FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				using (BinaryReader reader = new BinaryReader (fs)) {
					Salt = GetSalt (reader);
				}
			}

			SetCipherInfoPostProcessing(secretKey, Salt);
		}

		public DecryptedInfo(byte[] contents, string secretKey)
		{
			SetCipherInfo();

			byte[] Salt;

			using (MemoryStream ms = new MemoryStream (contents)) {
				using (BinaryReader reader = new BinaryReader (ms)) {
					Salt = GetSalt (reader);
				}
			}

			SetCipherInfoPostProcessing(secretKey, Salt);
		}

		public byte[] EncryptedData 
		{
			get 
			{
				return m_EncryptedData;
			}

            set 
			{
				m_EncryptedData = value;
			}
		}

		public ulong OriginFileSize {
			get 
			{
				return m_originFileSize;
			}

            set 
			{
				m_originFileSize = value;
			}
		}

		public ICryptoTransform Decryptor
		{
			get
			{
				return m_Decryptor;
			}

			set
			{
				m_Decryptor = value;
			}
		}

        private void SetCipherInfoPostProcessing (string secretKey, byte[] Salt)
		{
			m_RijndaelCipher.IV = Salt;
			// Each character becomes one byte, so the string must be 16, 24 or 32 characters; any
			// other length throws when the key is set.
			m_RijndaelCipher.Key = new ASCIIEncoding().GetBytes(secretKey);
			m_Decryptor = m_RijndaelCipher.CreateDecryptor();
		}

		private void SetCipherInfoPostProcessing (byte[] secretKey, byte[] Salt)
		{
			m_RijndaelCipher.IV = Salt;
			m_RijndaelCipher.Key = secretKey;
			m_Decryptor = m_RijndaelCipher.CreateDecryptor();
		}

		private void SetCipherInfo()
		{
			m_RijndaelCipher = new RijndaelManaged();

			m_RijndaelCipher.Mode = CipherMode.CBC;
			// No padding is stripped on decryption, so trailing block bytes remain in the output.
			m_RijndaelCipher.Padding = PaddingMode.None;
		}

		private byte[] GetSalt (BinaryReader fi)
		{
			// The order is fixed: size, then IV, then the remaining bytes. BinaryReader reads the
			// size little-endian.
			m_originFileSize = fi.ReadUInt64 ();

			// ReadBytes returns fewer than 16 bytes on a short input, and setting that as the IV
			// then throws.
			var readBytes = fi.ReadBytes (16);

			m_EncryptedData = FileUtil.ReadAllBytes (fi);

			return readBytes;
		}

		/// <summary>
		/// Explicit implementation, so it runs only through an IDisposable reference or a using
		/// block.
		/// </summary>
		void IDisposable.Dispose ()
		{
			FreeCipher ();
		}

		public void FreeCipher()
		{
			if (m_RijndaelCipher != null) {
				m_RijndaelCipher.Clear ();
			}
		}
	} // end class DecryptedInfo
} // end namespace System.Security.Cryptography
