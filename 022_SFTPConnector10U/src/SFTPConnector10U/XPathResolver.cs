/*
 * Resolves slash-separated paths against an SftpFileSession backend into 1-based indexed paths
 * such as "/a/b[2]", and reads text at those paths. ListSelectedPaths expands its input through
 * ExpandPath, which applies ExpandSegment once per segment, and then lists or filters the children
 * of each resulting path. JoinValues and SelectText read values at the selected paths. All of
 * these share the backend's single current path, which SetPath moves, so any call can leave it
 * pointing somewhere else. DeletePartnerOperation removes a partner's database rows and, unless
 * told to stop there, checks that the partner name stays inside the data directory before passing
 * it to a ProfileManager.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using MelmeTro;
namespace SFTPConnector10U{
public class XPathResolver{
	private string[] _partnerAttrs = null;
	private bool _attrsModified = false;
	protected internal MelmeTro.RSBContext Context;
	protected internal object Backend;
	/// <summary>
	/// Namespaces registered while nodes are listed use this base: a prefix p with no namespace
	/// gets this URI followed by p. ExpandSegment later recognises that same value and strips the
	/// prefix.
	/// </summary>
	private string customNamespaceUri="http://www.w3.org/XML/rssbus/namespace/";
	/// <summary>
	/// Leaves Context and Backend null. Every virtual accessor casts Backend to SftpFileSession, so
	/// a derived class must assign Backend or override those members before use.
	/// </summary>
	protected internal XPathResolver(){
	}
	/// <summary>
	/// The session is set to blocking with content caching before it receives input. The path is
	/// then reset to "//" so that later listing starts from the top.
	/// </summary>
	public XPathResolver(MelmeTro.RSBContext c, string input){
		Context=c;
		Backend=new SftpFileSession();
		((SftpFileSession)Backend).SetBlocking(true);
		((SftpFileSession)Backend).ReadFile("CacheContent=true");
		((SftpFileSession)Backend).DeleteFile(input);
		SetPath("//");
		if (Context!=null){
			// Only runs when a context is supplied; otherwise _partnerAttrs stays null.
			_partnerAttrs = Context.GetInputItem().ListAttrs("attr#");
		}
	}
	/// <summary>
	/// Extends each branch in br by one segment s, and an empty s returns br as it is. The first
	/// pass registers missing namespaces and records whether any child is named exactly s, prefix
	/// included. That flag decides below whether prefixes may be stripped when names are compared.
	/// </summary>
	private ItemList ExpandSegment(ItemList br, string s){
		ItemList v;
		if (s == ""){
			v = br;
		}else{
			bool matched=false;
			int brIndex=0;
			while(brIndex < br.CountItems()){
				string x=(string)br.ItemAt(brIndex);
				SetPath(x);
				int nodeCount=GetNodeCount();
				int i0=0;
				while(i0 < nodeCount){
					string prefix=GetSegment(i0);
					string ns=GetPath(i0);
					string name=GetPrefix(i0);
					if (!StringHelper.IsNullOrEmpty(prefix) && StringHelper.IsNullOrEmpty(ns)){
						string t="CustomNamespace=" + prefix + ":" + customNamespaceUri + prefix;
						ApplyConfig(t);
					}
					if (name == s){
						matched=true;
					}
					i0++;
				}
				brIndex++;
			}
			v=new ItemList();
			// A segment that already has a numeric index, such as "b[2]", is added to every branch
			// without listing children.
			if (HasValidIndex(s)){
				brIndex=0;
				while(brIndex < br.CountItems()){
					string x=(string)br.ItemAt(brIndex);
					v.Add(x + (x.EndsWith("/") ? "" : "/") + s);
					brIndex++;
				}
			}else{
				brIndex=0;
				while(brIndex < br.CountItems()){
					string x=(string)br.ItemAt(brIndex);
					// The root branch is not listed. "/" with s "a" gives the single path "/a/",
					// and the method returns that list at once.
					if (x == "/"){
						x=x + s + "/";
						v.Add(x);
						return v;
					}
					SetPath(x);
					int nodeCount=GetNodeCount();
					int count=0;
					int i1=0;
					while(i1 < nodeCount){
						string name=GetPrefix(i1);
						string prefix=GetSegment(i1);
						string ns=GetPath(i1);
						// When no child matched s literally, a name in an auto-registered
						// namespace is compared without its prefix, so "p:b" matches s "b".
						if (!matched && !StringHelper.IsNullOrEmpty(prefix) && ns == customNamespaceUri + prefix){
							name=PemEncoding.SubstringFrom(name, name.IndexOf(':') + 1);
						}
						if (name == s){
							count++;
							// count starts again for each branch. A branch "/a[1]" with children
							// b, c, b and s "b" gives "/a[1]/b[1]" and "/a[1]/b[2]".
							v.Add(x + (x.EndsWith("/") ? "" : "/") + s + "[" + count + "]");
						}
						i1++;
					}
					brIndex++;
				}
			}
		}
		return v;
	}
	/// <summary>
	/// Starts from the single branch "/" and expands once per segment. For "a/b", "/" becomes
	/// "/a/", then each child of "/a/" named b becomes "/a/b[n]".
	/// </summary>
	private ItemList ExpandPath(string s){
		object pathArray = PemEncoding.SplitSimple(s, "/");
		ItemList v = new ItemList();
		v.Add("/");
		int i=0;
		while(i < ((string[])pathArray).Length){
			v=ExpandSegment(v, ((string[])pathArray)[i]);
			i++;
		}
		return v;
	}
	/// <summary>
	/// Returns the indexed paths of the children of every path that s expands to. Only children
	/// whose name equals ns, ignoring case, are kept, or all of them when ns is empty. An s of
	/// exactly "/" instead returns the single GetBaseUri value. ns must not be null, because
	/// HasValidIndex reads it first.
	/// </summary>
	public ItemList ListSelectedPaths(string s, string ns){
		PropertyTable counts=new PropertyTable();
		ItemList v = new ItemList();
		string path = s;
		if (s == "/"){
			SetPath(s);
			v.Add(GetBaseUri());
			return v;
		}
		if (path == null){path="";}
		ItemList pathList = ExpandPath(path);
		int i=0;
		while(i < pathList.CountItems()){
			// Counters start again for each parent path, so children x, y, x under "/a/" give
			// "/a/x[1]", "/a/y[1]" and "/a/x[2]".
			counts.Clear();
			path=(string)pathList.ItemAt(i);
			SetPath(path);
			if (HasValidIndex(ns)){
				v.Add(path + "/" + ns);
			}else{
				bool endsWithSlash=path.EndsWith("/");
				int nodeCount=GetNodeCount();
				int j=0;
				while(j < nodeCount){
					string prefix=GetSegment(j);
					string nsValue=GetPath(j);
					if (!StringHelper.IsNullOrEmpty(prefix) && StringHelper.IsNullOrEmpty(nsValue)){
						string t="CustomNamespace=" + prefix + ":" + customNamespaceUri + prefix;
						ApplyConfig(t);
					}
					string name=GetPrefix(j);
					// Counters are keyed by the name as the backend returns it, so "X" and "x" get
					// separate indices even though both pass the case-insensitive filter.
					if (StringHelper.IsNullOrEmpty(ns) || PemEncoding.EqualsIgnoreCase(ns, name)){
						if (!counts.ContainsKey(name)){
							counts.ReplaceValue(name, "1");
						}else{
							int count=int.Parse((string)counts.GetValue(name))+1;
							counts.ReplaceValue(name, "" + count);
						}
						int index=int.Parse((string)counts.GetValue(name));
						string value=path;
						if (!endsWithSlash){
							value=value + "/";
						}
						v.Add(value + name + "[" + index + "]");
					}
					j++;
				}
			}
			i++;
		}
		return v;
	}
	/// <summary>
	/// Returns true when s ends in a bracketed integer. "/a/b[3]" is cut to "b[3]" and gives true,
	/// while "b[]" and "b[x]" give false. The last segment is cut out only when s starts with "/".
	/// s must not be null.
	/// </summary>
	public bool HasValidIndex(string s){
		bool flag=false;
		string xpath=s;
		if(xpath.StartsWith("/") && xpath.Length>1){
			xpath = PemEncoding.SubstringFrom(xpath, xpath.LastIndexOf('/') + 1);
		}
		int bracket=xpath.IndexOf('[');
		if(bracket>-1 && xpath.EndsWith("]") && xpath.Length>2){
			string index = PemEncoding.Slice(xpath, bracket+1, xpath.Length-1);
			bool parsed=true;
			try{
				int.Parse(index);
			}catch(FormatException){
				parsed=false;
			}
			if(parsed){
				flag = true;
			}
		}
		return flag;
	}
	public int GetCount() {
		int i = GetNodeCount();
		return i;
	}
	/// <summary>
	/// Moves the current path to s as a side effect.
	/// </summary>
	public string SelectText(string s) {
		SetPath(s);
		object r = GetValueText();
		return (string)r;
	}
	/// <summary>
	/// Accepts "key=value" and throws ArgumentException unless the text splits into exactly two
	/// parts. The key defaultoutputall, in any case, sets _attrsModified and falls back to false on
	/// RSBException. Every other pair goes to the backend's ReadFile.
	/// </summary>
	public void ApplyConfig(string s) {
		object av = StringHelper.SplitByChar(s, '=');
		if (((Array)av).Length != 2) {
			throw new ArgumentException("The config must be a key-value pair.");
		}
		if (((string[])av)[0].ToLower() == "defaultoutputall") {
			try {
				_attrsModified = FileStreamWriter.ParseBoolean<string>(((string[])av)[1], '˫', 'ʶ');
			} catch (MelmeTro.RSBException) {
				_attrsModified = false;
			}
		}
		else {
			((SftpFileSession)Backend).ReadFile(s);
		}
	}
	/// <summary>
	/// Concatenates the text at each path that ListSelectedPaths returns for s with no name filter,
	/// putting one space before each value. Two paths holding "x" and "y" give " x y". When no
	/// paths are selected, it returns GetPathValue for the current path instead.
	/// </summary>
	public string JoinValues(string s) {
		object r="";
		ItemList list=ListSelectedPaths(s,"");
		if(list.CountItems()==0){
			r=GetPathValue();
		}
		int i=0;
		while(i < list.CountItems()){
			SetPath((string)list.ValueAt(i));
			r = (string)r + " " + GetValueText();
			i++;
		}
		return (string)r;
	}
	/// <summary>
	/// Each virtual member below forwards to one SftpFileSession member and casts the result. The
	/// listing code reads a child's name through GetPrefix, its namespace through GetPath and its
	/// prefix through GetSegment, all relative to the current path.
	/// </summary>
	public virtual int Size() {
		int i = ((SftpFileSession)Backend).GetItemCount();
		return i;
	}
	public virtual string GetName(int i) {
		object r = ((SftpFileSession)Backend).GetItemName(i);
		return (string)((object)r);
	}
	public virtual string GetRawValue(int i) {
		object r = ((SftpFileSession)Backend).GetItemPath(i);
		return (string)((object)r);
	}
	public virtual string GetText(int i) {
		object r = ((SftpFileSession)Backend).GetItemOwner(i);
		return (string)((object)r);
	}
	public virtual string GetAttribute(int i) {
		object r = ((SftpFileSession)Backend).GetItemGroup(i);
		return (string)((object)r);
	}
	public virtual int GetNodeCount() {
		int i = ((SftpFileSession)Backend).GetAttributeCount();
		return i;
	}
	public virtual string GetPrefix(int i) {
		object r = ((SftpFileSession)Backend).GetAttributeValue(i);
		return (string)((object)r);
	}
	public virtual string GetPath(int i) {
		object r = ((SftpFileSession)Backend).GetAttributeName(i);
		return (string)((object)r);
	}
	public virtual string GetSegment(int i) {
		object r = ((SftpFileSession)Backend).GetAttributeType(i);
		return (string)((object)r);
	}
	public virtual string GetKey(int i) {
		object r = ((SftpFileSession)Backend).GetAttributeFlag(i);
		return (string)((object)r);
	}
	public virtual string GetRoot() {
		object r = ((SftpFileSession)Backend).GetCurrentDirectory();
		return (string)((object)r);
	}
	public virtual string GetXPath() {
		object r = ((SftpFileSession)Backend).GetHomeDirectory();
		return (string)((object)r);
	}
	public virtual string GetUri() {
		object r = ((SftpFileSession)Backend).GetWorkingDirectory();
		return (string)((object)r);
	}
	public virtual string GetBaseUri() {
		object r = ((SftpFileSession)Backend).GetRootDirectory();
		return (string)((object)r);
	}
	public virtual void SetPath(string s) {
		((SftpFileSession)Backend).SetDirectory(s);
	}
	/// <summary>
	/// Sends "HasXPath=" plus c through the backend's ReadFile and parses the reply as a boolean,
	/// with false as the default.
	/// </summary>
	public virtual bool HasXPath(string c) {
		bool tf = StringHelper.ParseBool(((SftpFileSession)Backend).ReadFile("HasXPath=" + c), false);
		return tf;
	}
	public virtual string GetInnerText() {
		object r = ((SftpFileSession)Backend).GetLinkTarget();
		return (string)((object)r);
	}
	public virtual string GetValueText() {
		object r = ((SftpFileSession)Backend).GetFileType();
		return (string)((object)r);
	}
	public virtual string GetPathValue() {
		object r = ((SftpFileSession)Backend).GetFileMode();
		return (string)((object)r);
	}
	public virtual string GetFormatted(int i) {
		object r = ((SftpFileSession)Backend).GetEntryName(i);
		return (string)((object)r);
	}
	public virtual int GetIndex() {
		int i = ((SftpFileSession)Backend).GetEntryCount();
		return i;
	}
	public virtual string GetNodeText(int i) {
		object r = ((SftpFileSession)Backend).GetEntryType(i);
		return (string)((object)r);
	}
		public static string PathSeparator="/";
}




   public class PathHelper {
   	 public void SetPath(string path) {
   	   Path = path;
   	}

   	 public string Path = "";

   	 internal static byte[] TransformBytes<T0>(T0 algorithm, int check1, short check2) where T0 : System.Security.Cryptography.SymmetricAlgorithm {
   	   return algorithm.Key;
   	}

   	 internal static void CopyChars(char[] source, int startIndex, IntPtr destination, int length, short check1, char check2) {
   	   Marshal.Copy(source, startIndex, destination, length);
   	}

   	 /// <summary>
   	 /// fileName is cast through object to string, so a non-string argument throws
   	 /// InvalidCastException. The caller owns the returned stream.
   	 /// </summary>
   	 internal static FileStream OpenFile<T0>(T0 fileName, FileMode mode, FileAccess access, short check1, short check2) where T0 : class {
   	   return File.Open((string)(object)fileName, mode, access);
   	}
   	}

/// <summary>
/// Path, inherited from PathHelper, is used as the data directory. The operation hands itself, as a
/// PathHelper, to the ProfileManager.
/// </summary>
public class DeletePartnerOperation: PathHelper, MelmeTro.RSBOperation{
public string Info(){
	return "<rsb:info desc='Delete specified trading partner'>"
				+ "<ns prefix='a2p' name='http://www.rssbus.com/ns?As2profileOps/v1/'/>"
				+ "<input name='datadir' source='tp_datadir' desc='Directory where the trading partner data is stored' default=''/>"
				+ "<input name='conn' desc='The connection string' />"
				+ "<input name='app' desc='The app name of settings.' req='true'/>"
				+ "<input name='orgname' desc='The organization Name.' required='true'/>"
				+ "<input name='dbonly' desc='Only delete the partner from the database.' />"
				+ "<output name='success' desc='If true is success. Otherwise false.'/>"
			+"</rsb:info>";
}
public void Exec(MelmeTro.RSBContext c){
try{
// A Path set earlier through SetPath takes precedence; only an empty Path is filled from the
// mapped datadir input.
if (Path == null || Path.Length == 0) {
			Path = c.MapPath(c.GetInput("datadir"));
		}
		object orgname = c.GetInput("orgname");
		object app = c.GetInput("app");
		object conn = c.GetInput("conn");
		object provider = c.GetInput("provider");
		// One item carries both query parameters, @group at index 0 and @app at index 1. A null
		// orgname or app becomes an empty string, and single quotes are doubled.
		object gp = c.CreateItem();
		((MelmeTro.RSBItem)gp).SetAttr("paramname", "group", 0);
		((MelmeTro.RSBItem)gp).SetAttr("paramvalue", ((string)orgname ?? "").Replace("'", "''"), 0);
		((MelmeTro.RSBItem)gp).SetAttr("paramname", "app", 1);
		((MelmeTro.RSBItem)gp).SetAttr("paramvalue", ((string)app ?? "").Replace("'", "''"), 1);

		// Properties are deleted first because this subquery finds the partner's groups by name.
		// Once the groups are gone, the properties could no longer be reached this way.
		object cmd = "DELETE FROM cdata_properties WHERE group_id IN (SELECT cdata_groups.id AS group_id " +
					"FROM cdata_groups, cdata_apps WHERE cdata_groups.group_name=@group AND " +
					"cdata_apps.app_name=@app AND cdata_groups.app_id=cdata_apps.id)";
		SqliteCommands.Query(c, (string)provider, (string)conn, (string)cmd, "", gp as MelmeTro.RSBItem);

		cmd = "DELETE FROM cdata_groups WHERE group_name=@group AND " +
					"app_id=(SELECT cdata_apps.id FROM cdata_apps WHERE cdata_apps.app_name=@app)";
		SqliteCommands.Query(c, (string)provider, (string)conn, (string)cmd, "", gp as MelmeTro.RSBItem);

		object dbonly = c.GetInput("dbonly");
		// The profile manager is used only when dbonly is empty or "false" in any case.
		if (StringHelper.IsNullOrEmpty((string)dbonly) || PemEncoding.EqualsIgnoreCase((string)dbonly, "false")) {
			if (orgname != null && !IsWithinDataDir(Path, (string)orgname)) {
				throw new ArgumentException("The organization name does not refer to a location inside the data directory.");
			}
			object partner = new QuadeRix.ProfileManager(null, this);

			((QuadeRix.ProfileManager)partner).GetConfigValue(Path);
			((QuadeRix.ProfileManager)partner).LoadPartner((string)orgname);

			c.SetOutput("success", "True");
		}
}catch(Exception e){
// Any failure, whether in the queries, the directory check or the profile manager, sets success to
// False and is rethrown wrapped under the name DeletePartner.
c.SetOutput("success", "False");
throw As2Helpers.CreateError("DeletePartner", StringHelper.ExceptionMessage(e));
}finally{
// Runs on both success and failure, so the output item is pushed even when an error is thrown.
c.PushItem();
}

}

	/// <summary>
	/// Both paths are made absolute, which resolves ".." segments and lets an absolute name replace
	/// the base. With base "/data", the name "../etc" becomes "/etc" and gives false, while "p1"
	/// becomes "/data/p1" and gives true. An empty baseDir means the current directory, and case is
	/// ignored.
	/// </summary>
	private static bool IsWithinDataDir(string baseDir, string name) {
		string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
		string target = System.IO.Path.GetFullPath(System.IO.Path.Combine(root, name));
		// The trailing separator stops a sibling such as "/data2/x" from passing as inside
		// "/data".
		root = root.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
		return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
	}

	  /// <summary>
           /// Gets the the given date and time value with the given Kind value.
           /// </summary>
           /// <param name="dateTime">Date and time value to encapsulate.</param>
           /// <param name="kind">One of the enumeration values that indicates the time zone used by this DateTime object.</param>
           /// <returns>Formated DateTime</returns>
           internal static System.DateTime ConvertTimeKind(System.DateTime dateTime, System.DateTimeKind kind, char check1, int check2) {
               // SpecifyKind keeps the ticks and changes only Kind, so no time zone conversion
               // takes place.
               System.DateTime result;
               result = dateTime;
               result = System.DateTime.SpecifyKind(dateTime, kind);
               return result;
           }
           
	}
}
