/*
 * Adds ordinal substring search and content comparison to StringBuilder, reading characters in
 * place through the indexer instead of converting to a string first.
 */
using System;
using System.Text;

namespace ElteVex
{
    /// <summary>
    /// Odnosi się StringBuilder
    /// </summary>
    public static class StringBuilderExtension
    {
        /// <summary>
        /// IndexOf unikający LastIndexOf
        /// </summary>
        public static int IndexOf (this StringBuilder theStringBuilder, string searchValue)
        {
            return theStringBuilder.IndexOf(searchValue, 0);
        }

        /// <summary>
        /// A null builder, a null or empty searchValue, a value longer than the builder or a start
        /// past the last possible match each give -1; a negative startPosition makes the indexer
        /// throw.
        /// </summary>
        public static int IndexOf(this StringBuilder theStringBuilder, string searchValue, int startPosition)
        {
            if (theStringBuilder == null)
            {
                return -1;
            }

            if (string.IsNullOrEmpty(searchValue))
            {
                return -1;
            }

            int searchedStrignLengt = theStringBuilder.Length;
            int searchValueLength = searchValue.Length;

            if(searchedStrignLengt < searchValueLength)
            {
                return -1;
            }     

            // One past the last start where a match still fits. Example: a length of 5 and a
            // 2-character value give 4, so starts 0 to 3 are tried.
            int maxStartIndex = searchedStrignLengt - searchValueLength + 1;

            if (startPosition>=maxStartIndex)
            {
                return -1;
            }
            
            // Brute-force search: each start compares characters up to the first mismatch, and the
            // first full match is returned.
            for (int index = startPosition; index < maxStartIndex; index++)
            {
                bool areTheSame = true;

                for (int subsystringIndeх = 0; subsystringIndeх < searchValueLength; subsystringIndeх++)
                {
                    if (theStringBuilder[index + subsystringIndeх] != searchValue[subsystringIndeх])
                    {
                        areTheSame = false;
                        break;
                    }
                }
                if (areTheSame)
                {
                    return index;
                }
            }

            return -1;
        }
        /// <summary>
        /// Porównuje inny StringBuilder na poziomie zawartości
        /// </summary>
        public static bool HasTheSameContent(this StringBuilder theStringBuilder, StringBuilder other)
        {
            // A null other or a different length returns false at once; otherwise characters are
            // compared ordinally one by one.
            if (other == null || other.Length != theStringBuilder.Length)
            {
                return false;
            }

            for (int i = 0; i < theStringBuilder.Length; i++)
            {
                if (other[i] != theStringBuilder[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
