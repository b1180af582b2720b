/*
 * Turns what script operations produce into calls and output. OperationContext is built over a
 * ScriptContext and holds four parts: the input item (binding.Source), a writable output item, a
 * writable meta item and a push target (binding.Provider). An operation reads its input through
 * these, fills the output item and hands it to the push target with PushItem. It can also run
 * other operations by name or by reference, synchronously or through Dispatch, and read feeds
 * whose first result goes to the meta item. FeedRenderer implements IItemReporter, so it can act
 * as that push target: it formats each pushed item as text and writes it to the context's console
 * stream straight away. ContinueStatement is a script node that ends the current step by throwing
 * BreakException, and the remaining classes are small holders of data and exceptions.
 */
using System;

namespace QuadeRix {
    /// <summary>
    /// Push target that renders items. There are two layouts, picked by longFormat. In short form
    /// each item becomes a numbered block of "name : value" lines. In long form items become table
    /// rows whose columns are fixed by the first item. Text is collected in buffer and flushed
    /// after every item.
    /// </summary>
    internal sealed class FeedRenderer : IProgressHandler, IItemReporter {
        /// <summary>
        /// Width of every padded cell. It starts at 20, and once ReadExNonRssFlag reaches its width
        /// handling it is kept at 10 or more.
        /// </summary>
        private int columnWidth;
        /// <summary>
        /// 0 selects the short, left-aligned layout and 1 the long, right-aligned table.
        /// ReadExNonRssFlag sets it to 1 and nothing sets it back.
        /// </summary>
        private int longFormat;
        /// <summary>
        /// Reset for every item but only raised while the first item chooses columns; a zero after
        /// the first pass triggers the fallback that takes every attribute.
        /// </summary>
        private int columnCount;
        /// <summary>
        /// Null until the first item is rendered in long form; after that it holds the chosen
        /// attribute names in column order for all later items.
        /// </summary>
        private UntypedList columnNames;
        /// <summary>
        /// Collects text between writes to the console; WriteToConsole replaces it only after a
        /// write succeeds.
        /// </summary>
        private TextBuilder buffer;
        /// <summary>
        /// Scratch record shared by AddItem and BuildRow: Id counts rendered items, FormatCode
        /// gathers the header row and Name gathers the current item's text.
        /// </summary>
        private NumberFormatList.NumFmtInfo row;

        /// <summary>
        /// Builds the output text for one item from its attribute names and values.
        /// </summary>
        /// <param name="_ps">The item to render.</param>
        private void BuildRow(ChannelInfo _ps)
        {
            // The attribute names come back as an object and are read through UntypedList each
            // time; they are copied into an array so they can be sorted.
            object _os = _ps.ListAttrNames(null, false);
            string[] _oslist = new string[(_os as UntypedList).CountItems()];
            for (int i = 0; i < (_os as UntypedList).CountItems(); i++)
                _oslist[i] = (string)(_os as UntypedList).GetAt(i);

            Array.Sort(_oslist); // sort the attributes alphabetically by name

            // Without the -l flag every attribute is written as a name/value line.
            if (longFormat == 0)
            {
                // row.Name was cleared by AddItem, so this starts the block from the empty text, a
                // banner and the running item number held in row.Id.
                row.Name = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(
                    new object[] { row.Name, "\n  ##### Item ", row.Id, "#####\n" }, 373, 'Ķ');

                for (int i = 0; i < _oslist.Length; i++)
                {
                    // Attributes whose names ParseUri cannot turn into a value are left out of the
                    // short listing.
                    if (RsbUtilities.ParseUri(_oslist[i]) == null)
                    {
                        continue;
                    }

                    // Each kept attribute adds one line: a newline, the name padded to the column
                    // width, " : ", and its values joined by FormatMultiFieldItem.
                    row.Name = MelmeTro.ScpportOps.DownloadFile.JoinStrings(
                        new string[] { row.Name, "\n", PadWithSpaces(_oslist[i]), " : ",
                                       FormatMultiFieldItem(_ps.GetAttrValues(_oslist[i], true)) }, 821, 778);
                }
            }
            else
            {
                // the columns are chosen from the first item
                if (columnNames == null)
                {
                    // This branch runs only for the first item in long form, because columnNames
                    // stays non-null afterwards; attributes that appear only in later items never
                    // become columns.
                    columnNames = new UntypedList();
                    for (int i = 0; i < _oslist.Length; i++)
                    {
                        // A name becomes a column only if it parses to a ColumnReader whose
                        // LocalName does not match "rss".
                        ColumnReader _column = RsbUtilities.ParseUri(_oslist[i]) as ColumnReader;
                        // skip attributes in the rss namespace
                        if (_column == null || (_column.LocalName != null &&
                                                TextHelper2.Matches<string, string>(_column.LocalName, "rss", 708, 755)))
                            continue;
                        // The raw attribute name is stored, so later items look up their values by
                        // exactly the same names and in the same sorted order.
                        SessionHandler.CollectState<System.Collections.ArrayList, object>(columnNames, _oslist[i], 303, 330);
                        // header row
                        row.FormatCode += PadWithSpaces(_column.NamespaceUri);
                        // value row
                        row.Name += PadWithSpaces(FormatMultiFieldItem(_ps.GetAttrValues(_oslist[i], true)));
                        // columnCount only records whether this pass found any column; the
                        // fallback below depends on it being zero.
                        columnCount++;
                    }

                    // if only rss attributes were found, use all of them
                    if (columnCount == 0)
                    {
                        // Example: if the first item has only rss:description and rss:title, the
                        // first pass adds nothing, and this pass makes both of them columns in
                        // sorted order.
                        for (int i = 0; i < _oslist.Length; i++)
                        {
                            ColumnReader _column = RsbUtilities.ParseUri(_oslist[i]) as ColumnReader;
                            if (_column == null)
                                continue;
                            SessionHandler.CollectState<System.Collections.ArrayList, object>(columnNames, _oslist[i], 896, 997);
                            row.FormatCode += PadWithSpaces(_column.NamespaceUri);
                            row.Name += PadWithSpaces(
                                FormatMultiFieldItem(_ps.GetAttrValues(_oslist[i], true)));
                            columnCount++;
                        }
                    }
                }
                else
                {
                    // later items use the columns of the first item
                    for (int i = 0; i < columnNames.CountItems(); i++)
                    {
                        // An item without this attribute still fills the cell: when GetAttrValues
                        // gives null, FormatMultiFieldItem returns "", which is padded to a blank
                        // cell so the columns stay aligned.
                        string _th = (string)columnNames.GetAt(i);
                        row.Name += PadWithSpaces(FormatMultiFieldItem(_ps.GetAttrValues(_th, true)));
                    }
                }
            }
        }

        /// <summary>
        /// Renders an item and writes it to the console.
        /// </summary>
        /// <param name="_context">The context that holds the console.</param>
        /// <param name="_ps">The item to render.</param>
        public void AddItem(ScriptContext _context, ChannelInfo _ps)
        {
            // Reset so that each item's BuildRow starts counting columns from zero.
            columnCount = 0;
            // Id starts at 0, so the first item is numbered 1; that number appears in the
            // short-form banner and decides when the header is written.
            row.Id++;

            // Both accumulators are cleared because BuildRow only ever appends to them.
            row.FormatCode = "";
            row.Name = "";

            BuildRow(_ps);

            // the header is written once, before the first item
            if (row.Id == 1)
            {
                // In long form this is the header built from the first item's columns. In short
                // form FormatCode stays empty, so a blank line is written instead.
                buffer.Append(row.FormatCode + "\n");
            }

            buffer.Append(row.Name + "\n");

            // Every item is flushed at once, so output appears while the operation is still
            // running rather than only at the end.
            WriteToConsole(_context);
        }

        public void WriteEnd(ScriptContext _context)
        {
            // Flushes whatever is still buffered; after a failed write, the text kept in the
            // buffer goes out here.
            WriteToConsole(_context);
        }

        /// <summary>
        /// Writes the buffered text to the console stream.
        /// </summary>
        /// <param name="_context">The context it writes to.</param>
        private void WriteToConsole(ScriptContext _context)
        {
            object _b;
            try
            {
                // The buffered text is formatted as a string and encoded to bytes before it is
                // handed to the console stream.
                _b = DataCodec.EncodeDefaultAlt(EdiHelpers.FormatAsString<object>(buffer, 'e', 35));

                // When configSource is null nothing is written, yet the buffer is still replaced
                // below, so that text is dropped.
                if (_context.configSource != null)
                {
                    _context.configSource.uOW((byte[])_b);
                    _context.configSource.FlushOut();
                }

                // Reached only when the write succeeds; after an exception the old text stays in
                // the buffer and is sent again with the next write.
                buffer = new TextBuilder();
            }
            catch (Exception _ex)
            {
                // Any failure, including one during encoding, is rethrown as an RSBException that
                // carries the original error's message.
                throw new MelmeTro.RSBException("rsb:console_repsonse",
                    "Unable to write to the console." + "The write failed because of the following error." +
                    ProtocolException.GetMessage(_ex));
            }
        }

        /// <summary>
        /// Joins the values of a multi-valued attribute with commas.
        /// </summary>
        /// <param name="temp">The values of the attribute.</param>
        /// <returns>A string containing the values.</returns>
        private string FormatMultiFieldItem(UntypedList temp)
        {
            // A null or empty list yields "", because the loop below does not run when the count
            // is 0.
            string buff = "";
            if (temp != null)
            {
                // A single value is returned as it is, without ReplaceCharsWith, so any commas in
                // it remain.
                if (temp.CountItems() == 1)
                {
                    buff = (string)temp.GetAt(0);
                }
                else
                {
                    for (int c = 0; c < temp.CountItems(); c++)
                    {
                        // The separator goes before every value except the first, so there is no
                        // trailing comma.
                        if (c != 0)
                        {
                            buff = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(buff, ',', 507, 502);
                        }

                        // Each of several values is passed through ReplaceCharsWith with ',' and
                        // '/' before it is joined.
                        buff = PathAndCryptoSupport.JoinPaths<string, string>(buff,
                            RsbUtilities.ReplaceCharsWith((string)temp.GetAt(c), new char[] { ',' }, '/'), 38, 1);
                    }
                }
            }

            return buff;
        }

        /// <summary>
        /// Truncates and pads the string to the column width.
        /// </summary>
        /// <param name="str">the string to pad</param>
        /// <returns>the padded string</returns>
        private string PadWithSpaces(string str)
        {
            // Example with width 20: a 25-character string is longer than 19, so it is cut to its
            // first 14 characters and " ..." is added, giving 18 characters.
            if (EncodeStream.GetStringLength<string>(str, 492, 475) > columnWidth - 1)
            {
                // The cut length is columnWidth minus 6, which is at least 4 because the width is
                // kept at 10 or more, so Substring never gets a negative length.
                str = PathAndCryptoSupport.JoinPaths<string, string>(TextCodec.Substring(str, 0, columnWidth - 6), " ...", 600, 639);
            }

            // Builds a composite format with an alignment, for example "{0,-20}" in short form or
            // "{0,20}" in long form when the width is 20.
            string fill5 = "{0,";

            // without the -l flag the text is left-aligned
            if (longFormat == 0)
            {
                fill5 = PathAndCryptoSupport.JoinPaths<string, string>(fill5, "-", 323, 356);
            }

            fill5 = fill5 + columnWidth + "}";

            // string.Format pads the text with spaces up to columnWidth and aligns it by the sign
            // in the format; text that was cut is always shorter than the width, so it is padded
            // too.
            return string.Format(fill5, str);
        }

        public void WriteError(ScriptContext _context, MelmeTro.RSBException e)
        {
            // Errors are not rendered; the given exception is passed straight back to the caller.
            throw e;
        }

        /// <summary>
        /// Reads the rendering options from the context's Format before items arrive; it must run
        /// first for the layout and width to apply.
        /// </summary>
        public void ReadExNonRssFlag(ScriptContext _context)
        {
            // When Format.K is set, the table layout is used.
            if (_context.Format.K)
            {
                longFormat = 1; // the -l flag is present
            }

            // If Format.H is not a string, the method returns here and the current width is kept
            // as it is.
            if (!(_context.Format.H is string _editwidth))
            {
                return; // only other attribute that is handled is colwidth
            }

            // Example: "35" sets the width to 35; "5" sets 5, which is then raised to 10; a result
            // of 0 leaves the width unchanged.
            int _w = RsbUtilities.ParseIntOrZero(_editwidth);
            if (_w != 0)
            {
                columnWidth = _w;
            }

            // The minimum also applies when the width kept from before is below 10.
            if (columnWidth < 10)
            {
                columnWidth = 10; // column width should never be smaller than this
            }
        }

        /// <summary>
        /// Defaults: width 20, short form, no columns chosen, an empty buffer and an item count of
        /// 0.
        /// </summary>
        public FeedRenderer()
        {
            row = new NumberFormatList.NumFmtInfo();
            columnWidth = 20;
            longFormat = 0; // set to 1 if -l for long form
            columnCount = 0;
            columnNames = null;
            buffer = new TextBuilder();
            row.Id = 0;
            row.FormatCode = "";
            row.Name = "";
        }
    }

    /// <summary>
    /// Gives a running operation its items and its push target, and lets it call further
    /// operations. Every call is forwarded to the wrapped ScriptContext.
    /// </summary>
    internal sealed class OperationContext : MelmeTro.RSBContext {
        private const string OperationRequired = "The operation must be specified.";
        /// <summary>
        /// Script context that every call, feed request and object lookup is sent to.
        /// </summary>
        private ScriptContext context;
        /// <summary>
        /// Writable item where GetFeedItems stores the first result of a feed.
        /// </summary>
        private ItemWrapper metaItem;
        /// <summary>
        /// Writable item that an operation fills and PushItem sends on.
        /// </summary>
        private ItemWrapper outputItem;
        /// <summary>
        /// Source is the input item and Provider is the push target that receives each pushed
        /// output record.
        /// </summary>
        private ContextStore.ContextBinding binding;

        /// <summary>
        /// Sets up the input, output and meta items along with push and context.
        /// </summary>
        /// <param name="_context">A preexisting context to copy.</param>
        public OperationContext(ScriptContext _context) {
            this.binding.Provider = null;
            this.context = null;
            this.binding.Source = null;
            this.metaItem = null;
            this.outputItem = null;
            this.context = _context;
            // The context's extra item becomes the output item and is made writable; if it is not
            // a ChannelInfo, outputItem stays null.
            object _it = _context.PeekExtraItem();
            if (_it is ChannelInfo) {
                this.outputItem = new ItemWrapper((ChannelInfo)_it);
                this.outputItem.SetWritable(true);
            }

            // The primary item becomes the input; it is not marked writable here.
            _it = _context.PeekPrimaryItem();
            if (_it is ChannelInfo) {
                this.binding.Source = new ItemWrapper((ChannelInfo)_it);
            }

            // The top item becomes the writable meta item.
            _it = _context.PeekTopItem();
            if (_it is ChannelInfo) {
                this.metaItem = new ItemWrapper((ChannelInfo)_it);
                this.metaItem.SetWritable(true);
            }

            // The top service becomes the push target when it implements IItemReporter; otherwise
            // it is null.
            this.binding.Provider = _context.PeekTopService() as IItemReporter;
        }

        /// <summary>
        /// Sets the localized context's variables.
        /// </summary>
        /// <param name="_context">Current context variables.</param>
        /// <param name="_in">This input item.</param>
        /// <param name="_out">The item to write output to.</param>
        /// <param name="_meta">An item where parameter data is stored.</param>
        /// <param name="_push">Receives the items pushed by the operation.</param>
        public OperationContext(ScriptContext _context, ItemWrapper _in, ItemWrapper _out, ItemWrapper _meta, IItemReporter _push) {
            this.binding.Provider = null;
            this.context = null;
            this.binding.Source = null;
            this.metaItem = null;
            this.outputItem = null;
            this.context = _context;
            // _out and _meta must be non-null because SetWritable is called on them; _in and _push
            // are stored as given.
            this.outputItem = _out;
            this.outputItem.SetWritable(true);
            this.binding.Source = _in;
            this.metaItem = _meta;
            this.metaItem.SetWritable(true);
            this.binding.Provider = _push;
        }

        /// <summary>
        /// Uses AppendAttr, whereas SetOutput uses SetAttr on the same output item.
        /// </summary>
        public void AddOutputAttr(string attr, string value) {
            this.outputItem.AppendAttr(attr, value);
        }

        public void Call(string _operation)
        {
            // A null name is rejected before anything runs.
            if (_operation == null)
            {
                throw new MelmeTro.RSBException("rsb:call", "The operation must be specified.");
            }

            // Runs the operation by name with no input, push target, output or meta record.
            this.context.Execute(_operation, (ChannelInfo)null, null, null, (ChannelInfo)null);
        }

        public void Call(MelmeTro.RSBOperation _operation)
        {
            if (_operation == null)
            {
                throw new MelmeTro.RSBException("rsb:call", "The operation must be specified.");
            }

            // The same as the name form, but the operation is given by reference.
            this.context.ExecuteOperation(_operation, (ChannelInfo)null, null, null, (ChannelInfo)null);
        }

        public void CallAsync(string _operation)
        {
            // Forwards to the five-argument CallAsync with no input, callback, output or meta.
            CallAsync(_operation, null, null, null, null);
        }

        public void Call(MelmeTro.RSBOperation _operation, MelmeTro.RSBItem _input_1) {
            // The name is passed as null, so CallWithItem takes the by-reference path.
            this.CallWithItem(null, _operation, _input_1);
        }

        public void Call(string _operation, MelmeTro.RSBItem _input_1) {
            this.CallWithItem(_operation, null, _input_1);
        }

        /// <summary>
        /// Calls another operation by name or by reference with the given input item.
        /// </summary>
        /// <param name="_operation">Name of operation to call.</param>
        /// <param name="_operation_1">The operation to call.</param>
        /// <param name="_input_1">The input item for the new operation.</param>
        public void CallWithItem(string _operation, MelmeTro.RSBOperation _operation_1, MelmeTro.RSBItem _input_1)
        {
            ItemWrapper _inItem = null;

            // At least one of the two forms must be given.
            if ((_operation == null) && (_operation_1 == null))
            {
                throw new MelmeTro.RSBException("rsb:call", "The operation must be specified.");
            }

            // If the input item is null create an empty one.
            if (_input_1 == null)
            {
                // A missing input becomes a new empty item, so the called operation always
                // receives a record.
                _input_1 = new ItemWrapper(new ChannelInfo());
            }

            if (_input_1 is ItemWrapper)
            {
                _inItem = (ItemWrapper)_input_1;
            }
            else
            {
                // Only ItemWrapper inputs are accepted, because the call needs their underlying
                // record from GetRecord.
                throw new MelmeTro.RSBException("rsb:call", "The input item used with the call is not a valid MelmeTro item.");
            }

            // When both the name and the reference are given, the name wins.
            if (_operation != null)
            {
                // No push target is passed, so this call supplies no receiver for items the called
                // operation pushes.
                this.context.Execute(_operation, _inItem.GetRecord(), null, null, (ChannelInfo)null);
            }
            else
            {
                this.context.ExecuteOperation(_operation_1, _inItem.GetRecord(), null, null, (ChannelInfo)null);
            }
        }

        public void CallAsync(string _operation, MelmeTro.RSBItem _input_1) {
            CallAsync(_operation, _input_1, null, null, null);
        }

        public void Call(string _operation, MelmeTro.RSBItem _input_1, MelmeTro.RSBCallback _callback) {
            CallWithCallback(_operation, null, _input_1, _callback);
        }

        public void Call(MelmeTro.RSBOperation _operation, MelmeTro.RSBItem _input_1,
                         MelmeTro.RSBCallback _callback) {
            CallWithCallback(null, _operation, _input_1, _callback);
        }

        /// <summary>
        /// Identical to CallWithItem except it wraps the call
        /// in the callback specified.
        /// </summary>
        /// <param name="_operation">Name of operation to call.</param>
        /// <param name="_operation_1">The operation to call.</param>
        /// <param name="_input_1">The input item for the new operation.</param>
        /// <param name="_callback">Receives the items pushed by the operation.</param>
        public void CallWithCallback(string _operation, MelmeTro.RSBOperation _operation_1, MelmeTro.RSBItem _input_1,
                      MelmeTro.RSBCallback _callback)
        {
            ItemWrapper _inItem = null;

            if ((_operation == null) && (_operation_1 == null))
            {
                throw new MelmeTro.RSBException("rsb:call", "The operation must be specified.");
            }

            // If the input item is null create an empty one.
            if (_input_1 == null)
            {
                _input_1 = new ItemWrapper(new ChannelInfo());
            }

            if (_input_1 is ItemWrapper)
            {
                _inItem = (ItemWrapper)_input_1;
            }
            else
            {
                throw new MelmeTro.RSBException("rsb:call", "The input item used with the call is not a valid MelmeTro item.");
            }

            // The callback is wrapped as an IItemReporter so that items pushed by the called
            // operation reach it.
            IItemReporter _pushWrap = new CallbackItemHandler(_callback);
            if (_operation != null)
            {
                this.context.Execute(_operation, _inItem.GetRecord(), _pushWrap, null, (ChannelInfo)null);
            }
            else
            {
                this.context.ExecuteOperation(_operation_1, _inItem.GetRecord(), _pushWrap, null, (ChannelInfo)null);
            }
        }

        public void CallAsync(string _operation, MelmeTro.RSBItem _input_1, MelmeTro.RSBCallback _callback) {
            CallAsync(_operation, _input_1, _callback, null, null);
        }

        public void Call(string _operation, MelmeTro.RSBItem _input_1, MelmeTro.RSBCallback _callback,
                         MelmeTro.RSBItem _output) {
            CallWithCallbackAndOutput(_operation, null, _input_1, _callback, _output);
        }

        public void Call(MelmeTro.RSBOperation _operation, MelmeTro.RSBItem _input_1,
                         MelmeTro.RSBCallback _callback, MelmeTro.RSBItem _output) {
            CallWithCallbackAndOutput(null, _operation, _input_1, _callback, _output);
        }

        /// <summary>
        /// Works like CallWithCallback but also passes an output record. A missing output is
        /// replaced by a new writable item, while one that is supplied must already be writable.
        /// </summary>
        public void CallWithCallbackAndOutput(string _operation , MelmeTro.RSBOperation _operation_1 , MelmeTro.RSBItem _input_1 , MelmeTro.RSBCallback _callback , MelmeTro.RSBItem _output)
        {
            ItemWrapper _inItem = null;
            ItemWrapper _outItem = null;

            if ((_operation == null) && (_operation_1 == null))
            {
                throw new MelmeTro.RSBException("rsb:call", "The operation must be specified.");
            }

            // If the input item is null create an empty one.
            if (_input_1 == null)
            {
                _input_1 = new ItemWrapper(new ChannelInfo());
            }

            // If the output item is null create an empty writable one.
            if (_output == null)
            {
                // A default output is made writable so that it passes the writability check below.
                _output = new ItemWrapper(new ChannelInfo());
                ((ItemWrapper)_output).SetWritable(true);
            }

            if (_input_1 is ItemWrapper)
            {
                _inItem = (ItemWrapper)_input_1;
            }
            else
            {
                throw new MelmeTro.RSBException("rsb:call", "The input item used with the call is not a valid MelmeTro item.");
            }

            if (_output is ItemWrapper)
            {
                _outItem = (ItemWrapper)_output;
            }
            else
            {
                throw new MelmeTro.RSBException("rsb:call", "The input item used with the call is not a valid MelmeTro item.");
            }

            // Checks if the _output item can even be used
            if (!_outItem.IsWritable())
            {
                // Reached when a supplied output item is not writable; items from CreateItem pass
                // because they are made writable.
                throw new MelmeTro.RSBException("rsb:call",
                                              "Input item cannot be used as an output item for another operation.");
            }


            IItemReporter _pushWrap = null;
            _pushWrap = new CallbackItemHandler(_callback);
            if (_operation != null)
            {
                // The output record is passed, and the meta record stays null.
                this.context.Execute(_operation, _inItem.GetRecord(), _pushWrap, _outItem.GetRecord(), (ChannelInfo)null);
            }
            else
            {
                this.context.ExecuteOperation(_operation_1, _inItem.GetRecord(), _pushWrap, _outItem.GetRecord(), (ChannelInfo)null);
            }
        }

        public void CallAsync(string _operation, MelmeTro.RSBItem _input_1,
                              MelmeTro.RSBCallback _callback, MelmeTro.RSBItem _output) {
            CallAsync(_operation, _input_1, _callback, _output, null);
        }

        public void Call(string _operation, MelmeTro.RSBItem _input_1, MelmeTro.RSBCallback _callback,
                         MelmeTro.RSBItem _output, MelmeTro.RSBItem _meta) {
            CallWithCallbackAndTwoOutputs(_operation, null, _input_1, _callback, _output, _meta);
        }

        public void CallOperationWithOutputs(MelmeTro.RSBOperation _operation, MelmeTro.RSBItem _input_1,
                      MelmeTro.RSBCallback _callback,
                      MelmeTro.RSBItem _output, MelmeTro.RSBItem _meta) {
            CallWithCallbackAndTwoOutputs(null, _operation, _input_1, _callback, _output, _meta);
        }

        /// <summary>
        /// Works like CallWithCallbackAndOutput but also passes a meta record that has the same
        /// defaults and checks as the output.
        /// </summary>
        public void CallWithCallbackAndTwoOutputs(string _operation, MelmeTro.RSBOperation _operation_1, MelmeTro.RSBItem _input_1, MelmeTro.RSBCallback _callback, MelmeTro.RSBItem _output, MelmeTro.RSBItem _meta)
        {
            ItemWrapper _inItem = null;
            ItemWrapper _outItem = null;
            ItemWrapper _metaItem = null;

            if ((_operation == null) && (_operation_1 == null))
            {
                throw new MelmeTro.RSBException("rsb:call", "The operation must be specified.");
            }

            // If the input item is null create an empty one.
            if (_input_1 == null)
            {
                _input_1 = new ItemWrapper(new ChannelInfo());
            }

            // If the _output item is null create an empty writable one.
            if (_output == null)
            {
                _output = new ItemWrapper(new ChannelInfo());
                ((ItemWrapper)_output).SetWritable(true);
            }

            if (_meta == null)
            {
                _meta = new ItemWrapper(new ChannelInfo());
                ((ItemWrapper)_meta).SetWritable(true);
            }

            // All three type checks run before any writability check, so a meta that is not an
            // ItemWrapper is reported before an output that is not writable.
            if (_input_1 is ItemWrapper)
            {
                _inItem = (ItemWrapper)_input_1;
            }
            else
            {
                throw new MelmeTro.RSBException("rsb:call",
                                              "The input item used with the call is not a valid MelmeTro item.");
            }

            if (_output is ItemWrapper)
            {
                _outItem = (ItemWrapper)_output;
            }
            else
            {
                throw new MelmeTro.RSBException("rsb:call",
                                              "The input item used with the call is not a valid MelmeTro item.");
            }

            if (_meta is ItemWrapper)
            {
                _metaItem = (ItemWrapper)_meta;
            }
            else
            {
                throw new MelmeTro.RSBException("rsb:call",
                                              "The input item used with the call is not a valid MelmeTro item.");
            }

            if (!_outItem.IsWritable())
            {
                throw new MelmeTro.RSBException("rsb:call",
                                              "Input item cannot be used as an output item for another operation.");
            }

            if (!_metaItem.IsWritable())
            {
                throw new MelmeTro.RSBException("rsb:call",
                                              "Input item cannot be used as an output item for another operation.");
            }


            IItemReporter _pushWrap = new CallbackItemHandler(_callback);
            if (_operation != null)
            {
                // All three records are passed, so the called operation writes into the caller's
                // output and meta items.
                this.context.Execute(_operation, _inItem.GetRecord(), _pushWrap, _outItem.GetRecord(), _metaItem.GetRecord());
            }
            else
            {
                this.context.ExecuteOperation(_operation_1, _inItem.GetRecord(), _pushWrap, _outItem.GetRecord(), _metaItem.GetRecord());
            }
        }

        /// <summary>
        /// Asynchronous call by name only; unlike the synchronous forms, missing items are not
        /// replaced by empty ones.
        /// </summary>
        public void CallAsync(string _operation, MelmeTro.RSBItem _input_1, MelmeTro.RSBCallback _callback, MelmeTro.RSBItem _output, MelmeTro.RSBItem _meta)
        {
            if (_operation == null)
            {
                // The error code here is rsb:callasync, while the writability errors below use
                // rsb:call.
                throw new MelmeTro.RSBException("rsb:callasync", "The operation must be specified.");
            }

            // Items that are not given stay null and are passed to Dispatch as null records.
            ChannelInfo _inData = null;
            ChannelInfo _outData = null;
            ChannelInfo _metaData = null;

            if (_input_1 != null)
            {
                // The item is cast directly, so an RSBItem that is not an ItemWrapper fails with
                // InvalidCastException rather than RSBException.
                _inData = ((ItemWrapper)_input_1).GetRecord();
            }

            if (_output != null)
            {
                _outData = (((ItemWrapper)_output).GetRecord());
            }

            if (_meta != null)
            {
                _metaData = (((ItemWrapper)_meta).GetRecord());
            }

            // Checks if the _output item can even be used
            // Checks if the _meta item can even be used
            if ((_output != null) && (!((ItemWrapper)_output).IsWritable()))
            {
                throw new MelmeTro.RSBException("rsb:call",
                                              "Input item cannot be used as an output item for another operation.");
            }

            // The records are read before these checks, but nothing is dispatched unless the
            // output and meta are writable or absent.
            if ((_meta != null) && (!((ItemWrapper)_meta).IsWritable()))
            {
                throw new MelmeTro.RSBException("rsb:call",
                                              "Input item cannot be used as an output item for another operation.");
            }

            // Dispatch receives the raw callback, not one wrapped in CallbackItemHandler.
            this.context.Dispatch(_operation, _inData, _callback, _outData, _metaData);
        }

        public void Clear(string _attribute) {
            // Clears the named attribute of the output item; PushItem calls this with "*".
            this.outputItem.ClearAttrs(_attribute);
        }

        public MelmeTro.RSBItem CreateItem() {
            // Made writable so the item can be used as the output or meta of another call.
            ItemWrapper _it = new ItemWrapper(new ChannelInfo());
            ((ItemWrapper)_it).SetWritable(true);
            return _it;
        }

        public MelmeTro.RSBItem CreateItemFromList(MelmeTro.RSBItem[] _it) {
            ChannelInfo _ps = new ChannelInfo();
            // A null array is allowed and gives a new empty item.
            if (_it != null)
            {
                UntypedList _lst = new UntypedList();
                for (int i = 0; i < _it.Length; i++)
                {
                    // Null entries are skipped when the list is collected.
                    if (_it[i] != null)
                    {
                        SessionHandler.CollectState<System.Collections.ArrayList, object>(_lst, _it[i], 457, 428);
                    }
                }
            }

            // The returned item is writable, like those from CreateItem.
            ItemWrapper _merged = new ItemWrapper((ChannelInfo)_ps);
            _merged.SetWritable(true);
            return _merged;
        }

        public ScriptContext GetServerContext() {
            return (ScriptContext)this.context;
        }

        public MelmeTro.RSBItem[] GetFeed(string _operation_1, MelmeTro.RSBItem _input_1) {
            // Each GetFeed overload builds a FeedCacheWriter from the context, the string returned
            // by separators.A() and the operation, then passes it to GetFeedItems.
            FeedCacheWriter _constr = new FeedCacheWriter(this.context, (string)this.context.separators.A(), _operation_1);
            var _retVal = this.GetFeedItems(_constr, _input_1, null);
            return (MelmeTro.RSBItem[])_retVal;
        }

        public MelmeTro.RSBItem[] GetFeed(string _operation_1, MelmeTro.RSBItem _input_1, MelmeTro.RSBItem _output) {
            FeedCacheWriter _constr = new FeedCacheWriter(this.context, (string)this.context.separators.A(), _operation_1);
            var _retVal = this.GetFeedItems(_constr, _input_1, _output);
            return (MelmeTro.RSBItem[])_retVal;
        }

        public string GetInput(string _attribute) {
            // The GetInput methods read from binding.Source, the input item chosen by the
            // constructor.
            string _retVal = this.binding.Source.GetAttr(_attribute);
            return _retVal;
        }

        public string GetInput(string _attribute, int _index) {
            string _retVal = this.binding.Source.GetAttr(_attribute, _index);
            return _retVal;
        }

        public int GetInputCount(string _attribute) {
            int _retVal = this.binding.Source.GetAttrCount(_attribute);
            return _retVal;
        }

        public MelmeTro.RSBItem GetInputItem() {
            // Returns the wrapper held by this context, so changes made through it affect this
            // context's input.
            MelmeTro.RSBItem _retVal = this.binding.Source;
            return _retVal;
        }

        public MelmeTro.RSBItem GetMetaItem() {
            MelmeTro.RSBItem _retVal = this.metaItem;
            return _retVal;
        }

        public MelmeTro.RSBItem GetOutputItem() {
            MelmeTro.RSBItem _retVal = this.outputItem;
            return _retVal;
        }

        public string MapPath(string _path) {
            string _retVal = null;

            //if the path is null then return what you have
            if (_path == null)
            {
                // A null path gives null; any other path is resolved against the script context by
                // ResolveFullPath.
                _retVal = null;
            }
            else
            {
                //resolve the path into a fully qualified path
                _retVal = RsbUtilities.ResolveFullPath(this.context, _path);
            }

            //return the path
            return _retVal;
        }

        public void PushItem() {
            // The output item is cleared in finally, so its attributes are gone even if the push
            // target throws.
            try {
                ChannelInfo _oattr = this.outputItem.GetRecord();

                if (this.context.Format.F)
                {
                    // When Format.F is set, a duplicate is pushed; without it the push target
                    // receives the same record object that this output item keeps using and then
                    // clears.
                    object _oattrCopy = ChannelInfo.Duplicate(_oattr, true);
                    _oattr = (ChannelInfo)_oattrCopy;
                }

                //push it to the next context
                this.binding.Provider.AddItem(this.context, _oattr);
            }
            finally {
                //Clear all attributes, since the previous ones have already been pushed.
                Clear("*");
            }
        }

        public void PushItem(string _title, string _description) {
            // SetAttr is used, so an existing title or description is set again rather than added
            // to before the item is pushed.
            this.outputItem.SetAttr("rss:title", _title);
            this.outputItem.SetAttr("rss:description", _description);
            PushItem();
        }

        public void SetOutput(string _attribute, string _value) {
            this.outputItem.SetAttr(_attribute, _value);
        }

        public void SetOutput(string _attribute, string _value, int _index) {
            // Sets the value at the given position of a multi-valued attribute.
            this.outputItem.SetAttr(_attribute, _value, _index);
        }

        public object GetService(string _key) {
            // Every call goes to CreateService on the context; nothing is cached here.
            object _val = this.context.CreateService(_key);
            return _val;
        }

        public object GetObject(string _key) {
            object _val = this.context.GetObjectValue(_key);
            return _val;
        }

        public void SetObject(string _key, object _val) {
            // Values are stored through the script context rather than in this object.
            this.context.SetObjectValue(_key, _val);
        }

        public MelmeTro.RSBItem[] GetFeed(MelmeTro.RSBOperation _operation_1, MelmeTro.RSBItem _input_1) {
            FeedCacheWriter _constr = new FeedCacheWriter(this.context, (string)this.context.separators.A(), _operation_1);
            var _retVal = this.GetFeedItems(_constr, _input_1, null);
            return (MelmeTro.RSBItem[])_retVal;
        }

        public MelmeTro.RSBItem[] GetFeed(MelmeTro.RSBOperation _operation_1, MelmeTro.RSBItem _input_1, MelmeTro.RSBItem _output) {
            FeedCacheWriter _constr = new FeedCacheWriter(this.context, (string)this.context.separators.A(), _operation_1);
            var _retVal = this.GetFeedItems(_constr, _input_1, _output);
            return (MelmeTro.RSBItem[])_retVal;
        }

        /// <summary>
        /// Runs the feed request and splits its results: the first entry describes the feed and the
        /// rest are returned as items.
        /// </summary>
        private MelmeTro.RSBItem[] GetFeedItems(FeedCacheWriter _request, MelmeTro.RSBItem _input_1, MelmeTro.RSBItem _output) {
            MelmeTro.RSBItem[] _retVal = new MelmeTro.RSBItem[0];
            // The cache mode is always set to ModeNew before the request runs.
            _request.CacheMode = FeedCacheWriter.ModeNew;
            try {
                if (_input_1 != null)
                {
                    // Given an input, the request is marked read-only and the input record is
                    // pushed as the context's primary item while it runs.
                    _request.IsReadOnly = true;
                    this.context.PushPrimaryItem(((ItemWrapper)_input_1).GetRecord());
                }
                else {
                    _request.IsReadOnly = false;
                }

                if (_output == null)
                {
                    // Without an output item the request is processed; with one, Update writes
                    // into that item's record.
                    _request.Process(this.context);
                }
                else {
                    _request.Update(this.context, ((ItemWrapper)_output).GetRecord());
                }

                UntypedList _results = _request.GetItems() as UntypedList;
                // Fewer than two results give an empty array, and the meta item is then left
                // unchanged.
                if ((_results != null) && (_results.CountItems() > 1)) {
                    if (_output == null) {
                        // The first result is copied into the meta item only when no output item
                        // was given.
                        this.metaItem.CopyFrom(new ItemWrapper((ChannelInfo)_results.PeekAt(0)));
                    }

                    // Example: 4 results put index 0 into the meta item and return 3 items taken
                    // from indexes 1 to 3.
                    _retVal = new MelmeTro.RSBItem[_results.CountItems() - 1];
                    for (int i = 1; i < _results.CountItems(); i++)
                    {
                        _retVal[i - 1] = new ItemWrapper((ChannelInfo)_results.GetAt(i));
                    }
                }
            }
            finally {
                if (_input_1 != null)
                {
                    // The pop matches the earlier push even when the request throws, so the
                    // context's primary item stack stays balanced.
                    this.context.PopPrimaryItem();
                }
            }

            return (MelmeTro.RSBItem[])_retVal;
        }

        public MelmeTro.RSBIterator Iterate(MelmeTro.RSBOperation operation, MelmeTro.RSBItem inputItem) {
            // Returns a QueueIterator built over this context, the operation and the input item.
            MelmeTro.RSBIterator it = new QueueIterator(this, operation, inputItem);
            return it;
        }

        public MelmeTro.RSBIterator Iterate(string _operation_1, MelmeTro.RSBItem _input_1) {
            MelmeTro.RSBIterator _retVal = new QueueIterator(this, _operation_1, _input_1);
            return _retVal;
        }

        /// <summary>
        /// Clears the last error of the underlying library.
        /// </summary>
        internal static void ResetErrorState(int a, int e)
        {
            nsoftware.Sys.Internal.Public.NSSystem.ClearLastError();
        }
    }

    /// <summary>
    /// Script node for rsb:continue: at run time it stops the current step by throwing, and when
    /// compiled it writes a throw statement.
    /// </summary>
    internal sealed class ContinueStatement : ISyntaxVisitor {
        private XPathNode node;

        public ContinueStatement(XPathNode A_1) {
            this.node = A_1;
            // Any entry in the node's Namespaces list is rejected when the node is built.
            if ((A_1.Namespaces != null) && (A_1.Namespaces.CountItems() != 0))
            {
                throw new RsbScriptException("rsb:continue", "rsb:continue should not have any attributes.", this.node);
            }
        }

        public void WriteTo(ScriptContext _context) {
            // The context is finished and its level set to the node's position before the
            // exception unwinds to whoever handles it.
            _context.Finish();
            _context.SetLevel(this.node.Position);
            throw new BreakException(this.node);
        }

        public void Compile(CodeWriter _xml) {
            if (this.node != null) {
                // When a node is present, a reference to it is written on its own line before the
                // throw statement.
                _xml.WriteFieldReference(this.node).NewLine();
            }

            // The compiled code throws RSBContinueException, while WriteTo throws BreakException.
            _xml.Write("throw new RSBContinueException(null)").EndStatement();
        }

        /// <summary>
        /// Returns the time elapsed between the two dates.
        /// </summary>
        internal static System.TimeSpan GetElapsed(ref System.DateTime end, System.DateTime start, int o, char h)
        {
            // The result is negative when end is before start; end is only read.
            return end.Subtract(start);
        }
    }

    internal sealed class ConnectionSettings16 {
        /// <summary>
        /// Every text field starts as "" rather than null.
        /// </summary>
        public string Name = "", Title = "", Description = "", Link = "", Author = "", Category = "", Copyright = "", Language = "", Type = "", Version = "", Owner = "", Provider = "";

        public ObjectTable Attributes = new ObjectTable();

        /// <summary>
        /// Closes the given database connection.
        /// </summary>
        internal static void CloseConnection<T0> (T0 _connection, short _q, char _i) where T0 : System.Data.Common.DbConnection
        {
            // Calls Close on the DbConnection; ADO.NET allows Close to be called more than once
            // without error.
            _connection.Close();
        }

        /// <summary>
        /// Holder of decoding state; every array starts null and every counter starts at zero.
        /// </summary>
        internal sealed class DecodeState {
            internal int Length = 0, Position = 0;

            internal char[] Buffer = null;

            internal int[] Codes = null;

            internal char[] Lengths = null;

            internal int[] Symbols = null;

            internal int[][] Tables = null;

            internal int[][] Offsets = null;

            internal int[] Counts = null;

            internal int Bits = default;

            internal int Total = default;
        }
    }

    internal sealed class AccessDeniedException : RsbScriptException {
        /// <summary>
        /// Uses the fixed code rsb:auth and has no script node attached.
        /// </summary>
        public AccessDeniedException() : base("rsb:auth", "Access denied.", null) {
        }
    }

    internal sealed class BreakException : RsbScriptException {
        /// <summary>
        /// Carries the code rsb:break and the node it came from; ContinueStatement.WriteTo also
        /// throws it.
        /// </summary>
        internal BreakException(XPathNode s) : base("rsb:break", "rsb:break can only be used within a loop or call.", s) {
        }

        /// <summary>
        /// Counters for a loop, all starting at zero.
        /// </summary>
        internal sealed class LoopState {
            internal int Depth = 0, Count = 0;

            internal int Index = default;
        }
    }
}
