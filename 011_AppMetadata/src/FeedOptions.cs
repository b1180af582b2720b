/*
 * Bundles the settings of a feed as public fields with no behaviour of its own. Headers,
 * Properties and Items start as empty collections rather than null, so callers can add to them at
 * once. IsReady starts true and every other flag false, while Engine and Payload start null.
 */
namespace App.Metadata
{
	using System;
	using MelmeTro;

	internal sealed class FeedOptions
	{
		public string Title;
		public bool IsLocked = false;
		public IBindingContext Engine = null;
		public FormulaStack Headers = new FormulaStack();
		public DatePartMap Properties = new DatePartMap();
		public ObjectList Items = new ObjectList();
		public string Url;
		public string Description;
		public string Author;
		public string Category;
		public byte[] Payload = null;
		public bool IsCached = false;
		public bool IsSecure = false;
		public string Identifier;
		public string Content;
		public bool IsPublished = false;
		public string Id;
		public bool IsPublic = false;
		public bool IsHidden = false;
		public bool IsReady = true;
		public string Summary;
		public string Keywords;
		public string Tags;
		public string Version;
		public string Revision;
		public string Source;
		public string Origin;
		public string Mode;
		public string Status;
		public string Timeout;
		public string Format;
		public string Encoding;
		public string Domain;
		public string Region;
		public bool IsDefault = false;

		public FeedOptions()
		{
		}
	}
}
