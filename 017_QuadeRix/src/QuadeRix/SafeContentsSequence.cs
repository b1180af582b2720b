/*
 * Holds a BER SEQUENCE whose children must all be SafeBag elements; CreateChild returns a new
 * SafeBag, and WriteTo rejects any other child type with ConnectionException 222. Children are
 * encoded into a private BerCodec, so output receives the complete SEQUENCE only after every child
 * has been checked and written.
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
	/// Class for parsing SafeBags
	/// </summary>
	internal sealed class SafeContentsSequence : ConstructedValue {	// For parsing pfx format file (PKCS#12)
		public SafeContentsSequence() : base() {
			tag = 48;				// SEQUENCE
		}
		public override void WriteTo(BerCodec output) {
			BerCodec berOut = new BerCodec();
			int index = 0;

			while (index < Children.GetCount()) {
				if (!(Children.GetItem(index) is SafeBag))
					throw new ConnectionException(222, "Type validation error in SafeContents."); 
				((SafeBag)Children.GetItem(index)).WriteTo(berOut);
				index++;
			}
			berOut.SetDepth(tag);	// SEQUENCE structure
			output.WriteEncodedValue(berOut.BuildEncodedValue());
		}
		protected internal override BerElement CreateChild() { return new SafeBag(); }
	}
}
