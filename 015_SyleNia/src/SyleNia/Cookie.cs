/*
 * Represents one cookie and reads it from a header-style string of name=value pairs. The first
 * pair gives the name and value, and later pairs are looked up by name for expires, domain, path
 * and the secure flag. Name, expiry and secure flag live in a separate attributes object, while
 * value, domain and path are plain fields. The last constructor argument is kept in the base
 * IsEmpty property and read back through IsHttpOnly. Equality depends on name, domain and path,
 * the hash on the name alone, and Clone gives the copy its own attributes object.
 */
#pragma warning disable 1591

namespace SyleNia {
	using System;
	using System.Collections;
	using System.Windows.Forms;
	using System.Net;
	using System.Net.Sockets;
	using System.Security.Principal;
	using System.Security.Cryptography;
	using System.ServiceProcess;

	internal sealed class Cookie : RequestState
	{
		private string domain;
		private string path;
		private string value;
		public static Cookie Parse(string c)
		{
			ArrayList list = NameValuePair.ParseList( c );
			ObjectList items = (object)list as ObjectList;
			// An input with no pairs yields null rather than a cookie.
			if ( items.GetCount() > 0 ) {
				NameValuePair first = (NameValuePair)items.GetItem( 0 );
				string name = first.GetName();
				string text = first.GetValue();
				string expires = NameValuePair.GetValueByName( items, "expires" );
				string domain = NameValuePair.GetValueByName( items, "domain" );
				string path = NameValuePair.GetValueByName( items, "path" );
				// Secure counts as set when the name is present at all, whatever value it carries.
				bool secure = NameValuePair.ContainsName( items, "secure" );
				// Parsed cookies always pass false as the last argument, so IsHttpOnly is false
				// for them.
				return new Cookie( name, (object)text as string, expires, domain, path, secure, false );
			}
			return null;
		}
		public Cookie() : this( "", "" ) { }
        public Cookie( string s, string val, string expires, string domain, string path, bool secure, bool raw) {
        	this.attributes.Text = s;
			this.value = val;
			this.attributes.Label = expires;
			this.domain = domain;
			this.path = path;
			this.attributes.IsEnabled = secure;
			base.IsEmpty = raw;
        }
		/// <summary>
		/// Field initializers run before any constructor body, so this object already exists when
		/// the constructor assigns Text, Label and IsEnabled.
		/// </summary>
		private Dg.Rc2StateBag attributes = new Dg.Rc2StateBag();
		/// <summary>
		/// Empty expires, domain and path, not secure, and true for the last argument; the
		/// parameterless constructor chains here with an empty name and value.
		/// </summary>
		public Cookie( string s, string val ) : this( s, val, "", "", "", false, true ) { }
		public string GetName()
		{
			return (string)this.attributes.Text;
		}
		public string GetValue()
		{
			return this.value;
		}
		public string GetExpires()
		{
			return this.attributes.Label;
		}
		/// <summary>
		/// Returns the domain given to the constructor.
		/// </summary>
		public string GetMajorVersion()
		{
			return this.domain;
		}
		/// <summary>
		/// Returns the path given to the constructor.
		/// </summary>
		public string GetQuoteText()
		{
			return this.path;
		}
		public bool IsSecure()
		{
			return this.attributes.IsEnabled;
		}
		public void SetName( string s )
		{
			this.attributes.Text = s as string;
		}
		public void SetValue( string value_ )
		{
			this.value = value_;
		}
		public bool IsHttpOnly()
		{
			return base.IsEmpty;
		}

		public override bool Equals( object obj )
		{
			// For a string the result comes from EntryMetadata.j on the name and that string; for
			// another Cookie, name, domain and path must all pass OidMatcher.E, so value, expiry
			// and the secure flag have no effect.
			if ( obj is string ) {
				return EntryMetadata.j<object, object>( this.attributes.Text, obj, 68, 81 );
			} else {
				if ( obj is Cookie ) {
					Cookie cookie = (Cookie)obj;

					return OidMatcher.E<string, string>( this.attributes.Text, cookie.attributes.Text, 167, 198 ) && OidMatcher.E<string, string>( this.domain, cookie.domain, 164, 197 ) && OidMatcher.E<string, string>( this.path, cookie.path, 684, 717 );
				} else {
					return base.Equals( obj );
				}
			}
		}
		public override int GetHashCode()
		{
			// Only the name feeds the hash, and a null name hashes to 0.
			return this.attributes.Text == null ? 0 : this.attributes.Text.GetHashCode();
		}
		public override string ToString()
		{
			return (object)WideKeyCipher.ConcatThree<string, string, string>( this.attributes.Text, "=", this.value, 58, 'u' ) as string;
		}
		/// <summary>
		/// The copy gets its own attributes object, so a name changed through one is not seen
		/// through the other.
		/// </summary>
		public override object Clone()
		{
			Cookie copy = (Cookie)this.MemberwiseClone();
			copy.attributes = new Dg.Rc2StateBag();
			// Only Label, Text and IsEnabled are carried into the new attributes object.
			copy.attributes.Label = this.attributes.Label;
			copy.attributes.Text = this.attributes.Text;
			copy.attributes.IsEnabled = this.attributes.IsEnabled;
			return copy;
		}
		static Cookie() {
			AsnResolverElement.RegisterResolver();
		}
		internal static void ConfigureService<T0>(T0 service, bool canStop, short keyA, int keyB) where T0:System.ServiceProcess.ServiceBase {
			service.CanStop = canStop;
        }
        internal static int ControlSocket<T0>(T0 socket, int ioControlCode, byte[] optionIn, byte[] optionOut, short keyA, char keyB) where T0:System.Net.Sockets.Socket {
            // IOControl returns the number of bytes written to optionOut.
            int u = socket.IOControl(ioControlCode, optionIn, optionOut);
            return u;
        }
    }
}
