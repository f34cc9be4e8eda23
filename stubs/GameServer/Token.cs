// Stand-in game server: reads the values the client packs into end-of-battle requests (its PackUtility masks).
using System;
using System.Security.Cryptography;
using System.Text;

namespace GameServer
{
	public static class Token
	{
		/// <summary>
		/// A battle id sent as encodeUserSelectableToken: 4 bytes little-endian, masked with the session key (MD5), Base64.
		/// </summary>
		public static bool SessionInt(string text, string sessionKey, out int value)
		{
			value = 0;
			byte[] data = FromBase64(text);
			if (data == null || data.Length != 4)
			{
				return false;
			}
			CryptDataFromKey(false, data, 0, data.Length, sessionKey, true);
			value = BitConverter.ToInt32(data, 0);
			return true;
		}

		/// <summary>
		/// The raid end token: a 4-byte mask, then two ints masked with a stream seeded by that mask, Base64.
		/// </summary>
		public static bool MaskedPair(string text, out int first, out int second)
		{
			first = 0;
			second = 0;
			byte[] data = FromBase64(text);
			if (data == null || data.Length != 12)
			{
				return false;
			}
			int mask = BitConverter.ToInt32(data, 0);
			CryptXOR(data, 4, 8, unchecked((uint)mask));
			first = BitConverter.ToInt32(data, 4);
			second = BitConverter.ToInt32(data, 8);
			return true;
		}

		private static byte[] FromBase64(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return null;
			}
			try
			{
				return Convert.FromBase64String(text);
			}
			catch (FormatException)
			{
				return null;
			}
		}

		// The same masks as the client's PackUtility (xorshift32 stream; key bytes chained to the ciphertext).
		private static void CryptXOR(byte[] data, int offset, int length, uint seed)
		{
			uint x = MakeState(seed);
			for (int i = 0; i < length; i++)
			{
				x = NextState(x);
				data[offset + i] ^= (byte)(x >> 24);
			}
		}

		internal static void CryptDataFromKey(bool encrypt, byte[] data, int offset, int length, string key, bool useHash)
		{
			byte[] raw = Encoding.UTF8.GetBytes(key ?? string.Empty);
			byte[] keyBytes = useHash ? MD5.HashData(raw) : (raw.Length > 0 ? raw : new byte[1]);
			uint h = 2166136261u;
			foreach (byte b in keyBytes)
			{
				h = (h ^ b) * 16777619u;
			}
			uint x = MakeState(h);
			byte prev = (byte)keyBytes.Length;
			for (int i = 0; i < length; i++)
			{
				x = NextState(x);
				byte mask = (byte)(keyBytes[i % keyBytes.Length] ^ prev ^ (byte)(x >> 24));
				byte src = data[offset + i];
				byte dst = (byte)(src ^ mask);
				data[offset + i] = dst;
				prev = encrypt ? dst : src;
			}
		}

		private static uint MakeState(uint seed)
		{
			uint x = seed ^ 0x9E3779B9u;
			return x != 0 ? x : 0x6D2B79F5u;
		}

		private static uint NextState(uint x)
		{
			x ^= x << 13;
			x ^= x >> 17;
			x ^= x << 5;
			return x;
		}
	}
}
