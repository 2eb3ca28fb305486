/*
 * Exposes the provider's Latin-2 encoding as an Encoding subclass of its own by forwarding every
 * abstract conversion member to the shared instance in _latin2.
 */
using System.Text;

namespace EvroMex
{
	/// <summary>
	/// ISO-8859-2 (code page 28592), taken from the framework's code-page provider.
	/// </summary>
	public class IsoLatin2Encoding : Encoding
	{
		/// <summary>
		/// Created once by the static initializer and shared by all instances. Because every
		/// conversion runs through it, fallback settings made on an IsoLatin2Encoding instance have
		/// no effect on these overrides.
		/// </summary>
		static readonly Encoding _latin2 = CodePagesEncodingProvider.Instance.GetEncoding(28592);

		public IsoLatin2Encoding()
			: base(28592)
		{
		}

		public override int GetByteCount(char[] chars, int index, int count)
		{
			return _latin2.GetByteCount(chars, index, count);
		}

		public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
		{
			return _latin2.GetBytes(chars, charIndex, charCount, bytes, byteIndex);
		}

		public override int GetCharCount(byte[] bytes, int index, int count)
		{
			return _latin2.GetCharCount(bytes, index, count);
		}

		public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
		{
			return _latin2.GetChars(bytes, byteIndex, byteCount, chars, charIndex);
		}

		public override int GetMaxByteCount(int charCount)
		{
			return _latin2.GetMaxByteCount(charCount);
		}

		public override int GetMaxCharCount(int byteCount)
		{
			return _latin2.GetMaxCharCount(byteCount);
		}
	}
}
