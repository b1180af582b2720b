/*
 * Static helpers for a feed-scripting runtime. They turn names and URLs into internal forms and
 * pick a content store for a URL by its scheme or extension. They resolve "~" and relative paths
 * against the request context or session root, build and check PKCS#7 signatures and script HMACs,
 * and fill response metadata such as the content type and feed listings. Many methods stand alone,
 * but CreateResource builds on FindResource and ResolvePath, FindResource builds on NormalizeUrl,
 * and VerifySignature reads the attribute layout that CreateSignature writes. Shared state is
 * limited to static fields: the name-mode constants, the DebugEnabled switch for WriteDebugLog and
 * two precompiled user-agent regexes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

using MelmeTro;

namespace shared30l {
  /// <summary>
  /// A holder for static methods only; no instance state is kept, and every method reads or writes
  /// just its arguments, the request context, the session and the static fields at the end of the
  /// class.
  /// </summary>
  internal sealed class WebUtils {
    public static bool IsEmpty (string text) {
      bool empty=text == null || text.Length <= 0;

      return empty;
    }
    /// <summary>
    /// Splits a camel-case name at its first capital and rebuilds it through BuildName in ModeOps
    /// form, for example "getItems" becomes "GetOps.Items".
    /// </summary>
    public static string ToOperationName (string text) {
      string name=BuildName (text, ModeOps);

      return name;
    }
    /// <summary>
    /// Same split as ToOperationName but in ModePrefixed form, giving a lower-case "prefix:rest"
    /// pair, for example "getItems" becomes "get:items".
    /// </summary>
    public static string ToPropertyName (string text) {
      string name=BuildName (text, ModePrefixed);

      return name;
    }
    /// <summary>
    /// Shared worker for the two name builders; mode must be ModeOps or ModePrefixed, and any other
    /// value returns null after the checks.
    /// </summary>
    internal static string BuildName (string text, int mode) {
      if (text == null || text.Length == 0) {
        return null;
      }

      // The dot and leading-character test below rejects dotted names and names whose first
      // character is 'A' or lower in code order, so only names with a lower first character get
      // through.
      int dot=text.IndexOf ('.');
      char[] chars=text.ToCharArray ();

      if (!(dot == -1 && (chars[0] > 'A' || chars[0] > 'Z'))) {
        return null;
      }

      int split=-1;

      // Finds the first upper-case ASCII letter; everything before it is the prefix and everything
      // from it on is the rest.
      for (int i=0; i < chars.Length; i++) {
        char c=chars[i];

        if (c >= 'A' && c <= 'Z') {
          split=i;

          break;
        }
      }

      // A name with no capital, or one that starts with a capital (split 0), has no prefix to
      // split off and yields null.
      if (split == -1 || split == 0) {
        return null;
      }

      // Upper-cases only the first character, by subtracting the ASCII distance of 32, in the
      // copied array; the rest is taken from the untouched original text, so only the prefix part
      // carries this change.
      chars[0]=(char) (chars[0]-32);

      if (mode == ModeOps) {
        // Trace for "getItems": split is 3, the prefix "get" becomes "Get", and the result is
        // "Get"+"Ops."+"Items".
        return new string (chars, 0, split)+"Ops."+text.Substring (split);
      }

      if (mode == ModePrefixed) {
        // Both halves are lower-cased, so the capital added at index 0 is lost again here;
        // "getItems" gives "get:items".
        return new string (chars, 0, split).ToLower ()+":"+text.Substring (split).ToLower ();
      }

      return null;
    }
    /// <summary>
    /// Adds the word in lower case, after a single space, to the entry's category text; a null
    /// category starts as empty, so the first word yields " word".
    /// </summary>
    internal static void AppendWord (string word, FeedEntry entry) {
      if (word == null || entry == null) {
        return;
      }

      if (entry.Category == null) {
        entry.Category="";
      }

      entry.Category=entry.Category+" "+word.ToLower ();
    }
    /// <summary>
    /// A plain substring test on the category, so "port" matches " sports"; because AppendWord
    /// stores words lower-cased, a mixed-case word passed here can miss a word added there.
    /// </summary>
    internal static bool ContainsText (string word, FeedEntry entry) {
      if (word == null || entry == null) {
        return false;
      }

      string category=entry.Category;

      return !(category == null || category.IndexOf (word) == -1);
    }
    /// <summary>
    /// Puts the escape character before every special character and before every escape character
    /// itself, so escapes already in the text stay literal. Example with specials {','} and escape
    /// '\\': "a,b\\" becomes "a\\,b\\\\".
    /// </summary>
    internal static string ReplaceChars (string text, char[] specials, char escape) {
      string result="";

      for (int i=0; i < text.Length; i++) {
        char c=text[i];

        // The escape character is checked first, so it is doubled even when it is also listed
        // among the specials.
        if (c == escape) {
          result=result+escape;
        } else {
          for (int j=0; j < specials.Length; j++) {
            if (c == specials[j]) {
              result=result+escape;

              break;
            }
          }
        }

        result=result+c;
      }

      return result;
    }
    /// <summary>
    /// Encodes text for XML or HTML output; null in gives null out.
    /// </summary>
    internal static string HtmlEncode (string text) {
      if (text == null) {
        return null;
      }

      StringBuilder buffer=new StringBuilder (text.Length);

      for (int i=0; i < text.Length; i++) {
        char c=text[i];

        // Any character above 127 becomes a decimal character reference, for example 'é' (233)
        // becomes "&#233;", so the output holds only ASCII.
        if (c > 127) {
          buffer.Append ("&#"+(int) c+";");
        } else if (!(c >= ' ' || c != '\t' && c != '\n' && c != '\r')) {
          buffer.Append (c);
        } else {
          // Only the five markup characters are replaced by named entities; every other ASCII
          // character, including other control characters, is copied unchanged.
          switch (c) {
            case '<':
              buffer.Append ("&lt;");
              break;

            case '>':
              buffer.Append ("&gt;");
              break;

            case '\'':
              buffer.Append ("&apos;");
              break;

            case '"':
              buffer.Append ("&quot;");
              break;

            case '&':
              buffer.Append ("&amp;");
              break;

            default:
              buffer.Append (c);
              break;
          }
        }
      }

      return buffer.ToString ();
    }
    /// <summary>
    /// Reads a manifest resource as text. A name of the form "AssemblyName::ResourceName" loads
    /// that assembly; a bare name, or one starting with "::" (index 0), is looked up in the
    /// executing assembly.
    /// </summary>
    public static string ReadResource (string resource) {
      string text="";
      int index=resource.IndexOf ("::");
      string name="";
      Assembly assembly=null;

      if (index > 0) {
        assembly=Assembly.Load (new AssemblyName (resource.Substring (0, index)));
        name=resource.Substring (index+2);
      } else {
        assembly=Assembly.GetExecutingAssembly ();
        name=resource;
      }

      // Reads the stream in blocks of up to 2048 bytes and appends each block as ByteConverter.G
      // converts it, so each block is converted on its own before joining.
      using (BinaryReader reader=new BinaryReader (assembly.GetManifestResourceStream (name))) {
        byte[] buffer=new byte[2048];
        int count;

        while ((count=reader.Read (buffer, 0, buffer.Length)) > 0) {
          text=text+ByteConverter.G (buffer, 0, count);
        }
      }

      return text;
    }
    /// <summary>
    /// Splits a URL into its parts and stores each query pair on item. When parts is given, slot 0
    /// gets the URL before the query or fragment and slot 1 gets the fragment; each slot is written
    /// only if the array is long enough.
    /// </summary>
    public static void ParseQuery (string url, ItemAttributes item, string[] parts) {
      if (parts != null && parts.Length > 0) {
        parts[0]=url;
      }

      int queryIndex=url.IndexOf ('?');
      int fragmentIndex=url.IndexOf ('#');

      // A fragment is recognised only when '#' comes before '?' with at least one character
      // between them. For "page#sec?a=1", '#' is at 4 and '?' at 8, so the fragment is "sec"; in
      // every other case fragmentIndex is reset to -1.
      if (fragmentIndex != -1 && fragmentIndex+1 < queryIndex) {
        string fragment=url.Substring (fragmentIndex+1, queryIndex-(fragmentIndex+1));

        if (parts != null && parts.Length > 1) {
          parts[1]=fragment;
        }
      } else {
        fragmentIndex=-1;
      }

      // Without a '?' there is nothing to store, and parts[0] keeps the full URL set above.
      if (queryIndex == -1) {
        return;
      }

      if (parts != null && parts.Length > 0) {
        // When a fragment was taken into parts[1], the base stops at '#'; otherwise it stops at
        // '?'. For "page#sec?a=1" with two slots, parts[0] is "page".
        if (fragmentIndex != -1 && parts.Length > 1) {
          parts[0]=url.Substring (0, fragmentIndex);
        } else {
          parts[0]=url.Substring (0, queryIndex);
        }
      }

      string query=url.Substring (queryIndex+1);
      string[] pairs=query.Split (new char[] { '&' });

      foreach (string pair in pairs) {
        // Splits each pair at the first '=' only, so "x=a=b" gives the name "x" and the value
        // "a=b"; a pair with no '=' keeps the value "".
        string[] tokens=pair.Split (new char[] { '=' }, 2);
        string name=ByteConverter.r (3, tokens[0]);
        string value="";

        // Pairs whose name converts to "" (such as an empty segment from "a=1&&b=2") are skipped.
        if (!name.Equals ("")) {
          if (tokens.Length > 1) {
            value=ByteConverter.h (3, tokens[1]);
          }

          try {
            // Stores each value under the name with "#" appended, and ignores any exception from
            // SetAttr, so one pair that is refused does not stop the rest.
            item.SetAttr (name+"#", value);
          } catch (Exception) {
          }
        }
      }
    }
    /// <summary>
    /// Builds a "yyyy-MM-ddTHH:mm:ssZ" style string from DateTime.Now, with zero-padded fields.
    /// </summary>
    internal static string UtcTimestamp () {
      string text="";
      DateTime now=DateTime.Now;

      text=text+String.Format ("{0:D4}", now.Year)+"-";
      text=text+String.Format ("{0:D2}", now.Month)+"-";
      text=text+String.Format ("{0:D2}", now.Day)+"T";
      text=text+String.Format ("{0:D2}", now.Hour)+":";
      text=text+String.Format ("{0:D2}", now.Minute)+":";
      text=text+String.Format ("{0:D2}", now.Second)+"Z";

      return text;
    }
    /// <summary>
    /// Formats like UtcTimestamp, but the clock value comes from time: the long returned by ll.r is
    /// used as DateTime ticks.
    /// </summary>
    internal static string FormatTimestamp (long time) {
      string text="";
      long ticks=ll.r (time);
      DateTime date=new DateTime (ticks);

      text=text+String.Format ("{0:D4}", date.Year)+"-";
      text=text+String.Format ("{0:D2}", date.Month)+"-";
      text=text+String.Format ("{0:D2}", date.Day)+"T";
      text=text+String.Format ("{0:D2}", date.Hour)+":";
      text=text+String.Format ("{0:D2}", date.Minute)+":";
      text=text+String.Format ("{0:D2}", date.Second)+"Z";

      return text;
    }
    /// <summary>
    /// Rebuilds a query string from item: names are sorted so the same attributes always give the
    /// same string, only the first value of each name is used, and names and values go through
    /// ByteConverter.y with mode 3, the mode number ParseQuery uses with its r and h calls.
    /// </summary>
    internal static string BuildQueryString (ItemAttributes item) {
      StringBuilder buffer=new StringBuilder ();
      StringList names=item.ListAttrNames (null, false);

      names.Sort ();

      for (int i=0; i < names.nU (); i++) {
        string name=(string) names.y (i);
        string value=item.GetFirstValue (name, false);

        if (i != 0) {
          buffer.Append ('&');
        }

        buffer.Append (ByteConverter.y (3, name));
        buffer.Append ('=');
        buffer.Append (ByteConverter.y (3, value));
      }

      return buffer.ToString ();
    }
    /// <summary>
    /// Same as CreateResource without a session.
    /// </summary>
    public static IContentStore OpenUrl (string basePath, string url) {
      IContentStore store=CreateResource (null, basePath, url);

      return store;
    }
    /// <summary>
    /// Chooses the content-store type for a URL. The lower-cased URL, cut before the query or
    /// fragment, is tested against schemes and extensions in order, and the first match wins; the
    /// original URL, not the lower-cased copy, goes to most stores.
    /// </summary>
    public static IContentStore CreateResource (QuerySession session, string basePath, string url) {
      IContentStore store=null;

      if (url == null || url.Length <= 0) {
        throw new RSBException ("rsb:url_check", "The URL was null or empty.");
      }

      int queryIndex=url.IndexOf ("?");
      int fragmentIndex=url.IndexOf ("#");
      // The cut point is '#' only when it comes before '?'; otherwise it is '?', or -1 (no cut)
      // when there is no '?'.
      int end=(fragmentIndex != -1 && fragmentIndex < queryIndex) ? fragmentIndex : queryIndex;
      string address=url.ToLower ();

      if (end != -1) {
        address=address.Substring (0, end);
      }

      // Testing "http" first also catches "https", so the second test never decides anything on
      // its own.
      if (address.StartsWith ("http") || address.StartsWith ("https")) {
        store=new RemoteFeedHandler (url);
      } else if (address.StartsWith (RssRequestProcessor.LocalCacheScheme)) {
        store=new SavedFeedSource (url);
      } else if (address.StartsWith ("cache")) {
        string path=ResolvePath (session, basePath, address.Substring ("file://".Length));

        store=new FileCallHandler ("file://"+path);
      } else if (address.StartsWith ("resource")) {
        // A resource address must end in .rsb or .rsd; any other resource address is refused with
        // an exception instead of falling through to the later branches.
        if (address.EndsWith (".rsb") || address.EndsWith (".rsd")) {
          store=new Wd (url);
        } else {
          throw new RSBException ("rsb:call", "Only .rsb resources can be executed using a resource:// call.");
        }
      } else if (address.EndsWith (".rsb") || address.EndsWith (".rst") || address.EndsWith (".rsd") || address.EndsWith (".torratia")) {
        // Local script files: FindResource returns the path that exists (Name, query kept) and the
        // normalized path (Value), and template is ".rst" joined to Value by ResolvePath.
        string fullPath=ResolvePath (session, basePath, url);
        NameValuePair resource=FindResource (session, fullPath);
        FileServiceRouter files=new FileServiceRouter (session);
        string template=ResolvePath (session, resource.Value, ".rst");
        string fileName="";

        try {
          fileName=files.GetFileName (fullPath);

          // When the requested address ends in .rst, the file found is not itself .rst and the
          // template exists, the real file name is saved as the master item's content and the
          // store switches to the template.
          if (!fileName.EndsWith (".rst") && files.Contains (template, null) && address.EndsWith (".rst")) {
            ItemAttributes master=session.EnsureItem (ConfigKeys.MasterSuffix);

            session.settings.cdv.Add (ConfigKeys.MasterSuffix);
            master.SetValue (ConfigKeys.Content, resource.Name);
            resource.Name=template;
          }

          // A store from FindResource is made only when that file exists; IOException from any
          // check leaves store null, so the plain-path store below is used instead.
          if (files.Contains (resource.Name, "")) {
            store=new Wd (resource.Name, resource.Value);
          }
        } catch (IOException) {
        }

        if (store == null) {
          store=new Wd (fullPath);
        }
      } else {
        // Any address matching no scheme or extension falls back to a CachedFeedRunner.
        store=new CachedFeedRunner (url);
      }

      return store;
    }
    /// <summary>
    /// Two-step normalization through HttpFileService.NormalizePath and then
    /// ItemAttributes.ResolveFullPath; the first assignment is replaced at once.
    /// </summary>
    public static string NormalizeUrl (string url) {
      string result=url;

      result=HttpFileService.NormalizePath (url, 569, 538);
      result=ItemAttributes.ResolveFullPath (result, 412, 504);

      return result;
    }
    /// <summary>
    /// Finds where a script path really lives. Name is the path plus its query, and Value is the
    /// normalized path. If the file is missing, the first folder under the session root is searched
    /// for entries whose titles start with "@@", and each one is tried as another base.
    /// </summary>
    public static NameValuePair FindResource (QuerySession session, string path) {
      string original=path;
      string query="";
      int index=path.IndexOf ("?");

      if (index != -1) {
        path=original.Substring (0, index);
        query=original.Substring (index);
      }

      // Converts backslashes so the later root-length and folder-length cuts line up with
      // forward-slash paths.
      path=path.Replace ("\\", "/");

      string root=session.settings.O.Replace ("\\", "/");
      FileServiceRouter files=new FileServiceRouter (session);
      NameValuePair result=new NameValuePair ();

      result.Name=path+query;
      result.Value=NormalizeUrl (path);

      try {
        if (!files.Contains (path, "")) {
          // Assumes the path starts with the root. With a root that ends in a separator and path
          // root+"api/x.rsb", relative is "api/x.rsb", slash is 3 and folder is the root joined
          // with "api"; a leading slash gives index 0 and skips the search.
          string relative=path.Substring (root.Length);
          int slash=relative.IndexOf ("/");

          if (slash > 0) {
            string folder=ResolvePath (session, session.settings.O, relative.Substring (0, slash));
            FeedItemRecord[] entries=files.Find (folder, "*", "file");

            for (int i=0; i < entries.Length; i++) {
              if (!entries[i].Title.StartsWith ("@@")) {
                continue;
              }

              string linked=ResolvePath (session, session.settings.O, entries[i].Title);
              // Joins the part of the path after the folder and its separator ("x.rsb" in the
              // example) to each "@@" target, and takes the first candidate that exists.
              string candidate=ResolvePath (session, linked, path.Substring (folder.Length+1));

              if (files.Contains (candidate, "")) {
                result.Name=candidate+query;

                break;
              }
            }
          }
        }
      } catch (IOException) {
      }

      return result;
    }
    public static string GetSiteUrl () {
      string url="";

      if (RequestContextFactory.CreateRequestContext () != null) {
        try {
          IAttributeSet channel=RequestContextFactory.CreateRequestContext ().GetChannel ();
          UriInfo info=new UriInfo (channel.GetDefault ());
          string port=info.IsAbsolute () ? "" : ":"+info.Port ();

          url=info.Scheme ()+"://"+info.Host ()+port+info.PathAndQuery ();
        } catch (Exception) {
        }
      }

      return url;
    }
    /// <summary>
    /// Like GetSiteUrl but ends with the channel name instead of the path and query; GetChannel is
    /// called outside the try here, so its exceptions reach the caller.
    /// </summary>
    public static string GetBaseUrl () {
      string url="";

      if (RequestContextFactory.CreateRequestContext () != null) {
        IAttributeSet channel=RequestContextFactory.CreateRequestContext ().GetChannel ();

        try {
          UriInfo info=new UriInfo (channel.GetDefault ());
          string port=info.IsAbsolute () ? "" : ":"+info.Port ();

          url=info.Scheme ()+"://"+info.Host ()+port+channel.GetName ();
        } catch (Exception) {
        }
      }

      return url;
    }
    /// <summary>
    /// Returns the description from the file service, or null when Describe throws.
    /// </summary>
    public static string SafeLookup (string path) {
      IFileManager files=new FileServiceRouter (null);

      try {
        return files.Describe (path);
      } catch (Exception) {
        return null;
      }
    }
    /// <summary>
    /// Two nulls count as equal and one null does not; otherwise the lengths must match and the
    /// loop stops at the first differing byte.
    /// </summary>
    public static bool BytesEqual (byte[] first, byte[] second) {
      if (first == null && second == null) {
        return true;
      }

      if (first == null || second == null) {
        return false;
      }

      if (first.Length != second.Length) {
        return false;
      }

      for (int i=0; i < first.Length; i++) {
        if (first[i] != second[i]) {
          return false;
        }
      }

      return true;
    }
    /// <summary>
    /// Checks a detached PKCS#7 signature over message against certificate, and throws RSBException
    /// at the first failed check. It returns the bytes of the signed UserId attribute, or null when
    /// there are no signed attributes or no such attribute before the digest attribute.
    /// </summary>
    public static byte[] VerifySignature (byte[] signature, Certificate certificate, byte[] message) {
      byte[] parameters=null;
      ContentChoice contentInfo=new ContentChoice ();

      contentInfo.DecodeBytes (signature);

      byte[] certificateData=certificate.GetEncodedInfo ();

      // The outer structure must carry SignedData, with exactly one signer and exactly one digest
      // algorithm, and the signer must name that same digest algorithm and the RSA encryption OID.
      if (!(contentInfo.OptionalContent.m is SignedDataContent)) {
        throw new RSBException ("rsb:verify", "Signature is not a correct PKCS7 signature.");
      }

      SignedDataContent signedData=(SignedDataContent) contentInfo.OptionalContent.m;

      if (signedData.SignerInfos.YO () != 1) {
        throw new RSBException ("rsb:verify", "Message was signed by multiple signers, or none.");
      }

      if (signedData.DigestAlgorithms.K.nU () != 1) {
        throw new RSBException ("rsb:verify", "Signed message contained multiple message digests, or else none.");
      }

      ManifestResource digestAlgorithm=(ManifestResource) signedData.DigestAlgorithms.K.N (0);
      SignerInfo signer=signedData.SignerInfos.r (0);

      if (!signer.DigestAlgorithm.m.Oid.Equals (digestAlgorithm.m.Oid)) {
        throw new RSBException ("rsb:verify", "Mismatch in message digest algorithm information.");
      }

      if (!signer.SignatureAlgorithm.m.Oid.Equals (ObjectIdentifiers.RsaEncryption)) {
        throw new RSBException ("rsb:verify", "Message digest was encrypted with unknown algorithm.");
      }

      // The signer's identifier bytes are compared with the certificate's brj bytes below, and
      // they are also turned into upper-case hex for the mismatch message.
      byte[] serialNumber=signer.Sid.Timestamp.K;
      string serialText=new BigNumber (1, serialNumber).rj (16).ToUpper ();
      byte[] encryptedDigest=((Asn1OctetString) signer.CertificateProperty).Bytes;

      if (certificateData == null || certificateData.Length == 0) {
        throw new RSBException ("rsb:verify", "A certificate must be provided to verify a signature.");
      }

      SignedAttributes certificateInfo=new SignedAttributes ();

      certificateInfo.DecodeBytes (certificateData);

      // The certificate must be the one the signer names; this byte comparison runs before any
      // decryption.
      if (!BytesEqual (certificateInfo.Tbs.brj.K, serialNumber)) {
        throw new RSBException ("rsb:verify", "The certificate specified does not match the signature. The expected certificate's serial number is: "+serialText+".");
      }

      ValidityPeriod publicKey=(ValidityPeriod) certificateInfo.Tbs.K.bri;
      // Recovers the DigestInfo block by decrypting the signer's encrypted digest with the two
      // numbers held in the certificate's key field.
      byte[] decrypted=RsaCipher.Decrypt (encryptedDigest, publicKey.NotBefore.K, publicKey.NotAfter.K);
      byte[] messageDigest=ByteConverter.l (message);
      byte[] expectedDigest=null;

      // Without signed attributes the decrypted digest must equal the value ByteConverter.l
      // derives from message; with them it must equal the hash of the attributes.
      if (!signer.SignedAttributesField.Enabled) {
        expectedDigest=messageDigest;
      } else {
        byte[] encoded=signer.SignedAttributesField.GetEncoded ();

        // Puts 49 (0x31, the SET OF tag) in place of the implicit context tag, because signed
        // attributes are hashed in their SET OF form, as CreateSignature also does.
        encoded[0]=49;
        expectedDigest=ComputeHash (encoded);

        bool found=false;

        // The loop stops at the message digest attribute, so a UserId attribute placed after it is
        // never read; CreateSignature places UserId before it.
        for (int i=0; i < signer.SignedAttributesField.AttributeValues.nU (); i++) {
          PfxAttribute attribute=(PfxAttribute) signer.SignedAttributesField.AttributeValues.N (i);
          string oid=((Asn1ObjectIdentifier) attribute.Header).Oid;

          if (oid.Equals (ObjectIdentifiers.MessageDigestOid)) {
            AttributeValueSet values=attribute.Payload;

            if (values.AttributeValues.nU () != 1) {
              throw new RSBException ("rsb:verify", "Could not find Message Digest in authenticatedAttributes.");
            }

            Asn1Object value=(Asn1Object) values.AttributeValues.N (0);
            Asn1OctetString octets=new Asn1OctetString ();

            octets.DecodeBytes (value.GetEncoded ());

            // The digest stored in the signed attributes must equal the message-derived value,
            // which ties the signed attributes to this message.
            if (!BytesEqual (octets.Bytes, messageDigest)) {
              throw new RSBException ("rsb:verify", "Message digest mismatch in signature.");
            }

            found=true;

            break;
          }

          if (oid.Equals (ObjectIdentifiers.UserId)) {
            AttributeValueSet values=attribute.Payload;

            if (values.AttributeValues.nU () != 1) {
              throw new RSBException ("rsb:verify", "Could not find authentication parameters in authenticatedAttributes.");
            }

            Asn1Object value=(Asn1Object) values.AttributeValues.N (0);
            Asn1OctetString octets=new Asn1OctetString ();

            octets.DecodeBytes (value.GetEncoded ());
            parameters=octets.Bytes;
          }
        }

        if (!found) {
          throw new RSBException ("rsb:verify", "Unable to find message digest in signature.");
        }
      }

      // Decodes the decrypted block as a DigestInfo and compares its digest with the expected
      // value; a mismatch means the signature does not fit this data and key.
      EncodedSettingsSequence digestInfo=new EncodedSettingsSequence ();

      digestInfo.DecodeBytes (decrypted);

      byte[] actualDigest=digestInfo.KeyInfo.Bytes;

      if (!BytesEqual (expectedDigest, actualDigest)) {
        throw new RSBException ("rsb:verify", "Signature is not valid!");
      }

      return parameters;
    }
    /// <summary>
    /// Always throws, for signature types that cannot be created.
    /// </summary>
    public static byte[] ThrowSignatureUnsupported (byte[] data) {
      throw new RSBException ("rsb:signatureGeneration", "Unable to compute hash. The type of signature requested cannot be created by this version of MelmeTro.");
    }
    /// <summary>
    /// Checks an HMAC-SHA1 of the script against signature, using a 16-byte key buffer that
    /// shared30l.M.h is given before use. A mismatch and any failure from the HMAC itself both come
    /// out as one RSBException.
    /// </summary>
    public static void VerifyScriptSignature (byte[] signature, byte[] script) {
      byte[] key=new byte[16];

      shared30l.M.h (key);

      try {
        HmacSha1Func hmac=new HmacSha1Func (key);

        hmac.Initialize ();

        byte[] hash=hmac.ComputeHash (script);

        if (!BytesEqual (hash, signature)) {
          throw new Exception ("The script has been tampered with.");
        }
      } catch (Exception e) {
        throw new RSBException ("rsb:signatureVerifcation", "MelmeTro cannot execute this script. The signature in the script could not be verified."+ServiceException.DescribeException (e));
      }
    }
    /// <summary>
    /// Builds a detached PKCS#7 SignedData for a precomputed digest, in the form VerifySignature
    /// accepts. With non-empty parameters it adds signed attributes and signs their hash; otherwise
    /// it signs the digest directly.
    /// </summary>
    public static byte[] CreateSignature (byte[] digest, Certificate certificate, byte[] parameters) {
      byte[] result;

      try {
        SignedAttributes certificateInfo=new SignedAttributes ();

        try {
          certificateInfo.DecodeBytes (certificate.GetEncodedInfo ());
        } catch (Exception) {
          throw new RSBException ("rsb:sign", "Unable to parse certificate.");
        }

        ManifestResource digestAlgorithm=new ManifestResource ();

        digestAlgorithm.m.Oid=ObjectIdentifiers.Sha1Digest;

        byte[] signedDigest=digest;
        SignerInfo signer=new SignerInfo ();

        // Adds three attributes in this order: one carrying the data-type OID, the UserId holding
        // parameters, and the message digest. VerifySignature stops at the digest attribute, so
        // UserId must stay before it for parameters to be returned.
        if (parameters != null && parameters.Length != 0) {
          signer.SignedAttributesField.SetEnabled (true);

          PfxAttribute contentType=new PfxAttribute ();

          ((Asn1ObjectIdentifier) contentType.Header).Oid=ObjectIdentifiers.MessageDigestAttribute;

          Asn1ObjectIdentifier dataType=new Asn1ObjectIdentifier ();

          dataType.Oid=ObjectIdentifiers.PkcsData;
          contentType.Payload.AddValue (dataType);
          signer.SignedAttributesField.AddValue (contentType);

          PfxAttribute parameterAttribute=new PfxAttribute ();

          ((Asn1ObjectIdentifier) parameterAttribute.Header).Oid=ObjectIdentifiers.UserId;

          Asn1OctetString parameterValue=new Asn1OctetString (parameters);

          parameterAttribute.Payload.AddValue (parameterValue);
          signer.SignedAttributesField.AddValue (parameterAttribute);

          PfxAttribute digestAttribute=new PfxAttribute ();

          ((Asn1ObjectIdentifier) digestAttribute.Header).Oid=ObjectIdentifiers.MessageDigestOid;

          Asn1OctetString digestValue=new Asn1OctetString ();

          digestValue.Bytes=signedDigest;
          digestAttribute.Payload.AddValue (digestValue);
          signer.SignedAttributesField.AddValue (digestAttribute);

          byte[] encoded=signer.SignedAttributesField.GetEncoded ();

          // Re-tags the encoded attributes with 49 (SET OF) before hashing, as VerifySignature
          // does when checking them.
          encoded[0]=49;
          signedDigest=ComputeHash (encoded);
        }

        // Wraps the SHA-1 algorithm OID and the digest to sign in a DigestInfo, which is then
        // RSA-encrypted with the certificate's exponent and modulus.
        EncodedSettingsSequence digestInfo=new EncodedSettingsSequence ();

        digestInfo.Config.m=digestAlgorithm.m;
        digestInfo.KeyInfo.Bytes=signedDigest;

        byte[] encryptedDigest=RsaCipher.Encrypt (digestInfo.GetEncoded (), certificate.GetRsaExponent (), certificate.GetRsaModulus (), true);

        ((Asn1Int) signer.Version).IntValue=1;
        // Names the signer by the certificate's brl and brj fields; brj is what VerifySignature
        // compares against the certificate it is given.
        signer.Sid.Records=certificateInfo.Tbs.brl;
        signer.Sid.Timestamp=certificateInfo.Tbs.brj;
        signer.DigestAlgorithm=digestAlgorithm;
        signer.SignatureAlgorithm.m.Oid=ObjectIdentifiers.RsaEncryption;
        ((Asn1OctetString) signer.CertificateProperty).Bytes=encryptedDigest;

        SignedDataContent signedData=new SignedDataContent ();

        ((Asn1Int) signedData.Version).IntValue=1;
        signedData.DigestAlgorithms.m (digestAlgorithm);
        ((Asn1ObjectIdentifier) signedData.Content4.VersionField).Oid=ObjectIdentifiers.PkcsData;
        // The content is left out and the certificate set is disabled, so the result is detached
        // and carries no certificate; the verifier must have the message and the certificate
        // already.
        signedData.Content4.OptionalContent.m=new Asn1Null ();
        signedData.Content4.OptionalContent.SetEnabled (false);
        signedData.Certificates.SetEnabled (false);
        signedData.SignerInfos.m (signer);

        ContentChoice contentInfo=new ContentChoice ();

        ((Asn1ObjectIdentifier) contentInfo.VersionField).Oid=ObjectIdentifiers.SignedData;
        contentInfo.OptionalContent.m=signedData;
        result=contentInfo.GetEncoded ();
      } catch (Exception e) {
        // ServiceException from inside, such as the certificate parse error above, is passed on
        // unchanged; anything else is wrapped in a generic sign error.
        if (e is ServiceException) {
          throw (ServiceException) e;
        }

        throw new RSBException ("rsb:sign", "Unable to prepare signature: "+ServiceException.DescribeException (e));
      }

      return result;
    }
    /// <summary>
    /// Converts the script to bytes with ByteConverter.rs and hashes them with Sha1Hasher; any
    /// failure becomes RSBException.
    /// </summary>
    public static byte[] ComputeScriptHash (string script) {
      byte[] data=ByteConverter.rs (script);
      byte[] hash=null;

      try {
        HashAlgorithm algorithm=new Sha1Hasher ();

        hash=algorithm.ComputeHash (data);
      } catch (Exception) {
        throw new RSBException ("rsbSignScript", "Could not compute hash.");
      }

      return hash;
    }
    /// <summary>
    /// SHA-1 of raw bytes, used on the re-tagged signed attributes in both signing and verifying.
    /// </summary>
    public static byte[] ComputeHash (byte[] data) {
      byte[] hash=null;

      try {
        HashAlgorithm algorithm=new Sha1Hasher ();

        hash=algorithm.ComputeHash (data);
      } catch (Exception) {
        throw new RSBException ("rsbSignScript", "Could not compute hash.");
      }

      return hash;
    }
    /// <summary>
    /// Reads a whole file through the file service in 10240-byte blocks into memory and converts
    /// the bytes with ByteConverter.b. Only IOException is turned into RSBException, and the stream
    /// is always closed, with close errors ignored.
    /// </summary>
    public static string ReadFileText (RSBContext context, string path) {
      string text="";
      Stream stream=null;

      try {
        QuerySession session=null;

        if (context != null) {
          session=((RssScriptContext) context).GetContext ();
        }

        RSBFileService files=new FileServiceRouter (session);
        byte[] buffer=new byte[10240];
        MemoryStream bytes=new MemoryStream ();
        int count;

        stream=files.Open (path, "r", false);

        while ((count=stream.Read (buffer, 0, 10240)) > 0) {
          bytes.Write (buffer, 0, count);
        }
        text=ByteConverter.b (bytes.ToArray (), 0, (int) bytes.Length);
      } catch (IOException e) {
        throw new RSBException ("CDortaRo", "Could not read the file "+path+". "+ServiceException.DescribeException (e));
      } finally {
        try {
          if (stream != null) {
            stream.Close ();
          }
        } catch (Exception) {
        }
      }

      return text;
    }
    /// <summary>
    /// Makes an entity tag from the path and, when it can be read, the last-modified value, hashed
    /// with MD5 and written by HashToHex; a change in the modified time changes the tag, and if
    /// that lookup fails the tag depends on the path alone.
    /// </summary>
    internal static string ComputeEtag (QuerySession session, string path) {
      string text=path;
      RSBFileService files=(RSBFileService) session.CreateFormatter (ConfigKeys.FileService);

      try {
        text=text+files.GetLastModified (path);
      } catch (Exception) {
      }

      HashAlgorithm algorithm=new Md5Hash ();
      byte[] hash=algorithm.ComputeHash (Encoding.ASCII.GetBytes (text));

      return HashToHex (hash);
    }
    public static string ResolveResourceName (string path) {
      string name;

      if (MelmeTro.BeldeVio.DataServices.IsFileOrFolderPath (path, 773, 816)) {
        name=ConnectorBlock.GetFileExtension (path, 746, 646);
      } else {
        name=null;
      }

      return name;
    }
    /// <summary>
    /// Expands a "~" path through the request context when one exists, then passes it to
    /// OperationEntry.ExtractFileName.
    /// </summary>
    public static string ResolveItemName (string path) {
      IFeedNode node=RequestContextFactory.CreateRequestContext ();

      if (node != null && path.StartsWith ("~")) {
        path=node.GetAttribute (path);
      }

      path=OperationEntry.ExtractFileName (path, 714, 657);

      return path;
    }
    public static string NormalizeKey (string key) {
      key=ItemAttributes.ResolveFullPath (key, 644, 736);

      return key;
    }
    /// <summary>
    /// Returns 0 both for "0" and for text that does not parse, so use IsParseable when the two
    /// must be told apart.
    /// </summary>
    internal static int TryParseInt (string text) {
      int value=0;

      try {
        value=int.Parse (text);
      } catch (Exception) {
      }

      return value;
    }
    /// <summary>
    /// Only names ending in ".rsb" are changed, and extension is given without its dot: "feed.rsb"
    /// with "rst" gives "feed.rst"; any other name gives null.
    /// </summary>
    public static string ChangeExtension (string path, string extension) {
      string result=null;
      string name=ResolveItemName (path);

      if (name != null && name.EndsWith (".rsb")) {
        result=name.Substring (0, name.Length-4)+"."+extension;
      }

      return result;
    }
    public static string ToCanonicalName (string name) {
      name=ContentTypeAttribute.ResolvePathRoot (name, 110, 94);

      return name;
    }
    /// <summary>
    /// Cuts at the first '?' only; a '#' before it stays, so "a#b?c" gives "a#b".
    /// </summary>
    public static string StripQueryString (string url) {
      int index=url.IndexOf ("?");

      if (index != -1) {
        url=url.Substring (0, index);
      }

      return url;
    }
    internal static string EncodeToken (string text) {
      string encoded=ByteConverter.y (8, text);

      return encoded;
    }
    internal static string HashToHex (byte[] hash) {
      string text=ByteConverter.ry (ByteConverter.C (8, hash));

      return text;
    }
    internal static string EncodeUtf8 (string text) {
      string encoded=ByteConverter.y (1, text);

      return encoded;
    }
    internal static string DecodeToken (string text) {
      string decoded=ByteConverter.r (1, text);

      return decoded;
    }
    public static string HashToString (byte[] hash) {
      string text=ByteConverter.ry (ByteConverter.C (1, hash));

      return text;
    }
    public static byte[] DecodeBytes (byte[] data) {
      byte[] decoded=ByteConverter.l (1, data);

      return decoded;
    }
    /// <summary>
    /// Lower-cases ASCII letters and keeps digits, but returns null as soon as any other character
    /// appears; an empty name gives "".
    /// </summary>
    public static string SanitizeIdentifier (string name) {
      if (name == null) {
        return null;
      }

      string result="";

      for (int i=0; i < name.Length; i++) {
        char c=name[i];

        if (c >= 'A' && c <= 'Z') {
          result=result+(char) (c+32);
        } else if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9')) {
          result=result+c;
        } else {
          return null;
        }
      }

      return result;
    }
    /// <summary>
    /// Like SanitizeIdentifier but replaces other characters instead of failing: a leading one
    /// becomes 'a' and later ones '_'. Example: "#Total Cost" gives "atotal_cost".
    /// </summary>
    public static string ToSafeIdentifier (string name) {
      if (name == null) {
        return null;
      }

      string result="";

      for (int i=0; i < name.Length; i++) {
        char c=name[i];

        if (c >= 'A' && c <= 'Z') {
          result=result+(char) (c+32);
        } else if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9')) {
          result=result+c;
        } else if (i == 0) {
          result=result+'a';
        } else {
          result=result+'_';
        }
      }

      return result;
    }
    /// <summary>
    /// True when int.Parse succeeds; overflow, null or a non-number all give false.
    /// </summary>
    internal static bool IsParseable (string text) {
      bool parseable=false;

      try {
        int.Parse (text);
        parseable=true;
      } catch (Exception) {
      }

      return parseable;
    }
    /// <summary>
    /// Only null and "" count as blank; whitespace-only text is not blank here.
    /// </summary>
    internal static bool IsNotBlank (string text) {
      return !(text == null || text.Equals (""));
    }
    /// <summary>
    /// Like SanitizeIdentifier but also accepts '_', and it throws RSBException for an empty name
    /// or any other character instead of returning null.
    /// </summary>
    internal static string ToItemName (string name) {
      StringBuilder buffer=new StringBuilder ();

      if (name == null || name.Equals ("")) {
        throw new RSBException ("rsb:name_check", "The item name was null or empty.");
      }

      for (int i=0; i < name.Length; i++) {
        char c=name[i];

        if (c >= 'A' && c <= 'Z') {
          buffer.Append ((char) (c+32));
        } else if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '_') {
          buffer.Append (c);
        } else {
          throw new RSBException ("rsb:name_check", "The item name '"+name+"' is not a valid MelmeTro item name.");
        }
      }

      return buffer.ToString ();
    }
    /// <summary>
    /// Keeps each name from source.rN for which PatternMatcher.MK with pattern returns true; a null
    /// array yields an empty list.
    /// </summary>
    public static StringList SplitNonMatching (string folder, string pattern) {
      StringList matches=new StringList ();
      IndexFinder source=new IndexFinder (folder);
      string[] names=source.rN ();

      if (names != null) {
        foreach (string name in names) {
          if (PatternMatcher.MK (name, pattern)) {
            matches.Add (name);
          }
        }
      }

      return matches;
    }
    /// <summary>
    /// Turns a path into an absolute one. "~" paths go through the request context; other paths,
    /// except UNC-style ones starting with "\\\\" or "//", are resolved against
    /// session.keyStack.nB(). Anything still not rooted is completed by Path.GetFullPath against
    /// the process's current directory.
    /// </summary>
    public static string ResolveFilePath (QuerySession session, string path) {
      string result=path;

      if (result == null || result.Length <= 0) {
        return "";
      }

      if (result[0] == '~') {
        IFeedNode node=RequestContextFactory.CreateRequestContext ();

        if (node != null) {
          result=node.GetAttribute (result);
        }
      } else if (session != null && !path.StartsWith ("\\\\") && !path.StartsWith ("//")) {
        result=ResolvePath (session, (string) session.keyStack.nB (), result);
      }

      if (!(path.StartsWith ("\\\\") || path.StartsWith ("//") || Path.IsPathRooted (result))) {
        result=Path.GetFullPath (result);
      }

      return result;
    }
    /// <summary>
    /// Removes the first occurrence of the context's "~" value from text; with root "C:/site",
    /// "C:/site/a.rsb" gives "/a.rsb". The result is "" when text is empty, there is no context or
    /// the value is not found.
    /// </summary>
    public static string ExpandVariable (string text) {
      string result="";
      IFeedNode node=RequestContextFactory.CreateRequestContext ();

      if (text.Length > 0 && node != null) {
        string root=node.GetAttribute ("~");
        int index=text.IndexOf (root);

        if (index != -1) {
          result=text.Substring (0, index)+text.Substring (index+root.Length);
        }
      }

      return result;
    }
    public static string ResolveUrlBase (string basePath, string path) {
      string result=ResolvePath ((QuerySession) null, basePath, path);

      return result;
    }
    /// <summary>
    /// Resolves path against basePath. A "~" path is handled first: by the request context, or else
    /// by the session root. Otherwise a path that is not rooted is joined to basePath, and a rooted
    /// path or a null basePath leaves it unchanged.
    /// </summary>
    public static string ResolvePath (QuerySession session, string basePath, string path) {
      if (path == null) {
        return null;
      }

      string result=path;

      // With a context, the query is removed before the "~" lookup and added back afterward, so
      // "~/a.rsb?x=1" keeps "?x=1".
      if (result[0] == '~') {
        IFeedNode node=RequestContextFactory.CreateRequestContext ();

        if (node != null) {
          string query="";
          int index=result.IndexOf ("?");

          if (index != -1) {
            query=result.Substring (index);
            result=result.Substring (0, index);
          }

          result=node.GetAttribute (result);

          return result+query;
        }

        if (session != null) {
          // Without a context, "~/" is removed and the rest is resolved against the session root;
          // the inner call gets a null session, so it cannot recurse again.
          return ResolvePath ((QuerySession) null, session.settings.O, path.Replace ("~/", ""));
        }
      }

      if (!(Path.IsPathRooted (path) || basePath == null)) {
        // Example: basePath "C:\\app" and path "feeds\\a.rsb" give "C:\\app\\feeds\\a.rsb".
        result=Path.Combine (basePath, path);
      }

      return result;
    }
    /// <summary>
    /// Builds the extra xmlns attributes an item's prefixed names need and returns them as one
    /// string of space-led declarations. The caller's declared map is checked with nq and written
    /// with MK under each prefix, and a name with no colon adds the "x" declaration once.
    /// </summary>
    public static string ApplyNamespaces (ItemAttributes item, AttributeMap declared, bool useDataServices) {
      string result="";
      NamespaceDeclaration declaration=new NamespaceDeclaration ();
      StringList names=item.ListAttrNames (null, false);

      for (int i=0; i < names.nU (); i++) {
        string name=(string) names.y (i);
        int colon=name.IndexOf (":");

        if (colon != -1) {
          string prefix=name.Substring (0, colon);

          // The "rss" prefix and any prefix for which declared.nq returns a value are skipped.
          if (prefix.Equals ("rss") || declared.nq (prefix) != null) {
            continue;
          }

          // With useDataServices every prefix is bound to the data services namespace; otherwise
          // the item's own URI is used, and a prefix with no URI is bound to the
          // RssRequestProcessor.AnonymousUser value.
          string uri=useDataServices ? AtomFeedWriter.DataServicesNamespace : item.GetNamespaceUri (prefix);

          if (uri != null) {
            declaration.CreateDeclaration (prefix, uri);
            declared.MK (prefix, declaration.Declaration);
            result=result+" "+declaration.Declaration;
          } else {
            declared.MK (prefix, "xmlns:"+prefix+"=\""+RssRequestProcessor.AnonymousUser+"\"");
            result=result+" xmlns:"+prefix+"=\""+RssRequestProcessor.AnonymousUser+"\"";
          }
        } else if (declared.nq ("x") == null) {
          declared.MK ("x", FeedWriter.XNamespaceAttribute);
          result=result+" "+FeedWriter.XNamespaceAttribute;
        }
      }

      return result;
    }
    /// <summary>
    /// Splits text on any of the separator characters (space, comma and tab by default) and skips
    /// empty tokens, so "a,, b" gives two tokens. Tokens ended by a separator go through
    /// HttpFileService.NormalizePath, and the last token is only trimmed.
    /// </summary>
    public static StringList SplitKeyValues (string text, string separators) {
      if (separators == null) {
        separators=" ,\t";
      }

      StringList list=new StringList ();
      string token="";

      for (int i=0; i < text.Length; i++) {
        char c=text[i];
        int j;

        for (j=0; j < separators.Length; j++) {
          if (c == separators[j]) {
            if (!token.Equals ("")) {
              list.Add (HttpFileService.NormalizePath (token, 700, 670));
              token="";
            }

            break;
          }
        }

        // j reaches separators.Length only when the inner loop found no separator, so only then
        // does the character join the token.
        if (j == separators.Length) {
          token=token+c;
        }
      }

      if (!token.Equals ("")) {
        list.Add (token.Trim ());
      }

      return list;
    }
    /// <summary>
    /// Sets the Content-Type response header from the session's output format. Nothing happens when
    /// there is no headers item, when session.settings.j is set or when the format is null, and an
    /// unlisted format leaves the header unchanged.
    /// </summary>
    internal static void SetContentType (QuerySession session) {
      if (session.GetItem (HttpHeaderAttributes.HttpHeadersName) == null) {
        return;
      }

      if (session.settings.j != null) {
        return;
      }

      string format=session.settings.M;

      if (format == null) {
        return;
      }

      if (format.Equals ("rss")) {
        session.GetItem (HttpHeaderAttributes.HttpHeadersName).SetAttr ("Content-Type", RssFeedWriter.XmlContentType);
      } else if (format.Equals ("json")) {
        session.GetItem (HttpHeaderAttributes.HttpHeadersName).SetAttr ("Content-Type", JsonResponseWriter.JsonContentType);
      } else if (format.Equals ("atom") || format.Equals (ConfigKeys.Odata)) {
        session.GetItem (HttpHeaderAttributes.HttpHeadersName).SetAttr ("Content-Type", RssFeedWriter2.AtomContentType);
      } else if (format.Equals ("html") || format.Equals (ConfigKeys.Phone) || format.Equals (ConfigKeys.PhoneInfo)) {
        session.GetItem (HttpHeaderAttributes.HttpHeadersName).SetAttr ("Content-Type", HtmlRenderer.ContentType);
      } else if (format.Equals ("csv")) {
        session.GetItem (HttpHeaderAttributes.HttpHeadersName).SetAttr ("Content-Type", CsvResponseWriter.ExcelContentType);
      } else if (format.Equals ("tsv")) {
        session.GetItem (HttpHeaderAttributes.HttpHeadersName).SetAttr ("Content-Type", CsvResponseWriter.TsvContentType);
      } else if (format.Equals ("infoxml") || format.Equals (ConfigKeys.DsMetadata) || format.Equals (ConfigKeys.DsDefault)) {
        session.GetItem (HttpHeaderAttributes.HttpHeadersName).SetAttr ("Content-Type", "application/xml");
      } else if (format.Equals ("iqy")) {
        session.GetItem (HttpHeaderAttributes.HttpHeadersName).SetAttr ("Content-Type", "application/force-download");
      } else if (format.Equals ("wsdl")) {
        session.GetItem (HttpHeaderAttributes.HttpHeadersName).SetAttr ("Content-Type", "text/xml");
      } else if (format.Equals ("soap")) {
        session.GetItem (HttpHeaderAttributes.HttpHeadersName).SetAttr ("Content-Type", "text/xml");
      }
    }
    /// <summary>
    /// Writes every value of every attribute as name=value joined by '&amp;', with both sides
    /// passed through EncodeValue. A name with two values gives two pairs.
    /// </summary>
    internal static string BuildQueryFromItems (ItemAttributes item) {
      StringList names=item.ListAttrNames ("*", true);
      StringBuilder buffer=new StringBuilder ();

      for (int i=0; i < names.nU (); i++) {
        if (i != 0) {
          buffer.Append ("&");
        }

        string name=(string) names.y (i);
        StringList values=item.GetValues (name, true);

        for (int j=0; j < values.nU (); j++) {
          if (j != 0) {
            buffer.Append ("&");
          }

          buffer.Append (EncodeValue (name));

          string value=EncodeValue ((string) values.y (j));

          // An empty value is replaced with a single space, so every pair gets its '=' and the
          // check below always passes for it.
          if (value.Equals ("")) {
            value=" ";
          }

          if (!value.Equals ("")) {
            buffer.Append ("=");
            buffer.Append (value);
          }
        }
      }

      return buffer.ToString ();
    }
    /// <summary>
    /// Reverses EncodeValue's mode-3 conversion through ByteConverter.r; null and "" are returned
    /// as they are.
    /// </summary>
    internal static string DecodeValue (string text) {
      string decoded;

      if (text != null && text.Length > 0) {
        decoded=ByteConverter.r (3, text);
      } else {
        decoded=text;
      }

      return decoded;
    }
    internal static string EncodeValue (string text) {
      string encoded;

      if (text != null && text.Length > 0) {
        encoded=ByteConverter.y (3, text);
      } else {
        encoded=text;
      }

      return encoded;
    }
    /// <summary>
    /// Compiles the pattern on each call and matches it anywhere in text unless the pattern itself
    /// is anchored; an invalid pattern makes the Regex constructor throw.
    /// </summary>
    public static bool MatchesPattern (string pattern, string text) {
      Regex regex=new Regex (pattern);
      Match match=regex.Match (text);

      return match.Success;
    }
    /// <summary>
    /// Does nothing unless DebugEnabled is set; otherwise it appends the message and a newline to
    /// "\\debug.txt", which on Windows is at the root of the current drive, and ignores every I/O
    /// error.
    /// </summary>
    public static void WriteDebugLog (string message) {
      if (!DebugEnabled) {
        return;
      }

      byte[] data=ByteConverter.rU (message+"\n");
      Stream stream=null;

      try {
        stream=new FileStream ("\\debug.txt", FileMode.Append, FileAccess.Write);
        stream.Write (data, 0, data.Length);
      } catch (Exception) {
      } finally {
        if (stream != null) {
          try {
            stream.Close ();
          } catch (Exception) {
          }
        }
      }
    }
    public static string StripScheme (string name) {
      string result=name;
      int index=name.IndexOf (":");

      if (index > -1) {
        result=name.Substring (index+1);
      }

      return result;
    }
    /// <summary>
    /// Reads the arguments between the last '(' and the last ')' into args and returns true only
    /// when there is at least one character between them. Example: "f(a='1',b=2)" sets a to "1" and
    /// b to "2".
    /// </summary>
    public static bool ParseFunctionArgs (string call, ItemAttributes args) {
      if (call == null) {
        return false;
      }

      bool found=false;
      int open=call.LastIndexOf ("(");
      int close=call.LastIndexOf (")");

      if (open != -1 && close != -1 && close > open+1) {
        found=true;

        string text=call.Substring (open+1, close-(open+1));

        // Every single quote is removed, so quotes cannot protect commas or '=' inside a value.
        if (text.IndexOf ('\'') != -1) {
          string[] pieces=text.Split (new char[] { '\'' });

          text="";

          foreach (string piece in pieces) {
            text=text+piece;
          }
        }

        string[] parts;

        if (text.IndexOf (',') > -1) {
          parts=text.Split (new char[] { ',' });
        } else {
          parts=new string[] { text };
        }

        // Parts are not trimmed, so "f(a=1, b=2)" stores the second name as " b"; a part with no
        // '=' is stored under "_defaultVALUE".
        foreach (string part in parts) {
          int equals=part.IndexOf ("=");

          if (equals != -1) {
            args.SetValue (part.Substring (0, equals), part.Substring (equals+1));
          } else {
            args.SetValue ("_defaultVALUE", part);
          }
        }
      }

      return found;
    }
    /// <summary>
    /// Parses one script file and pushes a listing item with its title, description, methods, URLs,
    /// modified date and file name. Every exception, including one from a bad script, is swallowed,
    /// and a script with no info pushes nothing.
    /// </summary>
    public static void ProcessFeed (string file, RSBContext context, bool includeInfo) {
      QuerySession session=((RssScriptContext) context).GetContext ();
      bool isPhone=false;

      try {
        string format=session.settings.M;

        if (!IsEmpty (format)) {
          isPhone=format.Equals (ConfigKeys.Phone);
        }

        // The phone listing format is chosen either by the session format or by the user-agent
        // input passing IsMobileAgent.
        if (!isPhone) {
          isPhone=IsMobileAgent (session.PeekInput ().GetAttr (ConfigKeys.DataUriPrefix+"useragent"));
        }
      } catch (Exception) {
      }

      string root=session.settings.O;
      string baseUrl=GetBaseUrl ();

      // The trailing slash is removed so the joins below do not produce a double slash.
      if (baseUrl.EndsWith ("/")) {
        baseUrl=baseUrl.Substring (0, baseUrl.Length-1);
      }

      try {
        IndexFinder source=new IndexFinder (file);
        ScriptParser parser=new ScriptParser (file);

        parser.ParseScript ();

        OperationDocument info=parser.Script.GetInfo ();

        if (info == null) {
          return;
        }

        string url=null;
        bool hasWildcard=false;

        for (int i=0; i < info.cnx.nU (); i++) {
          ProviderOptions option=(ProviderOptions) info.cnx.y (i);

          // A realm of "*" or "#", or a traced option, sends the rss:link to the info page instead
          // of the script URL.
          if (option.Realm.Equals ("*") || option.Realm.Equals ("#") || option.Trace) {
            hasWildcard=true;

            break;
          }
        }

        if (info.cod != null && RsaKeyFactory.IsDifferent (info.cod, "", 410, 490)) {
          url=info.s;
        } else {
          int index=file.ToLower ().IndexOf (root.ToLower ());

          if (index != -1) {
            url=baseUrl+"/"+file.Substring (root.Length).Replace ('\\', '/');
          } else {
            url="";
          }
        }

        string infoFormat=isPhone ? ConfigKeys.PhoneInfo : "infoxml";

        context.SetOutput ("title", info.coc);
        context.SetOutput ("rss:title", info.coc);
        context.SetOutput ("description", info.N ());
        context.SetOutput ("methods", info.f);

        if (includeInfo) {
          context.SetOutput ("infoxml", info.I ());
        }

        context.SetOutput ("url", url);
        context.SetOutput ("mdate", ""+FormatTimestamp (source.C ()));
        context.SetOutput ("infourl", url+"?@"+infoFormat);
        context.SetOutput ("filename", ResolveItemName (file));

        // Replaces the rss:title set above with the script title when RsaKeyFactory.IsDifferent
        // reports it different from "", and otherwise with source.r().
        if (RsaKeyFactory.IsDifferent (info.coc, "", 282, 362)) {
          context.SetOutput ("rss:title", info.coc);
        } else {
          context.SetOutput ("rss:title", source.r ());
        }

        if (hasWildcard) {
          context.SetOutput ("rss:link", url+"?@"+infoFormat);
        } else {
          context.SetOutput ("rss:link", url);
        }

        // The item is pushed only after all outputs are set; an exception before this point means
        // no item is pushed.
        context.PushItem ();
      } catch (Exception) {
      }
    }
    /// <summary>
    /// Parses posted feed data into item and then moves every attribute whose prefix is bound to
    /// the data services namespace to its bare local name, for example "d:Price" becomes "Price". A
    /// parse failure is reported to the user context but the mapping still runs.
    /// </summary>
    public static void ApplyOdataMap (QuerySession session, ItemAttributes item, string data) {
      if (data == null || data.Equals ("")) {
        return;
      }

      FeedReader reader=new FeedReader ();

      try {
        reader.ParseFeedItem (item, data);
      } catch (RSBException e) {
        session.userContext.m ("InvalidPOSTData", (Exception) e);
      }

      try {
        AttributeEnumerator prefixes=item.GetNamespaces ().nB ();

        while (prefixes.nl ()) {
          string prefix=(string) prefixes.nU ();
          string uri=item.GetNamespaceUri (prefix);

          // Prefixes bound to any other namespace keep their attributes as they are.
          if (!uri.Equals (AtomFeedWriter.DataServicesNamespace)) {
            continue;
          }

          StringList names=item.ListNames ("*");

          for (int i=0; i < names.nU (); i++) {
            string name=(string) names.y (i);

            if (name.StartsWith (prefix+":")) {
              StringList values=item.GetValues (name, false);
              string localName=name.Substring (prefix.Length+1);

              // The old name is cleared before the values are written under the local name; a
              // local-name attribute that already exists gets the values SetValues writes.
              item.ClearAttr (name);
              item.SetValues (localName, values);
            }
          }
        }
      } catch (RSBException e) {
        session.userContext.m ("FailedToMapOdataProperties", (Exception) e);
      }
    }
    public static bool GetDefaultFlag () {
      return false;
    }
    /// <summary>
    /// Throws for the first non-empty input among the fixed cache and proxy inputs, and then among
    /// extraInputs, since the platform does not take them.
    /// </summary>
    public static void RejectUnsupportedInputs (RSBContext context, string[] extraInputs) {
      string[] inputs=new string[] { "cachefile", "proxy_server", "proxy_user", "proxy_password", "proxy_port" };

      foreach (string input in inputs) {
        string value=context.GetInput (input);

        if (value != null && !value.Equals ("")) {
          throw new RSBException ("", input+" doesn't support in GAE platform.");
        }
      }

      if (extraInputs != null) {
        foreach (string input in extraInputs) {
          string value=context.GetInput (input);

          if (value != null && !value.Equals ("")) {
            throw new RSBException ("", input+" doesn't support in GAE platform.");
          }
        }
      }
    }
    /// <summary>
    /// Reports a mobile user agent. The full pattern is tried first, then, for agents longer than
    /// six characters, the first six characters are tried against the vendor prefixes; for example
    /// "samsung-gt" is cut to "samsun". No IgnoreCase option is set, so matching is case-sensitive.
    /// </summary>
    public static bool IsMobileAgent (string agent) {
      if (IsEmpty (agent)) {
        return false;
      }

      if (mobileRegex.IsMatch (agent)) {
        return true;
      }

      if (agent.Length > 6) {
        agent=agent.Substring (0, 6);

        if (mobilePrefixRegex.IsMatch (agent)) {
          return true;
        }
      }

      return false;
    }
    public static string ToSerialized (object value) {
      string name=CertAttributeSet.GetNamespaceName (value.GetType (), 429, 507);

      return name;
    }

    internal static int OptionTwo=2;
    internal static int OptionOne=1;
    internal static int OptionThree=3;

    internal static int OptionZero=0;
    /// <summary>
    /// The mode values BuildName accepts: ModeOps gives "PrefixOps.Rest" and ModePrefixed gives
    /// "prefix:rest".
    /// </summary>
    internal static int ModeOps=0;
    internal static int ModePrefixed=1;

    /// <summary>
    /// A public mutable switch; when false, WriteDebugLog returns at once.
    /// </summary>
    public static bool DebugEnabled=false;

    /// <summary>
    /// Starts and ends with ".*", so a keyword anywhere in the user agent matches.
    /// </summary>
    private static string MobilePattern=".*(android|avantgo|blackberry|blazer|compal|elaine|fennec|hiptop|iemobile|ip(hone|od|ad)|iris|kindle|lge |maemo|midp|mmp|opera m(ob|in)i|palm( os)?|phone|p(ixi|re)\\/|plucker|pocket|psp|symbian|treo|up\\.(browser|link)|vodafone|wap|windows (ce|phone)|xda|xiino).*";
    /// <summary>
    /// Checked only against the first six characters of an agent, which is why "samsun" and
    /// "sonyer" are cut to six letters.
    /// </summary>
    private static string MobilePrefixPattern="(htc|lg|mot|nokia|samsun|sonyer|zte).*";
    /// <summary>
    /// Built and compiled once, when the type is first used, and shared by every IsMobileAgent
    /// call.
    /// </summary>
    private static Regex mobileRegex=new Regex (MobilePattern, RegexOptions.Multiline | RegexOptions.Compiled);
    private static Regex mobilePrefixRegex=new Regex (MobilePrefixPattern, RegexOptions.Multiline | RegexOptions.Compiled);
  }
}
