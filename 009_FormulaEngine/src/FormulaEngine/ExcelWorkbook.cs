/*
 * Loads a spreadsheet package of zipped XML parts, keeps its worksheets and defined names, and
 * writes the workbook part or a single sheet back into the package. FormulaTokenizer splits a
 * formula string into tokens by moving a position forward past the length of each token it reads.
 * ExcelWorkbook.OpenFile resets all state and opens a ZipPackage. It then feeds the workbook part
 * to an event-driven XML parser, whose callbacks collect sheets, defined names and the other
 * top-level elements in document order. After that it reads the relationships, shared strings,
 * content types and styles parts. Save rebuilds the workbook XML from those collected elements;
 * UpdateSheet writes one sheet and, for a sheet without a relationship, registers a new
 * relationship and content type first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Media;
using System.Xml;
using MelmeTro.ExcelOps.calc;

namespace FormulaEngine
{
	/// <summary>
	/// The tokenizer class.
	/// </summary>
	class FormulaTokenizer
	{
		/// <summary>
		/// Text being tokenized; it must not be null, since ReadToken reads its Length.
		/// </summary>
		private string formula;
		/// <summary>
		/// Start index of the token returned most recently. ReadToken adds tokenLength to it before
		/// scanning, so between calls it still points at the last token.
		/// </summary>
		private int position = 0;

		/// <summary>
		/// Length of the token at position; zero before the first read and after ResetToken.
		/// </summary>
		private int tokenLength;
		/// <summary>
		/// Scratch slot for the character tested in the number, string, quoted-name and bracket
		/// checks; cleared at the start of every ReadToken.
		/// </summary>
		private char currentChar;

		#region constructor

		/// <summary>
		/// Constructs a new tokenizer with an empty string. Use SetFormula(string) to reset the tokenizer with a new string.
		/// </summary>
		public FormulaTokenizer()
			: this("")
		{
		}

		/// <summary>
		/// Delegates to SetFormula so both constructors start at position 0 with no pending token.
		/// </summary>
		public FormulaTokenizer(string formula)
		{
			SetFormula(formula);
		}

		#endregion

		#region reset

		/// <summary>
		/// Moves back to the start of the new text and discards the pending token length, so the
		/// next ReadToken returns the first token.
		/// </summary>
		public void SetFormula(string formula)
		{
			this.formula = formula;
			this.position = 0;
			this.tokenLength = 0;
		}

		/// <summary>
		/// Zeroing the length makes the next ReadToken start again at the current position, so the
		/// last token is returned a second time; callers can use this to peek.
		/// </summary>
		public void ResetToken()
		{
			this.tokenLength = 0;
		}

		#endregion

		#region index

		/// <summary>
		/// Returns the index pointer of the tokenizer.
		/// </summary>
		/// <returns></returns>
		public int GetPosition()
		{
			int w = this.position;
			return w;
		}

		/// <summary>
		/// Collects the next token from the tokenizer.
		/// </summary>
		/// <returns>The token, or null when the end of the formula is reached.</returns>
		public string ReadToken()
		{
			// Stays null when only whitespace, or nothing, is left after the previous token.
			string token = null;

			this.currentChar = '\0';

			// advance index to the end of the current token
			this.position += this.tokenLength;

			// skip all whitespaces from the current point if any.
			while (this.position < this.formula.Length && FormulaUtil.IsWhitespace(this.formula[this.position]))
			{
				this.position++;
			}

			// do the rest if available.
			if (this.position < this.formula.Length)
			{
				// reset current token length
				this.tokenLength = 0;

				// Filled by whichever of the two extractors matched first; the operator check runs
				// before the error-value check.
				string operatorText;

				// case: single character
				if (this.IsDelimiter(this.formula[this.position]))
				{
					// Parentheses, braces, semicolons, commas and spaces are always one-character
					// tokens.
					this.tokenLength = 1;
				}

				// case: operator or error value
				else if ((operatorText = FormulaUtil.ExtractOperatorText(TextHelper.Tail(this.formula, this.position))).Length > 0
					|| (operatorText = FormulaUtil.ExtractErrorText(TextHelper.Tail(this.formula, this.position))).Length > 0)
				{
					// The token takes exactly the length of the matched operator or error text.
					this.tokenLength = operatorText.Length;
				}

				// case: numeric value
				else if (FormulaUtil.IsDigit(this.currentChar = this.formula[this.position]) || this.currentChar == '.')
				{
					// Covers the first digit or a leading dot; the remaining steps extend the
					// number part by part. Once this branch is taken, "12.5E-3" traces as 1 for
					// '1', 2 for '2', 3 for '.', 4 for '5', 5 for 'E', 6 for '-' and 7 for '3', so
					// the whole text is one token.
					this.tokenLength++;

					// digits before the decimal
					while (this.position + this.tokenLength < this.formula.Length && FormulaUtil.IsDigit(this.formula[this.position + this.tokenLength]))
					{
						this.tokenLength++;
					}

					// decimal point
					if (this.position + this.tokenLength < this.formula.Length && this.formula[this.position + this.tokenLength] == '.')
					{
						this.tokenLength++;
					}

					// range
					if (this.position + this.tokenLength < this.formula.Length && this.formula[this.position + this.tokenLength] == ':')
					{
						// A colon right after the leading digits keeps a range such as a row span
						// in one token. Scanning continues until operator text or a delimiter is
						// reached.
						this.tokenLength++;

						while (this.position + this.tokenLength < this.formula.Length && FormulaUtil.ExtractOperatorText(TextHelper.Tail(this.formula, this.position + this.tokenLength)).Length <= 0 && !this.IsDelimiter(this.formula[this.position + this.tokenLength]))
						{
							this.tokenLength++;
							// A '[' and a following '+' or '-' are taken here, so the sign inside
							// brackets is not left for the loop's operator check.
							if (this.position + this.tokenLength < this.formula.Length && this.formula[this.position + this.tokenLength] == '[')
							{
								this.tokenLength++;
								if (this.position + this.tokenLength < this.formula.Length && ((this.currentChar = this.formula[this.position + this.tokenLength]) == '+' || this.currentChar == '-'))
								{
									this.tokenLength++;
								}
							}
						}
					}

					// digits after the decimal
					while (this.position + this.tokenLength < this.formula.Length && FormulaUtil.IsDigit(this.formula[this.position + this.tokenLength]))
					{
						this.tokenLength++;
					}

					// exponent number
					if (this.position + this.tokenLength < this.formula.Length && this.formula[this.position + this.tokenLength] == 'E')
					{
						// Only an upper-case 'E' starts an exponent; an optional sign may follow
						// it.
						this.tokenLength++;

						if (this.position + this.tokenLength < this.formula.Length && (this.formula[this.position + this.tokenLength] == '+' || this.formula[this.position + this.tokenLength] == '-'))
						{
							this.tokenLength++;
						}
					}

					// exponent digits
					while (this.position + this.tokenLength < this.formula.Length && FormulaUtil.IsDigit(this.formula[this.position + this.tokenLength]))
					{
						this.tokenLength++;
					}
				}

				// case: string
				else if ((this.currentChar = this.formula[this.position]) == '"')
				{
					// The opening double quote belongs to the token; the loop then walks the body
					// up to the closing quote.
					this.tokenLength++;
					// A quote is skipped as an escaped pair only when the next character is also a
					// quote and at least one character follows the pair. For "a""b" at position 0
					// the loop moves 1, 2, 4 and 5, stops at the last quote, and the closing quote
					// brings the length to 6.
					while (this.position + this.tokenLength < this.formula.Length && (this.formula[this.position + this.tokenLength] != '"' || (this.position + this.tokenLength + 2 < this.formula.Length && this.formula[this.position + this.tokenLength + 1] == '"')))
					{
						this.tokenLength += this.formula[this.position + this.tokenLength] == '"' ? 2 : 1;
					}

					// An unterminated string ends at the end of the formula without a closing
					// quote.
					if (this.position + this.tokenLength < this.formula.Length && this.formula[this.position + this.tokenLength] == '"')
					{
						this.tokenLength++;
					}
				}

				// case: quoted name
				else if ((this.currentChar = this.formula[this.position]) == '\'')
				{
					// Single-quoted names, such as sheet names containing spaces, use the same
					// doubled-quote escape as strings.
					this.tokenLength++;
					while (this.position + this.tokenLength < this.formula.Length && (this.formula[this.position + this.tokenLength] != '\'' || (this.position + this.tokenLength + 2 < this.formula.Length && this.formula[this.position + this.tokenLength + 1] == '\'')))
					{
						this.tokenLength += this.formula[this.position + this.tokenLength] == '\'' ? 2 : 1;
					}

					if (this.position + this.tokenLength < this.formula.Length && this.formula[this.position + this.tokenLength] == '\'')
					{
						this.tokenLength++;
					}

					// After the closing quote, only characters that pass FormulaUtil.IsSpace and
					// are not delimiters or operator text are added, with the same
					// bracket-and-sign handling.
					while (this.position + this.tokenLength < this.formula.Length && FormulaUtil.ExtractOperatorText(TextHelper.Tail(this.formula, this.position + this.tokenLength)).Length <= 0 && FormulaUtil.IsSpace(this.formula[this.position + this.tokenLength]) && !this.IsDelimiter(this.formula[this.position + this.tokenLength]))
					{
						this.tokenLength++;
						if (this.position + this.tokenLength < this.formula.Length && this.formula[this.position + this.tokenLength] == '[')
						{
							this.tokenLength++;
							if (this.position + this.tokenLength < this.formula.Length && ((this.currentChar = this.formula[this.position + this.tokenLength]) == '+' || this.currentChar == '-'))
							{
								this.tokenLength++;
							}
						}
					}
					// A '!' after the quoted name marks a sheet-qualified reference, so the rest
					// of the reference is appended to the same token.
					if (this.position + this.tokenLength < this.formula.Length && this.formula[this.position + this.tokenLength] == '!')
					{
						this.ReadReference();
					}
				}
				else
				{
					// Anything else, such as a cell reference, name or function name, runs until
					// the next operator or delimiter.
					this.ReadReference();
				}

				// build the token from the operation and return it back.
				token = TextHelper.Slice(this.formula, this.position, this.position + this.tokenLength);
			}

			// Null signals the end of the formula to callers.
			return token;
		}

		/// <summary>
		/// Extends tokenLength from its current value and never resets it, which lets ReadToken
		/// call it after a quoted sheet name has already been counted.
		/// </summary>
		private void ReadReference()
		{
			while (this.position + this.tokenLength < this.formula.Length && FormulaUtil.ExtractOperatorText(TextHelper.Tail(this.formula, this.position + this.tokenLength)).Length <= 0 && !this.IsDelimiter(this.formula[this.position + this.tokenLength]))
			{
				this.tokenLength++;
				if (this.position + this.tokenLength < this.formula.Length && this.formula[this.position + this.tokenLength] == '[')
				{
					this.tokenLength++;
					if (this.position + this.tokenLength < this.formula.Length && ((this.currentChar = this.formula[this.position + this.tokenLength]) == '+' || this.currentChar == '-'))
					{
						this.tokenLength++;
					}
				}
			}
		}

		/// <summary>
		/// The space character is a delimiter here, while leading whitespace is skipped separately
		/// with FormulaUtil.IsWhitespace.
		/// </summary>
		private bool IsDelimiter(char value)
		{
			bool w;
			if (value == '(' || value == ')' || value == '{' || value == '}' || value == ';' || value == ',' || value == ' ')
			{
				w = true;
			}
			else
			{
				w = false;
			}
			return w;
		}

		#endregion
	}

    /// <summary>
    /// A cell position on a worksheet with the length of its reference.
    /// </summary>
    class CellAddress
    {

        #region position

        private int row = 0;
        private int column = 0;
        private int length = 0;

        #endregion

        private Worksheet sheet;
        #region constructor.

        /// <summary>
        /// Stores the values as given, with no range checks.
        /// </summary>
        public CellAddress(Worksheet sheet, int row, int column, int length)
        {
            this.sheet = sheet;
            this.row = row;
            this.column = column;
            this.length = length;
        }

        #endregion

        #region public methods.
        public int RowIndex()
        {
            int w = this.row;
            return w;
        }
        public int ColumnIndex()
        {
            int w = this.column;
            return w;
        }
        public int Length()
        {
            int w = this.length;
            return w;
        }
        public Worksheet Sheet()
        {
            Worksheet w = this.sheet;
            return w;
        }
        #endregion
    }

    /// <summary>
    /// An Excel workbook with its worksheets, defined names and calculation state.
    /// </summary>
    class ExcelWorkbook : nsoftware.BribeNex.IEXMLpEvents
    {
        // keeps track of evaluated cells.
        private RecalcEngine recalcEngine;
        // general execution info.
        private FeatureFlags flags;

        // worksheets
        private ListWrapper<Worksheet> sheets = new ListWrapper<Worksheet>();
        // defined names
        private MyHashtable<string, NamedReferenceNode> definedNames = new MyHashtable<string, NamedReferenceNode>();

        /// <summary>
        /// Event parser for the workbook part; it is created with this instance, so its events
        /// arrive at the callbacks in the parser region below.
        /// </summary>
        private nsoftware.BribeNex.EXMLp xmlParser = null;
        /// <summary>
        /// Top-level workbook elements in document order; BuildWorkbookXml writes them back in this
        /// order.
        /// </summary>
        private ListWrapper<WorkbookElement> elements = new ListWrapper<WorkbookElement>();

        // the open package
        private ZipPackage package = null;
        /// <summary>
        /// Supplies the workbook part tag by tag and captures raw element text through TakeOutput
        /// for the elements kept verbatim.
        /// </summary>
        private TagReader tagReader = null;
        private Logger host = null;

        // parsed spreadsheet components
        private RelationshipsPart relationships = new RelationshipsPart();
        private SharedStringTable sharedStrings = new SharedStringTable();
        private ContentTypesPart contentTypes = new ContentTypesPart();
        private StylesPart styles = new StylesPart();

        /// <summary>
        /// Set only by ParseOptions, and not cleared by Initialize, so it must be set before
        /// OpenFile for sheet parts to load eagerly.
        /// </summary>
        private bool loadSheets = false;

        /// <summary>
        /// Collects text decoded in ReceiveBinary; it becomes the formula of the defined name being
        /// read.
        /// </summary>
        private TextBuilder textBuffer = new TextBuilder();
        /// <summary>
        /// Name of the defined name currently being read; set when the definedName element is
        /// reported.
        /// </summary>
        private string currentName;

        /// <summary>
        /// The recalculation engine is created before Initialize because Initialize calls it. Any
        /// failure from SetSheetCount, such as a negative count, is swallowed and leaves the
        /// workbook with no sheets.
        /// </summary>
        public ExcelWorkbook(int sheetCount)
        {
            this.recalcEngine = new RecalcEngine(this);
            this.Initialize();
            try
            {
                this.SetSheetCount(sheetCount);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The default workbook starts with one sheet named "Sheet1".
        /// </summary>
        public ExcelWorkbook()
            : this(1)
        {
        }

        #region init
        /// <summary>
        /// Brings the workbook back to an empty state: parser settings, element list, sheets, names
        /// and parsed parts. OpenFile calls it too, so sheets made by the constructor are discarded
        /// and replaced by those listed in the file.
        /// </summary>
        private void Initialize()
        {
            this.recalcEngine.InitializeTables();
            // A fresh FeatureFlags object discards date-system, reference-mode and calculation
            // flags read from any earlier file.
            this.flags = new FeatureFlags();
            this.xmlParser = new nsoftware.BribeNex.EXMLp(this);
            this.xmlParser.If();
            this.xmlParser.J("CacheContent=false");
            this.xmlParser.s(false);
            this.elements.Clear();

            this.sheets.Clear();
            this.definedNames.Clear();

            this.sharedStrings.Reset();
            this.relationships.Reset();
            this.contentTypes.Reset();

            this.styles.Reset();

            this.package = null;
        }

        #endregion

        #region function library
        /// <summary>
        /// The same logger is handed to the recalculation engine through SetWorkbook.
        /// </summary>
        public void SetHost(Logger host)
        {
            this.host = host;
            this.recalcEngine.SetWorkbook(host);
        }
        #endregion

        #region work sheets

        /// <summary>
        /// Trims or grows the list at its end. Growing from 1 to 3 adds "Sheet2" with style index 2
        /// and "Sheet3" with style index 3, numbered by their position after the Add.
        /// </summary>
        public void SetSheetCount(int count)
        {
            if (count < 0)
            {
                throw new FormulaException(RecalcEngine.OpError, "Invalid count.");
            }
            // trim extra sheets
            if (count < this.sheets.GetCount())
            {
                while (this.sheets.GetCount() > count)
                {
                    this.sheets.RemoveAt(this.sheets.GetCount() - 1);
                }
            }
            else
            {
                while (count > this.sheets.GetCount())
                {
                    Worksheet sheet = new Worksheet(this);
                    this.sheets.Add(sheet);
                    sheet.SetStyleIndex(this.sheets.GetCount());
                    sheet.SetSheetName("Sheet" + this.sheets.GetCount());
                }
            }
        }

        public int GetSheetCount()
        {
            int w = this.sheets.GetCount();
            return w;
        }

        /// <summary>
        /// Index is zero-based into the sheet list.
        /// </summary>
        public Worksheet GetSheet(int index)
        {
            Worksheet w;
            // Fails when there are no sheets at all or the index is negative.
            if (this.sheets.GetCount() == 0 || index < 0)
            {
                throw new FormulaException(RecalcEngine.OpArea, "Invalid operation.");
            }
            if (index > this.sheets.GetCount())
            {
                throw new FormulaException(RecalcEngine.OpBlank, "Index out of range. Index" + " must be between 0 to " + this.sheets.GetCount());
            }
            w = this.sheets.ElementAt(index);
            return w;
        }

        /// <summary>
        /// Returns null for a null or empty name but throws when a non-empty name matches no sheet.
        /// </summary>
        public Worksheet GetSheetByName(string name)
        {
            if (FormulaUtil.IsNullOrEmpty(name))
            {
                return null;
            }
            for (int i = 0; i < this.sheets.GetCount(); i++)
            {
                Worksheet sheet = this.sheets.ElementAt(i);
                // Comparison is case-insensitive because both sides are lower-cased.
                if (sheet.GetSheetName().ToLower().Equals(name.ToLower()))
                {
                    return sheet;
                }
            }
            throw new FormulaException(RecalcEngine.OpSpill, "The specified sheet [" + name + "] could not be found.");
        }

        /// <summary>
        /// Same effect as SetAutoCalc(false).
        /// </summary>
        public void DisableAutoCalc()
        {
            this.recalcEngine.ProcessQueue(false);
        }

        public void SetAutoCalc(bool enabled)
        {
            this.recalcEngine.ProcessQueue(enabled);
        }

        #endregion

        #region defined names

        /// <summary>
        /// Returns null for a null or empty name or an unknown name; it never throws.
        /// </summary>
        internal NamedReferenceNode FindNamedRange(string name)
        {
            NamedReferenceNode w;
            if (FormulaUtil.IsNullOrEmpty(name))
            {
                w = null;
            }
            else
            {
                // Keys are stored upper-cased, so "Total" and "TOTAL" find the same entry.
                string key = name.ToUpper();
                if (this.definedNames.ContainsKey(key))
                {
                    w = this.definedNames.Get(key);
                }
                else
                {
                    w = null;
                }
            }
            return w;
        }

        /// <summary>
        /// Yields CellRange.Empty when the name is unknown or its target is neither a range nor a
        /// single cell reference, for example a constant formula.
        /// </summary>
        public CellRange GetNamedRangeValue(string name)
        {
            NamedReferenceNode namedRange = this.FindNamedRange(name);
            CellRange w = CellRange.Empty;
            if (namedRange != null)
            {
                FormulaNode target = namedRange.GetTarget();
                if (target is RangeNode)
                {
                    // Evaluated at row 0, column 0 with a null third argument, the same origin the
                    // name was parsed at in AddNamedRange.
                    w = ((RangeNode)target).Evaluate(0, 0, null);
                }
                else if (target is CellReferenceNode)
                {
                    w = ((CellReferenceNode)target).Evaluate(0, 0, null);
                }
            }
            return w;
        }

        /// <summary>
        /// Array order follows the table's key enumeration, not insertion order.
        /// </summary>
        public DefinedName[] BuildDefinedNames()
        {
            DefinedName[] names = new DefinedName[this.definedNames.Size()];
            int i = 0;
            foreach (string key in this.definedNames.Keys())
            {
                NamedReferenceNode namedRange = this.definedNames.Get(key);
                DefinedName definedName = new DefinedName();
                definedName.Name = namedRange.GetName();
                // The stored name keeps its original casing, and the value is the target formula
                // text rendered with the current flags.
                definedName.Value = namedRange.GetTarget().Format(0, 0, this.flags);

                names[i++] = definedName;
            }
            return names;
        }
        #endregion

        #region work sheet cells

        /// <summary>
        /// An index at or beyond the table size yields an empty string instead of an error.
        /// </summary>
        public string GetSharedString(int index)
        {
            string w;
            if (index < this.sharedStrings.GetCount())
            {
                w = this.sharedStrings.GetString(index);
            }
            else
            {
                w = EmptyText;
            }
            return w;
        }

        /// <summary>
        /// Only the "LoadSheet" key is looked at; any other settings in the string are ignored.
        /// </summary>
        public void ParseOptions(string options)
        {
            ConnectionString settings = new ConnectionString(options);
            if (settings.MatchesKey("LoadSheet"))
            {
                this.loadSheets = settings.GetBoolValue();
            }
        }

        #endregion

        #region named ranges
        /// <summary>
        /// Hands out the live table itself, so changes made by the caller affect the workbook's
        /// names directly.
        /// </summary>
        internal MyHashtable<string, NamedReferenceNode> GetNamedRanges()
        {
            return this.definedNames;
        }
        #endregion

        #region defind name
        /// <summary>
        /// Parses the formula at row 0, column 0 before checking for duplicates, so a formula that
        /// fails to parse never reaches the table.
        /// </summary>
        public void AddNamedRange(string name, string formula, bool replace)
        {
            // turn off parsing warnings.
            bool cached = this.GetCalcSettings().IsCached();
            this.GetCalcSettings().SetCached(false);

            FormulaNode node = this.recalcEngine.GetGraph().Parse(0, 0, this, formula);

            // restore parsing warnings.
            this.GetCalcSettings().SetCached(cached);

            node.Reset();
            // The upper-cased key makes names case-insensitive, while the node keeps the name as
            // given.
            string key = name.ToUpper();
            if (this.definedNames.ContainsKey(key))
            {
                // When replace is false, a name that already exists, in any casing, causes a
                // throw.
                if (!replace)
                {
                    throw new FormulaException(RecalcEngine.OpPending, "You cannot add two named ranges with the same name.");
                }
                this.definedNames.Remove(key);
            }
            // OpenFile loads names with replace set to true, so the last definition of a repeated
            // name wins.
            this.definedNames.Put(key, new NamedReferenceNode(name, node));
        }

        /// <summary>
        /// Unknown names are ignored silently.
        /// </summary>
        public void RemoveNamedRange(string name)
        {
            string key = name.ToUpper();
            if (this.definedNames.ContainsKey(key))
            {
                this.definedNames.Remove(key);
            }
        }
        #endregion

        #region Object access
        public FeatureFlags GetCalcSettings()
        {
            return this.flags;
        }

        internal RecalcEngine GetCalcEngine()
        {
            return this.recalcEngine;
        }

        /// <summary>
        /// Registration goes to the recalculation engine's evaluator, so formulas parsed afterwards
        /// can call the function.
        /// </summary>
        public void RegisterFunction(MelmeTro.ICustomFunction function)
        {
            this.recalcEngine.GetEvaluator().Register(function);
        }
        #endregion

        #region internal use.
        /// <summary>
        /// True only when the loaded calcPr had no calcCompleted attribute and the engine's cell
        /// queue has nothing pending; BuildWorkbookXml uses it to decide the calcCompleted
        /// attribute.
        /// </summary>
        internal bool IsCalcComplete()
        {
            return this.flags.Strict && this.recalcEngine.CellQueue.GetPendingCount() == 0;
        }

        internal StylesPart GetDocumentProperties()
        {
            return this.styles;
        }
        #endregion

        #region Loading external function.
        /// <summary>
        /// Instantiates every concrete ICustomFunction type in the named assembly and registers it.
        /// </summary>
        public void LoadFormulaExtensions(string assemblyName)
        {
            ListWrapper<System.Type> func = this.FindFormulaTypes(assemblyName);
            foreach (System.Type t in func)
            {
                String tname = t.Name;
                Object fo;
                try
                {
                    // Requires a public parameterless constructor; a type without one fails here.
                    fo = System.Activator.CreateInstance(t);

                    this.RegisterFunction((MelmeTro.ICustomFunction)fo);
                }
                catch (System.Exception e)
                {
                    // When the flags are locked, a type that fails to load is skipped and the loop
                    // moves on to the next.
                    if (!flags.IsLocked())
                    {
                        throw new FormulaException(RecalcEngine.OpLast, "Failed to load formula: [" + tname + "]. Detail: " + GeneralHelper.GetExceptionMessage(e));
                    }
                }

            }
        }

        /// <summary>
        /// Returns an empty list for a null or empty assembly name.
        /// </summary>
        private ListWrapper<System.Type> FindFormulaTypes(string assemblyName)
        {
            ListWrapper<System.Type> funcs = new ListWrapper<System.Type>();
            try
            {
                if (assemblyName != null && assemblyName.Length > 0)
                {
                    System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadWithPartialName(assemblyName);
                    // This exception is caught by the catch below, so callers see it wrapped in
                    // the "Failed to read" message, or get an empty list when the flags are
                    // locked.
                    if (assembly == null)
                        throw new FormulaException(RecalcEngine.OpLast, "Unable to load the assembly [" + assemblyName + "].");
                    if (assembly != null)
                    {
                        System.Type[] at = assembly.GetTypes();
                        foreach (System.Type t in at)
                        {
                            if (typeof(MelmeTro.ICustomFunction).IsAssignableFrom(t) && !t.IsAbstract)
                            {
                                funcs.Add(t);
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                if (!this.flags.IsLocked())
                {
                    throw new FormulaException(RecalcEngine.OpLast, "Failed to read the formula extension: [" + assemblyName + "]. Detail: " + e.Message);
                }
            }
            return funcs;
        }
        #endregion

        #region IO

        /// <summary>
        /// Parts load in order. The workbook part comes first because it creates the sheets with
        /// their relationship ids. Relationships must come before shared strings, styles and
        /// sheets, since those are located through relationship targets.
        /// </summary>
        public void OpenFile(string fileName)
        {
            this.Initialize();
            this.package = new ZipPackage(fileName);
            this.LoadWorkbook();
            this.LoadRelationships();
            this.LoadSharedStrings();
            this.LoadContentTypes();
            this.LoadDocumentProperties();

            // Sheet contents are read here only when the LoadSheet option was set; otherwise
            // LoadSheetByName loads them on demand.
            if (this.loadSheets)
            {
                foreach (Worksheet sheet in this.sheets)
                {
                    this.LoadSheet(sheet);
                }
            }
        }

        /// <summary>
        /// Rewrites only the workbook part, which holds the sheet list, defined names and calcPr;
        /// sheet parts are written by UpdateSheet.
        /// </summary>
        public void Save()
        {
            if (this.package == null)
            {
                throw new FormulaException(RecalcEngine.OpRangeStart, "You must open an Excel file first. ");
            }

            // The XML is built outside the try block, so errors from building it are not wrapped
            // in FormulaException.
            string xml = this.BuildWorkbookXml();
            byte[] data;
            try
            {
                data = EncodeUtf8(xml);
                this.package.WriteEntry(WorkbookPath, data);
            }
            catch (System.Exception e)
            {
                throw new FormulaException(RecalcEngine.OpRangeStart, e.Message);
            }
        }

        /// <summary>
        /// Writes one sheet's XML into the package; the name lookup runs outside the try block, so
        /// an unknown name throws its own FormulaException.
        /// </summary>
        public void UpdateSheet(string sheetName)
        {
            if (this.package == null)
            {
                throw new FormulaException(RecalcEngine.OpRangeStart, "You must open an Excel file first. ");
            }

            Worksheet sheet = this.GetSheetByName(sheetName);
            string sheetXml = sheet.ToXml();
            byte[] data;
            try
            {
                data = EncodeUtf8(sheetXml);
                string relationId = sheet.GetPrefix();
                // A sheet without a relationship id has never been stored. It gets a new part
                // path, relationship and content-type override, and both the relationships and
                // content-types parts are rewritten immediately.
                if (relationId == null)
                {
                    // it's a new one; its file number skips the numbers other sheets already use.
                    int fileNumber = this.sheets.GetCount();
                    // With 3 sheets, where "worksheets/sheet3.xml" is already some sheet's target,
                    // the search tries 3 and then settles on sheet4.xml. Only targets linked from
                    // current sheets are checked.
                    while (this.IsSheetTargetUsed("worksheets/sheet" + fileNumber + ".xml"))
                    {
                        fileNumber++;
                    }
                    // The target is relative to the xl folder, matching how the sheet is later
                    // written with the "xl/" prefix.
                    Relationship relationship = Relationship.Create(this.relationships.NextId(), RelationshipsPart.WorksheetRelType, "worksheets/sheet" + fileNumber + ".xml", null);
                    sheet.SetPrefix(relationship.Id);
                    this.relationships.Add(relationship);

                    // The content-type path is absolute within the package, unlike the
                    // relationship target.
                    ContentTypeEntry contentType = ContentTypeEntry.CreateOverride("/xl/worksheets/sheet" + fileNumber + ".xml", ContentTypeEntry.WorksheetType, null);
                    this.contentTypes.Add(contentType);
                    string relationshipsXml = this.relationships.ToXml();
                    this.package.WriteEntry(WorkbookRelsPath, EncodeUtf8(relationshipsXml));
                    string contentTypesXml = this.contentTypes.ToXml();
                    this.package.WriteEntry(ContentTypesPath, EncodeUtf8(contentTypesXml));
                }

                // The sheet part is written through the relationship's target. Save must still be
                // called for the workbook part to list a newly added sheet.
                Relationship sheetRelationship = this.relationships.GetById(sheet.GetPrefix());
                this.package.WriteEntry("xl/" + sheetRelationship.Target, data);
                this.package.SelectEntry(CalcChainPath);
            }
            catch (System.Exception e)
            {
                throw new FormulaException(RecalcEngine.OpRangeStart, e.Message);
            }
        }

        /// <summary>
        /// Looks only at relationships of sheets in the current list, matching targets exactly.
        /// </summary>
        private bool IsSheetTargetUsed(string target)
        {
            for (int i = 0; i < this.sheets.GetCount(); i++)
            {
                string id = this.sheets.ElementAt(i).GetPrefix();
                Relationship used = (id != null) ? this.relationships.GetById(id) : null;
                if (used != null && target.Equals(used.Target))
                {
                    return true;
                }
            }
            return false;
        }

        private static byte[] EncodeUtf8(string text)
        {
            byte[] data = System.Text.Encoding.UTF8.GetBytes(text);
            return data;
        }

        /// <summary>
        /// Throws through GetSheetByName when the name is unknown; a sheet whose relationship is
        /// missing is left unloaded.
        /// </summary>
        public void LoadSheetByName(string sheetName)
        {
            Worksheet sheet = this.GetSheetByName(sheetName);
            this.LoadSheet(sheet);
        }

        #endregion

        #region IO helpers.

        /// <summary>
        /// The styles part is optional; when no styles relationship exists the styles stay as Reset
        /// left them.
        /// </summary>
        public void LoadDocumentProperties()
        {
            // worksheet cell styles .. 
            Relationship relationship = this.relationships.FindByTarget(RelationshipsPart.StylesRelType);
            if (relationship != null)
            {
                string entryName = "xl/" + relationship.Target;
                byte[] data = this.package.ReadEntry(entryName);
                this.LoadPart(this.styles, data);
            }
        }

        /// <summary>
        /// The content-types part sits at the package root and is read without a relationship
        /// lookup.
        /// </summary>
        private void LoadContentTypes()
        {
            // the content types.
            byte[] data = this.package.ReadEntry(ContentTypesPath);

            this.LoadPart(this.contentTypes, data);
        }

        /// <summary>
        /// When there is no shared-strings relationship, the table stays empty and GetSharedString
        /// returns empty text for every index.
        /// </summary>
        private void LoadSharedStrings()
        {
            // the shared strings 
            Relationship relationship = this.relationships.FindByTarget(RelationshipsPart.SharedStringsRelType);
            if (relationship != null)
            {
                string entryName = "xl/" + relationship.Target;
                byte[] data = this.package.ReadEntry(entryName);
                this.LoadPart(this.sharedStrings, data);
            }
        }

        /// <summary>
        /// Read before the other parts because shared strings, styles and sheets are found through
        /// it.
        /// </summary>
        private void LoadRelationships()
        {
            // the workbook relationships.
            byte[] data = this.package.ReadEntry(WorkbookRelsPath);

            this.LoadPart(this.relationships, data);
        }

        /// <summary>
        /// Every tag of the workbook part goes to the parser, whose events reach the callbacks
        /// registered with this workbook. Any failure, including one raised inside those callbacks,
        /// is reported as malformed XML.
        /// </summary>
        private void LoadWorkbook()
        {
            byte[] data = this.package.ReadEntry(WorkbookPath);
            try
            {
                this.tagReader = new TagReader(System.Text.Encoding.UTF8.GetString(data));
                while (this.tagReader.HasMore())
                {
                    this.xmlParser.F(this.tagReader.ReadTag());
                }


            }
            catch (System.Exception)
            {
                throw new FormulaException(RecalcEngine.OpRangeEnd, "The xml data is not well formed.");
            }
        }



        /// <summary>
        /// The sheet's prefix is its relationship id; when no relationship matches it, nothing is
        /// read.
        /// </summary>
        private void LoadSheet(Worksheet sheet)
        {
            Relationship relationship = this.relationships.GetById(sheet.GetPrefix());
            if (relationship != null)
            {
                byte[] data = this.package.ReadEntry("xl/" + relationship.Target);
                this.LoadPart(sheet, data);
            }
        }
        #endregion

        #region helper
        /// <summary>
        /// Parse failures are swallowed, so a broken part keeps whatever state it had before,
        /// usually the reset state.
        /// </summary>
        private void LoadPart(IWritablePart part, byte[] data)
        {
            try
            {
                part.LoadXml(System.Text.Encoding.UTF8.GetString(data));
            }
            catch (System.Exception)
            {
                // ignore broken parts.
            }
        }
        /// <summary>
        /// Builds the workbook XML from the collected elements, replacing the sheets, definedNames
        /// and calcPr content with the current in-memory state.
        /// </summary>
        private string BuildWorkbookXml()
        {
            if (this.definedNames.Size() > 0)
            {
                bool found = false;
                // check that we have definedNames (Excel will not open the workbook if we have definedNames after calcPr, so, placing it in a proper place is a must.
                int definedNamesOrder = WorkbookElement.Create("definedNames");
                int i;
                // Scanning starts at index 1, past the first element, and stops at the first
                // element that is either definedNames or ordered after it. That stop point is
                // where a missing definedNames element is inserted, so it stays ahead of calcPr.
                for (i = 1; i < this.elements.GetCount(); i++)
                {
                    int order = this.elements.ElementAt(i).GetOrderIndex();
                    if (order == definedNamesOrder)
                    {
                        found = true;
                        break;
                    }
                    else if (order > definedNamesOrder)
                    {
                        break;
                    }
                }

                // When every element sorts before definedNames, i equals the count and the element
                // is appended at the end.
                if (!found)
                {
                    this.elements.Insert(i, WorkbookElement.CreateWithValue("definedNames", null));
                }
            }


            XmlBuilder builder = new XmlBuilder("workbook");
            foreach (WorkbookElement element in this.elements)
            {
                // Sheets come from the live list, so sheets that were added or renamed appear,
                // each with its relationship id.
                if (element.Name.Equals("sheets"))
                {
                    builder.StartElement("sheets");
                    foreach (Worksheet sheet in this.sheets)
                    {
                        builder.StartElement("sheet");
                        builder.WriteAttribute("name", sheet.GetSheetName());
                        // sheetId is written from the style index, which is assigned from list
                        // position when sheets are created or loaded.
                        builder.WriteAttribute("sheetId", "" + sheet.GetStyleIndex());
                        builder.WriteAttribute("r:id", sheet.GetPrefix());
                        builder.EndEmpty();
                    }
                    builder.EndElement();
                }
                else if (element.Name.Equals("definedNames"))
                {
                    builder.StartElement("definedNames");
                    DefinedName[] names = this.BuildDefinedNames();
                    foreach (DefinedName definedName in names)
                    {
                        builder.StartElement("definedName");
                        builder.WriteAttribute("name", definedName.Name);
                        // The formula text is escaped so characters such as '<' and '&' stay valid
                        // XML.
                        builder.WriteRaw(System.Security.SecurityElement.Escape(definedName.Value));
                        builder.EndElement();
                    }
                    builder.EndElement();
                }
                else if (element.Name.Equals("calcPr"))
                {
                    // The calcCompleted attribute is dropped when calculation is complete and set
                    // to "0" otherwise, which marks the stored values as not fully calculated.
                    if (this.IsCalcComplete())
                    {
                        element.RemoveAttribute("calcCompleted");
                    }
                    else
                    {
                        element.SetAttribute("calcCompleted", "0");
                    }
                    builder.WriteRaw(element.ToXml());
                }
                else
                {
                    builder.WriteRaw(element.ToXml());
                }
            }
            builder.EndElement();
            string xml = builder.ToString();

            return xml;
        }

        /// <summary>
        /// Bytes are decoded as UTF-8 and appended to the buffer that later becomes the current
        /// defined name's formula.
        /// </summary>
        public void ReceiveBinary(byte[] data)
        {
            this.textBuffer.Append(System.Text.Encoding.UTF8.GetString(data));
        }
        #endregion

        #region XML Parser delegates
        public void Notify(string message)
        {

        }

        public void EndElement(string element)
        {

        }

        public void Error(int code, string description)
        {

        }

        public void ElementAttributes(string element, string[] attributes)
        {

        }

        public void Comment(string text)
        {

        }

        public void Text(string text)
        {

        }
        public void XmlDeclaration(string version)
        {
        }

        public void ProcessingInstruction(string target, string data)
        {

        }

        /// <summary>
        /// Elements that are rebuilt on save (workbook, sheets, definedNames, calcPr) have their
        /// captured output taken and dropped. The listed others keep theirs so they are written
        /// back unchanged.
        /// </summary>
        public void StartElement(string ns, string element, string qualifiedName, bool isEmpty)
        {
            if (element.Equals("workbook"))
            {
                this.tagReader.TakeOutput();
            }
            else if (element.Equals("sheets") || element.Equals("definedNames"))
            {
                this.tagReader.TakeOutput();
            }
            else if (element.Equals("calcPr"))
            {
                this.tagReader.TakeOutput();
            }
            else if (element.Equals("absPath") || element.Equals("bookViews") || element.Equals("customWorkbookViews") || element.Equals("externalReferences") ||
                element.Equals("fileRecoveryPr") || element.Equals("fileSharing") || element.Equals("fileVersion") || element.Equals("functionGroups") ||
                element.Equals("oleSize") || element.Equals("pivotCaches") || element.Equals("webPublishing") || element.Equals("webPublishObjects") ||
                element.Equals("extLst") || element.Equals("workbookPr") || element.Equals("workbookProtection"))
            {
                this.elements.Add(WorkbookElement.CreateWithValue(element, tagReader.TakeOutput()));
            }
            else if (element.Equals("definedName"))
            {
                try
                {
                    // Adds the collected formula under the recorded name, replacing duplicates. A
                    // name whose formula fails to parse is skipped so loading continues.
                    this.AddNamedRange(currentName, this.textBuffer.Text(), true);
                }
                catch (Exception)
                {


                }
            }

        }

        /// <summary>
        /// Builds the workbook state from element events: sheet entries, the date system,
        /// calculation settings and the start of each defined name.
        /// </summary>
        public void EmptyElement(string ns, string element, string qualifiedName, bool isEmpty)
        {
            if (element.Equals("sheet"))
            {
                // read the worksheet information
                Worksheet sheet = new Worksheet(this);
                try
                {
                    // The value obtained for "name" becomes the sheet name; if that step throws,
                    // the sheet keeps its default name.
                    sheet.SetSheetName(this.xmlParser.Y("name"));
                }
                catch (System.Exception)
                {

                }

                this.sheets.Add(sheet);

                // Numbered by position after the Add, so the first sheet in the file gets 1. The
                // value obtained for "id" becomes the prefix that later lookups use as the
                // relationship id.
                sheet.SetStyleIndex(this.sheets.GetCount());
                sheet.SetPrefix(this.xmlParser.Y("id"));
            }
            else if (element.Equals("workbookPr"))
            {
                // Defaults to false when the attribute is empty or cannot be read; the result sets
                // the flag through SetEnabled.
                bool date1904 = false;
                try
                {
                    string value = this.xmlParser.Y("date1904");
                    if (value.Length > 0)
                    {
                        date1904 = MelmeTro.DortaRo.GetAsBool(value);
                    }
                }
                catch (System.Exception)
                {

                }

                this.flags.SetEnabled(date1904);
            }
            else if (element.Equals("calcPr"))
            {
                // The cached flag records whether the workbook uses R1C1 reference mode.
                // AddNamedRange clears it only while parsing a name.
                this.flags.SetCached(this.xmlParser.Y("refMode").Equals("R1C1"));
                string calcCompleted = this.xmlParser.Y("calcCompleted");
                // A missing or empty calcCompleted attribute sets Strict, which IsCalcComplete
                // requires.
                if (calcCompleted == null || calcCompleted.Length <= 0)
                {
                    this.flags.Strict = true;
                }
                // Attributes are kept so BuildWorkbookXml can rewrite calcPr with only the
                // calcCompleted attribute changed.
                WorkbookElement calcSettings = WorkbookElement.CreateOrdered("calcPr");
                calcSettings.ReadAttributes(this.xmlParser);
                calcSettings.IsSelfClosing = true;
                this.elements.Add(calcSettings);
            }
            else if (element.Equals("definedName"))
            {
                // Starts a new defined name: the name is recorded and the text buffer cleared
                // before its formula text arrives.
                this.currentName = this.xmlParser.Y("name");
                this.textBuffer.Truncate(0);
            }
            else if (element.Equals("workbook") || element.Equals("sheets") || element.Equals("definedNames"))
            {
                this.elements.Add(WorkbookElement.CreateWithValue(element, tagReader.TakeOutput()));
            }
        }

        public void EntityReference(string name, string value)
        {

        }
        #endregion

        /// <summary>
        /// Fixed part paths inside the package; workbook, relationships and calculation-chain paths
        /// are relative to the root, like the content-types part.
        /// </summary>
        private static string WorkbookPath = "xl/workbook.xml";
        private static string WorkbookRelsPath = "xl/_rels/workbook.xml.rels";
        private static string ContentTypesPath = "[Content_Types].xml";
        private static string CalcChainPath = "xl/calcChain.xml";
        private static string EmptyText = "";
    }

    /// <summary>
    /// Reads and writes the entries of the zip package behind an Excel file.
    /// </summary>
    class ZipPackage : nsoftware.BribeNexZip.IEZipEvents
    {
        /// <summary>
        /// Every read and write goes through this one zip object, which sends its events to this
        /// instance.
        /// </summary>
        private nsoftware.BribeNexZip.EZip zip;
        /// <summary>
        /// Non-null only while ReadEntry runs, so DataBlock keeps data only during a read.
        /// </summary>
        private StreamContentReader reader;

        private string fileName;
        private bool opened = false;

        /// <summary>
        /// Opening is deferred; the file is first touched when an entry is read or written.
        /// </summary>
        public ZipPackage(string fileName)
        {
            this.zip = new nsoftware.BribeNexZip.EZip(this);
            this.fileName = fileName;
            this.zip.SetOutputFile(fileName);
        }

        /// <summary>
        /// Runs the opening step once; later calls return at once because of the opened flag.
        /// </summary>
        private void EnsureOpened()
        {
            if (!opened)
            {
                zip.SetOption(true);
                try
                {
                    this.zip.Save();
                }
                catch (nsoftware.BribeNexZip.BribeNexZipException)
                {
                    throw new FormulaException(RecalcEngine.OpRangeStart, "Cannot open the file " + this.zip.GetDescription() + ".");
                }
                opened = true;
            }
        }

        /// <summary>
        /// Collects the entry's bytes through DataBlock callbacks into a fresh reader and returns
        /// them.
        /// </summary>
        public byte[] ReadEntry(string entryName)
        {
            this.EnsureOpened();
            zip.GetSetting("WriteToProgressEvent=true");
            zip.GetSetting("WriteToFile=false");

            // A new reader per call keeps data from different entries from mixing.
            this.reader = new StreamContentReader();
            byte[] data = null;
            try
            {
                zip.SetCharset(entryName);
                reader.Flush();
                data = reader.ReadBytes();
            }
            catch (System.IO.IOException e)
            {
                throw new FormulaException(RecalcEngine.OpRangeStart, e.Message);
            }
            finally
            {
                // Runs even on failure, so later writes go back to the file.
                zip.GetSetting("WriteToProgressEvent=false");
                zip.GetSetting("WriteToFile=true");

                try
                {
                    // Clearing the field stops DataBlock from writing into a closed reader.
                    reader.Close();
                    reader = null;
                }
                catch (System.IO.IOException e)
                {
                    throw new FormulaException(RecalcEngine.OpRangeStart, e.Message);
                }
            }
            return data;
        }

        /// <summary>
        /// Entries are cleared first, so each call writes exactly one entry from the given bytes.
        /// </summary>
        public void WriteEntry(string entryName, byte[] data)
        {
            this.EnsureOpened();

            zip.SetPassword(entryName);

            zip.GetSetting("WriteToFile=true");

            zip.ClearEntries();

            zip.AddStreamEntry(entryName, new MemoryByteStream(data));

            zip.Process();
        }

        /// <summary>
        /// Opens the package if needed, then passes the entry name to the zip object; it reads and
        /// writes nothing itself.
        /// </summary>
        public void SelectEntry(string entryName)
        {
            this.EnsureOpened();
            this.zip.SetPassword(entryName);
        }

        public void EntryStatus(int index, bool[] cancel)
        {
        }

        public void EntryCompleted(int index)
        {
        }

        public void FileProgress(string entryName, int index, int percent, string description, bool[] cancel)
        {
        }

        public void ExtractStatus(string[] names, bool[] cancel)
        {
        }

        public void EntryNames(int index, string[] names)
        {
        }

        /// <summary>
        /// Data arriving outside ReadEntry, or null blocks, is ignored, and write errors on the
        /// reader are swallowed.
        /// </summary>
        public void DataBlock(byte[] data, string entryName, long position, int length)
        {
            if (this.reader != null && data != null)
            {
                try
                {
                    this.reader.Write(data);
                }
                catch (System.IO.IOException)
                {
                }
            }
        }
    }

    /// <summary>
    /// Holds the shared-string part as an ordered list, so a cell's string index maps straight to a
    /// list position.
    /// </summary>
    class SharedStringTable : nsoftware.BribeNex.IEXMLpEvents, IWritablePart
    {
        private nsoftware.BribeNex.EXMLp xmlParser = null;
        private ListWrapper<string> strings = new ListWrapper<string>();
        private TextBuilder textBuffer = new TextBuilder();

        /// <summary>
        /// Gates ReceiveBinary so that only text reported while inside a text element is buffered.
        /// </summary>
        private bool inText = false;
        public SharedStringTable()
        {
            this.xmlParser = new nsoftware.BribeNex.EXMLp(this);
            this.Reset();
        }

        /// <summary>
        /// Also run by the constructor and by ExcelWorkbook.Initialize, so each file starts with an
        /// empty list.
        /// </summary>
        public void Reset()
        {
            this.xmlParser.If();
            this.xmlParser.J("CacheContent=false");
            this.xmlParser.s(false);
            this.strings.Clear();
        }

        public int GetCount()
        {
            int w = this.strings.GetCount();
            return w;
        }

        /// <summary>
        /// Indexes at or beyond the count yield empty text.
        /// </summary>
        public string GetString(int index)
        {
            string w;
            if (index < this.strings.GetCount())
            {
                w = this.strings.ElementAt(index);
            }
            else
            {
                w = EmptyText;
            }
            return w;
        }

        /// <summary>
        /// The parser's events arrive at the callbacks in this class, which fill the string list.
        /// </summary>
        public void LoadXml(string xml)
        {
            this.xmlParser.F(xml);
        }

        /// <summary>
        /// Text reported outside a text element, such as formatting data, is dropped.
        /// </summary>
        public void ReceiveBinary(byte[] data)
        {
            if (inText)
                this.textBuffer.Append(System.Text.Encoding.UTF8.GetString(data));
        }

        #region Nonrecursive Event Delegates
        public void Notify(string message)
        {

        }

        public void EndElement(string element)
        {

        }

        public void Error(int code, string description)
        {
        }

        public void ElementAttributes(string element, string[] attributes)
        {

        }

        public void Comment(string text)
        {

        }

        public void Text(string text)
        {

        }
        public void XmlDeclaration(string version)
        {
        }

        #endregion

        #region XML Parser delegates

        public void ProcessingInstruction(string target, string data)
        {
        }

        /// <summary>
        /// A "si" event appends the buffered text as the next string, and a "t" event stops
        /// buffering; EmptyElement handles the matching starts.
        /// </summary>
        public void StartElement(string ns, string element, string qualifiedName, bool isEmpty)
        {
            if (element.Equals("si"))
            {
                this.strings.Add(textBuffer.Text());
            }
            else if (element.Equals("t"))
            {
                this.inText = false;
            }
        }

        /// <summary>
        /// A "si" event clears the buffer for a new string item, and a "t" event turns buffering
        /// on.
        /// </summary>
        public void EmptyElement(string ns, string element, string qualifiedName, bool isEmpty)
        {
            if (element.Equals("si"))
            {
                textBuffer.Truncate(0);
            }
            else if (element.Equals("t"))
            {
                inText = true;
            }
        }

        public void EntityReference(string name, string value)
        {

        }
        #endregion

        private static string EmptyText = "";
    }
}
