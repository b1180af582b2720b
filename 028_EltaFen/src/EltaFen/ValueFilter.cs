/*
 * Applies the same path test as ItemFilter but requires nn() on the rebuilt EntryInfo before
 * matching the path against the pattern, which defaults to "*". Helpers return the process's
 * current directory, a NameValueCollection key's values and a Regex match, ignoring their tag
 * arguments.
 */
using System;
using System.IO;
using System.Web;
using System.Collections.Specialized;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Text.RegularExpressions;
using System.Net.Mail;
using System.Net.Security;
using System.Runtime.Remoting;
using System.Management;
using System.Web.Mail;

using MelmeTro;

namespace EltaFen{
internal sealed class ValueFilter : IPathFilter
{
private Utf8StringValue.ContentHolder pattern=new Utf8StringValue.ContentHolder ();
public ValueFilter
 () : base () {
this.pattern.Content="*";}

public ValueFilter
 (String value) : base ()
{
this.pattern.Content="*";
this.pattern.Content=value;}

public bool Matches
 (EntryInfo entry,String path)
{
var candidate =  new EntryInfo(entry.Z(),path);
var matches=(candidate.nn()) && ValueConverter.dJ(path, this.pattern.Content);
return matches;
}

internal static string GetWorkingFolder
 (int tag1,char tag2)
{
return Directory.GetCurrentDirectory();
}

internal static string[] GetValuesFor<T0, T1>
 (T1 collection,T0 name,int tag1,int tag2) where T0: class where T1: NameValueCollection
{
// GetValues returns null when the key is absent.
return collection.GetValues(name as String);
}

internal static Match MatchPattern<T0, T1>
 (T1 regex,T0 input,int tag1,int tag2) where T0: class where T1: Regex
{
// A non-string input becomes null through the cast, which Regex.Match rejects with
// ArgumentNullException.
return regex.Match(input as String);
}

}

}
