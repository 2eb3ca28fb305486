/*
 * Splits a string or StringBuilder into a fixed set of StringBuilders, one per field, and reuses
 * the same builders on every call. Split clears all of them, copies characters into the current
 * field and moves to the next field at each separator, and Count then gives the number of fields
 * from the last split.
 */
using System.Text;

namespace ElteVex
{
    /// <summary>
    /// Tablica StringBuilderów
    /// </summary>
    public class StringBuilderArray
    {
        private StringBuilder[] _stringBuilders;

        //Bieżąca ilość tylko podczas operacji zamiany. 
        //Nie informuje o ilości StrignBuilderów względem ilości wypełnionych napisów.
        private int _currentCount; 


        /// <summary>
        /// Inicjuje tablicę 
        /// </summary>
        /// <param name="count">Ilość elementów w tablicy</param>
        public StringBuilderArray(int count)
        {
            // The capacity is fixed here: a source with more fields than count makes Split throw
            // IndexOutOfRangeException once a character lands past the last builder.
            this._stringBuilders = new StringBuilder[count];
            for (int i = 0; i < count; i++)
            {
                this._stringBuilders[i] = new StringBuilder();
            }
        }

        public int Count
        {
            get
            {
                return this._currentCount;
            }
        }
        /// <summary>
        /// Returns the live builder, whose content the next Split clears; copy it if it must
        /// outlive that call.
        /// </summary>
        public StringBuilder this[int index]
        {
            get
            {
                return this._stringBuilders[index];
            }
        }

        public void Split(StringBuilder source)
        {
            Split(source, ',');
        }

        public void Split(string source)
        {
            Split(source, ',');
        }

        public void Split(StringBuilder source, char separator)
        {
            this.ClearBuffers();

            int index = 0;
            for (int i = 0; i < source.Length; i++)
            {
                char c = source[i];

                if (c == separator)
                {
                    // Separators are not copied, and adjacent separators give an empty field.
                    // Example with a comma separator: a,,b gives a, an empty field and b with
                    // Count 3, and an empty source gives Count 1 with an empty first field.
                    index++;
                    continue;
                }

                this._stringBuilders[index].Append(c);
            }

            this._currentCount = index+1;
        }

        /// <summary>
        /// Same algorithm as the StringBuilder overload, reading the string directly.
        /// </summary>
        public void Split (string source, char separator)
        {
            this.ClearBuffers();

            int index = 0;
            for (int i = 0; i < source.Length; i++)
            {
                char c = source[i];

                if (c == separator)
                {
                    index++;
                    continue;
                }

                this._stringBuilders[index].Append(c);
            }

            this._currentCount = index+1;
        }

        private void ClearBuffers()
        {
            for (int i = 0; i < this._stringBuilders.Length; i++)
            {
                this._stringBuilders[i].Clear();
            }
        }


    }
}
