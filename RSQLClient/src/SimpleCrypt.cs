/*
 * Turns a string into digits by writing each character's code minus 25 as a zero-padded
 * three-digit number.
 */
using System.Text;

namespace RSQLClient
{
    public static class SimpleCrypt
    {
        public static string Crypt(string textToCrypt)
        {
            // Null, empty and whitespace-only input all return an empty string.
            if (string.IsNullOrWhiteSpace(textToCrypt))
            {
                return string.Empty;
            }
            int kompresja = 25;
            int wyn = 0;
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < textToCrypt.Length; i++)
            {
                wyn = System.Convert.ToInt32(textToCrypt[i]) - kompresja;
                // Example: code 65 becomes 40 and is written as "040". Codes above 1024 give four
                // or more digits, and codes below 25 give a negative number.
                stringBuilder.AppendFormat("{0:000}", wyn);
            }

            return stringBuilder.ToString();
        }
    }
}
