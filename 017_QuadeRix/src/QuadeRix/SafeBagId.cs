/*
 * A plain ObjectIdentifierDecoder under its own type name, used as SafeBag.BagId; its Oid decides
 * how SafeBag decodes the bag value.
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
	/// Object identifier of a SafeBag
	/// </summary>
	internal sealed class SafeBagId : ObjectIdentifierDecoder {
		public SafeBagId() : base() {
		}
	}
}
