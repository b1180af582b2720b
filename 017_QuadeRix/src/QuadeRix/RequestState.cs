/*
 * Declares named string fields plus a nested character-buffer class.
 */
namespace QuadeRix
{
	public class RequestState
	{
		internal sealed class CharBuffer {
			internal char[] Chars;
		}
		public string Reference, Error, Title, Source, Label, Tag, Detail, Key;
	}
}
