/*
 * Holds a BER SET (tag 49) whose children must all be Pkcs12Attribute elements, the type
 * CreateChild supplies. WriteTo encodes each child into a private BerCodec and writes the finished
 * SET to output only after every child has passed the type check; any other child type raises
 * ConnectionException 222 before output is touched.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Security.Permissions;
using System.Web;
using System.Net.Sockets;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace QuadeRix {
	/// <summary>
	/// Class for parsing the attribute set of a SafeBag
	/// </summary>
	internal sealed class Pkcs12AttributeSet : ConstructedValue {
		/// <summary>A revocation's designated revoker key and its fingerprint text.</summary>
		internal sealed class AttributeState {
			internal KeyPacketBase Attribute;
			internal TextBuffer2 Values;
		}

		public Pkcs12AttributeSet() : base() {
			tag = 49;				// SET
		}
		public override void WriteTo(BerCodec output) {
			BerCodec berOut = new BerCodec();
			int index = 0;

			while (index < Children.GetCount()) {
				if (!(Children.GetItem(index) is Pkcs12Attribute))
					throw new ConnectionException(222, "Type validation error in PKCS12AttrSet."); 
				((Pkcs12Attribute)Children.GetItem(index)).WriteTo(berOut);
				index++;
			}
			berOut.SetDepth(tag);	// SET structure
			output.WriteEncodedValue(berOut.BuildEncodedValue());
		}
		protected internal override BerElement CreateChild() { return new Pkcs12Attribute(); }
		/// <summary>
		/// Alias of Children: reading and assigning k reads and replaces the same list.
		/// </summary>
		internal ElementList k { get { return Children; } set { Children = value; } }
	}
}
