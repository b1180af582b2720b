using shared30l;

namespace shared30l
{
	/// <summary>
	/// Service that provides the user
	/// with low-level access to the RSB and the items currently being
	/// used (i.e. not the item created as the result of an expression.) This
	/// can be used in custom formatters and services to access and modify
	/// the RSB.
	/// </summary>
	sealed class ScriptLanguageService : MelmeTro.RSBLanguageService
	{
		private	QuerySession	session = null;

		public ScriptLanguageService( QuerySession  session ) {
		this.session = session;
	}

		public void Write( string  text ) {
		 // Output is dropped without error when there is no current scope.
		 if( session.GetCurrentScope() != null )
 {
 session.GetCurrentScope().W( ArraySlicer.rU( text ) );
 // Called after each write, so text leaves the scope as it is written.
 session.GetCurrentScope().p();
 }
	}

		public MelmeTro.RSBItem GetItem( string  name ) {
		MelmeTro.RSBItem  item = null;

ItemAttributes  attrs = session.LookupItem(name);
 RssItemWrapper  wrapper;
 MelmeTro.RSBItem  result;

 // Returns null for an unknown item name rather than throwing.
 if( attrs != null )
 {
 wrapper = new RssItemWrapper( attrs );
 wrapper.SetActive( true );
 item = wrapper;
 }

 result = item;

return result;
	}

		public string Format( string  name,  string[]  values,  string[]  args ) {
			string  text = "";

MelmeTro.RSBFormatter  formatter = session.GetFormatter(name);

 string  result;

 // An unknown formatter name yields an empty string, not an error.
 if( formatter != null )
 {
 text = formatter.Format( values, args );
 }

 result = text;

return result;
	}

		public string Format( string  name,  MelmeTro.RSBItem  item,  string[]  args ) {
			string   text = "";

 MelmeTro.RSBItemFormatter  formatter = session.GetItemFormatter(name);

 string  result;

 if( formatter != null )
 {
 text = formatter.FormatItem( item, args );
 }

 result = text;

return result;
	}

		public string Format( string  name,  string  feed,  string[]  args ) {
			MelmeTro.GalveMexFormatter  formatter = session.GetFeedFormatter(name);

// Always throws; the formatter looked up above is never used.
throw new MelmeTro.RSBException("Not_Implemented", "The formatting for a feed has not yet been implemented in the language service.");
	}

		public void SetItem( string  name,  MelmeTro.RSBItem  item ) {
		ItemAttributes  attrs = ((RssItemWrapper) item).GetAttrSet();
 ItemAttributes  parent = session.GetOrCreateItem(name);
 
 // unlink child node
 parent.RemoveChild(attrs);
	}

		public void RsbImport( string  name,  string  value,  string  options ) {
		IItemStore  store = session.GetFilter();

store.SetProperty( name, value, options);

	}
	}
}
