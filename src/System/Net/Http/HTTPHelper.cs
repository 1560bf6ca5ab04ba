/*
 * Wraps text packets for transport by Snappy-compressing them, encrypting with TripleDES,
 * Base64-encoding them, and undoing those steps on receipt. The 16-character key is rebuilt for
 * each packet from a session uuid and a sequence number, which seed a Mersenne-Twister-style
 * generator that draws characters from a 62-character alphabet. Static uuid and seqNum are shared
 * by all calls: SetSession and ExpireSession reset them, CreateDriverPacket reports seqNum
 * unchanged, and RetrievePacket decodes with it and then advances it. Basic-encryption calls
 * always use sequence 0 and never touch the counter.
 */
using System;
using System.Security.Cryptography;
using Snappy;
using System.Text;

namespace System.Net.Http
{
	public class HTTPHelper
	{
		#region for Encryption

		// https://en.wikipedia.org/wiki/Mersenne_twister#Pseudocode

		const int N = 624;
		const int M = 397;

		const UInt32 MATRIX_A = 0x9908b0df;
		const UInt32 UPPER_MASK = 0x80000000;
		const UInt32 LOWER_MASK = 0x7fffffff;

		const int PRIME_A = 43;
		const int PRIME_B = 61;
		/// <summary>
		/// 43 * 61 = 2623; the two primes share no factor, so the (seqNum % 43, seqNum % 61) pairs
		/// only repeat after this many steps.
		/// </summary>
		const int LCM = PRIME_A * PRIME_B;

		/// <summary>
		/// Indexed by the low bit of y, so MATRIX_A is XORed in only when that bit is 1.
		/// </summary>
		static UInt32[] mag01 = { 0x0, MATRIX_A };

		/// <summary>
		/// Index of the next state word to temper; reaching N forces a regeneration.
		/// </summary>
		short mti;
		UInt32[] mt = new UInt32[N];

		HTTPHelper(UInt32 seed)
		{
			mt [0] = seed & 0xFFFFFFFF;
			mti = 1;

			// Leaves mti at N, so the first GenerateUInt call regenerates the whole state before
			// returning anything.
			while (mti < N)
			{
				mt [mti] = (69069 * mt [mti - 1]) & 0xFFFFFFFF;
				++mti;
			}

		}

		UInt32 GenerateUInt()
		{
			UInt32 y;

			if (mti >= N)
			{
				short kk = 0;
				// The twist runs in three stages because kk + M would run past the end: first kk +
				// M, then kk + M - N wraps to the front, and the last word pairs with mt[0].
				for (; kk < N - M; ++kk)
				{
					y = (mt [kk] & UPPER_MASK) | (mt [kk + 1] & LOWER_MASK);
					mt [kk] = mt [kk + M] ^ (y >> 1) ^ mag01 [y & 0x1];
				}

				for (; kk < N - 1; ++kk)
				{
					y = (mt [kk] & UPPER_MASK) | (mt [kk + 1] & LOWER_MASK);
					mt [kk] = mt [kk + (M - N)] ^ (y >> 1) ^ mag01 [y & 0x1];
				}

				y = (mt [N - 1] & UPPER_MASK) | (mt [0] & LOWER_MASK);
				mt [N - 1] = mt [M - 1] ^ (y >> 1) ^ mag01 [y & 0x1];

				mti = 0;
			}

			y = mt [mti++];

			// Tempering spreads state bits so consecutive outputs are less correlated.
			y = y ^ (y >> 11);
			y = y ^ ((y << 7) & 0x9D2C5680);
			y = y ^ ((y << 15) & 0xEFC60000);
			y = y ^ (y >> 18);

			return y;
		}

		Int32 Next(Int32 max)
		{
			return (Int32)(GenerateUInt() % max);
		}

		UInt32 Next(uint max)
		{
			return GenerateUInt() % max;
		}

		static string createToken(UInt32 uuid, UInt32 seqNum)
		{
			// With uuid 0 and seqNum 0: (1 % ((1 + 213) * 2 = 428)) = 1, plus (0 + 13) = 14, so
			// the seed is 14. Equal inputs always give the same seed and therefore the same key on
			// both sides.
			HTTPHelper rng = new HTTPHelper(((uuid + 1) % (((seqNum + 1) % (UInt32)PRIME_A + 213u) * 2)) + ((seqNum % (UInt32)PRIME_B) + (PRIME_B - 48)));

			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < 4 * 4; i++) sb.Append(encryptedSalt[rng.Next(encryptedSalt.Length)]);
			return sb.ToString();
		}

		static string Encode(string packet)
		{
			// An empty body becomes "{}", so the cipher always gets something to encrypt.
			if (packet == null || packet == string.Empty)
				packet = "{}";

			string encryptedToken = createToken(uuid, seqNum);

			string encryptedPacket = __encrypt(encryptedToken, packet);

			return encryptedPacket;
		}

		static string Encode(string packet, uint seqNum)
		{
			if (packet == null || packet == string.Empty)
				packet = "{}";

			string encryptedToken = createToken(uuid, seqNum);

			string encryptedPacket = __encrypt(encryptedToken, packet);

			return encryptedPacket;
		}

		static string Decode(string packet)
		{
			if (packet == null || packet == string.Empty)
				return "{}";

			string encryptedToken = createToken(uuid, seqNum);

			string decipheredPacket = __decrypt(encryptedToken, packet);
			return decipheredPacket;
		}

		static string Decode(string packet, uint seqNum)
		{
			if (packet == null || packet == string.Empty)
				return "{}";

			string encryptedToken = createToken(uuid, seqNum);

			string decipheredPacket = __decrypt(encryptedToken, packet);
			return decipheredPacket;
		}

		static UInt32 uuid = 0x0;
		static UInt32 seqNum = 0x0;

		private const string encryptedSalt = "1234567890abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

		public static void SetSession(UInt32 _uuid)
		{
			uuid = _uuid;
			// Resetting seqNum makes key derivation restart at sequence 0 for the new uuid.
			seqNum = 0;
		}

		public static void ExpireSession()
		{
			uuid = 0;
			seqNum = 0;
		}

		public static string CreateRawPacket(string packet, out uint clientSeqNum)
		{
			clientSeqNum = 0x0;

			return packet;
		}

		public static string CreateBasicEncryptionPacket(string packet, out uint clientSeqNum)
		{
			clientSeqNum = 0x0;
			return Encode(packet, 0);
		}

		public static string CreateDriverPacket(string packet, out uint encodedSeqNum)
		{
			// seqNum is not advanced here, so two creates without a RetrievePacket in between use
			// the same key.
			encodedSeqNum = seqNum;
			return Encode(packet);
		}

		public static string RetrievePacket(string packet)
		{
			// Decoding before the increment means the reply uses the same sequence number as the
			// request that was sent.
			string decipheredPacket = Decode(packet);

			seqNum++;
			// Wraps after 2622 back to 0, matching the combined period of the two prime moduli.
			if (seqNum == LCM) seqNum = 0;

			return decipheredPacket;
		}

		public static string RetrieveBasicEncryptionPacket(string packet)
		{
			string decipheredPacket = Decode(packet, 0);

			return decipheredPacket;
		}

		/// <summary>
		/// One fixed IV is reused for every packet in both directions.
		/// </summary>
		static readonly byte[] IV = System.Convert.FromBase64String("pdMBMjdeFdo=");

		static string __encrypt(string key, string src)
		{
			byte[] plainText = System.Text.Encoding.UTF8.GetBytes(src);
			byte[] keyBytes = System.Text.Encoding.UTF8.GetBytes(key);

			// Compression happens before encryption, because ciphertext does not compress.
			byte[] bString = SnappyCodec.Compress (plainText);

			var desCrypto = new TripleDESCryptoServiceProvider();

			// The key is 16 ASCII characters, giving 16 UTF-8 bytes, a valid TripleDES key length.
			desCrypto.Key = keyBytes;
			desCrypto.IV = IV;

			using (ICryptoTransform encryptor = desCrypto.CreateEncryptor())
			{
				byte[] bFinalBlock = encryptor.TransformFinalBlock(bString, 0, bString.Length);
				return System.Convert.ToBase64String(bFinalBlock);
			}
		}

		static string __decrypt(string key, string src)
		{
			byte[] keyBytes = System.Text.Encoding.UTF8.GetBytes(key);
			byte[] toDecryptBytes = System.Convert.FromBase64String(src);

			var desCrypto = new TripleDESCryptoServiceProvider();

			desCrypto.Key = keyBytes;
			desCrypto.IV = IV;

			using (ICryptoTransform decrypter = desCrypto.CreateDecryptor())
			{
				byte[] toDecryptFinalBlock = decrypter.TransformFinalBlock(toDecryptBytes, 0, toDecryptBytes.Length);

				// Malformed Base64, a wrong key, or bad padding throws rather than returning "{}".
				byte[] decompressed = SnappyCodec.Uncompress (toDecryptFinalBlock);

				return System.Text.Encoding.UTF8.GetString (decompressed);
			}
		}

		#endregion // for Encryption
	} // end class HTTPHelper
} // end namespace System.Net.Http
