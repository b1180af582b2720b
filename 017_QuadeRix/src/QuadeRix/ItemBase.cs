/*
 * Exposes named pseudo-items whose attributes are read and written through the ChannelInfo
 * surface. ItemBase treats each attribute as holding at most one string value and routes
 * list-style reads and writes through GetAttr and WriteAttr. Most other operations are rejected
 * with an RSBException naming the item. HttpHeaderItem reads values from, and sets headers on,
 * objects created from a wrapper it builds at construction. AboutItem answers a fixed set of host
 * and application properties from its script context and engine statics, and CopyAttributes on
 * either subclass yields a fresh item whose Pattern narrows what FindChildren returns.
 */
namespace QuadeRix {
	using System;
	using System.Windows.Forms;
	using System.Security.Principal;
	using System.Security.Cryptography.X509Certificates;
	using System.Xml.XPath;
	using System.Web;
	using System.Web.Security;
	using System.IO;

	using MelmeTro;

	internal class ItemBase : ChannelInfo {
		internal ScriptContext Connection;
		internal RSBOperation Operation;
		internal ObjectTable Attributes;
		internal ScriptContext BackupConnection;
		/// <summary>
		/// Appears in every error message the base class throws; each subclass constructor replaces
		/// the default.
		/// </summary>
		public string ItemName = "_dyntemp";

		public ItemBase() {
		}

		public override void CopyFrom( ChannelInfo o, bool bDelete) {
			throw new RSBException("rsb:item", "CopyFrom operation is not supported by " + ItemName);
		}

		/// <summary>
		/// Index 1 is the single valid index because an item holds one value per attribute; index 0
		/// or 2 throws.
		/// </summary>
		public override string ResolveIndexedValue( string attr, bool bDiff, int index) {
			if (index == 1) {
				return GetAttr(attr, bDiff) as string;
			} else {
				throw new RSBException("rsb:item", "Invalid index, there is only a single value for the attribute " + attr + " in item " + ItemName);
			}
		}

		/// <summary>
		/// Returns 0 when GetAttr yields null and 1 otherwise, matching the single-value model.
		/// </summary>
		public override int CountAttributeValues( string attr, bool bDiff) {
			if (GetAttr(attr, bDiff) == null) {
				return 0;
			} else {
				return 1;
			}
		}

		public override string ResolveAttribute( string attr, bool bDiff) {
			throw new RSBException("rsb:item", "getAttr operation is not supported by " + ItemName);
		}

		/// <summary>
		/// Yields a one-element list holding the value, or null rather than an empty list when the
		/// value is missing or GetAttr throws, so callers must check for null.
		/// </summary>
		public override UntypedList FindValues( string attr, bool bDiff) {
			UntypedList ret = new UntypedList();
			string attrv = null;
			try {
				attrv = GetAttr(attr, bDiff);
			} catch ( Exception e) {
			}
			if (attrv != null) {
				ret.Add(attrv);
			} else {
				ret = null;
			}
			return ret;
		}

		public override void ReplaceAttributeValues( string attr, UntypedList attrv) {
			// A null or empty list leaves the attribute untouched; from a list of several values
			// only the first is written, and a failing write is ignored.
			if (attrv == null || attrv.CountItems() <= 0) {
				return ;
			}
			try {
				WriteAttr(attr, (string) attrv.GetAt(0));
			} catch ( Exception e) {
			}
		}

		/// <summary>
		/// Failures from WriteAttr are discarded, so callers get no signal; TrySetAttribute reports
		/// the same failures as false instead.
		/// </summary>
		public override void SetAttributeValue( string attr, string attrv) {
			try {
				WriteAttr(attr, attrv);
			} catch ( Exception e) {
			}
		}

		// rsb:set stores through AddAttribute; on these items it writes as WriteAttr does.
		public override void AddAttribute( string attr, string attrv) {
			WriteAttr(attr, attrv);
		}

		/// <summary>
		/// Base items have no children; subclasses override this to enumerate their attribute
		/// names.
		/// </summary>
		public override UntypedList FindChildren( string attr, bool bDiff) {
			UntypedList ret = new UntypedList();
			return ret;
		}

		public override void SetCustomAttribute( string key, string url) {
		}

		public override void RemoveCustomAttribute( string key, string url) {
		}

		public override bool TrySetAttribute( string attr, string attrv) {
			try {
				WriteAttr(attr, attrv);
				return true;
			} catch ( Exception e) {
				return false;
			}
		}

		public override void UpdateAttribute( string attr, string attrv) {
			throw new RSBException("rsb:item", "setAttr operation is not supported by " + ItemName);
		}

		public override void SetAttribute( string attr, string attrv) {
			throw new RSBException("rsb:item", "AppendAttr operation is not supported by " + ItemName);
		}

		/// <summary>
		/// Returns null for every key, as no custom attributes are stored.
		/// </summary>
		public override string GetCustomAttribute( string attr) {
			object ret = null;
			return ret as string;
		}

		public override void RemoveAttribute( string attr) {
			throw new RSBException("rsb:item", "ClearAttr operation is not supported by " + ItemName);
		}

		public override ObjectTable GetCustomAttributes() {
			ObjectTable attrlist = new ObjectTable();
			return attrlist;
		}
	}

	internal sealed class HttpHeaderItem : ItemBase {
		public const string HttpHeaderName = "_httpheaders";
		private ScriptContext context;
		public string Pattern = "*";
		private MelmeTro.DatabaseOps.ListTemplate.DirectoryScope scope;

		public HttpHeaderItem( ScriptContext _context) {
			scope = new MelmeTro.DatabaseOps.ListTemplate.DirectoryScope();
			context = _context;
			ItemName = "_httpheaders";
			scope.Directory = ContextFactory.CreateWrapper();
		}

		/// <summary>
		/// The copy shares this item's context and takes attrf as its Pattern, which FindChildren
		/// then applies alongside its own argument.
		/// </summary>
		public override ChannelInfo CopyAttributes( string attrf, bool bDiff) {
			HttpHeaderItem item = new HttpHeaderItem(context);
			item.Pattern = attrf;
			return item;
		}

		/// <summary>
		/// Each read creates a new request object from the wrapper and returns its form value for
		/// attr; the result is null when the wrapper is null.
		/// </summary>
		public override string ResolveAttribute( string attr, bool bDiff) {
			if (scope.Directory != null) {
				return scope.Directory.CreateRequest().GetFormValue(attr);
			} else {
				return null;
			}
		}

		/// <summary>
		/// A null filter becomes "*". A name from GetAcceptTypes is kept only when WildcardMatcher2
		/// accepts it against both the argument and Pattern, so both filters always apply.
		/// </summary>
		public override UntypedList FindChildren( string attr, bool bDiff) {
			if (attr == null) {
				attr = "*";
			}
			UntypedList ret = new UntypedList();
			if (scope.Directory != null) {
				string[] h = scope.Directory.CreateRequest().GetAcceptTypes();
				for (int i = 0; i < h.Length; i++) {
					string key = h[i];
					if (WildcardMatcher2.MatchPattern(key, attr) && WildcardMatcher2.MatchPattern(key, Pattern)) {
						ret.Add(key);
					}
				}
			}
			return ret;
		}

		public override void UpdateAttribute( string attr, string attrv) {
			// When the helper check ties attr to "content-type", the value is also recorded on
			// context.Format.ContentType; the header is then set on the response whenever the
			// wrapper exists.
			if (TextHelper2.Matches(TransferEventsBase.EncodeValue(attr, 'ǧ', 508), "content-type", 919, 928)) {
				context.Format.ContentType = attrv;
			}
			if (scope.Directory != null) {
				scope.Directory.CreateResponse().SetHeader(attr, attrv);
			}
		}
	}

	internal sealed class AboutItem : ItemBase {
		public const string AboutName = "_about";
		public string Pattern = "*";
		/// <summary>
		/// Holds the seven names FindChildren enumerates, the same seven that ResolveAttribute
		/// answers.
		/// </summary>
		internal UntypedList AboutProperties;
		private ConnectionHost2.ItemSettings settings;

		public AboutItem( ScriptContext _context) {
			AboutProperties = new UntypedList();
			ItemName = AboutItem.AboutName;
			settings.Context = _context;
			AboutProperties.Add("nodeid");
			AboutProperties.Add("ec2nodeid");
			AboutProperties.Add("ec2instanceid");
			AboutProperties.Add("sno");
			AboutProperties.Add("approot");
			AboutProperties.Add("appbin");
			AboutProperties.Add("env");
		}

		public override ChannelInfo CopyAttributes( string attrf, bool bDiff) {
			AboutItem item = new AboutItem(settings.Context);
			item.Pattern = attrf;
			return item;
		}

		/// <summary>
		/// Names are compared ignoring case. Most branches turn a null source into "", but
		/// ec2instanceid returns whatever GetAmazonInstanceId gives, and an unrecognized name
		/// yields null. For ec2nodeid, a null or empty instance id gives "", otherwise the id is
		/// passed through GetEncryptedHostName.
		/// </summary>
		public override string ResolveAttribute( string attr, bool bDiff) {
			if (TextCodec.EqualsIgnoreCase(attr, "nodeid")) {
				return LicenseManager.GetHostName() == null ? "" : LicenseManager.GetHostName();
			} else if (TextCodec.EqualsIgnoreCase(attr, "sno")) {
				return settings.Context.Format.nodeSalt == null ? "" : settings.Context.Format.nodeSalt;
			} else if (TextCodec.EqualsIgnoreCase(attr, "approot")) {
				return settings.Context.Format.approot == null ? "" : settings.Context.Format.approot;
			} else if (TextCodec.EqualsIgnoreCase(attr, "appbin")) {
				return settings.Context.Format.appbin == null ? "" : settings.Context.Format.appbin;
			} else if (TextCodec.EqualsIgnoreCase(attr, "env")) {
				return RSBEngine.ENV == null ? "" : RSBEngine.ENV;
			} else if (TextCodec.EqualsIgnoreCase(attr, "ec2nodeid")) {
				string instanceId = RSBEngine.GetAmazonInstanceId();
				return RsbUtilities.IsNullOrEmpty(instanceId) ? "" : LicenseManager.GetEncryptedHostName(instanceId);
			} else if (TextCodec.EqualsIgnoreCase(attr, "ec2instanceid")) {
				return RSBEngine.GetAmazonInstanceId();
			}
			return null;
		}

		/// <summary>
		/// Filters AboutProperties by both the argument, with null treated as "*", and Pattern,
		/// keeping the list's order.
		/// </summary>
		public override UntypedList FindChildren( string attr, bool bDiff) {
			if (attr == null) {
				attr = "*";
			}
			UntypedList ret = new UntypedList();
			foreach (string key in AboutProperties) {
				if (WildcardMatcher2.MatchPattern(key, attr) && WildcardMatcher2.MatchPattern(key, Pattern)) {
					ret.Add(key);
				}
			}
			return ret;
		}

		/// <summary>
		/// Writes are accepted and discarded here, where the base class would throw.
		/// </summary>
		public override void UpdateAttribute( string attr, string attrv) {
		}
	}
}
