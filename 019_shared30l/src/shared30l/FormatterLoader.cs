/*
 * Resolves an operation or formatter name into an object of one requested kind by asking the item
 * store that the QuerySession's filter provides. Each public Load method calls LoadObject with its
 * kind code and throws an RSBException when nothing is found. LoadObject tries a fixed series of
 * candidate names, and ConvertObject turns each lookup result into an instance. GetObjectType then
 * rejects any instance that is not of the requested kind, so a name that matches the wrong kind
 * counts as a miss and the search goes on.
 */
using System;
using System.Reflection ;
using System.Net;
using MelmeTro;

namespace shared30l
{
	internal sealed class FormatterLoader
	{
		/// <summary>
		/// Kind codes are passed to LookupItem and also compared with GetObjectType's result; -1
		/// there means none of the four kinds.
		/// </summary>
		public const int OperationKind      = 1; 
		public const int FormatterKind      = 2; 
		public const int ItemFormatterKind  = 3; 
		public const int FeedFormatterKind  = 4; 

		/// <summary>
		/// Namespace prefixes tried only for the three formatter kinds, after the bare and
		/// "MelmeTro." names have failed.
		/// </summary>
		public const string FormatterPrefix      = "MelmeTro.Formatters.";
		public const string FeedFormatterPrefix  = "MelmeTro.FeedFormatters.";
		public const string ItemFormatterPrefix  = "MelmeTro.ItemFormatters.";

		private string m_defNamespace;
		private Logger m_logger;

		public FormatterLoader()
		{
		}

		/// <summary>
		/// The caseSensitive argument is not stored, and the default namespace and logger are only
		/// kept in fields.
		/// </summary>
		public FormatterLoader( string defNamespace, bool caseSensitive, Logger logger )
		{
			m_defNamespace  = defNamespace;
			m_logger = logger;
		}

		/// <summary>
		/// The cast cannot fail here, because LoadObject returns only objects whose GetObjectType
		/// matches the kind that was asked for.
		/// </summary>
		public RSBOperation LoadOperation( string name, QuerySession keys )
		{
			object obj;
			
			obj = LoadObject( name, OperationKind, keys );
			if (obj == null)
				throw new RSBException( "rsb:load_operation", "The operation '" + name + "' could not be found.");

			return (RSBOperation) obj ;
		}

		public RSBFormatter LoadFormatter( string name, QuerySession keys )
		{
			object obj;
			
			obj = LoadObject( name, FormatterKind, keys );
			if (obj == null)
				throw new RSBException( "rsb:load_formatter", "The formatter '" + name + "' could not be found.");

			return (RSBFormatter) obj ;
		}


		public RSBItemFormatter LoadItemFormatter( string name, QuerySession keys )
		{
			object obj;
			
			obj = LoadObject( name, ItemFormatterKind, keys );
			if (obj == null)
				throw new RSBException( "rsb:load_formatter", "The formatter '" + name + "' could not be found.");

			return (RSBItemFormatter) obj ;
		}

		public GalveMexFormatter LoadFeedFormatter( string name, QuerySession keys )
		{
			object obj;
			
			obj = LoadObject( name, FeedFormatterKind, keys );
			if (obj == null)
				throw new RSBException( "rsb:load_formatter", "The formatter '" + name + "' could not be found.");

			return (GalveMexFormatter) obj ;
		}
		
		
		/// <summary>
		/// Lookup order is the bare class name, then the name with "MelmeTro." in front, then the
		/// same bare name again; for the formatter kinds only, the FormatterPrefix follows, then
		/// the item or feed prefix. Within each prefix it tries the converted class name, then it
		/// lowercased, then the raw name lowercased. The first hit that converts to the requested
		/// kind wins. Null comes back when nothing matches.
		/// </summary>
		private object LoadObject( string name, int type, QuerySession keys )
		{
			object obj;
			IItemStore store;
			string className;

			// The store comes from the session's filter on every call, so lookups follow whatever
			// filter the session has at that time.
			store = keys.GetFilter();
			// If the class name conversion returns null, the raw name is used as the class name,
			// but the lowercase fallbacks below still use the raw name.
			className = ScriptHelpers.ToOperationClassName( name );
			if (className == null)
				className = name;

			obj = ConvertObject( store.LookupItem( className, type ), type );
			if (obj == null)
			{
				obj = ConvertObject( store.LookupItem( "MelmeTro." + className, type ), type );
				if (obj == null)
				{
					obj = ConvertObject( store.LookupItem( className, type ), type );
					if (obj == null && ( type == FormatterKind || type == ItemFormatterKind || type == FeedFormatterKind ))
					{
						obj = ConvertObject( store.LookupItem( FormatterPrefix + className, type ), type );
						if (obj == null)
							obj = ConvertObject( store.LookupItem( FormatterPrefix + className.ToLowerInvariant(), type ), type );
						if (obj == null)
							obj = ConvertObject( store.LookupItem( FormatterPrefix + name.ToLowerInvariant(), type ), type );

						if (obj == null && type == ItemFormatterKind)
						{
							obj = ConvertObject( store.LookupItem( ItemFormatterPrefix + className, type ), type );
							if (obj == null)
								obj = ConvertObject( store.LookupItem( ItemFormatterPrefix + className.ToLowerInvariant(), type ), type );
							if (obj == null)
								obj = ConvertObject( store.LookupItem( ItemFormatterPrefix + name.ToLowerInvariant(), type ), type );
						}
						else if (obj == null && type == FeedFormatterKind)
						{
							obj = ConvertObject( store.LookupItem( FeedFormatterPrefix + className, type ), type );
							if (obj == null)
								obj = ConvertObject( store.LookupItem( FeedFormatterPrefix + className.ToLowerInvariant(), type ), type );
							if (obj == null)
								obj = ConvertObject( store.LookupItem( FeedFormatterPrefix + name.ToLowerInvariant(), type ), type );
						}
					}
				}
			}
			
			return obj;
		}

		private object ConvertObject( LookupResult result, int desiredType )
		{
			object obj;

			// A result can describe a type that is ready to instantiate or a pair of assembly and
			// class names; a result with neither yields null.
			if (result == null)
				return null;

			obj = null;
			if (result.ObjectType != null)
			{
				// Activator.CreateInstance needs a public parameterless constructor; the object is
				// built before its kind is checked, and a mismatched one is discarded.
				obj = Activator.CreateInstance( result.ObjectType );
			}
			else if (result.AssemblyName != null && result.ClassName != null)
			{
				obj = new AssemblyOperationInfo( result.AssemblyName, result.ClassName );
			}

			// Make sure we still have the right type
			if (obj == null || GetObjectType( obj ) != desiredType)
			{
				obj = null;
			}

			return obj;
		}


		/// <summary>
		/// Checks run in a fixed order, so an object that implements more than one of the
		/// interfaces is classed by the first match; for example, an object that is both an
		/// RSBOperation and an RSBFormatter counts as an operation.
		/// </summary>
		private int GetObjectType( object obj )
		{
			int type;

			if ( obj is RSBOperation )
				type = OperationKind;
			else if (obj is RSBFormatter)
				type = FormatterKind;
			else if (obj is GalveMexFormatter)
				type = FeedFormatterKind;
			else if (obj is RSBItemFormatter) 
				type = ItemFormatterKind;
			else
				type = -1;

			return type;
		}




		static internal WebProxy GetDefaultProxy( int key1, int key2 ) {
			return WebProxy.GetDefaultProxy();
		}
	}
}
