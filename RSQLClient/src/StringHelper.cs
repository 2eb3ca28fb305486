/*
 * Builds a string from a byte buffer, one char per byte. Selected byte values are remapped to
 * other code points through a switch table, and every other byte keeps its own numeric value as
 * the char code.
 */
namespace RSQLClient
{
    static class StringHelper
    {
        public static string ConvertCp1250ToUtf8(byte[] bytes, int dataLength)
        {
            // A null or empty buffer returns an empty string whatever dataLength is.
            if ((bytes == null) || (bytes.Length == 0))
            {
                return string.Empty;
            }
            else
            {
                // The output length is dataLength, not bytes.Length. dataLength must not exceed
                // bytes.Length, or indexing throws.
                char[] chars = new char[dataLength];

                for (int i = 0; i < chars.Length; i++)
                {
                    int wsk = bytes[i];
                    switch (wsk)
                    {
                        case 143: wsk = 377; break;
                        case 159: wsk = 378; break;
                        case 140: wsk = 346; break;
                        case 156: wsk = 347; break;
                        case 163: wsk = 321; break;
                        case 165: wsk = 260; break;
                        case 175: wsk = 379; break;
                        case 179: wsk = 322; break;
                        case 185: wsk = 261; break;
                        case 191: wsk = 380; break;
                        case 198: wsk = 262; break;
                        case 202: wsk = 280; break;
                        case 209: wsk = 323; break;
                        case 211: wsk = 211; break;
                        case 230: wsk = 263; break;
                        case 234: wsk = 281; break;
                        case 241: wsk = 324; break;
                        case 243: wsk = 243; break;
                    }
                    // Bytes without a case in the switch become the char with the same number.
                    chars[i] = (char)wsk;
                }

                return new string(chars);
            }
        }
    }
}
