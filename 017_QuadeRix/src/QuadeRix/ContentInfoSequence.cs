/*
 * Holds a BER SEQUENCE whose children must all be ContentInfoParser elements; CreateChild supplies
 * that type and WriteTo checks it. Each child is encoded into a private BerCodec, and the result
 * reaches output only after every child has passed the check, so a ConnectionException 222 leaves
 * output untouched.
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
	/// Class for parsing AuthenticatedSafe
	/// </summary>
	internal sealed class ContentInfoSequence : ConstructedValue {	// For parsing pfx format file (PKCS#7)
		public ContentInfoSequence() : base() {
			tag = 48;				// SEQUENCE
		}
		public override void WriteTo(BerCodec output) {
			BerCodec berOut = new BerCodec();
			int index = 0;
			while (index < Children.GetCount()) {
				if (!(Children.GetItem(index) is ContentInfoParser))
					throw new ConnectionException(222, "Type validation error in ContentInfos."); 
				((ContentInfoParser)Children.GetItem(index)).WriteTo(berOut);
				index++;
			}
			berOut.SetDepth(tag);	// SEQUENCE structure
			output.WriteEncodedValue(berOut.BuildEncodedValue());
		}
		protected internal override BerElement CreateChild() { return new ContentInfoParser(); }
	}
}
