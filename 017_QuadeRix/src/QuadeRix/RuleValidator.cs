/*
 * Checks a node against one rule over a list of element names and reports failures to an
 * IDetailSink. Validate picks one private check by the current mode. Each check asks the node,
 * through IsKnown, whether each name is present, builds a message naming the offending elements
 * and sends one ReportError with a code from 40 to 46. BuildResult turns the same mode and names
 * into a relVal node. Names are added with AddItem.
 */
using System.Collections;
namespace QuadeRix {
	internal sealed class RuleValidator : EdiNodeBase {
		/// <summary>
		/// Selects the check that Validate runs. 1 means at most one present, 2 all or none, 3 at
		/// least one, 4 at most one while listing every present name, 5 the first implies all
		/// others, 6 the first implies at least one other, 7 the first excludes all others. It
		/// starts at 2.
		/// </summary>
		private int mode;

		/// <summary>
		/// Element names the rule covers. For modes 5, 6 and 7 the entry at index 0 is the trigger
		/// and the later entries are its subjects.
		/// </summary>
		private StringList elements;

		public RuleValidator() {
			this.mode = 2;
			this.elements = new StringList();

			return;
		}

		public void SetModeAndReset(int value) {
			this.mode = value;
			this.elements.w();

			return;
		}

		public int GetMode() {
			return this.mode;
		}

		public void SetMode(int value) {
			this.mode = value;
			return;
		}

		public string GetFirstValue() {
			return this.elements.G(0) as string;
		}

		/// <summary>
		/// Null or empty names, as EdiHelpers.IsNullOrEmpty judges them, are not added.
		/// </summary>
		public void AddItem(string item) {
			if(!EdiHelpers.IsNullOrEmpty(item)) {
				this.elements.q(item);
			}

			return;
		}

		/// <summary>
		/// Without a sink there is nowhere to report, so no check runs. A mode outside 1 to 7
		/// matches no case and also reports nothing.
		/// </summary>
		public void Validate(NodeBase node, int line, string segment, int position, IDetailSink sink) {
			if(sink == null) {
				return;
			}

			switch(this.mode) {
				case 2: this.Validate_Pair(node, line, segment, position, sink); break;
				case 3: this.Validate_Required(node, line, segment, position, sink); break;
				case 1: this.Validate_First(node, line, segment, position, sink); break;
				case 5: this.Validate_Conditional(node, line, segment, position, sink); break;
				case 6: this.Validate_ListConditional(node, line, segment, position, sink); break;
				case 4: this.Validate_OneOrNone(node, line, segment, position, sink); break;
				case 7: this.Validate_FirstThenNone(node, line, segment, position, sink); break;
			}

			return;
		}

		/// <summary>
		/// Builds a relVal node holding valType, the current mode, and subjects, the names joined
		/// with a comma only between neighbours. For example, A, B and C give "A,B,C".
		/// </summary>
		public XmlNode BuildResult() {
			ElementList items = new ElementList();
			SessionHandler.CollectState<ArrayList, object>(items, NodeFactory.CreateIntField("valType", this.GetMode()), 452, 417);
			string subjects = "";

			for(int i = 0; i < this.elements.S(); i++) {
				subjects = PathAndCryptoSupport.JoinPaths<string, string>(subjects, this.elements.G(i) as string, 1014, 977);

				if(i < this.elements.S() - 1) {
					subjects = PathAndCryptoSupport.JoinPaths<string, string>(subjects, ",", 187, 156);
				}
			}

			SessionHandler.CollectState<ArrayList, object>(items, NodeFactory.CreateField("subjects", subjects), 157, 248);
			return NodeFactory.CreateNode("relVal", items, "") as XmlNode;
		}

		/// <summary>
		/// All-or-none check. Error 40 is reported only when some names are present but not all.
		/// For example, with A, B and C and only A present, the missing text is "B, C". An empty
		/// list, or a node with none present, passes.
		/// </summary>
		private void Validate_Pair(NodeBase node, int line, string segment, int position, IDetailSink sink) {
			bool allPresent = true;
			bool anyPresent = false;
			TextBuffer2 missing = new TextBuffer2();

			for(int i = 0; i < this.elements.S(); i++) {
				string element = this.elements.G(i) as string;

				if(this.IsKnown(node, element)) {
					anyPresent = true;
				} else {
					allPresent = false;
					missing.Append(element);

					if(i < this.elements.S() - 1) {
						missing.Append(", ");
					}
				}
			}

			if(anyPresent && !allPresent) {
				TextBuffer2 message = new TextBuffer2();
				message.Set("Paired rule validation failed. The following elements are missing from this container: ");
				message.Append(missing.GetText());
				sink.ReportError(40, message.GetText(), line, segment, "000", "8", "1", position);
			}

			return;
		}

		/// <summary>
		/// The loop stops at the first present name, so the name list is complete only when nothing
		/// is found. That is exactly when error 41 is reported. An empty element list always fails.
		/// </summary>
		private void Validate_Required(NodeBase node, int line, string segment, int position, IDetailSink sink) {
			bool found = false;
			TextBuffer2 names = new TextBuffer2();

			for(int i = 0; i < this.elements.S(); i++) {
				string element = this.elements.G(i) as string;
				names.Append(element);

				if(i < this.elements.S() - 1) {
					names.Append(", ");
				}

				if(this.IsKnown(node, element)) {
					found = true;
					break;
				}
			}

			if(!found) {
				TextBuffer2 message = new TextBuffer2();
				message.Set("Required rule validation failed. At least one of the following elements must be present in this container: ");
				message.Append(names.GetText());
				sink.ReportError(41, message.GetText(), line, segment, "000", "8", "I9", position);
			}

			return;
		}

		/// <summary>
		/// Error 42 is reported as soon as a second present name is met. The loop stops there, so
		/// the reported list holds only the names up to that point.
		/// </summary>
		private void Validate_First(NodeBase node, int line, string segment, int position, IDetailSink sink) {
			bool seen = false;
			bool violated = false;
			TextBuffer2 names = new TextBuffer2();

			for(int i = 0; i < this.elements.S(); i++) {
				string element = this.elements.G(i) as string;
				names.Append(element);

				if(i < this.elements.S() - 1) {
					names.Append(", ");
				}

				if(this.IsKnown(node, element)) {
					if(seen) {
						violated = true;
						break;
					}

					seen = true;
				}
			}

			if(violated) {
				TextBuffer2 message = new TextBuffer2();
				message.Set("Exclusion rule validation failed. Only one of the of the following elements can be present in this container: ");
				message.Append(names.GetText());
				sink.ReportError(42, message.GetText(), line, segment, "000", "8", "I12", position);
			}

			return;
		}

		/// <summary>
		/// If the first name is absent, nothing is checked. Otherwise every later name present on
		/// the node is collected and error 45 lists them. The separator goes before each entry
		/// after the first, so B and D present give "B, D".
		/// </summary>
		private void Validate_FirstThenNone(NodeBase node, int line, string segment, int position, IDetailSink sink) {
			if(!this.IsKnown(node, this.GetFirstValue())) {
				return;
			}

			TextBuffer2 present = new TextBuffer2();

			for(int i = 1; i < this.elements.S(); i++) {
				string element = this.elements.G(i) as string;

				if(this.IsKnown(node, element)) {
					if(present.GetLength() > 0) {
						present.Append(", ");
					}

					present.Append(element);
				}
			}

			if(present.GetLength() > 0) {
				TextBuffer2 message = new TextBuffer2();
				message.Set("First, then None validation failed. Since element ");
				message.Append(this.GetFirstValue());
				message.Append(" is present, none of these elements can be present: ");
				message.Append(present.GetText());
				sink.ReportError(45, message.GetText(), line, segment, "000", "8", "I12", position);
			}

			return;
		}

		/// <summary>
		/// All present names are gathered before deciding, so error 46 lists every one of them when
		/// two or more appear. Zero or one present passes.
		/// </summary>
		private void Validate_OneOrNone(NodeBase node, int line, string segment, int position, IDetailSink sink) {
			StringList present = new StringList();

			for(int i = 0; i < this.elements.S(); i++) {
				string element = this.elements.G(i) as string;

				if(this.IsKnown(node, element)) {
					present.q(element);
				}
			}

			if(present.S() > 1) {
				TextBuffer2 message = new TextBuffer2();
				message.Set("One or None validation failed. Only one of the elements can be present or none should be present, but the following elements are present: ");

				for(int i = 0; i < present.S(); i++) {
					if(i > 0) {
						message.Append(", ");
					}

					message.Append(present.G(i) as string);
				}

				sink.ReportError(46, message.GetText(), line, segment, "000", "8", "I12", position);
			}

			return;
		}

		/// <summary>
		/// When the first name is present, each later name missing from the node is listed in error
		/// 43. When the trigger is absent, the rule reports nothing.
		/// </summary>
		private void Validate_Conditional(NodeBase node, int line, string segment, int position, IDetailSink sink) {
			if(!this.IsKnown(node, this.GetFirstValue())) {
				return;
			}

			TextBuffer2 missing = new TextBuffer2();

			for(int i = 1; i < this.elements.S(); i++) {
				string element = this.elements.G(i) as string;

				if(!this.IsKnown(node, element)) {
					missing.Append(element);

					if(i < this.elements.S() - 1) {
						missing.Append(", ");
					}
				}
			}

			if(missing.GetLength() > 0) {
				TextBuffer2 message = new TextBuffer2();
				message.Set("Conditional rule validation failed. ");
				message.Append(this.GetFirstValue());
				message.Append(" is present, but the following elements are missing from this container: ");
				message.Append(missing.GetText());
				sink.ReportError(43, message.GetText(), line, segment, "000", "8", "I12", position);
			}

			return;
		}

		/// <summary>
		/// When the first name is present, at least one later name must be found, or error 44 lists
		/// the missing ones. If the trigger is the only stored name, found stays 0 and the error is
		/// reported whenever the trigger is present.
		/// </summary>
		private void Validate_ListConditional(NodeBase node, int line, string segment, int position, IDetailSink sink) {
			if(!this.IsKnown(node, this.GetFirstValue())) {
				return;
			}

			int found = 0;
			TextBuffer2 missing = new TextBuffer2();

			for(int i = 1; i < this.elements.S(); i++) {
				string element = this.elements.G(i) as string;

				if(this.IsKnown(node, element)) {
					found++;
				} else {
					missing.Append(element);

					if(i < this.elements.S() - 1) {
						missing.Append(", ");
					}
				}
			}

			if(!(found >= 1)) {
				TextBuffer2 message = new TextBuffer2();
				message.Set("List Conditional rule validation failed. ");
				message.Append(this.GetFirstValue());
				message.Append(" is present, but none of the following elements could be found in this container: ");
				message.Append(missing.GetText());
				sink.ReportError(44, message.GetText(), line, segment, "000", "8", "I12", position);
			}

			return;
		}

		/// <summary>
		/// Whether a name counts as present is decided entirely by the node's IsSupported.
		/// </summary>
		private bool IsKnown(NodeBase node, string name) {
			return node.IsSupported(name);
		}
	}
}
