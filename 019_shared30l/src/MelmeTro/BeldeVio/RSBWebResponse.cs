/*
 * Implements three engine operations that describe other operations: one pushes a feed item per
 * matching operation entry, one produces the attribute details of a single operation, and one
 * lists profile attributes with the connectors and operations that use them. Each reads its
 * parameters through RSBContext.GetInput and writes results with SetOutput, then PushItem. The
 * detail paths hand an OperationDocument to nt together with the current QuerySession. GetProfile
 * calls rsbListOperations with listsource=true and reads the rsb:source attribute of each returned
 * item, the same attribute addOperationInfo fills with space-separated Domain values.
 * ListOperations also carries small static wrappers around framework and native calls.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using MelmeTro;
using MelmeTro.ServiceTableOps;
using shared30l;

namespace MelmeTro.BeldeVio
{
    /// <summary>
    /// Operation that emits one item per operation entry; each entry is filtered and expanded by
    /// addOperationInfo.
    /// </summary>
    public class ListOperations : RSBOperation
    {
        /// <summary>
        /// When true, addOperationInfo also collects the Domain values of the document's providers
        /// into rsb:source; it starts false.
        /// </summary>
        private bool all = false;

        /// <summary>
        /// Pushes one item for op only when its assembly or type name passes the listinfo filter
        /// and its connector prefix passes the conn filter; otherwise it writes nothing.
        /// </summary>
        private void addOperationInfo(RSBContext ctx, OperationEntry op, string listinfo, string conn)
        {
            // Connector prefix of the assembly name; it stays empty when the lookup below returns
            // -1.
            string m = "";
            // BufferCopier.K is given the assembly name and '.', and its result is used as the cut
            // position for the prefix below.
            int i = shared30l.BufferCopier.K(op.AssemblyName, '.', 445, 436);
            if (i != -1)
            {
                m = shared30l.ImportElement.SubstringOf(op.AssemblyName, 0, i, 892, 831);
            }

            // The entry qualifies when either the full assembly name or the short type name passes
            // ErrorMatcher.MY against listinfo.
            if (shared30l.ErrorMatcher.MY(op.AssemblyName, listinfo) || shared30l.ErrorMatcher.MY(op.TypeName, listinfo))
            {
                // The connector matches in any of three forms: the prefix tested against conn
                // directly, or compared through StringChecks.p with the key built from "MelmeTro."
                // and conn, or with the key built from "MelmeTro.", conn and "ops"; both sides go
                // through TransformText first.
                if (shared30l.ErrorMatcher.MY(m, conn)
                    || shared30l.StringChecks.p(shared30l.EncodedSettingsSequence.TransformText(m, 22, 98), shared30l.CryptoParameters.ConcatStrings("MelmeTro.", shared30l.EncodedSettingsSequence.TransformText(conn, 587, 575), 644, 667), 896, 995)
                    || shared30l.StringChecks.p(shared30l.EncodedSettingsSequence.TransformText(m, 873, 797), shared30l.RandomSource.JoinParts("MelmeTro.", shared30l.EncodedSettingsSequence.TransformText(conn, 108, 24), "ops", 664, 749), 494, 397))
                {
                    // The document is named after the assembly and loaded from the entry's Label
                    // text, so description, info and providers all come from that text.
                    OperationDocument w = new OperationDocument(op.AssemblyName);
                    w.nl(op.Label);
                    ctx.SetOutput("rsb:name", op.AssemblyName);
                    ctx.SetOutput("rsb:shortname", op.TypeName);
                    ctx.SetOutput("rsb:description", w.N());
                    ctx.SetOutput("rsb:connector", m);
                    ctx.SetOutput("rsb:library", op.MapKey);
                    // The full info text is written only when the listinfo input passes the
                    // IsRootedPath check; otherwise rsb:info is omitted from the item.
                    if (shared30l.LocalAddressHelper.IsRootedPath(ctx.GetInput("listinfo"), 955, 958))
                    {
                        string info = ScriptHelpers.GetInfoText(w);
                        ctx.SetOutput("rsb:info", info);
                    }

                    // For example, provider domains "a", "" and "b" pass only "a" and "b" through
                    // IsDifferent, so rsb:source becomes " a b" with a leading space.
                    if (this.all)
                    {
                        string src = "";
                        int a = 0;
                        // Walks every provider in w.cnx by index from zero up to the count
                        // returned by nU.
                        while (a < w.cnx.nU())
                        {
                            string i1 = ((ProviderOptions)w.cnx.N(a)).Domain;
                            if (shared30l.RsaKeyFactory.IsDifferent(i1, "", 260, 372))
                            {
                                src += " " + i1;
                            }
                            a++;
                        }

                        ctx.SetOutput("rsb:source", src);
                    }

                    // The item title is "Operation: " followed by the short type name, and its
                    // content is the same text written to rsb:description.
                    ctx.PushItem("Operation: " + op.TypeName, w.N());
                }
            }
        }

        /// <summary>
        /// Returns the XML that declares this operation's inputs and outputs;
        /// RsbNamespaceDeclaration is inserted right after the opening rsb:info tag.
        /// </summary>
        public string Info()
        {
            string info = @"
				<rsb:info desc='Lists the operations available to the engine or in the specified assembly.' treatas='list'>";
            info += ScriptHelpers.RsbNamespaceDeclaration +
                    @"
                    <input name=mask desc='To select the operations listed based on name.' default='*' />
                    <input name=connector desc='To select the operations listed based on connector.' default='*' />
                    <input name=connector_info desc='The complete info of a connector.' style='multi-line'/>
                    <input name=info_file desc='The file from which to read the info.'/>
                    <input name=listinfo desc='To optionally list the entire info of the operation.' default='false' value='false, true'/>
        					  <output name=rsb:name desc='The name of the operation.'/>
        					  <output name=rsb:description desc='Brief description of what the operation does.'/>
        					  <output name=rsb:shortName desc='The alias of the operation.'/>
                    <output name=rsb:connector desc='The name of the connector.'/>
                    <output name=rsb:library desc='The library that contains this operation.'/>
                    <output name=rsb:info desc='Info of the operation.'/>
				</rsb:info>";
            return info;
        }

        /// <summary>
        /// Returns the status text of the HTTP response as the framework reports it.
        /// </summary>
        internal static string GetStatusDescription(HttpWebResponse response, int key1, int key2)
        {
            return response.StatusDescription;
        }

        /// <summary>
        /// Passes the native certificate context handle to the WinSSL free call and returns that
        /// call's integer result unchanged.
        /// </summary>
        internal static int FreeCertificateContext(IntPtr context, int key1, int key2)
        {
            return nsoftware.Sys.Internal.Public.WinSSL.CertFreeCertificateContext(context);
        }

        /// <summary>
        /// Splits with String.Split, so empty pieces between adjacent separators are kept; a null
        /// or empty separator array splits on whitespace.
        /// </summary>
        internal static string[] SplitText(string text, char[] separators, int key1, int key2)
        {
            return text.Split(separators);
        }

        /// <summary>
        /// Copies length bytes starting at startIndex into unmanaged memory; Marshal.Copy throws
        /// when the range runs past the end of source, and destination must already hold at least
        /// length bytes.
        /// </summary>
        internal static void CopyBytesToPointer(byte[] source, int startIndex, IntPtr destination, int length, int key1, int key2)
        {
            Marshal.Copy(source, startIndex, destination, length);
        }
    }

    /// <summary>
    /// Operation that returns the attribute details of one operation, taken from an embedded
    /// resource, an operation cache, a named assembly, literal info XML, or a script file.
    /// </summary>
    public class GetInfo : RSBOperation
    {
        /// <summary>
        /// Chooses one source for the info text, builds an OperationDocument from it and hands it
        /// to nt; every path either ends in nt or throws an RSBException.
        /// </summary>
        public void Exec(RSBContext ctx)
        {
            bool resource = false;
            RssScriptContext rctx = (RssScriptContext)ctx;
            QuerySession session = rctx.GetContext();
            // Stays at OperationDocument.K unless the type input matches one of the three names
            // tested below.
            int targettype = OperationDocument.K;
            OperationEntry uc = null;
            string name = ctx.GetInput("name");
            string type = ctx.GetInput("type");
            string an = ctx.GetInput("assembly");

            string opName = name;
            string info_xml = ctx.GetInput("info_xml");
            string info_file = ctx.MapPath(ctx.GetInput("info_file"));
            // The type input goes through TransformText and then StringChecks.p against "input",
            // "output" and "namespace", in that order; the first match picks the target type.
            if (shared30l.StringChecks.p(shared30l.EncodedSettingsSequence.TransformText(type, 445, 457), "input", 892, 799))
            {
                targettype = OperationDocument.Y;
            }
            else if (shared30l.StringChecks.p(shared30l.EncodedSettingsSequence.TransformText(type, 22, 98), "output", 587, 552))
            {
                targettype = OperationDocument.x;
            }
            else if (shared30l.StringChecks.p(shared30l.EncodedSettingsSequence.TransformText(type, 644, 752), "namespace", 896, 995))
            {
                targettype = OperationDocument.n;
            }

            // resource starts false and is changed only through the ref argument of TryParseBool.
            shared30l.NamespaceDeclaration2.TryParseBool(ctx.GetInput("isresource"), ref resource, 494, 445);
            if (resource)
            {
                System.Reflection.Assembly wa = shared30l.HmacHelper.GetOwnAssembly(955, 970);
                try
                {
                    // The resource named by the name input is opened from this assembly's own
                    // manifest resources, read fully, and parsed as script text.
                    System.IO.StreamReader sr = new StreamReader(shared30l.ManifestResource.OpenResource(wa, name, 260, 328));
                    if (sr == null)
                    {
                        throw new RSBException("getinfo:invalid_resource",
                                               shared30l.RandomSource.JoinParts("The resource '", name, "' was not found or it has syntactical errors.", 138, 255));
                    }

                    string t = RSBLinkButton.Y(sr, 23, 90);
                    shared30l.TypedValueNode.CloseReader(sr, 601, 524);
                    ScriptParser sl = new ScriptParser(null);
                    sl.Parse(null, name, t, null, null);
                    // Only the mask is applied here before nt; the type input's target is not
                    // assigned on this path.
                    OperationDocument wn = sl.Script.h();
                    wn.cnw = ctx.GetInput("mask");
                    wn.nt(session);
                }
                catch (Exception ex)
                {
                    throw new RSBException("getinfo:invalid_resource",
                                           shared30l.RandomSource.JoinParts("The resource '", name, "' was not found or it has syntactical errors.", 287, 362));
                }
            }
            else
            {
                string feedname = session.settings.U;
                // Lookup runs only when info_xml is null or TextComparer.M holds against an empty
                // string; otherwise the supplied XML is used directly under the operation name.
                if (!(info_xml != null) || MelmeTro.FeedOps.Union.TextComparer.M(info_xml, "", 875, 886))
                {
                    OpCache oc = null;

                    // Without an assembly input, the entry comes from an operation cache read from
                    // info_file when one is given.
                    if (null == an)
                    {
                        if (null != info_file && shared30l.RsaKeyFactory.IsDifferent(info_file, "", 308, 324))
                        {
                            oc = new OpCache();
                            oc.updateFromFile(info_file);
                        }
                        else
                        {
                            // Without info_file, the cache is built for the session's environment;
                            // it is loaded from memory first and is generated and stored only when
                            // updateFromMem returns false.
                            string cc = session.GetEnvironment();
                            oc = oc = new OpCache(null, cc, session.userContext, session.settings.U);
                            if (!oc.updateFromMem())
                            {
                                oc.generateCache();
                                oc.cacheToMem();
                            }
                        }

                        // ToOperationClassName may map the requested name; a null result keeps the
                        // name as given.
                        string old_name = ScriptHelpers.ToOperationClassName(name);
                        if (null != old_name)
                        {
                            name = old_name;
                        }

                        // The key built from "MelmeTro." and the name is tried first, and the bare
                        // name only when that lookup returns null.
                        uc = (OperationEntry)shared30l.NetworkHelper.GetSortedValue(oc.olist, shared30l.CryptoParameters.ConcatStrings("MelmeTro.", name, 1012, 1003), 271, 356);
                        if (null == uc)
                        {
                            uc = (OperationEntry)shared30l.NetworkHelper.GetSortedValue(oc.olist, name, 560, 603);
                        }
                    }
                    else
                    {
                        // With an assembly input, the path is normalized and searched by
                        // AssemblyOperationFinder; hq.m and the hq.r plus hq.cqr pair are the two
                        // result forms handled.
                        string testcon_fn = shared30l.HttpFileService.NormalizePath(an, 568, 539);
                        AssemblyOperationFinder eng = new AssemblyOperationFinder(testcon_fn, session.userContext);
                        LookupResult hq = eng.Yi(name, 1);
                        if (null != hq)
                        {
                            if (null != hq.m)
                            {
                                uc = new OperationEntry();
                                uc.AssemblyName = shared30l.FeedAuthOperation.GetTypeFullName(hq.m, 72, 59);
                                uc.TypeName = ScriptHelpers.ToFormatterName(shared30l.FeedAuthOperation.GetTypeFullName(hq.m, 247, 132), 1);
                                object o = shared30l.EncodedSettingsSequence.CreateInstance(hq.m, 223, 171);
                                // The label is the string returned by invoking the method named
                                // "Info" on an instance created through CreateInstance.
                                uc.Label = (string)shared30l.RsbCallHandler.InvokeMethod(shared30l.ApplicationStateAccessor.GetMethodByName(hq.m, "Info", 288, 298), o, null, 980, 944);
                                // MapKey is the file name of the assembly's location, passed
                                // through TransformText.
                                uc.MapKey = shared30l.EncodedSettingsSequence.TransformText(OperationEntry.ExtractFileName(shared30l.AssemblyLocator.GetAssemblyLocation(shared30l.CertInfoSequence.GetTypeAssembly(hq.m, 173, 212), 890, 769), 193, 154), 386, 502);
                            }
                            else if (null != hq.r && null != hq.cqr)
                            {
                                uc = new OperationEntry();
                                AssemblyOperationInfo op = new AssemblyOperationInfo(hq.r, hq.cqr);
                                string n1 = OperationEntry.ExtractFileName(hq.r, 766, 677);
                                // The assembly name is the start of n1, cut at StringChecks.e of
                                // n1 minus four, joined by "." with hq.cqr.
                                uc.AssemblyName = shared30l.RandomSource.JoinParts(shared30l.ImportElement.SubstringOf(n1, 0, shared30l.StringChecks.e(n1, 843, 808) - 4, 287, 348), ".", hq.cqr, 284, 361);
                                uc.TypeName = ScriptHelpers.ToFormatterName(uc.AssemblyName, 1);
                                uc.Label = op.Info();
                                uc.MapKey = n1;
                            }
                        }
                    }

                    // When no entry was found, the name is treated as a script path under MapPath,
                    // and parse failures are reported with the underlying exception message.
                    if (null == uc)
                    {
                        ScriptParser df = null;
                        try
                        {
                            df = new ScriptParser(ctx.MapPath(name));
                            df.ParseScript();
                        }
                        catch (Exception ex)
                        {
                            throw new RSBException("rsb:getinfo",
                                                   "Could not get the Info for the script '" + name +
                                                   "' because of the following error. " + ex.Message);
                        }

                        if (null != df && null != df.Script)
                        {
                            OperationDocument wn = df.Script.h();
                            // A script that yields no document still gets one, named from the
                            // resolved path and flagged with coj.
                            if (null == wn)
                            {
                                wn = new OperationDocument(WebUtils.ResolveItemName(ctx.MapPath(name)));
                                wn.coj = true;
                            }

                            wn.coh = targettype;
                            wn.cnw = ctx.GetInput("mask");
                            wn.nt(session);
                            // Returning here skips the shared build at the end, which needs
                            // info_xml that this path never sets.
                            return;
                        }
                        else
                        {
                            throw new RSBException("getinfo:invalid_script",
                                                   "The script '" + name + "' was not found or it has syntactical errors.");
                        }
                    }
                    else
                    {
                        // A found entry supplies both the document name (its MapKey) and the info
                        // XML (its Label) for the shared build below.
                        opName = uc.MapKey;
                        info_xml = uc.Label;
                    }
                }

                // Shared end for supplied info_xml and found entries: the document is named, gets
                // the target type and mask, loads the XML through nl, then goes to nt.
                OperationDocument xw = new OperationDocument(opName);
                xw.coh = targettype;
                xw.cnw = ctx.GetInput("mask");
                xw.nl(info_xml);
                xw.nt(session);
            }
        }

        /// <summary>
        /// Declares this operation's inputs and outputs; type accepts all, input, output or
        /// namespace, and the list is inserted after InfoNamespaceDeclaration.
        /// </summary>
        public string Info()
        {
            string info = @"
				<rsb:info desc='Gets the usage information for an operation.' treatas='list'>" +
                          ScriptHelpers.InfoNamespaceDeclaration +
                          @"
					<input name=name desc='Name of the operation.' required='true'/>
                    <input name=info_xml desc='If info_xml is specified the operation simply generates a feed out of it.' default='' style='multi-line'/>
                    <input name=info_file desc='If info_file (contains info of the entire connector) is specified the named operation is searched and its info is retrieved.'/>
                    <input name=type desc='The type of attributes to list.' default=all value='all, input, output, namespace'/>
                    <input name=mask desc='List only the attributes whose name matches to the specified mask.' default='*'/>
					      <input name=assembly desc='The name of the assembly to probe for the specified operation.'/>
                    <output name=name desc='The name of the input or output attribute.'/>
                    <output name=type desc='The type of the attribute - input or output.'/>
                    <output name=description desc='Brief text describing the attribute.'/>
                    <output name=source desc='An optional profile element from which the input value may be read.'/>
                    <output name=required desc='If the attribute is required or not - only for input attributes.'/>
                    <output name=default desc='The default for an input attribute if specified.'/>
                    <output name=group desc='The group to which an attribute belongs. Useful for grouping a set of input attributes.'/>
                    <output name=value# desc='The values that an attribute will accept. It is specified only for attributes that are an enumeration.'/>
                    <output name=style desc='The preferred display style for an input attribute. This is to help in designing forms based on inputs to the operation.'/>
                    <output name=ns desc='The namespace the output attribute belongs to.'/>
				</rsb:info>";
            return info;
        }
    }

    /// <summary>
    /// Operation that lists profile attributes and, for each, the connectors and operations whose
    /// rsb:source refers to it; it also acts as the callback that collects those references.
    /// </summary>
    public class GetProfile : RSBOperation, RSBCallback
    {
        public string Info()
        {
            string info = @"
				<rsb:info desc='Shows the attributes held in the profile.'>
                     " + ScriptHelpers.RsbNamespaceDeclaration +
                          @"
					<input name=mask desc='The pattern to use to filter profile attributes.' default='*'/>
                    <input name=source desc='The profile to be listed. Options are set and missing.' default='set'/>
					<output name=name desc='The name of the profile attribute.'/>
                    <output name=value desc='The current value of the profile attribute.'/>
                    <output name=connector# desc='The connectors that use this profile entry.'/>
                    <output name=operation# desc='The operations that use this profile entry.'/>
				</rsb:info>";
            return info;
        }

        /// <summary>
        /// One profile name with its current value and the distinct connectors and operations that
        /// reference it.
        /// </summary>
        private sealed class ProfileEntry
        {
            public System.Collections.ArrayList Connectors = new System.Collections.ArrayList();
            public System.Collections.ArrayList Operations = new System.Collections.ArrayList();

            public string Value = "";
            public string Name = "";
        }

        /// <summary>
        /// Both lists are keyed by attribute name; FireItem adds names it cannot find in
        /// profileEntries to missingEntries.
        /// </summary>
        private System.Collections.SortedList profileEntries = new System.Collections.SortedList();
        private System.Collections.SortedList missingEntries = new System.Collections.SortedList();

        /// <summary>
        /// Fills profileEntries from the profile, adds references through the rsbListOperations
        /// callback, then emits the entries that pass the mask.
        /// </summary>
        public void Exec(RSBContext ctx)
        {
            RssScriptContext rctx = (RssScriptContext)ctx;
            QuerySession session = rctx.GetContext();
            string mask = ctx.GetInput("mask");
            string source = ctx.GetInput("source");
            ItemAttributes pm = session.LookupItem(ProfileContext.ProfileKey);
            // Rebuilt on each call, so values from an earlier Exec on the same instance are not
            // reused.
            profileEntries = new System.Collections.SortedList();
            // Every attribute name in the profile is loaded, with its current value, before any
            // references are collected.
            StringList arn = pm.ListNames("*");
            for (int a = 0; a < arn.nU(); a++)
            {
                ProfileEntry o = new ProfileEntry();
                string key = (string)arn.N(a);
                o.Name = key;
                o.Value = pm.GetAttr(key);
                shared30l.ProgressTracker.AddOrUpdate(profileEntries, key, o, 873, 791);
            }

            // This object is passed as the callback argument; FireItem is its RSBCallback member
            // that receives the listed items.
            ctx.Call("rsbListOperations?listsource=true", null, this, null);
            // With source "missing" as judged by TextComparer.M, the listing switches to a copy of
            // missingEntries, whose values are empty because they were never read from the
            // profile.
            if (MelmeTro.FeedOps.Union.TextComparer.M(source, "missing", 878, 883))
            {
                profileEntries = new System.Collections.SortedList(missingEntries);
            }

            // Keys are taken from the sorted list, so items come out in key order, and only names
            // passing ErrorMatcher.MY against the mask are emitted.
            foreach (String name in shared30l.Pkcs12AttrSet.GetSortedKeys(profileEntries, 22, 49))
            {
                if (shared30l.ErrorMatcher.MY(name, mask))
                {
                    ProfileEntry o = (ProfileEntry)shared30l.NetworkHelper.GetSortedValue(profileEntries, name, 136, 227);
                    ctx.SetOutput("name", o.Name);
                    ctx.SetOutput("value", o.Value);
                    // connector# and operation# are written once per stored reference, so an
                    // attribute used by three connectors yields three connector# values in one
                    // item.
                    for (int a = 0; a < o.Connectors.Count; a++)
                    {
                        ctx.SetOutput("connector#", (String)shared30l.ListPair.ItemAt(o.Connectors, a, 763, 679));
                    }

                    for (int a = 0; a < o.Operations.Count; a++)
                    {
                        ctx.SetOutput("operation#", (String)shared30l.ListPair.ItemAt(o.Operations, a, 764, 672));
                    }

                    ctx.PushItem();
                }
            }
        }

        /// <summary>
        /// Runs once per item from the operation listing; items without rsb:source are ignored.
        /// </summary>
        public void FireItem(RSBItem item)
        {
            string source = item.GetAttr("rsb:source");
            if (null != source)
            {
                // rsb:source is split with SplitKeyValues, and each piece names one profile
                // attribute.
                StringList m_al = WebUtils.SplitKeyValues(source, null);
                for (int a = 0; a < m_al.nU(); a++)
                {
                    // A name is looked up in profileEntries first and then in missingEntries, so a
                    // name that is set in the profile never enters missingEntries.
                    ProfileEntry o = (ProfileEntry)shared30l.NetworkHelper.GetSortedValue(profileEntries, (String)m_al.N(a), 611, 520);
                    if (null == o)
                    {
                        o = (ProfileEntry)shared30l.NetworkHelper.GetSortedValue(missingEntries, (String)m_al.N(a), 766, 661);
                    }

                    if (null == o)
                    {
                        // Unknown names are created in missingEntries with an empty value, and
                        // later items that reuse the name find this same entry.
                        o = new ProfileEntry();
                        shared30l.ProgressTracker.AddOrUpdate(missingEntries, (String)m_al.N(a), o, 730, 677);
                    }

                    o.Name = (String)m_al.N(a);
                    // The item's connector and short operation name go through AddOrIndexOf on the
                    // entry's two lists.
                    Asn1Object.AddOrIndexOf(o.Connectors, item.GetAttr("rsb:connector"), 51, 63);
                    Asn1Object.AddOrIndexOf(o.Operations, item.GetAttr("rsb:shortname"), 437, 441);
                }
            }
        }
    }
}
