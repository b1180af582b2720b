/*
 * Builds a script tree from XML events, then runs it or writes it out as Java source.
 * ParseScriptFile or ParseScriptText creates an SgmlMarkupReader that reports back to this
 * handler's Fire methods. Character text, processing instructions and markup declarations become
 * rsb:print nodes under the reader's current node. Errors raised while building nodes are
 * collected in errorText instead of stopping the events. After all text is written to the reader,
 * any collected error fails the parse; otherwise SetRoot takes the root node's tag as RootNode,
 * which Render and GenerateJavaClass both need.
 */
using System;
using System.IO;
using MelmeTro;
using MelmeTro.FeedOps;
using MelmeTro.BeldeVio;

namespace EltaFen
{
    internal sealed class ScriptXmlHandler : IXmlEvents, CompiledScript
    {
        /// <summary>
        /// Messages collected by the event methods during a parse; ParseScriptText resets it to an
        /// empty string and fails if anything was added.
        /// </summary>
        private string errorText;
        /// <summary>
        /// Node at the reader's "/" position after SetRoot has run; RootNode is taken from its tag.
        /// </summary>
        public ConfigNode RootElement;
        /// <summary>
        /// Node that owns state.certificate; AddPrintNode extends that print statement only while
        /// the reader's current node is still this one.
        /// </summary>
        private ConfigNode printParent;
        public ResultCursor RootNode;
        private string sourcePath;
        /// <summary>
        /// When true, ParseScriptText encloses header, script text and footer in an rsb:script
        /// element that declares the rsb prefixes. Only the constructors set it; SetWrapInScript
        /// changes state.isValid instead.
        /// </summary>
        public bool WrapInScript;
        private string textValue;
        /// <summary>
        /// Shared parse state: store buffers pending text, isOpen marks that text or markup was
        /// just emitted, certificate is the print statement being extended, key is the markup
        /// reader, name is the script file, and source is handed to the file read.
        /// </summary>
        private AesCounter.CryptoState state;

        /// <summary>
        /// Resolves fileName through ValueConverter.dV and derives sourcePath from it with
        /// ValueConverter.bb; with a null fileName, name and sourcePath both stay null, so
        /// ParseScriptFile then rejects the call.
        /// </summary>
        public ScriptXmlHandler(string fileName) : base()
        {
            this.state = new AesCounter.CryptoState();
            this.RootElement = null;
            this.RootNode = null;
            this.sourcePath = null;
            this.WrapInScript = true;
            bool isNull;

            this.state.store = new TextBuffer();
            bool open = false;
            this.state.isOpen = open;
            this.state.path = "" as string;
            bool valid = false;
            this.state.isValid = valid;
            this.state.source = null as string;
            this.textValue = null;
            this.state.target = null as string;
            isNull = fileName == null;
            string resolvedName;

            if (!isNull)
            {
                resolvedName = ValueConverter.dV(null, fileName);
                ScriptXmlHandler handler = (ScriptXmlHandler)this;
                handler.state.name = resolvedName as string;
                this.sourcePath = ValueConverter.bb(this.state.name);
            }
            this.printParent = null;
            this.state.certificate = null as PrintStatement;
        }
        /// <summary>
        /// Takes the script name and source path as given, without the conversions the one-argument
        /// constructor applies.
        /// </summary>
        public ScriptXmlHandler(string fileName, string sourcePath) : base()
        {
            this.state = new AesCounter.CryptoState();
            this.RootElement = null;
            this.RootNode = null;
            this.sourcePath = null;
            this.WrapInScript = true;
            this.state.store = new TextBuffer();
            bool open = false;
            this.state.isOpen = open;
            this.state.path = "" as string;
            bool valid = false;
            this.state.isValid = valid;
            this.state.source = null as string;
            this.textValue = null;
            this.state.target = null as string;
            string name = fileName;
            this.state.name = name as string;
            this.sourcePath = sourcePath;
            this.printParent = null;
            this.state.certificate = null as PrintStatement;
        }
        public ResultCursor GetRootNode()
        {
            ResultCursor root = this.RootNode;
            return (ResultCursor)root;
        }
        /// <summary>
        /// PathStack.W gets sourcePath before RootNode.qI runs, and PathStack.t is called in the
        /// finally block, so the pair stays balanced even when qI throws; with a null sourcePath
        /// neither call is made.
        /// </summary>
        public void Render(BusContext context)
        {
            bool skip;

            try
            {
                skip = this.sourcePath == null;
                if (!skip)
                {
                    context.PathStack.W(this.sourcePath);
                }
                skip = this.RootNode == null;
                if (!skip)
                {
                    this.RootNode.qI(context);
                }
            }
            finally
            {
                skip = this.sourcePath == null;
                if (!skip)
                {
                    context.PathStack.t();
                }
            }
        }
        /// <summary>
        /// Writes Java source for a class whose body comes from RootNode's X, t, L and d writers,
        /// so a parse must have set RootNode before this is called.
        /// </summary>
        public void GenerateJavaClass(CodeWriter writer, string className)
        {
            writer.Write("/*#");
            writer.Write("using RSSBus.core").EndStatement();
            writer.Write("using System.Reflection").EndStatement();
            writer.Write("#*/").NewLine();

            writer.WriteFormat("package {0}", 
                new string[] { CodeWriter.ToDottedName(className, true) }).EndStatement().NewLine();

            writer.Write("import core.*").EndStatement();
            writer.Write("import rssbus.*").EndStatement();
            writer.Write("import rssbus.oputils.common.*").EndStatement();
            writer.Write("import java.io.*").EndStatement();
            writer.NewLine();

            string simpleName = CodeWriter.GetClassName(className);
            writer.Write("/*#[Obfuscation(Feature = \"rename /type:" +
            CodeWriter.ToDottedName(className, false) + "." + simpleName + "\", Exclude = true)]#*/").NewLine();

            writer.WriteFormat("public class {0} extends RSBRootKeyWord implements RSBLocalExecutable ", 
                new string[] { simpleName }).Write("{").NewLine().NewLine().Indent();

            // X receives the simple class name; t, L and d then each add their part with false.
            this.RootNode.X(writer, simpleName);
            this.RootNode.t(writer, false);
            this.RootNode.L(writer, false);
            this.RootNode.d(writer, false);

            writer.Write("public RSBRootKeyWord getRootKeyWord() { return this; } ").NewLine().NewLine();
            writer.Write("public void execRSB(RSBIntContext ").Pop().Write(") throws RSBException { Exec(this, ").Pop().Write("); }").NewLine();

            writer.Outdent().Write("}").NewLine();
        }
        /// <summary>
        /// Reads the file and parses it with the current sourcePath and no header or footer. When
        /// ValueConverter.b reports true for state.source, the read uses BufferSink.K; otherwise
        /// state.source is handed to ValueConverter.t.
        /// </summary>
        private void LoadAndParse(string fileName)
        {
            string text = null;

            bool hasEncoding = !ValueConverter.b(this.state.source);
            if (!hasEncoding)
            {
                text = ValueConverter.F(null, fileName, BufferSink.K);
            }
            else
            {
                text = ValueConverter.t(null, fileName, this.state.source);
            }
            
            ParseScriptText(this.sourcePath, fileName, text as string, null, null);
        }
        /// <summary>
        /// Called at an element boundary to emit the text still in store. Everything before the
        /// last line feed is kept, and a carriage return directly before it is dropped too, so the
        /// break leading into the tag is not printed. Example: for store "x\r\n  " the last \n is
        /// at 2, the \r at 1 moves the cut to 1, and "x" is printed. With no line feed, the whole
        /// buffer goes through FormatValue.
        /// </summary>
        private void FlushText()
        {
            int index = this.state.store.LastIndexOf("\n");
            object text = null;

            bool notFound = (index == -1);
            if (!notFound)
            {
                // The index > 0 test keeps store[index - 1] inside the buffer when the line feed
                // is the first character.
                bool noCarriageReturn = (index <= 0) || (this.state.store[index - 1] != '\r');
                if (!noCarriageReturn)
                {
                    index--;
                }
                text = ByteConverter.SubstringOf(this.state.store, 0, index);
            }
            else
            {
                text = AesCounter.FormatValue<object>(this.state.store, 495, 426);
            }
            this.AddPrintNode(text as string);
        }
        /// <summary>
        /// Appends text to the current print statement while the reader's current node still owns
        /// it. Otherwise it creates a new rsb:print child of that node and makes its PrintStatement
        /// the one later text extends. Text that arrives while the reader has no current node is
        /// dropped.
        /// </summary>
        private void AddPrintNode(string text)
        {
            try
            {
                ConfigNode current = this.state.key.currentNode;

                bool noNode = current == null;
                if (noNode)
                {
                    return;
                }

                // A new print node is needed after FireEndElement, FireMeta or FirePI have cleared
                // certificate, or once the reader has moved to another node.
                bool newPrint = (this.printParent != current) || (this.state.certificate == null);
                if (!newPrint)
                {
                    this.state.certificate.Append(text);
                    return;
                }

                ConfigNode print = new ConfigNode(current, "http://www.rssbus.com/ns?BeldeVio/v2/", "rsb:print", "rsb",
                    "print", new ItemList(),
                    new ItemList(), -1,
                    -1, this.state.key,
                    this.state.key.LineNumber);

                print.textBuffer.Append(text);
                // print.tag is read only after CreateProcessor has run, and is then cast to
                // PrintStatement.
                ProcessorFactory.CreateProcessor(print);
                current.AppendChild(print);
                this.printParent = current;
                this.state.certificate = (PrintStatement)print.tag;
            }
            catch (RSBException ex)
            {
                this.errorText = this.errorText + "Code: " + Union.A<RSBException>(ex, 475, 411) + "\nMessage: " + CryptoException.k(ex) + "\n";
            }
        }
        /// <summary>
        /// Non-empty text is appended to store and the whole buffer is emitted at once. Then store
        /// is cleared and isOpen set, so the next element boundary runs FlushText on any ignorable
        /// whitespace that arrives in between.
        /// </summary>
        public void FireCharacters(string text)
        {
            bool hasText = (text != null) && (ConnectionBase.MeasureLength<string>(text, 1020, 'Ϩ') != 0);
            if (!hasText)
            {
                return;
            }
            this.state.store.Append(text);
            this.AddPrintNode(AesCounter.FormatValue<object>(this.state.store, 317, 376));

            ScriptXmlHandler handler = (ScriptXmlHandler)this;            
            bool open = true;
            handler.state.isOpen = open;
            this.state.store.SetLength(0);
        }
        public void FireComment(string text)
        {
        }
        /// <summary>
        /// Emits pending text if the last event produced output, then passes the reader's current
        /// node to ProcessorFactory. Clearing certificate makes text after the closing tag start a
        /// new print node instead of extending one inside the element.
        /// </summary>
        public void FireEndElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
        {
            bool open = this.state.isOpen;
            if (open)
            {
                this.FlushText();
            }
            this.state.store.SetLength(0);

            ScriptXmlHandler handler = (ScriptXmlHandler)this;
            bool closed = false;
            handler.state.isOpen = closed;
            ConfigNode current = this.state.key.currentNode;

            try
            {
                ProcessorFactory.CreateProcessor(current as ConfigNode);
                bool hasPrint = this.state.certificate != null;
                if (hasPrint)
                {
                    PrintStatement none = null;
                    handler.state.certificate = none;
                }
            }
            catch (RSBException ex)
            {
                // Errors here also go to errorText, with the parts separated by " -- ".
                object message = this.errorText + Union.A<RSBException>(ex, 537, 601) +
                    " -- " + ContentTypeHandler.GetErrorDetails<RSBException>(ex, '9', 39) + " -- " +
                    CryptoException.k(ex) + "\n";

                handler.errorText = message as string;
            }
        }
        public void FireEndPrefixMapping(string prefix)
        {
        }
        public void FireError(int code, string description)
        {
        }
        public void FireEvalEntity(string entity, string[] value)
        {
        }
        /// <summary>
        /// Whitespace only collects in store. It is emitted only if a text, meta or PI event set
        /// isOpen before the next element boundary; otherwise it is discarded there.
        /// </summary>
        public void FireIgnorableWhitespace(string text)
        {
            this.state.store.Append(text);
        }
        /// <summary>
        /// Emits a markup declaration as its own rsb:print node, whose text
        /// AttributeEncoder.JoinText builds from "&lt;!", the text and "&gt;". It never extends an
        /// existing print statement and clears certificate afterwards, so the following text starts
        /// a fresh node.
        /// </summary>
        public void FireMeta(string text)
        {
            bool hasText = (text != null) && (ConnectionBase.MeasureLength<string>(text, 460, 'ǘ') != 0);
            if (!hasText)
            {
                return;
            }

            ConfigNode current = this.state.key.currentNode;
            if (current == null)
            {
                return;
            }
            try
            {
                ConfigNode print = new ConfigNode(
                    current, "http://www.rssbus.com/ns?BeldeVio/v2/",
                    "rsb:print", "rsb",
                    "print",
                    new ItemList(), new ItemList(), -1, -1,
                    this.state.key, this.state.key.LineNumber);

                print.textBuffer.Append(AttributeEncoder.JoinText<string, string, string>("<!", text, ">", 'ɯ', 569));
                ProcessorFactory.CreateProcessor(print);
                
                current.AppendChild(print);
            }
            catch (RSBException ex)
            {
                this.errorText = this.errorText + "Code: " + Union.A<RSBException>(ex, 1004, 940) + "\nMessage: " + CryptoException.k(ex) + "\n";
            }
            // Cleared even when node creation failed.
            this.state.certificate = null;
            ScriptXmlHandler handler = (ScriptXmlHandler)this;            
            bool open = true;
            handler.state.isOpen = open;
        }
        /// <summary>
        /// Works like FireMeta, but puts "&lt;?" and "?&gt;" around the processing instruction
        /// text.
        /// </summary>
        public void FirePI(string text)
        {
            bool hasText = (text != null) && (ConnectionBase.MeasureLength<string>(text, 641, 'ʕ') != 0);
            if (!hasText)
            {
                return;
            }

            ConfigNode current = this.state.key.currentNode;
            if (current == null)
            {
                return;
            }
            try
            {
                ConfigNode print = new ConfigNode(
                    current, "http://www.rssbus.com/ns?BeldeVio/v2/",
                    "rsb:print", "rsb",
                    "print",
                    new ItemList(), new ItemList(), -1, -1,
                    this.state.key, this.state.key.LineNumber);

                print.textBuffer.Append(AttributeEncoder.JoinText<string, string, string>("<?", text, "?>", '\u0083', 213));
                ProcessorFactory.CreateProcessor(print);
                current.AppendChild(print);
            }
            catch (RSBException ex)
            {
                this.errorText = this.errorText + "Code: " + Union.A<RSBException>(ex, 710, 646) + "\nMessage: " + CryptoException.k(ex) + "\n";
            }
            this.state.certificate = null;
            ScriptXmlHandler handler = (ScriptXmlHandler)this;            
            bool open = true;
            handler.state.isOpen = open;
        }
        public void FireSpecialSection(string sectionId, string text)
        {
        }
        /// <summary>
        /// Only flushes and clears buffered text; this method does not create the element's node.
        /// </summary>
        public void FireStartElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
        {
            bool open = this.state.isOpen;
            if (open)
            {
                this.FlushText();
            }
            this.state.store.SetLength(0);
            ScriptXmlHandler handler = (ScriptXmlHandler)this;
            bool closed = false;
            handler.state.isOpen = closed;
        }
        public void FireStartPrefixMapping(string prefix, string uri)
        {
        }
        /// <summary>
        /// Moves the reader to "/" before reading its current node, so calling this changes the
        /// reader's position.
        /// </summary>
        public ConfigNode GetRootElement()
        {
            this.state.key.ValidateXPath("/");
            ConfigNode root = this.state.key.currentNode;
            return root as ConfigNode;
        }
        /// <summary>
        /// Requires a file name and that FileServiceRouter reports the file as existing, then loads
        /// and parses it. An IOException raised by the check itself is reported the same way as a
        /// missing file.
        /// </summary>
        public void ParseScriptFile()
        {
            bool hasName = (this.state.name != null) && (!S3FileService.S3Location.StringEquals<string, string>(this.state.name, "", 369, 267));
            if (!hasName)
            {
                throw new RSBException("rsb:parse", "The script filename should be specified.");
            }
            try
            {
                string fileName = this.state.name;
                FileServiceRouter router = new FileServiceRouter(null);
                bool missing = !((FileReader)router).Exists(fileName, "");
                if (missing)
                {
                    throw new IOException();
                }
            }
            catch (IOException)
            {
                throw new RSBException("rsb:parse", "The file '" +
                    this.state.name + "' does not exist.");
            }
            this.LoadAndParse(this.state.name);
        }
        /// <summary>
        /// Feeds the optional wrapper, header, script text and footer to a new SgmlMarkupReader in
        /// that order. This handler is passed as both of the reader's arguments, so its events land
        /// in the Fire methods.
        /// </summary>
        public void ParseScriptText(string sourcePath, string fileName, string scriptText, string header, string footer)
        {
            try
            {
                this.sourcePath = sourcePath;
                ScriptXmlHandler handler = (ScriptXmlHandler)this;
                handler.state.key = new SgmlMarkupReader((ScriptXmlHandler)this, this);
                // state.isValid, set by SetWrapInScript, controls whether capture is enabled.
                this.state.key.EnableCapture(this.state.isValid);
                this.state.key.QA(true);
                bool hasName = !(fileName == null);
                if (!hasName)
                {
                    // A null fileName is stored as an empty string.
                    fileName = "";
                }
                this.state.key.ana = fileName;
                this.state.key.anb = sourcePath;
                this.state.key.ck("rsb:");
                // errorText is reset for each parse, so errors from an earlier run are not
                // reported again.
                this.errorText = "";
                handler.state.path = (scriptText as string);
                bool skip = !this.WrapInScript;
                if (!skip)
                {
                    this.state.key.WriteText("<rsb:script xmlns:rsb=\"http://www.rssbus.com/ns?BeldeVio/v2/\" xmlns:RSB=\"http://www.rssbus.com/ns?BeldeVio/v2/\">");
                }
                skip = header == null;
                if (!skip)
                {
                    this.state.key.WriteText(header);
                }
                // JS is one less than the line number reached after the wrapper and header, and JU
                // is the character position there; both are taken just before scriptText is
                // written.
                this.state.key.JS = this.state.key.LineNumber - 1;
                this.state.key.JU = this.state.key.CharPosition;
                this.state.key.WriteText(scriptText);
                skip = footer == null;
                if (!skip)
                {
                    this.state.key.WriteText(footer);
                }
                skip = !this.WrapInScript;
                if (!skip)
                {
                    this.state.key.WriteText("</rsb:script>");
                }
                // Any error recorded by the event methods fails the parse, even when a tree was
                // built.
                bool noErrors = S3FileService.S3Location.StringEquals<string, string>(this.errorText, "", 692, 718);
                if (!noErrors)
                {
                    throw new RSBException("rsb:parse", EventDispatcher.JoinPair<string, string>("\n", this.errorText, 930, 998));
                }
                this.SetRoot();
                bool hasRoot = !(this.RootNode == null);
                if (!hasRoot)
                {
                    throw new RSBException("rsb:parse",
                        "The RSBScript being parsed is not a well structured XML document.");
                }
            }
            catch (Exception ex)
            {
                throw new RSBException("rsb:parse","\n" + this.errorText + "\n " + CryptoException.k(ex));
            }
        }
        /// <summary>
        /// RootNode is the tag of the node at "/", cast to ResultCursor; a null result here makes
        /// ParseScriptText reject the script.
        /// </summary>
        private void SetRoot()
        {
            this.state.key.ValidateXPath("/");
            this.RootElement = this.state.key.currentNode;
            this.RootNode = (ResultCursor)this.RootElement.tag;
        }

        public string GetTextValue()
        {
            string value = this.textValue;
            return (string)value;
        }
        public string GetCachedName()
        {
            string value = this.state.target;
            return (string)value;
        }
        /// <summary>
        /// Sets state.isValid, which ParseScriptText passes to EnableCapture; WrapInScript is left
        /// unchanged.
        /// </summary>
        public void SetWrapInScript(bool value)
        {
            ScriptXmlHandler handler = (ScriptXmlHandler)this;
            bool flag = value;
            handler.state.isValid = flag;
        }
        public string GetSourceText()
        {
            string value = this.state.source;
            return (string)value;
        }
        /// <summary>
        /// LoadAndParse uses the value set here when it reads the script file.
        /// </summary>
        public void SetSourceText(string value)
        {
            ScriptXmlHandler handler = (ScriptXmlHandler)this;
            string text = value;
            handler.state.source = (text as string);
        }
    }
}
