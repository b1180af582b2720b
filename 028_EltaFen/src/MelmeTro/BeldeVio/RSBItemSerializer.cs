/*
 * Abstract base for item serializers that read from a StreamReader and write to a StreamWriter.
 * GetSerializer picks a subclass from the context's "format" input, resets the new instance and
 * binds the context to it. Guard throws when no context has been bound.
 */
using System;
using System.IO;
using MelmeTro;

using BeldeVioClass = MelmeTro.BeldeVio;

namespace MelmeTro.BeldeVio
{
	/// <summary>
	/// GetSerializer makes a new serializer for each call, resets it and binds it to the calling
	/// context, so concurrent callers on different contexts do not share one object.
	/// </summary>
	internal abstract class RSBItemSerializer
	{
		public static RSBItemSerializer XmlSerializer = new RSBItemXmlSerializer();
		public static RSBItemSerializer JsonSerializer = new RSBItemJSONSerializer();
		public static RSBItemSerializer AtomSerializer = new RSBItemAtomSerializer();
		public static RSBItemSerializer RSSSerializer = new RSBItemRSSSerializer();
		public static RSBItemSerializer VCardSerializer = new RSBItemVCardSerializer();

		public static RSBItemSerializer GetSerializer(RSBContext ctx)
		{
			if (ctx == null)
				throw new RSBException("rsb:context", "The context cannot be null.");

			string format = ctx.GetInput("format");
			RSBItemSerializer ser = null;	

            // The input is upper-cased before matching, so "json", "Json" and "JSON" all select
            // the JSON serializer.
            format = format.ToUpper();

            if ("XML".Equals(format))
				ser = new RSBItemXmlSerializer();
			else if ("JSON".Equals(format))
				ser = new RSBItemJSONSerializer();
			else if ("RSS".Equals(format))
				ser = new RSBItemRSSSerializer();
			else if ("ATOM".Equals(format))
				ser = new RSBItemAtomSerializer();
			else if ("VCARD".Equals(format))
				ser = new RSBItemVCardSerializer();

			// Any format outside XML, JSON, RSS, ATOM and VCARD ends here with an rsb:format
			// exception.
			if (ser == null)
				throw new RSBException("rsb:format", "Unable to read the item from the file. The format of the file is not supported.");

			// Reset runs before SetContext, so the new instance starts from its cleared state and
			// only then receives the caller's context.
			ser.Reset();
			ser.SetContext(ctx);

			return ser;
		}

		private RSBContext _ctx = null;

		internal void SetContext(RSBContext ctx)
		{
			_ctx = ctx;
		}

		internal RSBContext GetContext()
		{
			return _ctx;
		}

		/// <summary>
		/// Throws rsb:context when no context is bound, e.g. on an instance that never went through
		/// GetSerializer or SetContext.
		/// </summary>
		internal protected void Guard()
		{
			if (GetContext() == null)
				throw new RSBException("rsb:context", "Cannot retrieve the execution context.");
		}

		public abstract void Read(StreamReader reader);
		public abstract void Write(StreamWriter writer);
		public abstract void Reset();
	}


}
