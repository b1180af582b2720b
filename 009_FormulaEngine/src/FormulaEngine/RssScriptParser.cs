/*
 * Turns a sync script into RssSyncBlock objects by feeding it to a MarkupParser that calls back
 * into this handler. Element names drive a state machine held in state, and each block collects
 * RssSqlStatementBuilder commands: elements inside "after" fill a command's SetValues, elements
 * inside "before" fill its WhereValues, and the first such element names the command's table. The
 * first structural error is stored in error, later callbacks then do nothing, and GetSyncBlocks
 * throws it once parsing returns. Only the element start and end callbacks and SetValueFromBytes
 * act; the other callbacks are empty.
 */
using System;
using MelmeTro;

namespace FormulaEngine
{
    class RssScriptParser : IFeedHandler
    {

        /// <summary>
        /// 0 none, 1 inside before, 2 inside after, 3 reading a row element's child values, 4
        /// inside a sync block with no before or after yet.
        /// </summary>
        private int state;

        private MarkupParser parser;

        private Exception error;

        private string script = null;

        /// <summary>
        /// valueName and valueText hold the child value being read in state 3 until it is stored in
        /// currentValues.
        /// </summary>
        private string valueName = "";

        private string valueText = "";

        private ListWrapper<RssSyncBlock> syncBlocks = new ListWrapper<RssSyncBlock>();

        private RssSyncBlock currentBlock = null;

        /// <summary>
        /// Points at either SetValues or WhereValues of the current command, chosen by state when a
        /// row element is seen.
        /// </summary>
        private GenericTable<string, string> currentValues;

        public RssScriptParser(string scriptText)
        {
            parser = new MarkupParser(this, new Object());

            parser.IsGuiAvailable();

            this.parser.ApplyConfigText("CacheContent=false");

            this.state = 0; // not set

            this.script = scriptText;
        }

        public RssSyncBlock[] GetSyncBlocks()
        {
            // The list is reset on each call, so blocks from an earlier call are not returned
            // again.
            syncBlocks = new ListWrapper<RssSyncBlock>();
            this.parser.ApplyConfigText(script);

            if (error != null)
            {
                throw error;
            }

            RssSyncBlock[] blocks = (RssSyncBlock[])syncBlocks.ToArray(typeof(RssSyncBlock));

            return blocks;
        }

        public void SetValueFromBytes(byte[] data)
        {
            // Bytes are decoded as UTF-8 only while a child value is being read; at other times
            // they are ignored.
            if (this.state == 3)
            {
                valueText = TextConverter.DecodeWithEncodingName(data, "utf-8");
            }
        }

        public void OnText(string text)
        {
        }

        public void OnElementStart(string uri, string name, string qName, bool isEmpty)
        {
            if (error != null)
            {
                return;
            }

            String localName = GetLocalName(name);

            // A child value is committed when this callback reports the name that OnElementEnd
            // stored in valueName, with the text SetValueFromBytes supplied in between.
            if (this.state == 3 && TextHelper.EqualsIgnoreCase(localName, this.valueName))
            {
                if (this.currentValues != null)
                {
                    this.currentValues.Exchange(this.valueName, this.valueText);
                }
            }
            else if (TextHelper.EqualsIgnoreCase(localName, "after"))
            {
                if (this.currentBlock != null)
                {
                    // With Command cleared, a row element reported in state 2 before a new command
                    // is set raises the "must be contained" error in OnElementEnd.
                    this.currentBlock.Command = null;
                }
                this.state = 2;
            }
            else if (TextHelper.EqualsIgnoreCase(localName, "before"))
            {
                this.state = 1;
            }
            else if (TextHelper.EqualsIgnoreCase(localName, "sync"))
            {
                // Clearing the block and values leaves nothing to commit until OnElementEnd
                // creates a new block.
                this.currentBlock = null;
                this.currentValues = null;
                this.state = 0;
            }

        }

        public void OnInstruction(string text)
        {
        }

        public void OnLineInfo(int line, string text)
        {
        }

        public void OnAttributes(string name, string[] values)
        {
        }

        public void OnComment(string text)
        {
        }

        public void OnEntity(string text)
        {
        }

        public void OnProcessing(string text)
        {
        }

        public void OnDeclaration(string name, string value)
        {
        }

        public void OnElementEnd(string uri, string name, string qName, bool isEmpty)
        {
            if (error != null)
            {
                return;
            }

            String localName = GetLocalName(name);

            if (TextHelper.EqualsIgnoreCase(localName, "after"))
            {
                // An "after" is accepted only as the first section of a block (state 4) or right
                // after a before (state 1).
                if (!(this.state == 4 || this.state == 1))
                {
                    error = new Exception("The <after> block must be contained in a <sync> block. More than one set of <before> and <after> blocks must appear in pairs. Error Position: (" +
                        this.parser.lineNumber + "," + this.parser.GetCharPosition() + ").");
                }
                else
                {
                    // A new command is created only when the block has none yet; otherwise Command
                    // is left as it is.
                    if (currentBlock.CommandCount() == 0)
                    {
                        currentBlock.Command = currentBlock.AddCommand();
                    }
                    this.state = 2;
                }
            }
            else if (TextHelper.EqualsIgnoreCase(localName, "before"))
            {
                // A "before" is accepted as the first section or right after an after, and it
                // always starts a new command.
                if (!(this.state == 4 || this.state == 2))
                {
                    error = new Exception("The <before> block must be contained in a <sync> block. More than one set of <before> and <after> blocks must appear in pairs. Error Position: (" +
                        this.parser.lineNumber + "," + this.parser.GetCharPosition() + ").");
                }
                else
                {
                    currentBlock.Command = currentBlock.AddCommand();
                    this.state = 1;
                }
            }
            else if (TextHelper.EqualsIgnoreCase(localName, "sync"))
            {
                this.currentBlock = new RssSyncBlock();
                syncBlocks.Add(currentBlock);
                this.state = 4;
            }
            else if (this.state == 2 || this.state == 1)
            {
                if (currentBlock.Command == null)
                {
                    error = new Exception("The <before> and <after> blocks must be contained in <sync> blocks. More than one set of <before> and <after> blocks must appear in pairs. Error Position: (" +
                        this.parser.lineNumber + "," + this.parser.GetCharPosition() + ").");
                }
                else
                {
                    RssSqlStatementBuilder command = currentBlock.Command;

                    string tableName = command.TableName;
                    // The first row element fixes the command's table; each later one must match
                    // it, ignoring case.
                    if (tableName.Length == 0)
                    {
                        command.TableName = localName;
                    }
                    else if (!TextHelper.EqualsIgnoreCase(tableName, localName))
                    {
                        error = new Exception("The table name does not match. Expected: [" + tableName + "]. Error Position: (" +
                            this.parser.lineNumber + "," + this.parser.GetCharPosition() + ").");
                    }

                    // After-values become SET values and before-values become WHERE values;
                    // RssSqlStatementBuilder.Build picks the statement from that mix.
                    if (this.state == 2)
                    {
                        currentValues = command.SetValues;
                    }
                    else
                    {
                        currentValues = command.WhereValues;
                    }

                    // Each attribute of the row element becomes a name/value pair in the chosen
                    // table, with parser.Interrupt() used as the count.
                    for (int i = 0; i < this.parser.Interrupt(); i++)
                    {
                        currentValues.Exchange(this.parser.GetAttributeName(i), this.parser.GetAttributeValue(i));
                    }

                    this.state = 3;
                }
            }
            else if (this.state == 3)
            {
                // Inside a row element any child names a value, whose text arrives through
                // SetValueFromBytes.
                valueName = localName;
                valueText = "";
            }
            else if (this.state != 0)
            {
                // In state 0 unknown elements are ignored instead of raising this error.
                error = new Exception("Unexpected element encountered: [" + name + "]");
            }
        }

        /// <summary>
        /// Names without a colon are returned unchanged; otherwise TextHelper.Tail takes the part
        /// after the first colon, so prefixed and plain names compare alike.
        /// </summary>
        private static String GetLocalName(string name)
        {
            string localName = name;

            int index;

            if ((index = localName.IndexOf(":")) > -1)
            {
                localName = TextHelper.Tail(name, index + 1);
            }

            String result = localName;

            return result;
        }

        public void OnNamespace(string name, string prefix)
        {
        }
    }
}
