/*
 * Applies a named or default formatter to a template expression. Format's kind selects the target.
 * Kind 2 formats an attribute value, or a whole filtered item when the identifier is closed. Kind
 * 3 formats the given item, and kind 4 formats a feed taken from the context's pending items as a
 * start, its items and an end; any other kind gives an empty string. Parameters are evaluated into
 * parameterValues on each call, and any failure is rethrown as a LocatedScriptException that
 * quotes the formatter, its parameters and the expression.
 */
namespace FormulaEngine {
	using System;

    using MelmeTro;

	internal sealed class TemplateFormatter {
		private ObjectList3 parameters;
		private string[] parameterValues;
		private string formatterName;
		private XmlNode node;

		private string expression = "";

		/// <summary>
		/// Defaults used when no formatter name is given; they are static, so every instance shares
		/// these objects.
		/// </summary>
		private static RSBFormatter defaultFormatter = new AttributeValueFormatter();
		private static GalveMexFormatter defaultFeedFormatter = new HtmlFeedFormatter();
		private static RSBItemFormatter defaultItemFormatter = new HtmlItemFormatter();

		/// <summary>
		/// Without a formatter name, Format uses the defaults above, while FormatValue passes the
		/// null name on to CreateFormatter.
		/// </summary>
		public TemplateFormatter(XmlNode node, string expression) {
			this.node = node;
			this.expression = expression;
		}

		public TemplateFormatter(string formatterName, ObjectList3 parameters, string expression, XmlNode node) {
			if (formatterName == null || formatterName.Length <= 0) {
				throw new LocatedScriptException("rsb:format", "Malformed formatter, null formatter.", node);
			}
			this.node = node;
			this.formatterName = formatterName;
			this.parameters = parameters;
			this.expression = expression;
		}

		private void EvaluateParameters(FeedContext context) {
			if (this.parameters != null) {
				// Re-evaluated on every call so parameter expressions see the current context;
				// with no parameters, parameterValues stays null.
				this.parameterValues = new string[this.parameters.CountItems()];

				for (int i = 0; i < this.parameters.CountItems(); i++) {
					parameterValues[i] = ((FormatParser)this.parameters.GetObject(i)).Evaluate(context);
				}
			}
		}

		public string Format(FeedContext context, AttributeItem item, bool caseSensitive, string name, int kind) {
			string result = "";

			try {
				this.EvaluateParameters(context);

				FeedItemState paramObject;
				string[] fa;
				ObjectList3 actualList;
				RSBFormatter formatter;

				// context variable
				if (kind == 2) {
					paramObject = RequestHelpers.ParseIdentifier(name);

					if (paramObject != null) {
						if (paramObject.IsClosed) {
							// auto generate the formatter
							RSBItemFormatter formatterCtx = (this.formatterName == null) ? defaultItemFormatter : context.CreateItemFormatter(this.formatterName);

							AttributeItem actualCtx = null;

							// The item is used unfiltered only for a case-sensitive lookup whose
							// author is absent or '*' and whose content is '*'; otherwise a
							// filtered copy is built from name.
							if (caseSensitive && (paramObject.Author == null || paramObject.Author.Equals("*")) && paramObject.Content.Equals("*")) {
								actualCtx = item;
							} else {
								actualCtx = item.CreateFiltered(name, caseSensitive);
							}

							result = formatterCtx.FormatItem(new FeedItem2(actualCtx), this.parameterValues);
						} else {
							// determine how many strings we'll need to return to the user
							formatter = (this.formatterName == null) ? defaultFormatter : context.CreateFormatter(this.formatterName);

							// get the *potential* list of values of the item, in the format 'q:somevar' for example
							string s = (paramObject.Author == null) ? paramObject.Content : (paramObject.Author + ":" + paramObject.Content);
							// The lookup key is 'author:content', or the content alone when there
							// is no author.
							actualList = item.FindValues(s, caseSensitive);

							fa = null;

							// if the user is not using array syntax, e.g. -ip before {{http}}, then the result
							// should have 1 string and only 1 string
							if (!paramObject.IsDirty) {
								// if no values were found in the item
								if (actualList == null) {
									// When nothing matches, the formatter still receives a
									// one-element array holding null.
									fa = new string[] { null };

								}
								// if i did find something
								else {
									fa = new string[actualList.CountItems()];

									for (int i = 0; i < actualList.CountItems(); i++) {
										fa[i] = (string)actualList.GetObject(i);
									}
								}
							}
							// handle _array_ syntax
							else {
								// eg { { q:user } [3] -ip }
								if (actualList != null && actualList.CountItems() >= paramObject.Index) {
									// Index counts from 1, so [3] reads GetObject(2). The size
									// check also admits Index -1 whenever a list exists.
									fa = new string[1];

									// if i don't know what to do in this situation, just error (i.e Array[^2])
									if (paramObject.Index == -1) {
										if (paramObject.Title != null) {
											throw new LocatedScriptException("rsb:format", "Invalid array suffix " + paramObject.Title, this.node);
										} else {
											// Index -1 without a Title yields the count of values
											// as text; for example, three values give '3'. With a
											// Title it throws instead.
											fa[0] = "" + actualList.CountItems();
										}
									} else {
										fa[0] = (string)actualList.GetObject(paramObject.Index - 1);
									}
								}
								// anything else
								else {
									// A missing list or an index past the end yields a single null
									// value.
									fa = new string[1];
									fa[0] = null;
								}
							}

							result = formatter.Format(fa, this.parameterValues);
						}
					}
					else {
						throw new LocatedScriptException("rsb:format", "Attempt to reference the value of an attribute using an invalid name " + name, node);
					}
				} else if (kind == 3) {
					// use user's formatter if he has a tag else use the default item formatter
					RSBItemFormatter formatterItem = (this.formatterName == null) ? defaultItemFormatter : context.CreateItemFormatter(this.formatterName);

					result = formatterItem.FormatItem(new FeedItem2(item), this.parameterValues);
				} else if (kind == 4) {
					// feed
					GalveMexFormatter formatterFeed = (this.formatterName == null) ? defaultFeedFormatter : context.CreateFeedFormatter(this.formatterName);

					// The item's value under name is the key into context.PendingItems. The first
					// entry goes to FeedStart, the rest are formatted in order, and FeedEnd closes
					// the output.
					ObjectList3 vtr = (ObjectList3)context.PendingItems.Lookup(item.GetValue(name));

					if (vtr == null || vtr.CountItems() == 0) {
						throw new LocatedScriptException("rsb:format", "No feed url found in :" + name, node);
					}

					result = formatterFeed.FeedStart(new FeedItem2((AttributeItem)vtr.GetObject(0)), this.parameterValues);

					for (int i = 1; i < vtr.CountItems(); i++) {
						result += formatterFeed.FormatItem(new FeedItem2((AttributeItem)vtr.GetObject(i)));
					}

					result += formatterFeed.FeedEnd();
				}
			} catch (Exception e) {
				// Rebuilds a readable form of the expression for the error. Without a formatter it
				// reads '[ name ]("p1", "p2")'; with one it reads '[ name | fmt("p1") ]'. A
				// parameter that fails again is wrapped in FAILED markers.
				bool useCaretInString = false;
				string s = "[ " + name;
				if (this.formatterName == null) {
					s += " ]";
					useCaretInString = true;
				} else {
					s += " | " + this.formatterName;
				}

				string sX = "";

				if (this.parameters != null) {
					sX += "(";

					for (int i = 0; i < this.parameters.CountItems(); i++) {
						if (i == 0) {
							sX += "\"";
						} else {
							sX += ", \"";
						}

						try {
							sX += ((FormatParser)this.parameters.GetObject(i)).Evaluate(context);
						} catch (Exception) {
							sX = sX + " FAILED -> " + ((FormatParser)this.parameters.GetObject(i)).ToString() + " <- FAILED ";
						}
						sX += "\"";
					}

					sX += ")";
				}

				s += sX;

				if (!useCaretInString) {
					s += " ]";
				}

				throw new LocatedScriptException("rsb:format", "Formatter " + s + " failed in the evaluation of " + this.expression.Trim() + ". The error was:\n" + CodedException.GetExceptionMessage(e), this.node);
			}
			return result;
		}

		public string FormatValue(FeedContext context, string value) {
			RSBFormatter formatter = null;

			try {
				// create all parameters to the formatters
				this.EvaluateParameters(context);

				// No default is substituted here, so a null formatterName goes straight to
				// CreateFormatter.
				formatter = context.CreateFormatter(this.formatterName);

				string[] values = { value };

				return formatter.Format(values, this.parameterValues);
			} catch (Exception e) {
				// set a default if we were called using the toString() method
				if (this.formatterName == null) {
					// This sets the field itself, so after one failure the instance keeps this
					// name.
					this.formatterName = "[] - ValueOf";
				}

				string s = "";
				if (this.parameters != null) {
					for (int i = 0; i < this.parameters.CountItems(); i++) {
						try {
							s += "\n";
							s += ((FormatParser)this.parameters.GetObject(i)).Evaluate(context);
						}
						catch (Exception)
						{
							s = s + "Unable to evaluate: " + ((FormatParser)this.parameters.GetObject(i)).ToString();
						}
					}
				}

				// The message appends the value and each parameter's evaluation on its own line,
				// or 'Unable to evaluate' for a parameter that fails again.
				throw new LocatedScriptException("rsb:format", "Formatter " + this.formatterName + " failed in the evaluation of " + this.expression.Trim() + ". The error was:\n" + CodedException.GetExceptionMessage(e) + "\nValue: " + value + "\nParameters: " + s, this.node);
			}
		}
	}
}
