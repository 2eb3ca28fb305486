/*
 * Computes a checksum as the sum of byte values modulo 256, taken over the whole list or over only
 * its leading bytes.
 */
using System.Collections.Generic;

namespace EvroMex
{
	public class CheckSum
	{
		public static int Generate(List<byte> message)
		{
			return Generate(message, int.MaxValue);
		}

		public static int Generate(List<byte> message, int length)
		{
			int num = 0;
			// A length above Count is cut to Count, so int.MaxValue sums every byte, and a
			// negative length sums nothing. Example: bytes 200 and 100 give 300 % 256 = 44.
			length = ((message.Count < length) ? message.Count : length);
			for (int i = 0; i < length; i++)
			{
				num += message[i];
			}
			return num % 256;
		}

		public static void Test()
		{
		}

		private static int Test(string testMessage)
		{
			testMessage = testMessage.Replace('|', '\u0001');
			List<byte> message = new List<byte>(new IsoLatin2Encoding().GetBytes(testMessage));
			return Generate(message);
		}
	}
}
