/*
 * Parses a worksheet's comments XML, edits it and writes it back out, along with the worksheet's
 * drawing part, a font description and a cell range. CommentsPart receives start and end tags
 * through its OnBegin and OnEnd overrides and tracks its position with a small state value. It
 * builds Comment objects from those tags and stores them by a cell key made from row and column.
 * Callers can then read, set or remove comments, shift them when rows or columns change, and turn
 * them back into comments XML and VML shapes. FontStyle2 marks each changed font attribute with a
 * bit in DirtyFlags, DrawingPart keeps each drawing anchor's markup and loads its charts, and
 * CellRange2 keeps a rectangle of cells whose bounds are always in order.
 */
using System;
using System.Collections;

namespace QuadeRix {
    /// <summary>
    /// Reads and writes the comments part of a worksheet
    /// </summary>
    internal sealed class CommentsPart : SessionBase4 {

        #region Private fields

        /// <summary>
        /// Indicates the exact parsing state in this class
        /// </summary>
        private int state;

        /// <summary>
        /// This is the comment currently parsed from the 'xl/commentsXXX.xml' part
        /// </summary>
        private Comment currentComment;

        /// <summary>
        /// These are the comments parsed from the xml part, keyed by their cell
        /// </summary>
        private SafeDictionary<long, Comment> comments;

        /// <summary>
        /// The worksheet that owns these comments
        /// </summary>
        private Worksheet worksheet;

        /// <summary>
        /// Fallback author name, used by SetComment when no author has been parsed or added yet; it
        /// is then added to the author list so later comments reuse it.
        /// </summary>
        private string lastName;

        /// <summary>
        /// Holds the author names, the 'extLst' element and the text run being parsed
        /// </summary>
        private LegacyStore store;
        #endregion

        #region Public methods

        /// <summary>
        /// Creates a new instance of this class
        /// </summary>
        public CommentsPart(Worksheet owner) {
            // The author list lives in store.p, whose index is the authorId written on each
            // comment, so its order must be kept.
            store = new LegacyStore();
            // State values used by the parser: 0 outside any list, 1 inside authors, 2 inside
            // commentList, 3 inside extLst, 4 inside a text run of a comment.
            state = 0;
            lastName = "nsoftware";
            worksheet = owner;
            state = 0;
            ElementList authors = new ElementList();
            store.p = authors;
            comments = new SafeDictionary<long, Comment>();
        }

        /// <summary>
        /// Clears all parsed authors and comments
        /// </summary>
        public void Reset() {
            state = 0;
            // Uses the same ListClearer call as Comment.ResetData and SortRuns, here on the author
            // list, before the dictionary, the current comment and the saved extLst markup are
            // dropped.
            ListClearer.ClearList<ArrayList>(store.p, '̈', '͛');
            comments.Clear();
            currentComment = null;
            store.G = null;
        }

        /// <summary>
        /// Returns the number of comments
        /// </summary>
        public int GetSession() {
            // Counts the comments in the dictionary; the author list plays no part.
            int count = comments.GetCount();
            return count;
        }

        /// <summary>
        /// Returns True if the cell has a comment
        /// </summary>
        public bool HasComment(long cell) {
            bool found = comments.ContainsKey(cell);
            return found;
        }

        /// <summary>
        /// Removes the comment of the cell, if any
        /// </summary>
        public void RemoveComment(long cell) {
            // Checks the key first, so a cell with no comment is simply ignored.
            if (comments.ContainsKey(cell)) {
                comments.Remove(cell);
            }
        }

        /// <summary>
        /// Returns the text of the cell comment, or an empty string
        /// </summary>
        public string GetCommentText(long cell) {
            string text;
            if (comments.ContainsKey(cell)) {
                // GetText joins only the runs of the comment, so an author prefix held as rich
                // text does not appear in the result.
                text = comments.GetItem(cell).GetText();
            } else {
                // A missing comment yields an empty string rather than null, so the caller cannot
                // tell a missing comment from one with no text.
                text = "";
            }
            return text;
        }

        /// <summary>
        /// Sets the text of the cell comment, creating the comment when needed
        /// </summary>
        public void SetComment(long cell, int row, int column, string text, bool addAuthor) {
            // The new text always goes into a fresh run; any formatting of earlier runs is not
            // kept.
            TextRun run = new TextRun();
            run.Text = text;
            Comment comment;
            // An existing comment keeps its author, position and shape; only a new comment gets
            // those set up below.
            if (comments.ContainsKey(cell)) {
                comment = comments.GetItem(cell);
            } else {
                comment = new Comment();
                if (addAuthor) {
                    TextRun authorRun = new TextRun();
                    // With authors already known, the first one is used as the prefix, so every
                    // comment created here is credited to author 0, which matches the authorId
                    // default of 0.
                    if (store.p.GetCount() > 0) {
                        authorRun.Text = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(store.p.GetItem(0), ":", 357, 360);
                    } else {
                        // With no authors yet, the fallback name is joined with ":" as the prefix
                        // and is added as author 0, so the next new comment takes the branch
                        // above.
                        authorRun.Text = PathAndCryptoSupport.JoinPaths<string, string>(lastName, ":", 651, 684);
                        SessionHandler.CollectState<ArrayList, object>(store.p, lastName, 812, 841);
                    }
                    // The author prefix is kept as rich text, apart from the runs; ToCommentXml
                    // writes it before them and GetText leaves it out.
                    comment.SetRichText(authorRun);
                }
                comment.SetRow(row);
                comment.SetColumn(column);
                // The row and column must be set before storing, since ToCommentXml rebuilds the
                // ref attribute from them and not from the key.
                comments.SetItem(cell, comment);
                // Called only for a newly created comment, so the worksheet knows about the cell
                // that now carries a note.
                worksheet.EnsureStyleIndex(comment.GetRow(), comment.GetColumn());
            }
            // SortRuns hands the run list to ListClearer before the new run is added, so a
            // repeated SetComment replaces the text rather than adding to it.
            comment.SortRuns();
            comment.AddRun(run);
        }

        /// <summary>
        /// Assigns the VML shape of the cell comment
        /// </summary>
        public void SetCommentFormat(long cell, VmlDrawingBuilder.VmlShape shape) {
            // Unknown cells are ignored; with no shape set, ToVmlXml falls back to its built-in
            // note shape.
            if (comments.ContainsKey(cell)) {
                comments.GetItem(cell).SetFormat(shape);
            }
        }

        /// <summary>
        /// This method generates the XML of the comments part
        /// </summary>
        public string BuildCommentsXml() {
            TextBuffer3 xml = new TextBuffer3();
            // No comments gives an empty string: no root element, no authors and no extLst are
            // written.
            if (comments.GetCount() > 0) {
                xml.AppendString("<comments xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\">");
                xml.AppendString("<authors>");
                // Authors are written in list order, so the position of each one matches the
                // authorId that comments refer to.
                for (int index = 0; index < store.p.GetCount(); index++) {
                    xml.AppendString(ExcelFormatting.Format("<author>{0}</author>", store.p.GetItem(index)));
                }
                xml.AppendString("</authors>");
                xml.AppendString("<commentList>");
                // Comments are written in whatever order the dictionary's values come out, not
                // sorted by cell.
                foreach (Comment comment in comments.GetValues()) {
                    xml.AppendString(comment.ToCommentXml());
                }
                xml.AppendString("</commentList>");
                // The extLst markup saved while parsing is written back unchanged as the last
                // child of the root element.
                if (!EncodingHelper.IsNullOrEmpty(store.G)) {
                    xml.AppendString(store.G);
                }
                xml.AppendString("</comments>");
            }
            return xml.ToText();
        }

        /// <summary>
        /// This method generates an XML portion for the comment VML file
        /// </summary>
        public string BuildVmlDrawing() {
            TextBuffer3 xml = new TextBuffer3();
            // Only the shapes are joined here, with no VML header or wrapper; no comments gives an
            // empty string.
            foreach (Comment comment in comments.GetValues()) {
                xml.AppendString(comment.ToVmlXml());
            }
            return xml.ToText();
        }

        /// <summary>
        /// This method recalculates all comments on the current sheet when rows are inserted
        /// </summary>
        public void ShiftCommentRows(int first, int count) {
            // A zero or negative count, or an empty sheet, leaves the dictionary untouched.
            if (count > 0 && comments.GetCount() > 0) {
                // The keys come from each comment's coordinates, so after a move every comment
                // must be stored again under a new key in a fresh dictionary.
                SafeDictionary<long, Comment> shifted = new SafeDictionary<long, Comment>();
                foreach (Comment comment in comments.GetValues()) {
                    comment.ShiftRows(first, count);
                    // Comment.ShiftRows moves the coordinate only when it is at or beyond first;
                    // for example, with first 3 and count 2, a value of 5 becomes 7 and a value of
                    // 2 stays.
                    shifted.SetItem(ExcelFormatting.MakeKey(comment.GetRow(), comment.GetColumn()), comment);
                }
                comments = shifted;
            }
        }

        /// <summary>
        /// This method recalculates all comments on the current sheet when rows are deleted
        /// </summary>
        public void RemoveCommentRows(int first, int count) {
            if (count > 0 && comments.GetCount() > 0) {
                SafeDictionary<long, Comment> shifted = new SafeDictionary<long, Comment>();
                foreach (Comment comment in comments.GetValues()) {
                    int position = comment.GetColumn();
                    // A comment whose value falls in the removed band, first to first + count - 1,
                    // is left out of the new dictionary and so is deleted; for first 3 and count
                    // 2, values 3 and 4 go.
                    if (!(position >= first && position < first + count)) {
                        // Survivors at or beyond first move back by count, so with first 3 and
                        // count 2 a value of 6 becomes 4.
                        comment.ShiftRows(first, -count);
                        shifted.SetItem(ExcelFormatting.MakeKey(comment.GetRow(), comment.GetColumn()), comment);
                    }
                }
                comments = shifted;
            }
        }

        /// <summary>
        /// This method recalculates all comments on the current sheet when columns are inserted
        /// </summary>
        public void ShiftCommentColumns(int first, int count) {
            if (count > 0 && comments.GetCount() > 0) {
                SafeDictionary<long, Comment> shifted = new SafeDictionary<long, Comment>();
                foreach (Comment comment in comments.GetValues()) {
                    // Comment.ShiftColumns moves the coordinate and the VML shape in the same way
                    // ShiftRows does for the other axis.
                    comment.ShiftColumns(first, count);
                    shifted.SetItem(ExcelFormatting.MakeKey(comment.GetRow(), comment.GetColumn()), comment);
                }
                comments = shifted;
            }
        }

        /// <summary>
        /// This method recalculates all comments on the current sheet when columns are deleted
        /// </summary>
        public void RemoveCommentColumns(int first, int count) {
            if (count > 0 && comments.GetCount() > 0) {
                SafeDictionary<long, Comment> shifted = new SafeDictionary<long, Comment>();
                foreach (Comment comment in comments.GetValues()) {
                    int position = comment.GetRow();
                    // As with rows, a value inside the removed band drops the comment, and the
                    // rest are shifted back by count and stored under new keys.
                    if (!(position >= first && position < first + count)) {
                        comment.ShiftColumns(first, -count);
                        shifted.SetItem(ExcelFormatting.MakeKey(comment.GetRow(), comment.GetColumn()), comment);
                    }
                }
                comments = shifted;
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// This method is called by the parser when an element is parsed, i.e. when a start tag is encountered
        /// </summary>
        protected internal override void OnBegin(string uri, string name, string qualifiedName, bool isEmpty) {
            // Tag names are checked in this order for every start tag; the state checks keep
            // comment, r and rPr from being handled outside the list that should hold them.
            if (TextHelper2.Matches<string, string>(name, "authors", 389, 434)) {
                state = 1;
            } else if (TextHelper2.Matches<string, string>(name, "commentList", 935, 912)) {
                state = 2;
            } else if (TextHelper2.Matches<string, string>(name, "extLst", 583, 624)) {
                state = 3;
                // MarkEmpty on extLst goes with the GetLastValue call at its end tag, whose result
                // is kept in store.G and written back unchanged.
                MarkEmpty();
            } else if (TextHelper2.Matches<string, string>(name, "comment", 408, 431) && state == 2) {
                currentComment = new Comment();
                // authorId must be an integer, since ParseIntOrThrow is used, and it must index an
                // author already parsed, because it is used in store.p.GetItem below.
                currentComment.SetAuthorId(EncodingHelper.ParseIntOrThrow(base.GetLastTextFor("authorId")));
                // SetRef takes both row and column from the ref text; the key used at the end tag
                // depends on it.
                currentComment.SetRef(base.GetLastTextFor("ref"));
                currentComment.SetShapeId(base.GetLastTextFor("shapeId"));
                // The author name joined with ":" is saved as the style name so that, at the end
                // of the first run, a run holding exactly that prefix can be told apart from the
                // body text.
                currentComment.SetStyleName(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(store.p.GetItem(currentComment.GetAuthorId()), ":", 102, 107));
            } else if (TextHelper2.Matches<string, string>(name, "r", 1008, 967) && state == 2) {
                // Run tags are only handled in state 2, so runs outside a comment list are
                // skipped; state 4 lasts until the run's end tag.
                state = 4;
                store.i = new TextRun();
            } else if (TextHelper2.Matches<string, string>(name, "rPr", 929, 918) && state == 4) {
                // The run's properties are captured as raw markup and stored whole in
                // TextRun.Properties at the rPr end tag.
                MarkEmpty();
            } else if (name.Equals("commentPr") && state == 2) {
                // The commentPr element is captured whole and saved with SetNote at its end tag.
                MarkEmpty();
            }
        }

        /// <summary>
        /// This method is called by the parser when an element is located, i.e. when an end tag is encountered
        /// </summary>
        protected internal override void OnEnd(string uri, string name, string qualifiedName, bool isEmpty) {
            // Leaving authors or commentList returns the state to 0, so comment and run tags found
            // later are ignored.
            if (TextHelper2.Matches<string, string>(name, "authors", 69, 114)) {
                state = 0;
            } else if (TextHelper2.Matches<string, string>(name, "commentList", 105, 94)) {
                state = 0;
            } else if (TextHelper2.Matches<string, string>(name, "extLst", 179, 132)) {
                store.G = GetLastValue();
                state = 0;
            } else if (TextHelper2.Matches<string, string>(name, "author", 212, 227) && state == 1) {
                // Each author name is added in document order, which sets the index that authorId
                // refers to.
                SessionHandler.CollectState<ArrayList, object>(store.p, GetLastText(), 758, 659);
            } else if (TextHelper2.Matches<string, string>(name, "comment", 876, 859) && state == 2) {
                // The key is built from the coordinates that SetRef parsed, the same way the shift
                // methods rebuild keys.
                long cell = ExcelFormatting.MakeKey(currentComment.GetRow(), currentComment.GetColumn());
                comments.SetItem(cell, currentComment);
                // Every parsed comment is reported to the worksheet, just as SetComment does for a
                // new one.
                worksheet.EnsureStyleIndex(currentComment.GetRow(), currentComment.GetColumn());
            } else if (TextHelper2.Matches<string, string>(name, "commentPr", 789, 802) && state == 2) {
                currentComment.SetNote(GetLastValue());
            } else if (TextHelper2.Matches<string, string>(name, "r", 637, 586) && state == 4) {
                // Only the first run of a comment can become the author prefix, and only if its
                // text equals the saved style name; for example, an author "Ann" gives a style
                // name of "Ann" joined with ":", and a first run with that exact text goes to rich
                // text while all later runs go to the run list.
                if (currentComment.RunCount() <= 0 && TextHelper2.Matches<string, string>(currentComment.GetStyleName(), store.i.Text, 488, 479)) {
                    currentComment.SetRichText(store.i);
                } else {
                    currentComment.AddRun(store.i);
                }
                // Returning to state 2 lets the next run and the comment's own end tag match.
                state = 2;
            } else if (TextHelper2.Matches<string, string>(name, "t", 1005, 986) && state == 4) {
                // The t tag sets the run's text, which the r end tag then files as rich text or as
                // a run.
                store.i.Text = GetLastText();
            } else if (name.Equals("rPr") && state == 4) {
                store.i.Properties = GetLastValue();
            }
        }
        #endregion
    }

    /// <summary>
    /// Holds one cell note: author index, position, author prefix, text runs, an optional VML shape
    /// and the raw commentPr markup.
    /// </summary>
    internal sealed class Comment {

        #region Private fields

        private int authorId;
        private int row;
        private ElementList runs;
        private TextRun richText;
        private VmlDrawingBuilder.VmlShape format;
        /// <summary>
        /// Holds several of the comment's values: Alias is the ref text, Source the shape id, Key
        /// the commentPr markup, Position the column and Tag the author style name.
        /// </summary>
        private MelmeTro.help.mft.pg_apiformatjsonp_rst.RequestOptions options = new MelmeTro.help.mft.pg_apiformatjsonp_rst.RequestOptions();
        #endregion

        #region Public methods

        /// <summary>
        /// This constructor initializes the new blank instance of this class
        /// </summary>
        public Comment() {
            // A new comment has no runs, no rich text and no shape until a caller or the parser
            // adds them.
            runs = new ElementList();
        }

        /// <summary>
        /// This method resets the contents of this class
        /// </summary>
        public void ResetData() {
            // Resets the ref, author, shape id, note, row, column and runs; richText, format and
            // the style name are left as they were.
            options.Alias = null;
            authorId = 0;
            options.Source = "";
            options.Key = "";
            row = 0;
            options.Position = 0;
            ListClearer.ClearList<ArrayList>(runs, 'ʒ', 'ˁ');
        }

        public string GetAuthorName() {
            // Returns the ref text kept by SetRef, or null after ResetData.
            return options.Alias;
        }

        /// <summary>
        /// This function returns the comment text
        /// </summary>
        public string GetText() {
            TextBuffer3 text = new TextBuffer3();
            // Rich text is left out of the result, so an author prefix never appears in the
            // returned text.
            for (int index = 0; index < runs.GetCount(); index++) {
                TextRun run = (TextRun) runs.GetItem(index);
                text.AppendString(run.Text);
            }
            return text.ToText();
        }

        public int GetAuthorId() {
            return authorId;
        }

        public string GetNote() {
            return options.Key;
        }

        public int GetColumn() {
            return options.Position;
        }

        public int GetRow() {
            return row;
        }

        public string GetStyleName() {
            return options.Tag;
        }

        /// <summary>
        /// This method sets the coordinates of the comment in Cell Notation
        /// </summary>
        public void SetRef(string reference) {
            options.Alias = reference;
            // The parsed value packs two coordinates into one long: the cast to int keeps the low
            // 32 bits as the column, and shifting right by 32 then masking gives the row from the
            // high 32 bits.
            long cell = ExcelFormatting.ParseCellAddress(reference);
            options.Position = (int) cell;
            row = (int) (cell >> 32 & 4294967295L);
        }

        /// <summary>
        /// This method stores the comment author index
        /// </summary>
        public void SetAuthorId(int id) {
            authorId = id;
        }

        public void SetShapeId(string shapeId) {
            options.Source = shapeId;
        }

        /// <summary>
        /// This method stores the 'commentPr' element of the comment
        /// </summary>
        public void SetNote(string note) {
            options.Key = note;
        }

        public void SetColumn(int column) {
            options.Position = column;
        }

        public void SetRow(int value) {
            row = value;
        }

        public void SetStyleName(string styleName) {
            options.Tag = styleName;
        }

        public void SetRichText(TextRun run) {
            richText = run;
        }

        public void SetFormat(VmlDrawingBuilder.VmlShape shape) {
            format = shape;
        }

        public void ShiftRows(int first, int count) {
            // Only the value held in options.Position, which GetColumn returns, is compared with
            // first and moved; values below first stay where they are.
            if (options.Position >= first) {
                options.Position = options.Position + count;
            }
            // A shape set by SetCommentFormat is moved with the comment so the VML output stays
            // lined up with the cell.
            if (format != null) {
                format.ShiftHorizontal(first, count);
            }
        }

        public void ShiftColumns(int first, int count) {
            // Only the row field is compared with first and moved, with the shape shifted by the
            // same arguments.
            if (row >= first) {
                row += count;
            }
            if (format != null) {
                format.ShiftVertical(first, count);
            }
        }

        public void AddRun(TextRun run) {
            // Runs are kept in the order they are added, which is the order GetText and
            // ToCommentXml use.
            SessionHandler.CollectState<ArrayList, object>(runs, run, 679, 706);
        }

        public int RunCount() {
            return runs.GetCount();
        }

        public void SortRuns() {
            ListClearer.ClearList<ArrayList>(runs, 'ƺ', 'ǩ');
        }

        /// <summary>
        /// This function returns the XML portion for the comment
        /// </summary>
        public string ToCommentXml() {
            TextBuffer3 xml = new TextBuffer3();
            // authorId is always written, so a comment that was never given an author refers to
            // author 0.
            xml.AppendString(ExcelFormatting.Format("<comment authorId=\"{0}\"", authorId));
            if (!EncodingHelper.IsNullOrEmpty(options.Source)) {
                xml.AppendString(ExcelFormatting.Format(" shapeId=\"{0}\"", options.Source));
            }
            // The ref attribute is rebuilt from the row and column, so a comment that was moved is
            // written at its new cell, not at the ref it was read with.
            xml.AppendString(ExcelFormatting.Format(" ref=\"{0}\">", ExcelFormatting.GetCellName(row, options.Position)));
            xml.AppendString("<text>");
            // The author prefix, if there is one, comes first in the text element, ahead of the
            // body runs.
            if (richText != null) {
                xml.AppendString(richText.ToRunXml());
            }
            for (int index = 0; index < runs.GetCount(); index++) {
                TextRun run = (TextRun) runs.GetItem(index);
                xml.AppendString(run.ToRunXml());
            }
            xml.AppendString("</text>");
            // The saved commentPr markup is written back unchanged after the text element.
            if (!EncodingHelper.IsNullOrEmpty(options.Key)) {
                xml.AppendString(options.Key);
            }
            xml.AppendString("</comment>");
            return xml.ToText();
        }

        /// <summary>
        /// This method generates an XML portion for the comment VML file
        /// </summary>
        public string ToVmlXml() {
            string result;
            // A shape set by SetCommentFormat is written as given; otherwise a fixed hidden note
            // shape is used, with only its row and column taken from this comment.
            if (format != null) {
                result = format.ToXml();
            } else {
                TextBuffer3 xml = new TextBuffer3();
                xml.AppendString(" </v:shape><v:shape id=\"_x0000_s1032\" type=\"#_x0000_t202\" style='position:absolute;\n  margin-left:107.25pt;margin-top:97.5pt;width:108pt;height:59.25pt;z-index:3;\n  visibility:hidden' fillcolor=\"#ffffe1\" o:insetmode=\"auto\">");
                xml.AppendString("<x:ClientData ObjectType=\"Note\">");
                xml.AppendString("<x:Row>").AppendObject(row).AppendString("</x:Row>");
                xml.AppendString("<x:Column>").AppendObject(options.Position).AppendString("</x:Column>");
                xml.AppendString("</x:ClientData>");
                xml.AppendString("</v:shape>");
                result = xml.ToText();
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Has four reference fields set directly by callers and no behavior of its own.
        /// </summary>
        internal sealed class CommentAnchors {
            internal WorkbookReader2 Shape;
            internal SharedStringsReader Anchor;
            internal SheetReader AnchorStyle;
            internal IStatusSink2 AnchorFill;

            internal CommentAnchors() {
            }
        }
    }

    /// <summary>
    /// One run of comment text: the raw rPr markup in Properties and the plain text in Text.
    /// </summary>
    internal sealed class TextRun {
        #region Public methods

        public string ToRunXml() {
            TextBuffer3 xml = new TextBuffer3();
            xml.AppendString("<r>");
            // Properties is written as raw markup, so it must already be a well-formed rPr element
            // or be empty.
            if (!EncodingHelper.IsNullOrEmpty(Properties)) {
                xml.AppendString(Properties);
            }
            xml.AppendString("<t>");
            xml.AppendString(Text);
            xml.AppendString("</t>");
            xml.AppendString("</r>");
            return xml.ToText();
        }

        #endregion
        #region Public fields
        /// <summary>
        /// Both fields start as empty strings, so a new run writes an empty t element and no
        /// properties.
        /// </summary>
        internal string Text = "";
        internal string Properties = "";
        #endregion
        #region Public constructors

        /// <summary>
        /// This parameterless constructor initializes the empty instance of this class
        /// </summary>
        public TextRun() {}
        #endregion
    }

    /// <summary>
    /// Describes one font as plain values; each setter also sets its own bit in DirtyFlags so
    /// callers can tell which attributes were set after construction.
    /// </summary>
    internal sealed class FontStyle2 {

        #region Private fields
        private int major;
        private int minor;
        private string familyName;
        private int family;
        private string fontName;
        private int outline;
        private bool bold;
        private int index;
        /// <summary>
        /// Bits set by the setters: major 1, minor 2, familyName 4, family 8, fontName 16, size 32,
        /// charset 64, font id 128, color 256, outline 1024, bold 2048, scheme 4096, index 8192,
        /// tint 16384.
        /// </summary>
        public int DirtyFlags;
        private FontData data;
        #endregion
        #region Public methods

        public FontStyle2 Clone() {
            // The copy's constructor gives it its own FontData, and the values are then copied
            // into it one by one, DirtyFlags included.
            FontStyle2 copy = new FontStyle2();
            copy.major = major;
            copy.minor = minor;
            copy.familyName = familyName;
            copy.family = family;
            copy.fontName = fontName;
            copy.data.huh = data.huh;
            copy.data.x = data.x;
            copy.data.K = data.K;
            copy.data.p = data.p;
            copy.data.T = data.T;
            copy.data.Y = data.Y;
            copy.outline = outline;
            copy.bold = bold;
            copy.DirtyFlags = DirtyFlags;
            copy.index = index;
            return copy;
        }

        public bool IsSameAs(FontStyle2 other) {
            // Compares every value field; DirtyFlags is left out, so two fonts with the same
            // values but different histories of setter calls are still the same.
            bool same = major == other.major && minor == other.minor && TextHelper2.Matches<string, string>(familyName, other.familyName, 192, 247) && family == other.family && data.K == other.data.K && data.huh == other.data.huh && TextHelper2.Matches<string, string>(data.x, other.data.x, 858, 877) && TextHelper2.Matches<string, string>(fontName, other.fontName, 332, 379) && TextHelper2.Matches<string, string>(data.T, other.data.T, 31, 40) && TextHelper2.Matches<string, string>(data.p, other.data.p, 625, 582) && bold == other.bold && outline == other.outline && index == other.index && data.Y.Equals(other.data.Y);
            return same;
        }

        public int GetMajor() {
            return major;
        }

        public void SetMajor(int value) {
            major = value;
            DirtyFlags |= 1;
        }

        public int GetMinor() {
            return minor;
        }

        public void SetMinor(int value) {
            minor = value;
            DirtyFlags |= 2;
        }

        public string GetFontId() {
            return data.p;
        }

        public void SetFontId(string value) {
            data.p = value;
            DirtyFlags |= 128;
        }

        public int GetFamily() {
            return family;
        }

        public void SetFamily(int value) {
            family = value;
            DirtyFlags |= 8;
        }

        public string GetFontName() {
            return fontName;
        }

        public void SetFontName(string value) {
            fontName = value;
            DirtyFlags |= 16;
        }

        public double GetSize() {
            return data.huh;
        }

        public void SetSize(double value) {
            data.huh = value;
            DirtyFlags |= 32;
        }

        public string GetScheme() {
            return data.x;
        }

        public void SetScheme(string value) {
            data.x = value;
            DirtyFlags |= 4096;
        }

        public int GetCharset() {
            return data.K;
        }

        public void SetCharset(int value) {
            data.K = value;
            DirtyFlags |= 64;
        }

        public bool IsBold() {
            return bold;
        }

        public void SetBold(bool value) {
            bold = value;
            DirtyFlags |= 2048;
        }

        public int GetIndex() {
            return index;
        }

        public void SetIndex(int value) {
            index = value;
            DirtyFlags |= 8192;
        }

        public string GetColor() {
            return data.T;
        }

        public void SetColor(string value) {
            data.T = value;
            DirtyFlags |= 256;
        }

        public string GetTint() {
            return data.Y;
        }

        public void SetTint(string value) {
            data.Y = value;
            DirtyFlags |= 16384;
        }

        public string GetFamilyName() {
            return familyName;
        }

        public void SetFamilyName(string value) {
            familyName = value;
            DirtyFlags |= 4;
        }

        public int GetOutline() {
            return outline;
        }

        public void SetOutline(int value) {
            outline = value;
            DirtyFlags |= 1024;
        }

        #endregion
        #region Public constructors

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        public FontStyle2() {
            // The constructor's defaults are set by direct field writes, not by the setters, so a
            // new font starts with DirtyFlags at 0.
            data = new FontData();
            major = 0;
            minor = 0;
            familyName = "0";
            family = 0;
            fontName = "Calibri";
            data.huh = 11d;
            data.x = "auto=;indexed=;rgb=;tint=;theme=";
            data.K = 0;
            data.p = "auto=;indexed=;rgb=;tint=;theme=";
            data.T = "auto=;indexed=;rgb=;tint=;theme=";
            data.Y = "none";
            outline = 0;
            bold = false;
            index = 0;
            DirtyFlags = 0;
        }
        #endregion
        #region Public fields, properties, indexers
        /// <summary>
        /// A shared default instance; as a public static field it can be replaced or changed by any
        /// caller.
        /// </summary>
        public static FontStyle2 Default = new FontStyle2();
        #endregion
    }

    /// <summary>
    /// Holds a drawing part: the raw markup of each anchor element and the charts that the
    /// drawing's relationships point to.
    /// </summary>
    internal sealed class DrawingPart : SessionBase4 {
        #region Private fields

        /// <summary>
        /// anchorNames and anchorStore.h are filled together in OnEnd, so item i of one matches
        /// item i of the other.
        /// </summary>
        private ElementList anchorNames;
        private CertificateBody.BorderHolder anchorStore;
        private Worksheet byteBuffer;
        private ElementList bufferA;
        private SheetRelationships fieldSet;
        #endregion
        #region Public methods

        public int CountCharts() {
            int count = bufferA.GetCount();
            return count;
        }

        public ChartPart GetChart(int index) {
            ChartPart chart = (ChartPart) bufferA.GetItem(index);
            return chart;
        }

        /// <summary>
        /// This method generates the XML of the drawing part
        /// </summary>
        public string BuildDrawingXml() {
            TextBuffer3 xml = new TextBuffer3();
            xml.AppendString("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\n<xdr:wsDr xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:xdr=\"http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing\">");
            // The anchors are written back in the order they were parsed, after the XML
            // declaration and the wsDr start tag.
            for (int index = 0; index < anchorNames.GetCount(); index++) {
                xml.AppendString((string) anchorStore.h.GetItem(index));
            }
            xml.AppendString("");
            return xml.ToText();
        }

        /// <summary>
        /// This method generates the relationships XML for the charts of the drawing
        /// </summary>
        public string GetCheckPending() {
            TextBuffer3 xml = new TextBuffer3();
            xml.AppendString("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            xml.AppendString("<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">");
            // Each chart's relationship id comes from GetTitle and its file name from
            // GetSeriesName, the values LoadCharts stored with SetTitle and SetSeriesName.
            for (int index = 0; index < bufferA.GetCount(); index++) {
                ChartPart chart = (ChartPart) bufferA.GetItem(index);
                xml.AppendString(ExcelFormatting.Format("<Relationship Id=\"{0}\" Target=\"../charts/{1}\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/chart\"/>", chart.GetTitle(), chart.GetSeriesName()));
            }
            xml.AppendString("</Relationships>");
            return xml.ToText();
        }

        /// <summary>
        /// Loads the charts referenced by the drawing part
        /// </summary>
        public void LoadCharts(ArchiveWriter archive, string path) {
            // The relationships found at the path are read first; their count sets how many
            // entries the loop looks at.
            fieldSet.Configure(archive.CreateProgressWriter(path));
            int count = fieldSet.GetLastText();
            object engine = byteBuffer.GetWorkbook().GetEngine();
            for (int index = 0; index < count; index++) {
                // Only relationships returned for type 9 and with a non-empty target become
                // charts.
                string target = fieldSet.GetTargetOfTypeAt(index, 9);
                if (!EncodingHelper.IsNullOrEmpty(target)) {
                    // The part of the target from its last "/" onward is joined to "xl/charts";
                    // for "../charts/chart1.xml" that part is "/chart1.xml".
                    target = PathAndCryptoSupport.JoinPaths<string, string>("xl/charts", EncodingHelper.SubstringFrom(target, MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(target, "/", 669, '˦')), 243, 212);
                    // Charts whose path fails the archive.CanWrite check are skipped, so the chart
                    // list can be shorter than the relationship count.
                    if (archive.CanWrite(target)) {
                        ChartPart chart = new ChartPart((SheetEngine) engine);
                        chart.Configure(archive.CreateProgressWriter(target));
                        // The file name after the last "/" is kept, for example "chart1.xml", and
                        // GetCheckPending writes it as the target under "../charts/".
                        chart.SetSeriesName(EncodingHelper.SubstringFrom(target, MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(target, "/", 844, '̷') + 1));
                        chart.SetTitle(fieldSet.GetId(index));
                        SessionHandler.CollectState<ArrayList, object>(bufferA, chart, 297, 332);
                    }
                }
            }
        }
        #endregion
        #region Private methods

        protected internal override void OnBegin(string uri, string name, string qualifiedName, bool isEmpty) {
            // The three anchor kinds are handled the same way; MarkEmpty here goes with the
            // GetLastValue call at the matching end tag, so the whole anchor is captured.
            bool isAnchor = TextHelper2.Matches<string, string>(name, "xdr:twoCellAnchor", 698, 653) || TextHelper2.Matches<string, string>(name, "xdr:oneCellAnchor", 375, 320) || TextHelper2.Matches<string, string>(name, "xdr:absoluteAnchor", 724, 739);
            if (isAnchor) {
                MarkEmpty();
            }
        }

        protected internal override void OnEnd(string uri, string name, string qualifiedName, bool isEmpty) {
            bool isAnchor = TextHelper2.Matches<string, string>(name, "xdr:twoCellAnchor", 422, 401) || TextHelper2.Matches<string, string>(name, "xdr:oneCellAnchor", 360, 351) || TextHelper2.Matches<string, string>(name, "xdr:absoluteAnchor", 382, 329);
            if (isAnchor) {
                SessionHandler.CollectState<ArrayList, object>(anchorNames, name, 785, 884);
                // The captured anchor markup is stored as given and later written back unchanged
                // by BuildDrawingXml.
                anchorStore.h.Add((object) GetLastValue());
            }
        }
        #endregion
        #region Public constructors

        public DrawingPart(Worksheet worksheet) {
            byteBuffer = worksheet;
            // Both lists start empty; charts are added only by LoadCharts and anchors only while
            // parsing.
            bufferA = new ElementList();
            fieldSet = new SheetRelationships();
            anchorNames = new ElementList();
            ElementList anchors = new ElementList();
            anchorStore.h = anchors;
        }
        #endregion

        internal static string q<T0>(T0 request, int key1, int key2) where T0 : class
        {
            return (request as System.Web.HttpRequest).RawUrl;
        }
    }

    /// <summary>
    /// A rectangle of cells on one sheet using 0-based coordinates, with -1 in every field meaning
    /// not assigned.
    /// </summary>
    internal sealed class CellRange2 {

        #region Private fields

        private int firstRow;
        private int firstColumn;
        private int lastRow;
        private int lastColumn;
        private MacData.MacState sheet;
        #endregion

        #region Public methods

        /// <summary>
        /// This function initializes the values of this range using 0-based coordinates
        /// </summary>
        public CellRange2(int sheetIndex, int row1, int column1, int row2, int column2) {
            sheet = new MacData.MacState();
            sheet.Count = -1;
            firstRow = -1;
            firstColumn = -1;
            lastRow = -1;
            lastColumn = -1;
            // Assign swaps any reversed pair, so for rows 5 and 1 the range keeps firstRow 1 and
            // lastRow 5; every method below relies on first being no greater than last.
            Assign(sheetIndex, row1, column1, row2, column2);
        }

        private void Assign(int sheetIndex, int row1, int column1, int row2, int column2) {
            int swap;
            sheet.Count = sheetIndex;
            firstRow = row1;
            firstColumn = column1;
            lastRow = row2;
            lastColumn = column2;
            if (firstRow > lastRow) {
                swap = firstRow;
                firstRow = lastRow;
                lastRow = swap;
            }
            if (firstColumn > lastColumn) {
                swap = firstColumn;
                firstColumn = lastColumn;
                lastColumn = swap;
            }
        }

        /// <summary>
        /// This function checks whether the point specified by coordinates is within this range
        /// </summary>
        public bool Contains(int sheetIndex, int row, int column) {
            // Both bounds are inclusive and the sheet index must match; for rows 1 to 5, rows 1
            // and 5 are inside and row 6 is not.
            bool inside = sheet.Count == sheetIndex && row >= firstRow && row <= lastRow && column >= firstColumn && column <= lastColumn;
            return inside;
        }

        public int GetSheetIndex() {
            return sheet.Count;
        }

        public int GetFirstRow() {
            return firstRow;
        }

        public int GetFirstColumn() {
            return firstColumn;
        }

        public int GetLastRow() {
            return lastRow;
        }

        public int GetLastColumn() {
            return lastColumn;
        }

        /// <summary>
        /// This property returns the number of rows in this range
        /// </summary>
        public int RowCount() {
            // Both ends are counted, so rows 2 to 4 give 3; the unassigned range with all -1 gives
            // 1.
            int count = lastRow - firstRow + 1;
            return count;
        }

        /// <summary>
        /// This property returns True if this range was not assigned
        /// </summary>
        public bool IsEmpty() {
            // All four bounds must be -1, so a range with only some of them at -1 is not treated
            // as empty.
            bool empty = firstRow == -1 && lastRow == -1 && firstColumn == -1 && lastColumn == -1;
            return empty;
        }

        /// <summary>
        /// This property returns the number of columns in this range
        /// </summary>
        public int ColumnCount() {
            int count = lastColumn - firstColumn + 1;
            return count;
        }

        /// <summary>
        /// This function formats this range Excel-style
        /// </summary>
        public override string ToString() {
            TextBuffer3 text = new TextBuffer3();
            text.AppendString(CellValueConverter.IndexToColumnLetters(firstColumn));
            // One is added to each row to turn the 0-based index into a 1-based row number; row 0
            // is written as 1.
            text.AppendObject(firstRow + 1);
            text.AppendString(":");
            text.AppendString(CellValueConverter.IndexToColumnLetters(lastColumn));
            text.AppendObject(lastRow + 1);
            return text.ToText();
        }

        /// <summary>
        /// This function returns True if the OBJECT param is equal to this object
        /// </summary>
        public override bool Equals(object obj) {
            bool equal = false;
            CellRange2 other = obj as CellRange2;
            if (other != null) {
                // Only the four bounds are compared; the sheet index is not part of equality.
                equal = other.GetFirstRow() == firstRow && other.GetLastRow() == lastRow && other.GetFirstColumn() == firstColumn && other.GetLastColumn() == lastColumn;
            }
            return equal;
        }

        /// <summary>
        /// This function returns the hash code for this object
        /// </summary>
        public override int GetHashCode() {
            int hash = base.GetHashCode();
            return hash;
        }

        #endregion
        #region Public fields

        /// <summary>
        /// All five values are -1, so IsEmpty is true for this range and Contains only matches
        /// sheet -1 at row and column -1.
        /// </summary>
        public static CellRange2 Empty = new CellRange2(-1, -1, -1, -1, -1);

        #endregion
    }
}
