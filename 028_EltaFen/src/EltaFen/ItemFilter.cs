/*
 * Accepts a path when an EntryInfo rebuilt from entry.Z() and that path passes nH, and the path
 * matches the stored pattern through ValueConverter.dJ; the pattern defaults to "*". Static
 * helpers wrap Math.Min, String.IndexOf and the Windows Forms message-loop check, ignoring their
 * tag arguments.
 */
using System;
using System.Web;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Net.Mail;
using System.Net.Security;
using System.Runtime.Remoting;
using System.Management;
using System.Web.Mail;

using MelmeTro;

namespace EltaFen{
internal sealed class ItemFilter : IPathFilter
{

private Utf8StringValue.ContentHolder pattern=new Utf8StringValue.ContentHolder ();
[StructLayout(LayoutKind.Auto)]
internal struct ItemMapping
{
internal ResourceNode Source;
internal ResourceNode Target;
internal String Label;
internal int Order;}

public ItemFilter
 () : base () {
this.pattern.Content="*";}

public ItemFilter
 (String value) : base ()
{
// The default is overwritten at once, so the stored pattern is exactly the given value.
this.pattern.Content="*";
this.pattern.Content=value;}

public bool Matches
 (EntryInfo entry,String path)
{
var candidate =  new EntryInfo(entry.Z(),path);
// The && short-circuits, so dJ is reached only when nH passes.
var matches=(candidate.nH()) && ValueConverter.dJ(path, this.pattern.Content);
return matches;
}

internal static int SmallerOf
 (int first,int second,char tag1,char tag2)
{
return Math.Min (first,second);
}

internal static int IndexOfChar<T0>
 (T0 text,char value,int tag1,short tag2) where T0: class
{
return (text as String).IndexOf(value);
}

internal static bool IsMessageLoopRunning
 (int tag1,short tag2)
{
// True when the calling thread runs a Windows Forms message loop.
return System.Windows.Forms.Application.MessageLoop;
}

}
}
