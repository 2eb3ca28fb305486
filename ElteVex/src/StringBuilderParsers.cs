/*
 * Parses decimal integers and plain decimal numbers straight from a range of a StringBuilder
 * without building a string. Only digits, a leading minus and, for doubles, a single '.' point are
 * accepted, and anything else throws FormatException.
 */
using System;
using System.Text;

namespace ElteVex
{
    /// <summary>
    /// Parser dedykowany do Strinbuilder. 
    /// Uwaga: Obowiązuje format liczb brytyjski
    /// </summary>
    public static class StringBuilderParsers
    {
        /// <summary>
        /// Parses length characters starting at index, and a negative length means up to the end.
        /// Example: -42 sets sign to -1, builds 4 and then 42, and returns -42. An empty range or a
        /// lone minus returns 0, while a plus sign or spaces throw.
        /// </summary>
        public static int ParseInt32(this StringBuilder stringBuilder, int index = 0, int length = -1)
        {
            int result = 0;
            int sign = 1;

            if (length< 0)
            {
                length = stringBuilder.Length - index;
            }

            // Exclusive end of the range; a range that runs past the builder's end makes the
            // indexer throw.
            var index2 = length + index;
            for (var i = index; i < index2; i++)
            {
                var c = stringBuilder[i];

                if (c == '-')
                {
                    // The minus sign is allowed only at the start of the range (position index).
                    if (i != index)
                    {
                        throw new FormatException("Znak - nie znajduje się na pozycji 0");
                    }
                    sign = -1;
                    continue;
                }

                if (c < '0' || c > '9')
                {
                    throw new FormatException();
                }


                var d = c - '0';
                result *= 10;
                result += d;
            }

            return result * sign;
        }

       
        /// <summary>
        /// Not an extension method, unlike ParseInt32; endIndex is exclusive and a negative value
        /// means the builder's end. Example: -3.25 gives quotient 3 and remainder 0.2 + 0.05, so
        /// the result is -3.25; a lone point gives 0.
        /// </summary>
        public static double ParseDouble(StringBuilder stringBuilder, int startIndex = 0, int endIndex = -1)
        {
            double quotient = 0;
            double remainder = 0;
            double curDevisor = 0.1;
            bool isRemainder = false;
            double sign = 1;

            if (endIndex < 0 || stringBuilder.Length< endIndex)// Słabe założenie że endIndex nie przekracze domyślnej wartości sTringBuildera. Funkcja może przyjąć wartości zbyt duże.
            {
                endIndex = stringBuilder.Length;
            }

            for (int i = startIndex; i < endIndex; i++)
            {
                var c = stringBuilder[i];
                // After the point only digits are allowed, so a second point, a minus or an
                // exponent throws.
                if (isRemainder)
                {
                    if (c < '0' || c > '9')
                    {
                        throw new FormatException();
                    }


                    double d = (c - '0');
                    remainder += d * curDevisor;
                    curDevisor /= 10;
                }
                else
                {
                    if (c == '-')
                    {
                        if (i != startIndex)
                        {
                            throw new FormatException();
                        }
                        sign = -1;
                        continue;
                    }

                    if (c == '.')
                    {
                        isRemainder = true;
                        continue;
                    }

                    if (c < '0' || c > '9')
                    {
                        throw new FormatException();
                    }


                    double d = (c - '0');
                    quotient *= 10;
                    quotient += d;
                }
            }

            return sign * (quotient + remainder);
        }
    }
}
