/*
 * Runs bus operations and script resources against a BusContext. OperationCall takes an
 * RSBOperation directly or looks it up by name. It builds the operation's OperationInfo schema
 * once, merges parameters parsed from its label and base path with the popped item, and runs the
 * operation through an OperationContext. Unexpected exceptions are rethrown as RSBException keyed
 * by the operation name. ResourceExecutor chooses a CompiledScript from the scheme prefix of a
 * resource name and runs it in a child context that it creates with itself as responder. Its
 * Finish pushes results back to the parent and records outputs for caching, while InfoExecutor
 * runs in the caller's own context and forwards Finish to the previous responder.
 */
using System;
using System.Collections;
using System.Web;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using Microsoft.Win32;

using MelmeTro; //Hide RSSBus* classes under RSSBus namespace
using EltaFen;

namespace EltaFen
{
    /// <summary>
    /// Calls an operation, either looked up by its name or given directly.
    /// </summary>
    internal sealed class OperationCall : LoaderBase
    {
        /// <summary>
        /// For named operations, the first piece parsed from the script; for a directly given
        /// operation, "RSBOperation". It is passed to the OperationInfo constructor.
        /// </summary>
        private string m_ssType;
        /// <summary>
        /// Appended to the label each time Execute parses the parameters again.
        /// </summary>
        private string m_ssBasePath;
        /// <summary>
        /// Given by the constructor, or resolved by key on the first GetResult or Execute and then
        /// reused.
        /// </summary>
        private RSBOperation m_oOp;
        /// <summary>
        /// Built once by whichever of GetResult and RunOperation runs first, then shared by both.
        /// </summary>
        private OperationInfo m_pOpSchema;
        /// <summary>
        /// Label holds the raw script text, Key the name used for lookup and in exception messages,
        /// Details the parsed parameters.
        /// </summary>
        private ItemData.NameValueHolder m_opData;

        public OperationCall(string ssScript)
        {
            // One-element array that ValueConverter.P fills; its first entry becomes the lookup
            // key and the schema type.
            string[] ssPieces = new string[1];
            m_opData = new ItemData.NameValueHolder();
            m_ssBasePath = "";
            m_opData.Details = new FeedData();
            m_pOpSchema = null;
            m_opData.Label = ssScript;
            ValueConverter.P(ssScript, m_opData.Details, ssPieces);
            m_opData.Key = ssPieces[0];
            m_ssType = m_opData.Key;
        }

        public OperationCall(RSBOperation rsbOp)
        {
            m_opData = new ItemData.NameValueHolder();
            m_opData.Label = "";
            m_ssBasePath = "";
            m_opData.Details = new FeedData();
            m_pOpSchema = null;
            m_oOp = rsbOp;

            // The "as string" cast leaves Key null when p does not return a string.
            m_opData.Key = ValueConverter.p(rsbOp) as string;
            m_ssType = "RSBOperation";
        }

        public OperationInfo GetResult(BusContext brisaRo)
        {
            if(m_oOp==null)
                m_oOp = brisaRo.GetOperation(m_opData.Key);
            // The schema is loaded only when Info() returns a string; any other result leaves an
            // empty OperationInfo of this type.
            if(m_pOpSchema==null)
            {
                m_pOpSchema = new OperationInfo(m_ssType);
                object oinfo = m_oOp.Info();
                if (oinfo as string != null) {
                    m_pOpSchema.LoadFromUrl(oinfo as string);
                }
            }
            return m_pOpSchema as OperationInfo;
        }

        public void SetBasePath(string name)
        {
            m_ssBasePath = name;
        }

        /// <summary>
        /// Run this operation
        /// </summary>
        /// <param name="brisaRo">RSSBus Object</param>
        public void Execute(BusContext brisaRo, bool useSaved)
        {
            // The parameters are reset on every run and parsed again from the label plus
            // base path.
            m_opData.Details = new FeedData();
            if(m_oOp==null)
            {

                m_oOp = brisaRo.GetOperation(m_opData.Key);

            }
            // A null pieces array is passed because only the parameters are wanted here; the key
            // was fixed at construction.
            ValueConverter.P(m_opData.Label + m_ssBasePath, m_opData.Details, null);
            RunOperation(m_oOp, brisaRo);
        }


        internal sealed class CallState
        {
            internal bool hasItems;
            internal string message;
            internal ArrayList items;
        }
        /// <summary>
        /// Replays the stored items if the operation has any registered,
        /// otherwise runs the operation normally.
        /// </summary>
        private void Op_Exec(RSBOperation exOp, OperationContext rt)
        {
            // -1 means no stored items are registered for this operation and it runs normally.
            // Otherwise the operation itself is never executed.
            int testID = SolviTiaor.FindOperationIndex(exOp);
            if (testID != -1)
            {
                // The input item, passed through yr, is recorded at the found index before the
                // stored items are replayed.
                RssBusItem inputItem = new RssBusItem(((RssBusItem)rt.GetInputItem()).GetItem().yr("*", true));
                SolviTiaor.AddItemAt(inputItem, testID);
                RSBItem[] childItems = (RSBItem[])SolviTiaor.GetItemsAt(testID);
                // Each stored item is copied into the output item and pushed, so three stored
                // items yield three results.
                for (int ii = 0; ii < childItems.Length; ii++)
                {
                    RSBItem childItem = rt.GetOutputItem();
                    childItem.CopyFrom(childItems[ii]);
                    rt.PushItem(); //Save intermediate results
                }
            }
            else
            {
                exOp.Exec(rt); //run op normally
            }
        }

        /// <summary>
        /// Sets up the input, schema and output items and runs the operation.
        /// </summary>
        /// <param name="rsbOp"></param>
        public void RunOperation(RSBOperation rsbOp, BusContext brisaro)
        {
            // The same lazy schema setup as in GetResult, so either method may be called first.
            if(m_pOpSchema == null)
            {
                m_pOpSchema = new OperationInfo(m_ssType);
                object Resource_Schema = rsbOp.Info();
                if(Resource_Schema as string != null) {
                    m_pOpSchema.LoadFromUrl(Resource_Schema as string);
               }
            }
            // In "info" mode only the schema's b method runs, and the operation and its parameter
            // handling are skipped.
            if(brisaro.Options.l != null && brisaro.Options.l.Equals("info"))
            {
                m_pOpSchema.b(brisaro);
            }
            else
            {
                // Values from the popped item are merged over those parsed from the label.
                m_opData.Details.qg(brisaro.PopItem());
                object lSchemaItem = m_pOpSchema.BuildSummaryItem(m_opData.Details, brisaro);
                // With a non-strict schema, all Details are merged over the summary item built
                // from them.
                if(!m_pOpSchema.Strict)
                {
                    ((FeedData)lSchemaItem).qg(m_opData.Details);
                }
                RssBusItem  lSchmInfo = new RssBusItem((FeedData)lSchemaItem);
                // PopOutput is called twice: the first result is wrapped as the output item, and
                // the second is the item that gets _path.
                RssBusItem  lOpInfo =   new RssBusItem(brisaro.PopScope());
                RssBusItem  lOutInfo = new RssBusItem(brisaro.PopOutput());
                object lOpItem = brisaro.PopOutput();

                string lmPrefix = m_pOpSchema.GetCurrentPrefix();
                // The prefix is applied only when ValueConverter.b is false for it.
                if(!ValueConverter.b(lmPrefix))
                {
                    lOpInfo.SetNamespacePrefix(lmPrefix);
                }

                // _path is set just before the run and cleared in finally, so it is removed even
                // when the operation throws.
                try
                {
                    // Add the path to _path which contains the full path
                    // to this operation file for use by $system.currentdirectory type macros
                    ((FeedData)lOpItem).yV("_path", (string)brisaro.PathStack.m());
                    Op_Exec(rsbOp, new OperationContext(brisaro, lSchmInfo, lOpInfo, lOutInfo, brisaro.PopResponder()));
                }
                catch (System.Exception ee)
                {
                    // LocatedRsbException and ReadOnlyItemException propagate unchanged.
                    if (ee is LocatedRsbException)
                    {
                        throw;
                    }
                    if (ee is ReadOnlyItemException)
                    {
                        throw;
                    }
                    if (ee is RSBException)
                    {
                        RSBException rsbEx = (RSBException)ee;
                        var code = MelmeTro.FeedOps.Union.A<RSBException>(rsbEx, 865, 801);
                        // An RSBException with a null or empty code is replaced by one built from
                        // the operation key, its message and its details; one with a code is
                        // rethrown as is.
                        if (code == null || code.Length == 0)
                        {
                            throw new RSBException(ValueConverter.s(m_opData.Key), ProxyChannel.GetErrorMessage<RSBException>(rsbEx, 374, 291), ContentTypeHandler.GetErrorDetails<RSBException>(rsbEx, '\u009C', 130));
                        }
                        else
                        {
                            throw;
                        }
                    }
                    // Any other exception is wrapped with its message and stack trace as text.
                    throw new RSBException(ValueConverter.s(m_opData.Key), ee.Message, ee.StackTrace);
                }
                finally
                {
                    ((FeedData)lOpItem).yV("_path", (ObjectList)null);
                }
            }

		}
    } //class OperationCall

    /// <summary>
    /// Runs a script resource in a child context and collects the output
    /// items it returns.
    /// </summary>
    internal class ResourceExecutor : LoaderBase, FeedBase
    {
        /// <summary>
        /// The responder popped in Execute; Finish forwards each output to it.
        /// </summary>
        private FeedBase m_passthro;
        /// <summary>
        /// The parent context of the last Execute; Finish pushes outputs onto it.
        /// </summary>
        private BusContext m_context;
        /// <summary>
        /// The script, template or file that runs the resource.
        /// </summary>
        protected internal CompiledScript executor;
        /// <summary>
        /// Output items collected while the resource runs.
        /// </summary>
        protected internal ObjectList collected;
        /// <summary>
        /// Input parameters parsed from the resource name.
        /// </summary>
        protected internal FeedData resourceData;
        /// <summary>
        /// label is the name without its scheme prefix. names[0] is the script path, and names[1],
        /// when set, overrides the child's Options.q. encoding, algorithm and parameters hold the
        /// scope, item and output popped in Execute, and isValid records that Finish pushed an
        /// output.
        /// </summary>
        private KeyQuadSpec.KeyMetadata m_state;
        /// <summary>
        /// Raised only by InfoExecutor.Finish, once per result.
        /// </summary>
        internal int callCount;

        public ResourceExecutor(BusContext brisaRo, string name, string tempName)
        {
            m_state = new KeyQuadSpec.KeyMetadata();
            m_state.names = new string[2];
            m_passthro = null;
            m_context = null;
            m_state.algorithm = null;
            m_state.parameters = null;
            m_state.encoding = null;
            m_state.isValid = false;
            m_state.label = "";
            collected = new ObjectList();
            resourceData = new FeedData();
            bool bIsResource= false;
            bool bIsJar = false;
            bool bIsCompiled = false;
            bool bIsVirtual = false;
            bool bIsTemplate = false;


            if(name.StartsWith("resource://"))
            {
                m_state.label = name.Substring("resource://".Length);
                bIsResource = true;
            }
            else if(name.StartsWith("jar://"))
            {
                m_state.label = name.Substring("jar://".Length);
                bIsJar = true;
            }
            else if(name.StartsWith("compiled://"))
            {
                m_state.label = name.Substring("compiled://".Length);
                bIsCompiled = true;
            }
            else if(name.StartsWith("database://"))
            {
                m_state.label = name.Substring("database://".Length);
                bIsVirtual = true;
            }
            else if(name.StartsWith("template://"))
            {
                m_state.label = name.Substring("template://".Length);
                bIsTemplate = true;
            }else{			
                m_state.label = name;
            }

            ValueConverter.P(m_state.label, resourceData, m_state.names);
            if(bIsTemplate == false && m_state.names[0] != null && m_state.names[0].EndsWith(".xlsx")) {
                bIsTemplate = true;
            }

            if(bIsCompiled)
            {
                executor = new FileExecutor(m_state.names[0], tempName);
            }
            else if(bIsVirtual)
            {
                executor = new ScriptXmlHandler((string)null);
                ((ScriptXmlHandler)executor).ParseScriptText(null, m_state.names[0], ValueConverter.GV(m_state.label), null, null);
            }
            else if(bIsTemplate)
            {
                executor = new RichTemplate(m_state.names[0], tempName);
                ((RichTemplate)executor).Render();
            }
            else if(!bIsResource)
            {
                // An existing file is parsed as a script. Otherwise a compiled class found by the
                // writer under ToClassPath + "." + GetClassName selects FileExecutor, and failing
                // that the name is still parsed as a script file.
                EntryInfo fileTest = new EntryInfo(m_state.names[0]);
                if (fileTest.o()) {
                    // tempName is passed on only when ValueConverter.b is false for it.
                    executor = ValueConverter.b(tempName) ? new ScriptXmlHandler(m_state.names[0]) : new ScriptXmlHandler(m_state.names[0], tempName);
                    ((ScriptXmlHandler)executor).ParseScriptFile();				
                } else {
                    string scriptFile = ValueConverter.bY(m_state.names[0]);
                    if (brisaRo.GetWriter().lD(CodeWriter.ToClassPath(scriptFile) + "." + CodeWriter.GetClassName(scriptFile), 5) != null) {
                        executor = new FileExecutor(scriptFile, tempName);
                    } else {
                        executor = ValueConverter.b(tempName) ? new ScriptXmlHandler(m_state.names[0]) : new ScriptXmlHandler(m_state.names[0], tempName);
                        ((ScriptXmlHandler)executor).ParseScriptFile();
                    }
                }
            }
        }

        public ResourceExecutor(BusContext brisaRo, string name) : this(brisaRo, name, (string)null)
        {
        }

        /// <summary>
        /// Parses the resource parameters again with the given path appended.
        /// </summary>
        public void SetBasePath(string previousResult)
        {
            // Starting from an empty FeedData keeps parameters from an earlier base path from
            // surviving.
            resourceData = new FeedData();
            ValueConverter.P(m_state.label + previousResult, resourceData, null);
        }

        public virtual void Execute(BusContext rt, bool useSaved)
        {
            // A FileExecutor is loaded before its qT() result is used below.
            setPassthru(rt);
            Object savedSource = null, savedScope = null;
            m_state.encoding = rt.PopScope();
            m_state.algorithm = rt.PopItem();
            m_passthro = rt.PopResponder();
            m_state.parameters = rt.PopOutput();
            m_context = rt;
            // The I.W call here is matched by I.t in finally, even when the script throws.
            m_context.Options.I.W(executor.qT());
            // With useSaved, the parent's Source and scope value are handed to the child and
            // copied back after the run.
            if (useSaved) {
                savedSource = rt.Source;
                savedScope = rt.GetScopeValue();
            }
            BusContext child = m_context.CreateChild(this, (StreamAdapter2)savedSource, (StreamAdapter2)savedScope);
            child.Options = m_context.Options;
            // Items named in Options.bnx are copied from the parent to the child only when the
            // parent has them.
            for (int ii = 0; ii < child.Options.bnx.t(); ii++)
            {
                string itemName = (string)m_context.Options.bnx.G(ii);
                if (m_context.Items.X(itemName) != null)
                {
                    child.Items.p(itemName, m_context.Items.X(itemName));
                }
            }
            if (m_state.names[1] != null)
            {
                child.Options.q = m_state.names[1];
            }
            // "_input" receives the resource parameters first and the popped item second, so item
            // values are merged last.
            Object scriptRT = child.GetOrAddItem("_input");
            ((FeedData)scriptRT).qg(resourceData);
            ((FeedData)scriptRT).qg(m_state.algorithm);
            child.ApplyFormatOptions();
            child.IsActive = rt.IsActive;
            // Cleared before the run; Finish sets it, and finally then calls TryPopOutput only if
            // Finish pushed something.
            m_state.isValid = false;
            collected = new ObjectList();
            try {
                executor.qP(child);
                // Collected outputs reach the cache element only after the script finishes without
                // throwing.
                if(collected != null && collected.t() > 0) {
                    executor.qT().E().m(rt, collected);
                }
            } finally {
                if (m_state.isValid)
                    m_context.TryPopOutput();
                m_context.Options.I.t();
                if(useSaved) {
                    rt.Source = child.Source;
                    rt.SetScopeValue(child.GetScopeValue());
                }
            }
        }

        public virtual void Finish(BusContext rt, FeedData output)
        {
            // The scope popped in Execute receives the output through ye, with qw(null) called
            // before writing and again after forwarding.
            m_state.encoding.qw(null);
            m_state.encoding.ye(output, false);
            object topItem = rt.PeekItem();
            object outItem = rt.PopOutput();
            // A reference comparison: merging is skipped when the top item and the output are the
            // same object.
            if ((FeedData)topItem != (FeedData)outItem)
            {
                ((FeedData)topItem).qg((FeedData)outItem);
            }
            m_context.PushOutput((FeedData)topItem);
            m_state.isValid = true;
            m_passthro.Finish(m_context, m_state.encoding);
            m_state.encoding.qw(null);
            if (executor.qT() != null && executor.qT().E() != null)
            {
                object node = executor.qT().E();
                // Outputs are recorded only while the cache element is not completed and
                // canPersist is set. The first entry is a copy of the output popped in Execute,
                // and each output follows it.
                if (!((CacheElement)node).IsCompleted() && ((CacheElement)node).canPersist)
                {
                    if (collected.t() == 0)
                        collected.Add(FeedData.d(m_state.parameters, false));
                    collected.Add(FeedData.d(output, false));
                }
            }
        }

        public OperationInfo GetResult(BusContext brisaRo)
        {
            // Loads a FileExecutor first, so its schema can be read.
            setPassthru(brisaRo);
            CertOptions schema = executor.qT().v();
            return (OperationInfo)schema;
        }

        private void setPassthru(BusContext brisaRo)
        {
            // Only FileExecutor needs loading, and IsLoaded keeps it to one load.
            if(executor is FileExecutor)
            {
                FileExecutor iScr = (FileExecutor)executor;
                if(!iScr.IsLoaded())
                    iScr.Load(brisaRo);
            }
        }

        internal sealed class Marker
        {
            internal uint start;
            internal uint end;
        }
    }

    /// <summary>
    /// Resource executor that also forwards results to the previous responder.
    /// </summary>
    internal sealed class InfoExecutor : ResourceExecutor
    {
        /// <summary>
        /// KeyInfo holds the responder that was current before this executor installed itself.
        /// </summary>
        private OidRegistry.KeyContainer m_testOp;
        public InfoExecutor(BusContext brisaRo, string name, string tempName) : base(brisaRo, name, tempName)
        {
            m_testOp = new OidRegistry.KeyContainer();
            callCount=0;
            m_testOp.KeyInfo = null;
        }
        public InfoExecutor(BusContext brisaRo, string name) : base(brisaRo, name)
        {
            m_testOp = new OidRegistry.KeyContainer();
            callCount=0;
            m_testOp.KeyInfo = null;
        }
        /// <summary>
        /// Unlike the base class, the script runs directly in rt, with no child context and no
        /// popping of scope or output.
        /// </summary>
        public override void Execute(BusContext rt, bool useSaved)
        {
            rt.Options.I.W(executor.qT());
            Object scriptRT = rt.GetOrAddItem("_input");
            ((FeedData)scriptRT).qg(resourceData);
            collected = new ObjectList();
            try
            {
                // The previous responder is saved and this executor is pushed. The finally block
                // removes it again, even when the script throws.
                m_testOp.KeyInfo = rt.PopResponder();
                rt.PushResponder(this);
                // An "@info" value on the item sets Options.l to "info", which makes
                // OperationCall.RunOperation build schema information instead of running the
                // operation.
                if(rt.PopItem() != null && rt.PopItem().o("@info") != null)
                {
                    rt.Options.l = "info";
                }
                executor.qP(rt);
                if(collected != null && collected.t() > 0)
                {
                    executor.qT().E().m(rt, collected);
                }
            }
            finally
            {
                rt.TryPopResponder();
                rt.Options.I.t();
            }
        }
        public override void Finish(BusContext rt, FeedData output)
        {
            // Each result is counted and passed on to the saved responder, if there is one.
            callCount++;
            if(m_testOp.KeyInfo != null)
                m_testOp.KeyInfo.Finish(rt, output);
            
            if(executor.qT() != null && executor.qT().E() != null)
            {
                object op1 = executor.qT().E();
                if (!((CacheElement)op1).IsCompleted() && ((CacheElement)op1).canPersist)
                {
                    // Here the first recorded entry is a copy of rt.PopOutput(), not of a value
                    // saved at start.
                    if(collected.t()==0)
                        collected.Add(FeedData.d(rt.PopOutput(),false));
                    collected.Add(FeedData.d(output,false));
                }
            }
        }
    }

    /// <summary>
    /// Script file handler.
    /// </summary>
    internal sealed class FileExecutor : CompiledScript
    {
        /// <summary>
        /// Text is the file, Suffix the temp name, and Prefix the class name used to fetch the
        /// renderer.
        /// </summary>
        TableItemFormatter.TableRow m_script;

        public FileExecutor(string file, string tempName)
        {
            m_script.Text = file;
            m_script.Suffix = tempName as string;
            m_script.Prefix = CodeWriter.ToClassPath(file) + "." + CodeWriter.GetClassName(file); // friendly name
        }

        /// <summary>
        /// Null until Load runs. IsLoaded tests it, and Run and GetSession need Load first.
        /// </summary>
        CompiledScript calledFrom = null;


        public bool IsLoaded()
        {
            bool rc = this.calledFrom != null;
            return rc;
        }
        /// <summary>
        /// Load the script file
        /// </summary>
        /// <param name="brisaro"></param>
        public void Load(BusContext brisaro)
        {
            calledFrom = brisaro.GetRenderer(m_script.Prefix);
            FileExecutor.InitializeFile(brisaro, calledFrom, m_script.Suffix, m_script.Text);
        }

        public TemplateResult GetSession()
        {
            IExecutable item = calledFrom.qT();
            return item as TemplateResult;
        }

        public void Run(BusContext brisaRo)
        {
            calledFrom.qP(brisaRo);
        }

        /// <summary>
        /// Example: if the resolved script is "app/sub/x.rsb", the project becomes "app/sub".
        /// "x.rsb" or "/x.rsb" (slash at 0) gives "". If resolution throws, the exception is
        /// swallowed and the original project and script are passed on.
        /// </summary>
        public static void InitializeFile(BusContext brisaRo, CompiledScript callingFrom, string project, string script)
        {
            int slashPos;

            try
            {
                script = ValueConverter.bA(ValueConverter.W(brisaRo, project, script));
                slashPos = script.LastIndexOf('/');

                if (slashPos > 0)
                {
                    project = script.Substring(0, slashPos);
                }
                else
                {
                    project = "";
                }

            }
            catch(System.Exception)
            {
            }
            
            callingFrom.qT().G(project); 
            callingFrom.qT().X(script);   
        }
    }
}
