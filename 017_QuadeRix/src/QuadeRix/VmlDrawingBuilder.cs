/*
 * Rebuilds a worksheet's VML drawing part from a stream of element begin and end callbacks, and
 * writes it back as XML. OnBegin and OnEnd form a small state machine kept in state.Index. The
 * shape layout and shape type are captured as raw markup. Each v:shape becomes a VmlShape, filled
 * from its attributes and from the x:ClientData children read at state 4. When a shape closes with
 * object type Note, it is handed to the worksheet through SetCellComment, keyed by its row and
 * column. ToXml wraps the saved layout, the shape type and the worksheet's comments XML in one xml
 * root; VmlShape.ToXml writes one shape and can shift its cell position when columns or rows move.
 */
namespace QuadeRix
{
	/// <summary>
	/// Element handler whose output depends on OnBegin and OnEnd being called in document order,
	/// since each child element is checked against the state its parent set.
	/// </summary>
	internal sealed class VmlDrawingBuilder : SessionBase4
	{
		
		/// <summary>
		/// state.Index takes these values, and OnBegin and OnEnd use the same numbers as literals:
		/// 1 inside o:shapelayout, 2 inside v:shapetype, 3 inside a v:shape, 4 inside its
		/// x:ClientData, and 0 between top-level elements.
		/// </summary>
		private const int StateNone = 0;
		
		private const int StateShapeLayout = 1;
		
		private const int StateShapeType = 2;
		
		private const int StateShape = 3;
		
		private const int StateClientData = 4;
		
		/// <summary>
		/// A finished shape must have this object type to become a cell comment; OnEnd compares
		/// against the same text as a literal.
		/// </summary>
		private const string NoteObjectType = "Note";
		
		/// <summary>
		/// The shape being filled between the begin and end of a v:shape. Each v:shape begin
		/// replaces it, so child elements always write to the latest one.
		/// </summary>
		private QuadeRix.VmlDrawingBuilder.VmlShape currentShape;
		
		/// <summary>
		/// Raw markup of the v:shapetype element, taken from GetLastValue when it closes and
		/// written out as stored by ToXml.
		/// </summary>
		private string shapeType;
		
		/// <summary>
		/// Index holds the parser state, Item the target worksheet, and Label the raw o:shapelayout
		/// markup.
		/// </summary>
		private AlgorithmSequence.NamedEntry state;
		

		/// <summary>
		/// Starts in state 0 with the worksheet that receives the comments; ToXml later reads that
		/// worksheet's comments XML.
		/// </summary>
		public VmlDrawingBuilder(Worksheet worksheet)
		{
			this.state = new AlgorithmSequence.NamedEntry();
			int initialState = 0;
			this.state.Index = initialState;
			object sheet = worksheet;
			this.state.Item = sheet as Worksheet;
		}
		
		protected internal override void OnBegin(string uri, string qualifiedName, string localName, bool empty)
		{
			// Layout and shape type elements switch state and call MarkEmpty; OnEnd then takes
			// their whole content through GetLastValue.
			bool skip = !TextHelper2.Matches<string, string>(qualifiedName, "o:shapelayout", 1014, 961);
			if (!skip)
			{
				QuadeRix.VmlDrawingBuilder builder = this;
				int next = 1;
				builder.state.Index = next;
				this.MarkEmpty();
			}
			else
			{
				skip = !TextHelper2.Matches<string, string>(qualifiedName, "v:shapetype", 384, 439);
				if (!skip)
				{
					QuadeRix.VmlDrawingBuilder builder = this;
					int next = 2;
					builder.state.Index = next;
					this.MarkEmpty();
				}
				else
				{
					skip = !TextHelper2.Matches<string, string>(qualifiedName, "v:shape", 405, 418);
					if (!skip)
					{
						QuadeRix.VmlDrawingBuilder builder = this;
						int next = 3;
						builder.state.Index = next;
						// Each v:shape begin drops any earlier currentShape and reads the id,
						// fillcolor, type, style and o:insetmode attributes of the new one.
						this.currentShape = new QuadeRix.VmlDrawingBuilder.VmlShape();
						this.currentShape.SetId(GetLastTextFor("id"));
						this.currentShape.SetFillColor(GetLastTextFor("fillcolor"));
						this.currentShape.SetType(GetLastTextFor("type"));
						this.currentShape.SetStyle(GetLastTextFor("style"));
						this.currentShape.SetInsetMode(GetLastTextFor("o:insetmode"));
					}
					else
					{
						// ClientData counts only while inside a shape (state 3); anywhere else it
						// falls through to the next check.
						skip = !TextHelper2.Matches<string, string>(qualifiedName, "x:ClientData", 374, 321) || !(this.state.Index == 3);
						if (!skip)
						{
							QuadeRix.VmlDrawingBuilder builder = this;
							int next = 4;
							builder.state.Index = next;
						}
						else
						{
							// These decoration children get MarkEmpty, and OnEnd stores their
							// GetLastValue as raw markup on the shape.
							skip = !TextHelper2.Matches<string, string>(qualifiedName, "v:textbox", 552, 543) && !TextHelper2.Matches<string, string>(qualifiedName, "v:fill", 430, 409) && !TextHelper2.Matches<string, string>(qualifiedName, "v:shadow", 687, 664) && !qualifiedName.Equals("v:path") && !qualifiedName.Equals("x:AutoFill");
							if (!skip)
							{
								this.MarkEmpty();
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Mirrors OnBegin. Closing a container resets the state and stores the captured markup.
		/// Closing a child element copies its text or markup into currentShape, but only when the
		/// state shows it sits in the expected parent.
		/// </summary>
		protected internal override void OnEnd(string uri, string qualifiedName, string localName, bool empty)
		{
			System.IConvertible anchorText;
			System.Array parts;
			object start;
			object end;
			object error;
			bool skip = !TextHelper2.Matches<string, string>(qualifiedName, "o:shapelayout", 207, 248);
			if (!skip)
			{
				QuadeRix.VmlDrawingBuilder builder = this;
				int next = 0;
				builder.state.Index = next;
				QuadeRix.VmlDrawingBuilder target = this;
				System.IEquatable<string> layout = this.GetLastValue();
				// Label keeps the whole shapelayout markup so ToXml can write it back unchanged.
				target.state.Label = ((string)(object)layout);
			}
			else
			{
				skip = !TextHelper2.Matches<string, string>(qualifiedName, "v:shapetype", 400, 423);
				if (!skip)
				{
					QuadeRix.VmlDrawingBuilder builder = this;
					int next = 0;
					builder.state.Index = next;
					this.shapeType = this.GetLastValue();
				}
				else
				{
					skip = !TextHelper2.Matches<string, string>(qualifiedName, "v:shape", 245, 194);
					if (!skip)
					{
						QuadeRix.VmlDrawingBuilder builder = this;
						int next = 0;
						builder.state.Index = next;
						// Shapes whose ClientData gave another object type, or none, are dropped
						// here. Only Note shapes reach the worksheet, placed at the Row and Column
						// read from ClientData, which stay -1 if those elements were absent.
						skip = !TextHelper2.Matches<string, string>("Note", this.currentShape.GetObjectType(), 271, 312);
						if (!skip)
						{
							this.state.Item.SetCellComment(this.currentShape.GetRow(), this.currentShape.GetColumn(), this.currentShape);
						}
					}
					else
					{
						skip = !TextHelper2.Matches<string, string>(qualifiedName, "x:ClientData", 423, 400) || !(this.state.Index == 4);
						if (!skip)
						{
							// Going back to state 3 lets textbox, fill, shadow and path elements
							// that follow ClientData still be recorded.
							this.currentShape.SetObjectType(this.GetLastTextFor("ObjectType"));
							QuadeRix.VmlDrawingBuilder builder = this;
							int next = 3;
							builder.state.Index = next;
						}
						else
						{
							skip = !TextHelper2.Matches<string, string>(qualifiedName, "x:Anchor", 1007, 984) || !(this.state.Index == 4);
							if (!skip)
							{
								anchorText = this.GetLastText();
								// The anchor is split on commas into eight values. ToXml writes
								// them as start.firstColumn, end.firstColumn, start.firstRow,
								// end.firstRow, start.lastColumn, end.lastColumn, start.lastRow,
								// end.lastRow. So the even parts 0, 2, 4 and 6 build the start
								// range and the odd parts 1, 3, 5 and 7 build the end range. For
								// "1, 15, 0, 10, 3, 15, 4, 4" the start gets 0, 1, 4, 3 and the
								// end gets 10, 15, 4, 15.
								parts = EncodingHelper.SplitTextDefault(((object)anchorText) as string, ",");
								try
								{
									start = new QuadeRix.CellRange(EncodingHelper.ParseIntOrThrow(((string[])(object)parts)[2]), EncodingHelper.ParseIntOrThrow(((string[])(object)parts)[0]), EncodingHelper.ParseIntOrThrow(((string[])(object)parts)[6]), EncodingHelper.ParseIntOrThrow(((string[])(object)parts)[4]));
									end = new QuadeRix.CellRange(EncodingHelper.ParseIntOrThrow(((string[])(object)parts)[3]), EncodingHelper.ParseIntOrThrow(((string[])(object)parts)[1]), EncodingHelper.ParseIntOrThrow(((string[])(object)parts)[7]), EncodingHelper.ParseIntOrThrow(((string[])(object)parts)[5]));
									// Both anchors are set only after all eight values have
									// parsed. An exception from parsing, or from having fewer than
									// eight parts, is caught and leaves the shape's anchors as
									// they were.
									this.currentShape.SetAnchorStart(((QuadeRix.CellRange)(start)));
									this.currentShape.SetAnchorEnd(((QuadeRix.CellRange)(end)));
								}
								catch (System.Exception ex)
								{
									error = ex;
								}
							}
							else
							{
								// Row and Column are read only inside ClientData (state 4);
								// anywhere else they are ignored.
								skip = !TextHelper2.Matches<string, string>(qualifiedName, "x:Row", 714, 765) || !(this.state.Index == 4);
								if (!skip)
								{
									this.currentShape.SetRow(EncodingHelper.ParseIntOrThrow(this.GetLastText()));
								}
								else
								{
									skip = !TextHelper2.Matches<string, string>(qualifiedName, "x:Column", 385, 438) || !(this.state.Index == 4);
									if (!skip)
									{
										this.currentShape.SetColumn(EncodingHelper.ParseIntOrThrow(this.GetLastText()));
									}
									else
									{
										// Textbox, fill, shadow and path are kept as raw markup
										// only while the state is 3.
										skip = !TextHelper2.Matches<string, string>(qualifiedName, "v:textbox", 802, 789) || !(this.state.Index == 3);
										if (!skip)
										{
											this.currentShape.SetTextbox(this.GetLastValue());
										}
										else
										{
											skip = !TextHelper2.Matches<string, string>(qualifiedName, "v:fill", 578, 629) || !(this.state.Index == 3);
											if (!skip)
											{
												this.currentShape.SetFill(this.GetLastValue());
											}
											else
											{
												skip = !TextHelper2.Matches<string, string>(qualifiedName, "v:shadow", 816, 775) || !(this.state.Index == 3);
												if (!skip)
												{
													this.currentShape.SetShadow(this.GetLastValue());
												}
												else
												{
													skip = !TextHelper2.Matches<string, string>(qualifiedName, "v:path", 159, 168) || !(this.state.Index == 3);
													if (!skip)
													{
														this.currentShape.SetPath(this.GetLastValue());
													}
													else
													{
														// Unlike the other decoration elements, AutoFill
														// belongs to ClientData and needs state 4.
														skip = !qualifiedName.Equals("x:AutoFill") || !(this.state.Index == 4);
														if (!skip)
														{
															this.currentShape.SetAutoFill(this.GetLastValue());
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Declares the o, v and x prefixes on the root. Layout and shape type are skipped when
		/// null or empty, and the worksheet's GetCommentsXml output follows them.
		/// </summary>
		public string ToXml()
		{
			object buffer = new TextBuffer3();
			((TextBuffer3)(buffer)).AppendString("<xml xmlns:o=\"urn:schemas-microsoft-com:office:office\" xmlns:v=\"urn:schemas-microsoft-com:vml\" xmlns:x=\"urn:schemas-microsoft-com:office:excel\">");
			System.ICloneable result;
			bool empty = EncodingHelper.IsNullOrEmpty(this.state.Label);
			if (!empty)
			{
				((TextBuffer3)(buffer)).AppendString(this.state.Label);
			}
			empty = EncodingHelper.IsNullOrEmpty(this.shapeType);
			if (!empty)
			{
				((TextBuffer3)(buffer)).AppendString(this.shapeType);
			}
			((TextBuffer3)(buffer)).AppendString(this.state.Item.GetCommentsXml());
			((TextBuffer3)(buffer)).AppendString("</xml>");
			result = ((TextBuffer3)(buffer)).ToText();
			return ((string)(object)result);
		}

		/// <summary>
		/// One comment shape: its attributes and raw child markup kept for writing back, plus a
		/// cell row and column and two anchor ranges. Row, anchor start, anchor end, id, fill
		/// color, path and textbox are kept in header fields o, d, b, R, n, v and y, and the
		/// getters, setters and ToXml read them under those names.
		/// </summary>
		public sealed class VmlShape
		{
			
			private string objectType;
			
			private int column;
			
			private string shapeType;
			
			private string style;
			
			private string insetMode;
			
			private string fill;
			
			private string shadow;
			
			private string autoFill;
			
			private ArchiveFileWriter.HeaderData header;
			
			public string GetObjectType()
			{
				System.IConvertible value = this.objectType;
				return ((string)(object)value);
			}
			
			/// <summary>
			/// Returns header.o, which stays -1 until SetRow runs and is moved by ShiftVertical.
			/// </summary>
			public int GetRow()
			{
				int value = this.header.o;
				return value;
			}
			
			public int GetColumn()
			{
				int value = this.column;
				return value;
			}
			
			public QuadeRix.CellRange GetAnchorStart()
			{
				object value = this.header.d;
				return ((QuadeRix.CellRange)(value));
			}
			
			public QuadeRix.CellRange GetAnchorEnd()
			{
				object value = this.header.b;
				return value as QuadeRix.CellRange;
			}
			
			public void SetObjectType(string value)
			{
				this.objectType = value;
			}
			
			public void SetRow(int value)
			{
				QuadeRix.VmlDrawingBuilder.VmlShape target = this;
				int row = value;
				target.header.o = row;
			}
			
			public void SetColumn(int value)
			{
				this.column = value;
			}
			
			public void SetAnchorStart(QuadeRix.CellRange value)
			{
				QuadeRix.VmlDrawingBuilder.VmlShape target = this;
				object range = value;
				target.header.d = range as QuadeRix.CellRange;
			}
			
			public void SetAnchorEnd(QuadeRix.CellRange value)
			{
				QuadeRix.VmlDrawingBuilder.VmlShape target = this;
				object range = value;
				target.header.b = ((QuadeRix.CellRange)(range));
			}
			
			public void SetId(string value)
			{
				QuadeRix.VmlDrawingBuilder.VmlShape target = this;
				System.IComparable id = value;
				target.header.R = ((object)(id)) as string;
			}
			
			public void SetType(string value)
			{
				this.shapeType = value;
			}
			
			public void SetFillColor(string value)
			{
				QuadeRix.VmlDrawingBuilder.VmlShape target = this;
				System.IEquatable<string> color = value;
				target.header.n = ((string)(((object)(color))));
			}
			
			public void SetInsetMode(string value)
			{
				this.insetMode = value;
			}
			
			public void SetFill(string value)
			{
				this.fill = value;
			}
			
			public void SetShadow(string value)
			{
				this.shadow = value;
			}
			
			public void SetPath(string value)
			{
				QuadeRix.VmlDrawingBuilder.VmlShape target = this;
				System.Collections.Generic.IEnumerable<char> path = value;
				target.header.v = ((object)(path)) as string;
			}
			
			public void SetTextbox(string value)
			{
				QuadeRix.VmlDrawingBuilder.VmlShape target = this;
				System.ICloneable textbox = value;
				target.header.y = ((object)(textbox)) as string;
			}
			
			public void SetAutoFill(string value)
			{
				this.autoFill = value;
			}
			
			public void SetStyle(string value)
			{
				this.style = value;
			}
			
			/// <summary>
			/// Moves the shape by delta columns when it is at or right of column from; the column
			/// and the anchor start are tested separately, and the anchor end is not touched.
			/// Example: column 5 with anchor start columns 3 to 6, from 3 and delta -4 gives column
			/// 1 and first column -1. The start then becomes CellRange.Empty, and ToXml omits
			/// x:Anchor.
			/// </summary>
			public void ShiftHorizontal(int from, int delta)
			{
				bool skip = this.column < from;
				if (!skip)
				{
					this.column += delta;
				}
				// An empty start range is left alone, and so is one that begins left of from.
				skip = this.header.d.IsEmpty() || this.header.d.firstColumn < from;
				if (!skip)
				{
					this.header.d.firstColumn += delta;
					this.header.d.lastColumn += delta;
					skip = this.header.d.firstColumn >= 0;
					if (!skip)
					{
						QuadeRix.VmlDrawingBuilder.VmlShape target = this;
						object emptyRange = QuadeRix.CellRange.Empty;
						target.header.d = emptyRange as QuadeRix.CellRange;
					}
				}
			}
			
			/// <summary>
			/// Same rule as ShiftHorizontal for rows. The row in header.o and the start range's
			/// first and last row move when they are not less than from, and a start range whose
			/// first row goes negative becomes CellRange.Empty.
			/// </summary>
			public void ShiftVertical(int from, int delta)
			{
				bool skip = this.header.o < from;
				if (!skip)
				{
					QuadeRix.VmlDrawingBuilder.VmlShape target = this;
					int row = target.header.o + delta;
					target.header.o = row;
				}
				skip = this.header.d.IsEmpty() || this.header.d.firstRow < from;
				if (!skip)
				{
					this.header.d.firstRow += delta;
					this.header.d.lastRow += delta;
					skip = this.header.d.firstRow >= 0;
					if (!skip)
					{
						QuadeRix.VmlDrawingBuilder.VmlShape target = this;
						object emptyRange = QuadeRix.CellRange.Empty;
						target.header.d = ((QuadeRix.CellRange)(emptyRange));
					}
				}
			}
			
			/// <summary>
			/// Writes one v:shape element. Each attribute is written only when its value is
			/// non-empty. Then comes the stored fill, shadow, path and textbox markup in that
			/// order, then ClientData, whose ObjectType is always written as Note whatever was
			/// parsed.
			/// </summary>
			public string ToXml()
			{
				object buffer = new TextBuffer3();
				((TextBuffer3)(buffer)).AppendString("<v:shape");
				System.Collections.Generic.IEnumerable<char> result;
				bool empty = EncodingHelper.IsNullOrEmpty(this.header.n);
				if (!empty)
				{
					((TextBuffer3)(buffer)).AppendString(ExcelFormatting.Format(" fillcolor=\"{0}\"", this.header.n));
				}
				empty = EncodingHelper.IsNullOrEmpty(this.header.R);
				if (!empty)
				{
					((TextBuffer3)(buffer)).AppendString(ExcelFormatting.Format(" id=\"{0}\"", this.header.R));
				}
				empty = EncodingHelper.IsNullOrEmpty(this.insetMode);
				if (!empty)
				{
					((TextBuffer3)(buffer)).AppendString(ExcelFormatting.Format(" o:insetmode=\"{0}\"", this.insetMode));
				}
				empty = EncodingHelper.IsNullOrEmpty(this.style);
				if (!empty)
				{
					((TextBuffer3)(buffer)).AppendString(ExcelFormatting.Format(" style=\"{0}\"", this.style));
				}
				empty = EncodingHelper.IsNullOrEmpty(this.shapeType);
				if (!empty)
				{
					((TextBuffer3)(buffer)).AppendString(ExcelFormatting.Format(" type=\"{0}\"", this.shapeType));
				}
				((TextBuffer3)(buffer)).AppendString(">");
				empty = EncodingHelper.IsNullOrEmpty(this.fill);
				if (!empty)
				{
					((TextBuffer3)(buffer)).AppendString(this.fill);
				}
				empty = EncodingHelper.IsNullOrEmpty(this.shadow);
				if (!empty)
				{
					((TextBuffer3)(buffer)).AppendString(this.shadow);
				}
				empty = EncodingHelper.IsNullOrEmpty(this.header.v);
				if (!empty)
				{
					((TextBuffer3)(buffer)).AppendString(this.header.v);
				}
				empty = EncodingHelper.IsNullOrEmpty(this.header.y);
				if (!empty)
				{
					((TextBuffer3)(buffer)).AppendString(this.header.y);
				}
				((TextBuffer3)(buffer)).AppendString("<x:ClientData ObjectType=\"Note\">");
				// The anchor is written only when both ranges are set; ShiftHorizontal or
				// ShiftVertical may have emptied the start.
				empty = this.header.d.IsEmpty() || this.header.b.IsEmpty();
				if (!empty)
				{
					((TextBuffer3)(buffer)).AppendString("<x:Anchor>");
					((TextBuffer3)(buffer)).AppendObject(this.header.d.firstColumn).AppendString(", ").AppendObject(this.header.b.firstColumn).AppendString(", ").AppendObject(this.header.d.firstRow).AppendString(", ").AppendObject(this.header.b.firstRow).AppendString(", ");
					((TextBuffer3)(buffer)).AppendObject(this.header.d.lastColumn).AppendString(", ").AppendObject(this.header.b.lastColumn).AppendString(", ").AppendObject(this.header.d.lastRow).AppendString(", ").AppendObject(this.header.b.lastRow);
					((TextBuffer3)(buffer)).AppendString("</x:Anchor>");
				}
				// AutoFill markup comes before Row and Column, which are always written, as -1 if
				// they were never set.
				empty = EncodingHelper.IsNullOrEmpty(this.autoFill);
				if (!empty)
				{
					((TextBuffer3)(buffer)).AppendString(this.autoFill);
				}
				((TextBuffer3)(buffer)).AppendString("<x:Row>").AppendObject(this.header.o).AppendString("</x:Row>");
				((TextBuffer3)(buffer)).AppendString("<x:Column>").AppendObject(this.column).AppendString("</x:Column>");
				((TextBuffer3)(buffer)).AppendString("</x:ClientData>");
				((TextBuffer3)(buffer)).AppendString("</v:shape>");
				result = ((TextBuffer3)(buffer)).ToText();
				return ((string)(object)result);
			}
			
			/// <summary>
			/// Marks row and column as unset with -1 and both anchors as CellRange.Empty, so ToXml
			/// writes no anchor until OnEnd has parsed one.
			/// </summary>
			public VmlShape()
			{
				int unset = -1;
				this.header.o = unset;
				this.column = -1;
				object startRange = QuadeRix.CellRange.Empty;
				this.header.d = ((QuadeRix.CellRange)(startRange));
				object endRange = QuadeRix.CellRange.Empty;
				this.header.b = endRange as QuadeRix.CellRange;
			}
		}
	}
}
