namespace QuadeRix {
	using MelmeTro;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;

	/// <summary>
	///     Writes raw script results and errors to the response.
	/// </summary>
	internal sealed class ResponseWriter : IProgressHandler, IItemReporter {
		// Public Methods

		/// <summary>
		/// Ignores items; only the raw result is written.
		/// </summary>
		/// <param name="x_net">Represents the request</param>
		/// <param name="x_results">Stores the results</param>
		public void AddItem(ScriptContext x_net, ChannelInfo x_results) {
		}

		/// <summary>
		/// Writes the raw result bytes to the response.
		/// </summary>
		/// <param name="x_net">Represents the request</param>
		public void WriteEnd(ScriptContext x_net) {
			System.Object x_value_1 = x_net.Format.khc;
			System.Object z_1;
			try {
				// With no config source or no result bytes, nothing is written and no error is
				// raised.
				if ((x_net.configSource != null) && ((System.Byte[]) x_value_1 != null)) {
					x_net.configSource.uOW((System.Byte[]) x_value_1);
					// FlushOut follows every uOW call here and in WriteError, so keep the two calls
					// together.
					x_net.configSource.FlushOut();
				}
			}
			catch (IOException __exception1) {
				// Only IOException is turned into an rsb:write_response error; any other exception
				// passes through unchanged.
				z_1 = __exception1;
				throw new RSBException(
					"rsb:write_response", 
					PathAndCryptoSupport.JoinPaths<string, string>(
						"The MelmeTro Engine failed to write to the response because of the following error. ", 
						ProtocolException.GetMessage(z_1 as IOException), 
						122, 
						93
					)
				);
			}
		}
		
		/// <summary>
		/// Writes the error message to the response.
		/// </summary>
		/// <param name="x_net">Represents the request</param>
		/// <param name="x_exception">Exception that resulted</param>
		public void WriteError(ScriptContext x_net, RSBException x_exception) {
			SystemException __exception1;
			try {
				// A null exception writes nothing, the same as a missing config source.
				if ((x_net.configSource != null) && (x_exception != null)) {
					// The error text is prefixed with "ERROR:" and encoded to bytes before it is
					// written, in place of any result.
					x_net.configSource.uOW(DataCodec.EncodeDefault(PathAndCryptoSupport.JoinPaths<string, string>("ERROR:", ProtocolException.GetMessage(x_exception), 242, 213)));
					x_net.configSource.FlushOut();
				}
			}
			catch (IOException __exception2) {
				// Only IOException is caught, so the cast back to IOException below always holds.
				__exception1 = __exception2;
				throw new RSBException(
					"rsb:write_response", 
					PathAndCryptoSupport.JoinPaths<string, string>(
						"The MelmeTro Engine failed to write to the response because of the following error. ", 
						ProtocolException.GetMessage((IOException) (object) __exception1), 
						150, 
						177
					)
				);
			}
		}

		/// <summary>
		/// Does nothing.
		/// </summary>
		/// <param name="x_net">Represents the request</param>
		public void ReadExNonRssFlag(ScriptContext x_net) {
		}
	}

	/// <summary>
	///     The info keyword.
	/// </summary>
	internal sealed class InfoElement : ISyntaxVisitor {
		// Private Fields

		/// <summary>
		/// The element this keyword was read from
		/// </summary>
		private XPathNode element;

		/// <summary>
		/// Holds the operation info built from this element
		/// </summary>
		private OperationInfo result = null;

		/// <summary>
		///     Constructor
		/// </summary>
		/// <param name="x_element">Info element</param>
		public InfoElement(XPathNode x_element) {
			element = x_element;

			// Defaults used when an attribute is missing: treatas becomes "list", validate stays
			// unset, and everything else is empty.
			Object x_description = "";
			IEnumerable x_keywords = "";
			IConvertible x_title = "";
			IEnumerable x_treat_as = "list";
			IEnumerable x_url = "";
			IEnumerable<Char> x_properties = "";
			System.Int32 x_validate_conditional = -1;
			IEnumerable x_compile_options = "";
			IConvertible x_connection_number = "";

			KeywordParser.CreateKeyword(element.GetParent());

			ListCursor y_values = (ListCursor) element.Namespaces.GetIterator();
			while (y_values.HasNext()) {
				ServerEntry x_entry = (ServerEntry) y_values.Next();
				System.IComparable x_attribute_name = x_entry.GetKey();
				System.ICloneable x_attribute_value = x_entry.GetExtra();

				if (TextHelper2.Matches<string, string>(x_attribute_name as System.String, "desc", 1004, 980)) {
					x_description = (System.String) x_attribute_value;
				}
				else if (TextHelper2.Matches<string, string>(x_attribute_name as System.String, "title", 965, 1021)) {
					x_title = x_attribute_value as System.String;
				}
				else if (TextHelper2.Matches<string, string>(x_attribute_name as System.String, "url", 496, 456)) {
					x_url = (System.String) x_attribute_value;
				}
				else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(x_attribute_name as System.String, 'ȧ', 572), "treatas", 171, 156)) {
					x_treat_as = (System.String) x_attribute_value;
				}
				else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>((System.String) x_attribute_name, 'Ł', 346), "keywords", 403, 420)) {
					x_keywords = (System.String) x_attribute_value;
				}
				else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(x_attribute_name as System.String, 'Π', 955), "prop", 648, 688)) {
					x_properties = (System.String) x_attribute_value;
				}
				else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>((System.String) x_attribute_name, 'z', 97), "validate", 395, 444)) {
					// Any value that does not match "true" gives 0, so an unrecognized value is
					// treated as false rather than rejected.
					x_validate_conditional = TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>((System.String) x_attribute_value, 'ˊ', 721), "true", 705, 758) ? 1 : 0;
				}
				else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>((System.String) x_attribute_name, 'ą', 286), "compileoptions", 456, 511)) {
					x_compile_options = x_attribute_value as System.String;
				}
				else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(x_attribute_name as System.String, 'í', 246), "connection", 874, 861)) {
					x_connection_number = (System.String) x_attribute_value;
				}
				else {
					// Any attribute name outside the list above stops construction, so a new
					// attribute needs its own branch here.
					throw new RsbScriptException(
						"rsb:info", 
						TransferPump.ReplaceText<string, string, string>("Attribute ", x_attribute_name as System.String, " is not recognized by Info keyword.", 'Ȫ', 'ȡ'), 
						element
					);
				}
			}

			try {
				System.Text.StringBuilder x_generator = new System.Text.StringBuilder();
				// Every value is escaped and placed between double quotes; all locals start as
				// strings, so the casts also hold for attributes that never appeared.
				x_generator.Append("<rsb:info" + /**/ " description=" + /**/ "\"" + /**/ System.Security.SecurityElement.Escape((System.String) x_description) + 
					/**/ "\"" + /**/ " keywords=" + /**/ "\"" + /**/ System.Security.SecurityElement.Escape((System.String) x_keywords) + /**/ "\"" + 
					/**/ " title=" + /**/ "\"" + /**/ System.Security.SecurityElement.Escape((System.String) x_title) + /**/ "\"" + /**/ " treatas=" + 
					/**/ "\"" + /**/ System.Security.SecurityElement.Escape((System.String) x_treat_as) + /**/ "\"" + /**/ " url=" + /**/ "\"" + /**/ 
					System.Security.SecurityElement.Escape((System.String) x_url) + /**/ "\"" + /**/ " properties=" + /**/ "\"" + /**/ 
					System.Security.SecurityElement.Escape((System.String) x_properties) + /**/ "\"" + /**/ " compileoptions=" + /**/ "\"" + /**/ 
					System.Security.SecurityElement.Escape((System.String) x_compile_options) + /**/ "\"" + /**/ " connection=" + /**/ "\"" + /**/ 
					System.Security.SecurityElement.Escape((System.String) x_connection_number) + /**/ "\"" + " ");
				
				// Validate is three-valued: -1 means the attribute was absent, so no validate
				// attribute is written; 1 writes "true" and 0 writes "false".
				if (x_validate_conditional != -1) {
					x_generator.Append("validate=" + /**/ "\"" + (x_validate_conditional == 1 ? "true" : "false") + 
						/**/ "\"" + " ");
				}

				x_generator.Append(">");
				ListCursor x_values = ((UntypedList) (object) element.CollectNodes()).GetIterator();
				while (x_values.HasNext()) {
					XPathNode x_attr_value = (XPathNode) x_values.Next();
					// Only print children add text to the body; other child nodes are skipped
					// without error.
					if (x_attr_value.pendingValue is PrintElement) {
						PrintElement x_print = (PrintElement) x_attr_value.pendingValue;
						// Literal is set before the text is resolved, so the print text goes into
						// the markup as it was written.
						x_print.Literal = true;
						x_generator.Append(PrintElement.ResolveText(x_print, null));
					}
				}
				x_generator.Append("</rsb:info>");
				/// Parse the generated info markup into the operation info
				result = new OperationInfo(
					RsbUtilities.MapVirtualPath(element.scope.jjo)
				);
				// Parsing the generated markup is where malformed content fails; the RSBException
				// it throws is rewrapped below.
				result.Connect(x_generator.ToString());
			}
			catch (RSBException __exception1) {
				// Rewrapping keeps the message but ties the error to this element.
				throw new RsbScriptException("rsb:info", __exception1.GetMessage(), element);
			}
		}

		/// <summary>
		/// Finishes the current step and sets the context level to this element's position.
		/// </summary>
		/// <param name="x_net">Represents the command request.</param>
		public void WriteTo(ScriptContext x_net) {
			// The current step must be finished before the level moves to this element's position.
			x_net.Finish();
			x_net.SetLevel(element.Position);
		}

		/// <summary>
		/// Accessor method for the operation info.
		/// </summary>
		/// <returns>The operation info</returns>
		public OperationInfo GetResult() {
			return result;
		}

		/// <summary>
		/// Mutator method for the operation info.
		/// </summary>
		/// <param name="value">Operation info</param>
		public void SetResult(OperationInfo value) {
			// This replaces the info parsed in the constructor; GetResult returns whatever was set
			// last.
			result = value;
		}

		/// <summary>
		/// Writes the compiled form of this keyword.
		/// </summary>
		/// <param name="x_generator">Pointer to the generator</param>
		public void Compile(CodeWriter x_generator) {
			/// Reference the element
			if (element != null) {
				(x_generator.WriteFieldReference(element)).NewLine();
			}

			/// Nothing runs for this keyword
			(x_generator.WriteLine("There is nothing to be done when Info Executes")).NewLine();
		}

		/// <summary>
		/// Holds the position, collected items, text and nesting depth while the info text is being
		/// built.
		/// </summary>
		internal sealed class InfoBuildState {
			internal int offset;
			internal UntypedList items;
			internal TextBuilder builder;
			internal int depth;

			internal InfoBuildState() {
			}
		}
	}
}
