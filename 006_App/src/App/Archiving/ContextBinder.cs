/*
 * Declares a sealed binder whose constructor and its options, enabling and binding methods accept
 * their arguments but contain no statements.
 */
using MelmeTro;

namespace App.Archiving
{
	sealed class ContextBinder
	{
		public ContextBinder(string streamName, string path)
		{
		}

		public void ApplyOptions(string name, BindingOptions options)
		{
		}

		public void SetEnabled(bool enabled)
		{
		}

		public void Bind(IItemSource source, RSBContext context)
		{
		}
	}
}
