/*
 * Parses script text into a node tree with a MarkupParser that calls back into this object.
 * KeywordFactory attaches a handler to each node, and the root's handler becomes Script. Runs of
 * text and declarations become rsb:print nodes under the node the parser has open. Errors raised
 * while handlers are created are collected in a string and thrown together once parsing ends.
 * Execute runs Script with the two rootStack calls around it, which requires ParseFile or
 * ParseScript to have run first.
 */
using System;
using System.Xml;

using MelmeTro;

namespace FormulaEngine
{
    class ScriptParser : IFeedHandler
    {
        /// <summary>
        /// currentPrint and printParent let consecutive text in the same parent be appended to one
        /// print node. Resetting currentPrint forces the next text into a new node.
        /// </summary>
        PrintRule currentPrint;
        string errors;
        XmlNode printParent;
        public XmlNode RootElement = null;
        public ScriptElement Script = null;
        string fileName;
        string rootPath = null;
        MarkupParser parser;
        public bool WrapInScript = true;
        TextBuilder textBuffer = new TextBuilder();
        bool hasText = false;
        string scriptText = "";
        /// <summary>
        /// When a file name is given, it is resolved, and rootPath is taken from TryLoadContent on
        /// the resolved name.
        /// </summary>
        public ScriptParser(string fileName)
        {
            if (fileName != null)
            {
                this.fileName = RequestHelpers.ResolvePath(null, fileName);
                rootPath = RequestHelpers.TryLoadContent(this.fileName);
            }
            printParent = null;
            currentPrint = null;
        }
        public ScriptParser(string fileName, string rootPath)
        {
            this.fileName = fileName;
            this.rootPath = rootPath;
            printParent = null;
            currentPrint = null;
        }
        /// <summary>
        /// The finally block makes the second rootStack call run even when the script throws, but
        /// only when rootPath was set.
        /// </summary>
        public void Execute(FeedContext context)
        {
            try
            {
                if (rootPath != null)
                {
                    context.rootStack.Mg(rootPath);
                }
                if (Script != null)
                {
                    Script.Execute(context);
                }
            }
            finally
            {
                if (rootPath != null)
                {
                    context.rootStack.Mn();
                }
            }
        }
        void LoadScript(string path)
        {
            string text = RequestHelpers.ReadFileText(null, path);
            this.ParseScript(rootPath, path, text, null, null);
        }
        /// <summary>
        /// Only the text before the last line break is printed, with a preceding '\r' dropped. For
        /// example, "ab\r\ncd" gives "ab". With no line break, the whole buffer is printed.
        /// </summary>
        void FlushLine()
        {
            int index = textBuffer.LastIndexOf2("\n");
            string line = null;
            if (index != -1)
            {
                if (index > 0 && textBuffer.GetCharAt(index - 1) == '\r')
                {
                    index--;
                }
                line = TextHelper.SubstringOf(textBuffer, 0, index);
            }
            else
            {
                line = textBuffer.Text();
            }
            this.AddPrint(line);
        }
        void AddPrint(string text)
        {
            try
            {
                XmlNode parent = parser.openNode;
                // Text arriving when the parser has no open node is dropped.
                if (parent == null)
                {
                    return;
                }
                // A new print node is created when the open node differs from the one used last
                // time or no print node is current. Otherwise the text is appended to the current
                // print node.
                if (printParent != parent || currentPrint == null)
                {
                    XmlNode node = new XmlNode(parent, FeedProvider.BaseNamespace, "rsb:print", "rsb", "print", new ObjectList3(), new ObjectList3(), -1, -1, parser,
                        parser.lineNumber);
                    node.textBuffer.Append(text);
                    KeywordFactory.CreateHandler(node);
                    parent.AppendChild(node);
                    printParent = parent;
                    // The cast relies on CreateHandler having attached a PrintRule to the new
                    // node's userData.
                    currentPrint = (PrintRule)node.userData;
                    return;
                }
                currentPrint.Append(text);
            }
            catch (RSBException error)
            {
                errors += "Code: " + error.GetCode() + "\nMessage: " + CodedException.GetExceptionMessage(error) + "\n";
            }
        }
        /// <summary>
        /// Any raw text buffered before the bytes is printed together with them, and the buffer is
        /// then cleared. Empty or null data does nothing.
        /// </summary>
        public void WriteBytes(byte[] data)
        {
            string text;
            if (data != null && data.Length != 0)
            {
                text = TextConverter.BytesToUtf8Trimmed(data);
                textBuffer.Append(text);
                this.AddPrint(textBuffer.Text());
                hasText = true;
                textBuffer.Truncate(0);
            }
        }
        public void WriteCharacters(string text)
        {
        }
        /// <summary>
        /// Pending text is flushed before the open node's handler is created, and the reset of
        /// currentPrint makes text after this element start a new print node.
        /// </summary>
        public void EndElement(string namespaceUri, string qualifiedName, string localName, bool isEmpty)
        {
            XmlNode node;
            if (hasText)
            {
                this.FlushLine();
            }
            textBuffer.Truncate(0);
            hasText = false;
            node = parser.openNode;
            try
            {
                KeywordFactory.CreateHandler(node);
                if (currentPrint != null)
                {
                    currentPrint = null;
                }
            }
            catch (RSBException error)
            {
                errors += error.GetCode() + " -- " + error.GetDetails() + " -- " + CodedException.GetExceptionMessage(error) + "\n";
            }
        }
        public void WriteComment(string text)
        {
        }
        public void WriteEntityReference(int code, string name)
        {
        }
        public void WriteStartTag(string name, string[] attributes)
        {
        }
        public void WriteRaw(string text)
        {
            textBuffer.Append(text);
        }
        /// <summary>
        /// A declaration always gets its own print node wrapped in "&lt;!" and "&gt;", and
        /// currentPrint is cleared so that later text does not merge into it.
        /// </summary>
        public void WriteDeclaration(string text)
        {
            if (text != null && text.Length != 0)
            {
                XmlNode parent = parser.openNode;
                if (parent == null)
                {
                    return;
                }
                try
                {
                    XmlNode node = new XmlNode(parent, FeedProvider.BaseNamespace, "rsb:print", "rsb", "print", new ObjectList3(), new ObjectList3(), -1, -1,
                    parser, parser.lineNumber);
                    node.textBuffer.Append("<!" + text + ">");
                    KeywordFactory.CreateHandler(node);
                    parent.AppendChild(node);
                }
                catch (RSBException error)
                {
                    errors += "Code: " + error.GetCode() + "\nMessage: " + CodedException.GetExceptionMessage(error) + "\n";
                }
                currentPrint = null;
                hasText = true;
            }
        }
        public void WriteProcessingInstruction(string text)
        {
            if (text != null && text.Length != 0)
            {
                XmlNode parent = parser.openNode;
                if (parent == null)
                {
                    return;
                }
                try
                {
                    XmlNode node = new XmlNode(parent, FeedProvider.BaseNamespace, "rsb:print", "rsb", "print", new ObjectList3(), new ObjectList3(), -1, -1,
                        parser, parser.lineNumber);
                    node.textBuffer.Append("<?" + text + "?>");
                    KeywordFactory.CreateHandler(node);
                    parent.AppendChild(node);
                }
                catch (RSBException error)
                {
                    errors += "Code: " + error.GetCode() + "\nMessage: " + CodedException.GetExceptionMessage(error) + "\n";
                }
                currentPrint = null;
                hasText = true;
            }
        }
        public void WriteAttribute(string name, string value)
        {
        }
        /// <summary>
        /// Flushes and clears pending text like EndElement, but creates no handler.
        /// </summary>
        public void FinishElement(string namespaceUri, string qualifiedName, string localName, bool isEmpty)
        {
            if (hasText)
            {
                this.FlushLine();
            }
            textBuffer.Truncate(0);
            hasText = false;
        }
        public void WriteDocumentType(string name, string value)
        {
        }
        /// <summary>
        /// A missing or empty file name, and a file the router does not report as existing, both
        /// end in an rsb:parse error before any text is read.
        /// </summary>
        public void ParseFile()
        {
            string path;
            IFileService files;
            if (fileName == null || fileName.Equals(""))
            {
                throw new RSBException("rsb:parse", "The script filename should be specified.");
            }
            path = fileName;
            files = new FileServiceRouter(null);
            try
            {
                if (!files.Exists(path, FileConstants.EmptyValue))
                {
                    throw new System.IO.IOException();
                }
            }
            catch (System.IO.IOException)
            {
                throw new RSBException("rsb:parse", "The file '" + fileName + "' does not exist.");
            }
            this.LoadScript(fileName);
        }
        /// <summary>
        /// The optional header and footer are parsed around the text inside the same root. Any
        /// failure, including the RSBExceptions thrown below, is rethrown by the catch with the
        /// collected errors text placed before its message.
        /// </summary>
        public void ParseScript(string rootPath, string sourceName, string text, string header, string footer)
        {
            try
            {
                this.rootPath = rootPath;
                parser = new MarkupParser(this, this);
                parser.SetBuildTree(true);
                if (sourceName == null)
                {
                    sourceName = "";
                }
                parser.stringDataType = sourceName;
                parser.pendingText = rootPath;
                parser.SetElementPrefixFilter("rsb:");
                errors = "";
                scriptText = text;
                if (WrapInScript)
                {
                    // The wrapper maps both the rsb and RSB prefixes to the base namespace. With
                    // WrapInScript false, the text itself has to supply the root element.
                    parser.ParseString("<rsb:script xmlns:rsb=\"" + FeedProvider.BaseNamespace + "\" xmlns:RSB=\"" + FeedProvider.BaseNamespace + "\">");
                }
                if (header != null)
                {
                    parser.ParseString(header);
                }
                // Records the parser's line and character position after the wrapper and header,
                // just before the script text itself.
                parser.pendingDepth = parser.lineNumber - 1;
                parser.pendingCount = parser.charPosition;
                parser.ParseString(text);
                if (footer != null)
                {
                    parser.ParseString(footer);
                }
                if (WrapInScript)
                {
                    parser.ParseString("</rsb:script>");
                }
                // Errors collected during the callbacks are reported together only after the whole
                // input has been parsed.
                if (!errors.Equals(""))
                {
                    throw new RSBException("rsb:parse", "\n" + errors);
                }
                this.SelectRoot();
                if (Script == null)
                {
                    throw new RSBException("rsb:parse", "The RSBScript being parsed is not" +
                    " a well structured XML document.");
                }
            }
            catch (Exception error)
            {
                throw new RSBException("rsb:parse", "\n" + errors + "\n " + CodedException.GetExceptionMessage(error));
            }
        }
        /// <summary>
        /// The node open after ValidateXPath("/") is taken as the root, and its handler has to be a
        /// ScriptElement. A null handler leaves Script null, which ParseScript reports as a badly
        /// structured document.
        /// </summary>
        void SelectRoot()
        {
            parser.ValidateXPath("/");
            RootElement = parser.openNode;
            Script = (ScriptElement)RootElement.userData;
        }
    }
}
