/*
 * Adds nothing to MacData: each attribute is encoded and decoded as its SEQUENCE of an object
 * identifier and an AttributeSetCodec.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Security.Permissions;
using System.Web;
using System.Net.Sockets;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace QuadeRix {
	internal sealed class Pkcs12Attribute : MacData {
		public Pkcs12Attribute() : base() {
		}
	}
}
