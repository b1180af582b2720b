/*
 * Operation whose Exec does nothing; its Info text is its only content.
 */
using MelmeTro;

namespace MelmeTro.ScriptportOps
{
	public class  WebEnd : RSBOperation
	{
		public string Info() => "<rsb:info desc='Called when the Web application is ended.'></rsb:info>";
		public void Exec(RSBContext context) {}
	}
}
