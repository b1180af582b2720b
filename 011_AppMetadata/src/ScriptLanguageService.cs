/*
 * Answers a script's calls back into the request, covering output, item lookup and storage,
 * formatting by name and imports, all through the RequestContext given at construction. Lookups
 * that find nothing do not throw: GetItem returns null and the string and item Format overloads
 * return an empty string.
 */
namespace App.Metadata
{
	using MelmeTro;

	internal sealed class ScriptLanguageService : RSBLanguageService
	{
		private RequestContext context = null;

		public ScriptLanguageService(RequestContext context)
		{
			this.context = context;
		}

		public void Write(string text)
		{
			// Text is written only when an alternate stream exists and is flushed after every
			// write; without a stream the text is dropped.
			bool hasStream = context.GetAltStream() != null;
			if (hasStream == true)
			{
				context.GetAltStream().Write(NameMatcher.Encode(text));
				context.GetAltStream().Flush();
			}
		}

		public RSBItem GetItem(string name)
		{
			RSBItem result = null;
			RsbItem data = context.LookupItem(name);

			bool found = data != null;
			if (found == true)
			{
				ItemWrapper wrapper = new ItemWrapper(data);
				wrapper.SetWritable(true);
                result = wrapper;
			}

			return result;
		}

		public string Format(string name, string[] values, string[] parameters)
		{
			string result = "";
			RSBFormatter formatter = context.GetFormatter(name);
			bool found = formatter != null;
			if (found == true)
			{
				result = formatter.Format(values, parameters);
			}

			return result;
		}

		public string Format(string name, RSBItem item, string[] parameters)
		{
            string result = "";
			RSBItemFormatter formatter = context.GetItemFormatter(name);
			bool found = formatter != null;
			if (found == true)
			{
				result = formatter.FormatItem(item, parameters);
			}

			return result;
		}

		public string Format(string name, string feed, string[] parameters)
		{
			GalveMexFormatter formatter = context.GetFeedFormatter(name);
			throw new RSBException("Not_Implemented", "The formatting for a feed has not yet been implemented in the language service.");
		}

		/// <summary>
		/// Stores item by adding its underlying data as a child of a user item created under name,
		/// so item must be an ItemWrapper.
		/// </summary>
		public void SetItem(string name, RSBItem item)
		{
			RsbItem source = ((ItemWrapper)item).GetItemData();
			RsbItem target = context.CreateUserItem(name);
			target.AddChild(source);
		}

		public void RsbImport(string name, string file, string prefix)
		{
			IBindingContext writer = context.GetWriter();
			writer.Import(name, file, prefix);
		}
	}
}
