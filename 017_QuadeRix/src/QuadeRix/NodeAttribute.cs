namespace QuadeRix {
	using System;

	/// <summary>
	/// Represents an xml attribute in the DOM tree structure.</summary>
	internal sealed class NodeAttribute:NodeBase2 {
		/// <summary>
		/// Extra storage used for handling flags for xml namespaces.</summary>
		private PdfDocument.PdfFlags flags = new PdfDocument.PdfFlags();
		private string l;
		private string g;
		/// <summary>
		/// Initializes a new instance of the NodeAttribute class.</summary>
		public NodeAttribute():this( "", "") {
		}
		/// <summary>
		/// Initializes a new instance of the NodeAttribute class specified by a name and value.</summary>
		public NodeAttribute( string name,string value) {
			// l holds the name and g holds the value. Equals and ToString read these fields
			// directly.
			this.l = name;
			this.g = value;
		}
		/// <summary>
		/// Gets the name of the node.</summary> <value>
		/// The name.</value>
		public string GetName() {
			return this.l as string;
		}
		/// <summary>
		/// Gets the value of the node.</summary> <value>
		/// The value.</value>
		public string GetValue() {
			return this.g as string;
		}
		/// <summary>
		/// Gets a value indicating whether the node is a namespace node.</summary> <value>
		/// If true, the node is a namespace node.</value>
		public bool IsFlagSet() {
			return flags.enabled;
		}
		/// <summary>
		/// Sets the node's name.</summary> <param name="name">
		/// The new name.</param>
		public void SetName( string name) {
			this.l = name;
		}
		/// <summary>
		/// Sets the node's value.</summary> <param name="value">
		/// The new value.</param>
		public void SetAttributeValue( string value) {
			this.g = value;
		}
		/// <summary>
		/// Sets a value indicating whether the node is a namespace node.</summary> <value>
		/// If true, the node is a namespace node. </value>
		public void SetFlag( bool value) {
			flags.enabled = value;
		}
		/// <summary>
		/// Determines whether the specified Object is equal to the current instance.</summary>
		public override bool Equals( object other) {
			// A string containing ':' after its first character is compared in combined form using
			// the value field. Any other string is compared case-sensitively with the name only.
			if( other is string) {
				string text = (string)other;
				if( SocketSupport.IndexOfChar<string>( text, ':', 354, 292) > 0) {
					return TextHelper2.Matches<string, string>( QuadeRix.TransferPump.ReplaceText<string, string, string>( this.g, ":", text, 'ä', 'ï'), QuadeRix.TransferPump.ReplaceText<string, string, string>( this.g, ":", this.l, 'ϔ', 'ϟ'), 1012, 963);
				} else {
					return ((string)text).Equals( this.l);
				}
			} else {
				return base.Equals( other);
			}
		}
		/// <summary>
		/// Returns the hashcode for this instance.</summary>
		public override int GetHashCode() {
			int hash = (int)base.GetHashCode();
			return hash;
		}
		/// <summary>
		/// Returns the XML Markup for this attribute.</summary>
		public override string ToString() {
			object builder = new TextBuilder();
			( builder as TextBuilder).Append( "xmlns");
			string markup;

			if( TextHelper2.Matches<string, string>( this.g, "xmlns", 571, 524) == false) {
				( builder as TextBuilder).Append( PathAndCryptoSupport.JoinPaths<string, string>(":", this.g, 601, 638));
			}
			( builder as TextBuilder).Append( QuadeRix.TransferPump.ReplaceText<string, string, string>( "=\"", this.l, "\"", 'ʯ', 'ʤ'));
			markup = ((TextBuilder)builder).ToString();
			return markup;
		}
		/// <summary>
		/// Creates a shallow copy of the attribute.</summary>
		public override object Clone() {
			return this.MemberwiseClone();
		}
		/// <summary>
		/// Determines whether the specifed string matches this instance's name.</summary>
		public bool IsSameName( string name) {
			// Unlike Equals, this comparison ignores case.
			return DataCodec.EqualsIgnoreCase( this.l, name);
		}
	}

}
