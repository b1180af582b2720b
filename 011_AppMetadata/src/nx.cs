/*
 * Reads a sync definition into SyncBlock objects and turns each recorded step into an SQL
 * statement. SyncBlockParser receives callbacks from a DefinitionParser and runs a small state
 * machine over sync, before, after, table and column elements. It records the first error instead
 * of throwing inside a callback. A before table fills a step's conditions and the paired after
 * table fills its values. StatementBuilder then picks DELETE, INSERT or UPDATE from which of these
 * are filled.
 */
using System;
using System.Text;
using System.Net.Mail;
using System.Net.Mime;

using MelmeTro;


namespace App.Metadata {
	#region Statement
	
	/// <summary>
	/// The state is 0 outside a sync block, 4 just inside sync, 1 inside before and 2 inside after.
	/// It is 3 inside a table element, where column elements and their text are collected.
	/// </summary>
	internal class SyncBlockParser : OperationBase {

		#region Attributes

	
		/*
		 * Members
		 */
		private int state;
		private DefinitionParser parser;
		/// <summary>
		/// Holds only the first failure: every handler returns early once it is set, and
		/// GetSections throws it after parsing.
		/// </summary>
		private System.Exception error;
		/// <summary>
		/// Points at the pending step's values under after or at its conditions under before, so
		/// column text lands in the right map.
		/// </summary>
		private ItemMap<string, string> currentValues;
		
		
		/*
		 * Table Members
		 */
		private string definition = null;
		private string currentName = "";
		private string currentText = "";
		private ItemList<SyncBlock> blocks = new ItemList<SyncBlock>();
		private SyncBlock currentBlock = null;
		
		#endregion

		#region [Constructor zone]
		public SyncBlockParser(string definition) {
			parser = new DefinitionParser(this, new object());
			parser.NW();
			
			parser.GetConfigValue("CacheContent=false");
			this.state = 0;
			this.definition = definition;
		}
		
		#endregion

		#region [Functions]
		
		public SyncBlock[] GetSections() {
			blocks = new ItemList<SyncBlock>();
			parser.up(definition);
			
			if (error != null) {
				throw error;
			}
			
			SyncBlock[] sections = (SyncBlock[])blocks.uW(typeof(SyncBlock));
			return sections;
		}
		
		public void LoadContent(byte[] data) {
			if (this.state == 3) {
				// Column text is captured only in state 3, inside a table element, by converting
				// the bytes with NameMatcher.Nu and "utf-8".
				currentText = NameMatcher.Nu(data, "utf-8");
			}
		}
		
		public void OnRoot(string name) {
		}

		/// <summary>
		/// Unwinds what OnElement set up. In state 3, a column element named currentName passes
		/// currentName and currentText to currentValues.ue. "after" drops the pending step and sets
		/// state 2, "before" sets state 1, and "sync" clears the block and values and returns to
		/// state 0.
		/// </summary>
		public void OnStartElement(string namespaceUri, string elementName, string qualifiedName, bool isEmpty) {
			if (error != null) {
				return;
			}
			
			string localName = StripPrefix(elementName);
			
			if (this.state == 3 && StringHelper.ut(localName, currentName)) {
				if (currentValues != null) {
					currentValues.ue(currentName, currentText);
				}
			} else if (StringHelper.ut(localName, "after")) {
				if (currentBlock != null) {
					// With the step cleared, a further table element under the same after fails
					// the pendingStep check instead of writing into a finished step.
					currentBlock.pendingStep = null; 
				}
				
				this.state = 2;
			} else if (StringHelper.ut(localName, "before")) {
				this.state = 1;
			} else if (StringHelper.ut(localName, "sync")) {
				currentBlock = null;
				currentValues = null;
				this.state = 0;
			}	
		}
		
		public void OnDocumentEnd(string name) {
		}
		
		public void OnCharacters(int length, string text) {
		}
		
		public void OnAttributes(string name, string[] values) {
		}
		
		public void OnComment(string text) {
		}

		public void OnProcessing(string text) {
		}
		
		public void OnEndElement(string name) {
		}
		
		public void OnNamespace(string prefix, string uri) {
		}
		
		public void OnElement(string namespaceUri, string elementName, string qualifiedName, bool isEmpty) {
			if (error != null) {
				return;
			}
			
			string localName = StripPrefix(elementName);

			if (StringHelper.ut(localName, "after")) {
				// after is accepted right after sync (state 4) or after a before (state 1). If the
				// block has no steps yet it creates one, so an after-only block becomes an INSERT;
				// otherwise it fills the step its before created.
				if (this.state != 4 && this.state != 1) {
					error = new System.Exception("The <after> block must be contained in a <sync> block. More than one set of <before> and <after> blocks must appear in pairs. Error Position: (" + parser.cpk + "," + parser.Na() + ").");
				} else {
					if (currentBlock.GetStepCount() == 0) {
						currentBlock.pendingStep = currentBlock.AddStep();
					}
					
					this.state = 2;
				}
			} else if (StringHelper.ut(localName, "before")) {
				// before is accepted right after sync or after an after, and each one starts a new
				// step, so successive before/after pairs map to successive steps.
				if (this.state != 4 && this.state != 2) {
					error = new System.Exception("The <before> block must be contained in a <sync> block. More than one set of <before> and <after> blocks must appear in pairs. Error Position: (" + parser.cpk + "," + parser.Na() + ").");
				} else {
					currentBlock.pendingStep = currentBlock.AddStep();
					
					this.state = 1;
				}
			} else if (StringHelper.ut(localName, "sync")) {
				currentBlock = new SyncBlock();
				blocks.Add(currentBlock);
				
				this.state = 4;
			} else if (this.state == 2 || this.state == 1) {
				if (currentBlock.pendingStep == null) {
					error = new System.Exception("The <before> and <after> blocks must be contained in <sync> blocks. More than one set of <before> and <after> blocks must appear in pairs. Error Position: (" + parser.cpk + "," + parser.Na() + ").");
				} else {
					StatementBuilder step = currentBlock.pendingStep;
					string tableName = step.tableName;
					
					// The first table element fixes the step's table name, and a later one in the
					// same step with a different name records a mismatch error.
					if (tableName.Length == 0) {
						step.tableName = localName;
					} else if (!StringHelper.ut(tableName, localName)) {
						error = new System.Exception("The table name does not match. Expected: [" + tableName + "]. Error Position: (" + parser.cpk + "," + parser.Na() + ").");
					}
					
					currentValues = (this.state == 2) ? step.values : step.conditions;
					
					// The parser's entries for this element, read through parser.uv and parser.uY,
					// are added to the chosen map before any column children.
					for (int i = 0; i < parser.No(); i ++) {
						currentValues.ue(parser.uv(i), parser.uY(i));
					}
					
					this.state = 3;
				}
			} else if (this.state == 3) {
				currentName = localName;
				currentText = "";
			} else if (this.state != 0) {
				error = new System.Exception("Unexpected element encountered: [" + elementName + "]");
			}
		}
		
		public void OnDeclaration(string version, string encoding) {
		}


		/*
		 * Private functions
		 */
		private static string StripPrefix(string name) {
			string result = name;
			int index;
			
			// Passes the index just past the first colon to StringHelper.uS; a name without a
			// colon is returned unchanged.
			if ((index = result.IndexOf(":")) > - 1) {
				result = StringHelper.uS(name, index + 1);
			}
			
			string stripped = result;
			return stripped;
		}
		#endregion
	}
	
	/// <summary>
	/// Ordered steps for one sync element. pendingStep is the step that the next after or table
	/// element writes into.
	/// </summary>
	internal class SyncBlock {
		/*
		 * Members
		 */
		private ItemList<StatementBuilder> statements = new ItemList<StatementBuilder>();
		
		public StatementBuilder pendingStep = null;
		
		
		/*
		 * Functions
		 */
		public int GetStepCount() {
			int count = statements.Nu();
			return count;
		}
		
		public StatementBuilder GetStep(int index) {
			StatementBuilder step = (StatementBuilder)this.statements.uk(index);
			return step;
		}
		
		public StatementBuilder AddStep() {
			StatementBuilder step = new StatementBuilder();
			
			this.statements.Add(step);
			
			StatementBuilder added = step;
			return added;
		}
	}
	
	/// <summary>
	/// One step: a table name plus column values from after and conditions from before, both keyed
	/// by column name.
	/// </summary>
	internal class StatementBuilder {
		/*
		 * Members
		 */
		public string tableName = "";
		public ItemMap<string, string> values = new ItemMap<string, string>();
		public ItemMap<string, string> conditions = new ItemMap<string, string>();

		
		/*
		 * Functions
		 */
		public string BuildStatement() {
			// When values.ux() is zero a DELETE is built from the conditions, and when
			// conditions.ux() is zero an INSERT is built from the values. Otherwise it is an
			// UPDATE; both zero is rejected.
			if (values.ux() == 0 && conditions.ux() == 0) {
				throw new System.Exception("Unable to execute the command. Either 'after' or 'before' element must be presented.");
			}
			
			string statement;
			
			if (values.ux() == 0) {
				statement = this.BuildDelete();
			} else if (conditions.ux() == 0) {
				statement = this.BuildInsert();
			} else {
				statement = this.BuildUpdate();
			}
			
			return statement;
		}
		
		/// <summary>
		/// For values {name: "it's"} and conditions {id: 7} on table Users this yields UPDATE
		/// [Users] SET [name]='it''s' WHERE [id]='7'. Keys and values are unquoted and escaped, but
		/// the table name is only escaped.
		/// </summary>
		private string BuildUpdate() {
			string where = this.BuildWhereClause();
			
			System.Text.StringBuilder assignments = new System.Text.StringBuilder();
			ObjectEnumerator keys = values.uZ();
			while (keys.HasNext()) {
				if (assignments.Length > 0) {
					assignments.Append(",");
				}
				
				string key = (string)keys.NextItem();
				
				assignments.Append("[").Append(EscapeIdentifier(Unquote(key))).Append("]").Append("=").Append("'").Append(EscapeValue(Unquote(values.uk(key)))).Append("'");
			}
			
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			builder.Append("UPDATE ").Append("[").Append(EscapeIdentifier(this.tableName)).Append("]").Append(" SET ").Append((object)assignments).Append(" WHERE ").Append(where);
			
			string statement = builder.ToString();
			return statement;
		}
		
		/// <summary>
		/// Names and literals are appended in the same pass, so their order matches: values a=1 and
		/// b=x give INSERT INTO [T] ([a],[b]) VALUES('1','x').
		/// </summary>
		private string BuildInsert() {
			System.Text.StringBuilder names = new System.Text.StringBuilder();
			System.Text.StringBuilder literals = new System.Text.StringBuilder();
			ObjectEnumerator keys = values.uZ();
			while (keys.HasNext()) {
				if (names.Length > 0) {
					names.Append(",");
					literals.Append(",");
				}
				
				string key = (string)keys.NextItem();
				
				names.Append("[").Append(EscapeIdentifier(Unquote(key))).Append("]");
				literals.Append("'").Append(EscapeValue(Unquote(values.uk(key)))).Append("'");
			}
			
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			builder.Append("INSERT INTO [").Append(EscapeIdentifier(this.tableName)).Append("] ").Append("(").Append(names.ToString()).Append(") ").Append("VALUES(").Append(literals.ToString()).Append(")");
			
			string statement = builder.ToString();
			return statement;
		}
		
		private static string Unquote(string text) {
			string result;
			
			// Text longer than two characters that starts and ends with a double quote goes
			// through StringHelper.L(text, 1, text.Length - 1). A bare pair of quotes is kept as
			// is.
			if (text.Length > 2 && text.StartsWith("\"") && text.EndsWith("\"")) {
				result = StringHelper.L(text, 1, text.Length - 1);
			} else {
				result = text;
			}
			
			return result;
		}
		
		private static string EscapeIdentifier(string name) {
			// Doubling ']' keeps a name such as a]b inside its brackets as [a]]b].
			string escaped = name == null ? name : name.Replace("]", "]]");
			return escaped;
		}
		
		private static string EscapeValue(string value) {
			string escaped = value == null ? value : value.Replace("'", "''");
			return escaped;
		}
		
		private string BuildDelete() {
			string where = this.BuildWhereClause();
			
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			builder.Append("DELETE FROM [").Append(EscapeIdentifier(this.tableName)).Append("] ").Append("WHERE ").Append(where);
			string statement = builder.ToString();
			
			return statement;
		}
		
		private string BuildWhereClause() {
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			ObjectEnumerator keys = conditions.uZ();
			while (keys.HasNext()) {
				if (builder.Length > 0) {
					builder.Append(" AND ");
				}
				
				string key = (string)keys.NextItem();
				
				builder.Append("[").Append(EscapeIdentifier(Unquote(key))).Append("]").Append("=").Append("'").Append(EscapeValue(Unquote(conditions.uk(key)))).Append("'");
			}
			
			string clause = builder.ToString();
			
			return clause;
		}
	}
	#endregion

	/// <summary>
	/// Formats identifiers by applying a composite format string to each dot-separated part.
	/// Default uses "[{0}]" with the prefix "@".
	/// </summary>
	public class IdentifierQuoter {
		
		public IdentifierQuoter(string format, string prefix, bool trimNames, bool quoteNames, bool keepDots, bool upperCase, bool lowerCase) {
			this.format = format;
			this.prefix = prefix;
			
			this.upperCase = upperCase;
			this.lowerCase = lowerCase;
			this.trimNames = trimNames;
			this.quoteNames = quoteNames;
			this.keepDots = keepDots;
		}
		
		//
		// Functions.
		//
		public bool GetTrimNames() {
			bool result = trimNames;
			return result;
		}
		
		public bool GetQuoteNames() {
			bool result = quoteNames;
			return result;
		}
		
		public bool GetKeepDots() {
			bool result = keepDots;
			return result;
		}
		
		public bool GetUpperCase() {
			bool result = upperCase;
			return result;
		}
		
		public void SetUpperCase(bool value) {
			upperCase = value;
		}
		
		public bool GetLowerCase() {
			bool result = lowerCase;
			return result;
		}
		
		public void SetLowerCase(bool value) {
			lowerCase = value;
		}
		
		/// <summary>
		/// Null, empty and "*" pass through untouched. Upper case takes precedence over lower case,
		/// and only those two branches trim. With both flags off and the Default format, "
		/// dbo.Users" becomes "[ dbo].[Users]".
		/// </summary>
		public string Format(string name) {
			if (name == null || name.Length <= 0) {
				return name;
			}
			
			if ("*".Equals(name)) {
				return name;
			}
			
			if (this.GetUpperCase()) {
				name = name.Trim().ToUpper();
			} else if (this.GetLowerCase()) {
				name = name.Trim().ToLower();
			}
			
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			string[] parts = name.Split('.');
			
			for (int i = 0; i < parts.Length; i ++) {
				if (i > 0) {
					builder.Append(".");
				}
				builder.Append(string.Format(format, parts[i]));
			}

			string result = builder.ToString();
			return result;
		}
		
		public string GetPrefix() {
			string result = prefix;
			return result;
		}

		//
		// Members.
		//

		public static IdentifierQuoter Default = new IdentifierQuoter("[{0}]", "@", true, false, true, false, false);
		
		private string format;
		private string prefix;
		private bool upperCase;
		private bool lowerCase;
		private bool trimNames;
		private bool quoteNames;
		private bool keepDots;
	}
}
