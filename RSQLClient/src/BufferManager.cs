/*
 * Holds a private copy of the first bufferLength bytes of a source array and hands them out in
 * pieces, remembering how many were already copied out. As a struct, each copy keeps its own read
 * position but shares the same array.
 */
using System;

namespace RSQLClient
{
    struct BufferManager
    {
        private byte[] _buffer;
        private int _ofset;

        public int Size => _buffer.Length - _ofset;

        public byte[] Buffer => _buffer;

        public BufferManager(byte[] buffer, int bufferLength)
        {
            if (buffer == null || buffer.Length == 0)
            {
                throw new ArgumentException("buffer");
            }

            if (bufferLength == 0)
            {
                throw new ArgumentException("bufferLength");
            }

            if (bufferLength > buffer.Length)
            {
                throw new ArgumentException("buffer, bufferLength");
            }

            _ofset = 0;
            _buffer = new byte[bufferLength];
            Array.Copy(buffer, 0, _buffer, 0, bufferLength);
        }

        /// <summary>
        /// Copies min(free output space, unread bytes) and advances both positions. Example: 10
        /// bytes, outputSize 8 with 5 used, so 3 are copied, leaving 7 unread.
        /// </summary>
        public void CopyData(byte[] outputData, ref int outputCurrentSize, int outputSize)
        {
            if (_buffer == null || Size == 0)
            {
                return;
            }

            int rest = outputSize - outputCurrentSize;
            if (rest <= 0)
            {
                return;
            }

            int sizeToCopy = Math.Min(rest, Size);
            if (sizeToCopy > 0)
            {
                Array.Copy(_buffer, _ofset, outputData, outputCurrentSize, sizeToCopy);
                _ofset += sizeToCopy;
                outputCurrentSize += sizeToCopy;
            }
        }

        /// <summary>
        /// Decodes the whole array as UTF-8, whatever was already copied out.
        /// </summary>
        public string GetDataAsString()
        {
            return System.Text.Encoding.UTF8.GetString(_buffer, 0, _buffer.Length);
        }
    }
}
