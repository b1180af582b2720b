/*
 * Parses a five-field cron expression (minutes, hours, days of month, months, days of week) or an
 * @-macro into one flag array per field, which callers read through the Get methods. Both
 * constructors go through SetFields, except @reboot, which only sets a flag. SetFields first
 * settles '*' against '?' between the two day fields and then calls ParseField once per field.
 * ParseField splits a field into tokens and walks them, keeping the previous token, to set flags
 * indexed by value; the last slots of the two day arrays hold markers for '?', 'L', 'W' and '#'.
 * Any parse failure surfaces as an Exception whose message starts with the field name.
 */
using System;
using System.Windows.Forms;

namespace QuadeRix
{
	internal sealed class CronExpression
	{
		
		/// <summary>
		/// Array sizes passed to ParseField; SetFields and ParseField use the same numbers as
		/// literals, which also pick each field's value range and error name.
		/// </summary>
		public const int Minutes = 60;
		
		public const int Hours = 24;
		
		/// <summary>
		/// Days of month: values 1 to 31 at their own index, slot 32 holds the W day, 33 the L
		/// marker and 34 the '?' marker.
		/// </summary>
		public const int DaysOfMonth = 35;
		
		/// <summary>
		/// Months use indices 1 to 12; index 0 stays 0.
		/// </summary>
		public const int Months = 13;
		
		/// <summary>
		/// Days of week: values 0 to 6 with Sunday as 0, slot 7 holds the '#' occurrence, 8 the L
		/// marker and 9 the '?' marker.
		/// </summary>
		public const int DaysOfWeek = 10;
		
		private string expression = "";
		
		private bool isReboot = false;
		
		/// <summary>
		/// Holds four of the flag arrays as SetFields assigns them: Primary is minutes, Secondary
		/// hours, Codes days of month and Masks months.
		/// </summary>
		private RsaCryptoProcessor.LookupTables fields = new RsaCryptoProcessor.LookupTables();
		
		private int[] dayOfWeekFlags;

		public CronExpression(string expression)
		{
			string[] parts = null;
			// Any '@' switches to macro handling; the trimmed, lowercased text is matched by
			// substring, so the macro may sit anywhere in it.
			if (expression.IndexOf("@") != -1)
			{
				expression = expression.Trim().ToLower();
				if (expression.IndexOf("@reboot") != -1)
				{
					// parts stays null here, so SetFields never runs and no flag arrays are built.
					this.isReboot = true;
				}
				else
				{
					if (expression.IndexOf("@monthly") != -1)
					{
						// @monthly is midnight on day 1, with '?' marking day of week as unused.
						parts = new string[]
						{
							"0",
							"0",
							"1",
							"*",
							"?"
						};
					}
					else
					{
						if (expression.IndexOf("@weekly") != -1)
						{
							parts = new string[]
							{
								"0",
								"0",
								"?",
								"*",
								"0"
							};
						}
						else
						{
							if (expression.IndexOf("@daily") != -1)
							{
								parts = new string[]
								{
									"0",
									"0",
									"*",
									"*",
									"?"
								};
							}
							else
							{
								// @hourly is minute 0 of every hour.
								if (expression.IndexOf("@hourly") != -1)
								{
									parts = new string[]
									{
										"0",
										"*",
										"*",
										"*",
										"?"
									};
								}
								else
								{
									throw new Exception("The special cron expression is incorrect, please check and try again.");
								}
							}
						}
					}
				}
			}
			else
			{
				// Empty entries are removed, so runs of spaces give no empty fields; fields past
				// the fifth are ignored because only parts[0] to parts[4] are read.
				parts = CronHelpers.SplitAndTrim(expression, true, " ");
				if (parts.Length < 5)
				{
					throw new Exception("The cron expression missed some required fields, please check and try it again.");
				}
			}
			if (parts != null)
			{
				this.SetFields(parts[0], parts[1], parts[2], parts[3], parts[4]);
			}
			// Macro input is stored trimmed and lowercased; plain input is stored as given.
			this.expression = expression;
		}

		/// <summary>
		/// Builds from five separate field strings with no macro handling; a field that contains a
		/// space is rejected by ParseField.
		/// </summary>
		public CronExpression(string minutes, string hours, string daysOfMonth, string months, string daysOfWeek)
		{
			this.SetFields(minutes, hours, daysOfMonth, months, daysOfWeek);
			this.expression = string.Concat(new string[]
			{
				minutes,
				" ",
				hours,
				" ",
				daysOfMonth,
				" ",
				months,
				" ",
				daysOfWeek
			});
		}
		
		public string GetExpression()
		{
			string result = this.expression;
			return result;
		}
		
		public bool IsReboot()
		{
			bool result = this.isReboot;
			return result;
		}
		
		/// <summary>
		/// Each getter returns the live array, not a copy, so changes made by a caller alter this
		/// expression.
		/// </summary>
		public int[] GetMinutes()
		{
			int[] result = this.fields.Primary;
			return result;
		}
		
		public int[] GetHours()
		{
			int[] result = this.fields.Secondary;
			return result;
		}
		
		public int[] GetDaysOfMonth()
		{
			int[] result = this.fields.Codes;
			return result;
		}
		
		public int[] GetMonths()
		{
			int[] result = this.fields.Masks;
			return result;
		}
		
		public int[] GetDaysOfWeek()
		{
			int[] result = this.dayOfWeekFlags;
			return result;
		}
		
		/// <summary>
		/// Minutes, hours and months are parsed at once; the two day fields are settled against
		/// each other first.
		/// </summary>
		private void SetFields(string minutes, string hours, string daysOfMonth, string months, string daysOfWeek)
		{
			this.fields.Primary = this.ParseField(minutes, 60);
			this.fields.Secondary = this.ParseField(hours, 24);
			this.fields.Masks = this.ParseField(months, 13);
			if (daysOfMonth.IndexOf("*") != -1 && daysOfWeek.IndexOf("*") == -1 && daysOfWeek.IndexOf("?") == -1)
			{
				daysOfMonth = "?";
			}
			// Mirror case: '0 0 15 * *' turns day of week into '?'. If both fields hold '*',
			// neither changes.
			if (daysOfWeek.IndexOf("*") != -1 && daysOfMonth.IndexOf("*") == -1 && daysOfMonth.IndexOf("?") == -1)
			{
				daysOfWeek = "?";
			}
			this.dayOfWeekFlags = this.ParseField(daysOfWeek, 10);
			this.fields.Codes = this.ParseField(daysOfMonth, 35);
			// Slot 34 and slot 9 are the '?' markers, which ParseField sets only for a lone '?'.
			if (this.fields.Codes[34] == 1 && this.dayOfWeekFlags[9] == 1)
			{
				throw new Exception("Can't specify the '?' to both days of month and days of week fields.");
			}
		}
		
		/// <summary>
		/// Returns an array of length size where flags[v] is 1 for each allowed value v; size also
		/// picks the value range, the allowed special characters and the error prefix.
		/// </summary>
		private int[] ParseField(string field, int size)
		{
			int[] flags = new int[size];
			int first = 0;
			int last = size - 1;
			// Ranges: 1-31 for days of month, 1-12 for months, 0-6 for days of week, otherwise 0
			// to size-1 (0-59 minutes, 0-23 hours).
			if (size == 35)
			{
				first = 1;
				last = 31;
			}
			else
			{
				if (size == 13)
				{
					first = 1;
				}
				else
				{
					if (size == 10)
					{
						last = 6;
					}
				}
			}
			// Lowercasing lets names and the L and W letters match in any case.
			field = field.ToLower();
			UntypedList tokens = new UntypedList();
			try
			{
				// First pass: each special character becomes its own token and each value a token
				// of up to three characters; for days of week 'mon-fri' gives '1', '-', '5'.
				for (int i = 0; i < field.Length; i++)
				{
					char ch = field[i];
					if (ch == '*')
					{
						tokens.Add("*");
					}
					else
					{
						if (ch == '/')
						{
							tokens.Add("/");
						}
						else
						{
							if (ch == ',')
							{
								tokens.Add(",");
							}
							else
							{
								if (ch == '-')
								{
									tokens.Add("-");
								}
								else
								{
									// '?' and 'l' are accepted only in the two day fields.
									if (ch == '?' || ch == 'l')
									{
										if (size == 35 || size == 10)
										{
											tokens.Add("" + ch);
										}
										else
										{
											throw new Exception("ERROR: The '" + ch + "' only support Days of month and Days of week fields.");
										}
									}
									else
									{
										// 'w' is the W marker only as the field's last character;
										// anywhere else it falls through to value handling.
										if (ch == 'w' && i == field.Length - 1)
										{
											if (size == 35)
											{
												tokens.Add("w");
											}
											else
											{
												throw new Exception("ERROR: The 'W' only support Days of month fields.");
											}
										}
										else
										{
											if (ch == '#')
											{
												if (size == 10)
												{
													tokens.Add("#");
												}
												else
												{
													throw new Exception("ERROR: The '#' only support Days of week.");
												}
											}
											else
											{
												if (ch == ' ')
												{
													throw new Exception("ERROR: Can't contains space in fields.");
												}
												// Letters form values only in months and days of
												// week, where they start names.
												bool isValueChar = (ch >= '0' && ch <= '9') || (ch >= 'a' && ch <= 'z' && (size == 13 || size == 10));
												if (!isValueChar)
												{
													throw new Exception("ERROR: Invalid special character " + ch);
												}
												TextBuilder builder = new TextBuilder();
												builder.Append(ch);
												int start = i + 1;
												// Takes at most two more characters, so a value
												// token is at most three long; i is left on the last
												// character used so the outer loop resumes after it.
												for (int k = start; k < start + 2 && k < field.Length; k++)
												{
													char next = field[k];
													// In days of week 'l' ends a value, so '5l' splits
													// into '5' and 'l'.
													bool isNextValueChar = (next >= '0' && next <= '9') || (next >= 'a' && next <= 'z' && (size == 13 || (size == 10 && next != 'l')));
													if (!isNextValueChar)
													{
														i = k - 1;
														break;
													}
													builder.Append(next);
													i = k;
												}
												string token = builder.ToString();
												if (size == 13)
												{
													token = this.MonthNameToNumber(token);
												}
												else
												{
													if (size == 10)
													{
														string lastToken = "";
														if (tokens.CountItems() > 0)
														{
															lastToken = (string)tokens.PeekAt(tokens.CountItems() - 1);
														}
														// A number after '#' is an occurrence count, not a
														// day, so it skips name conversion.
														if (lastToken.IndexOf("#") == -1)
														{
															token = this.DayNameToNumber(token);
														}
													}
												}
												tokens.Add(token);
											}
										}
									}
								}
							}
						}
					}
				}
				// Second pass: the '/', ',', '-' and '#' branches consume their following operand
				// by advancing i, so previous then holds that operand.
				string previous = null;
				for (int i = 0; i < tokens.CountItems(); i++)
				{
					string token = (string)tokens.PeekAt(i);
					// '*' must be the first token and stand alone or be followed by '/'; it sets
					// the whole range.
					if (token.IndexOf("*") != -1)
					{
						if (i == 0)
						{
							if (tokens.CountItems() > 1)
							{
								string next = (string)tokens.PeekAt(i + 1);
								if (next.IndexOf("/") == -1)
								{
									throw new Exception("ERROR: Syntax error near '*'.");
								}
							}
							for (int k = first; k <= last; k++)
							{
								flags[k] = 1;
							}
						}
						else
						{
							throw new Exception("ERROR: Syntax error near '*'.");
						}
					}
					else
					{
						if (token.IndexOf("/") != -1)
						{
							// '/' must be the second-to-last token, after '*' or a number, with
							// the step as the last token.
							if (i > 0 && i == tokens.CountItems() - 2 && (previous.IndexOf("*") != -1 || CronHelpers.IsInteger(previous)))
							{
								i++;
								token = (string)tokens.PeekAt(i);
								int step = CronHelpers.ParseInt(token);
								// Steps run from 1 to last+1, so up to 60 for minutes.
								if (step <= 0 || step > last + 1)
								{
									throw new Exception("ERROR: Syntax error near '/', the " + step + " is over range.");
								}
								int remainder = 0;
								for (int k = first; k <= last; k++)
								{
									if (flags[k] == 1)
									{
										remainder = k % step;
										break;
									}
								}
								for (int k = first; k <= last; k++)
								{
									if (k % step != remainder && flags[k] == 1)
									{
										flags[k] = 0;
									}
								}
							}
							else
							{
								throw new Exception("ERROR: Syntax error near '/'.");
							}
						}
						else
						{
							if (token.IndexOf(",") != -1)
							{
								// ',' needs a number before it and a value after it; that value is
								// range-checked and set.
								if (i < tokens.CountItems() - 1 && i > 0 && CronHelpers.IsInteger(previous))
								{
									i++;
									token = (string)tokens.PeekAt(i);
									int value = CronHelpers.ParseInt(token);
									if (value < first || value > last)
									{
										throw new Exception("ERROR: Syntax error near ',', the " + value + " is over range.");
									}
									flags[value] = 1;
								}
								else
								{
									throw new Exception("ERROR: Syntax error near ','.");
								}
							}
							else
							{
								if (token.IndexOf("-") != -1)
								{
									// from comes from the previous token and to from the next;
									// from was already set by its own token, so the loop starts at
									// from+1: hours '9-17' sets 9, then 10 to 17.
									if (i < tokens.CountItems() - 1 && i > 0)
									{
										int from = CronHelpers.ParseInt(previous);
										i++;
										token = (string)tokens.PeekAt(i);
										int to = CronHelpers.ParseInt(token);
										if (from > to || to < first || to > last)
										{
											throw new Exception("ERROR: Syntax error near '-', the " + to + " is over range.");
										}
										// A second '-' right after a range is rejected.
										if (i < tokens.CountItems() - 2)
										{
											string next = (string)tokens.PeekAt(i + 1);
											if (next.IndexOf("-") != -1)
											{
												throw new Exception("ERROR: Syntax error near '-'.");
											}
										}
										for (int k = from + 1; k <= to; k++)
										{
											flags[k] = 1;
										}
									}
									else
									{
										throw new Exception("ERROR: Syntax error near '-'.");
									}
								}
								else
								{
									// '?' is valid only as the whole field and sets the last slot.
									if (token.IndexOf("?") != -1)
									{
										if (tokens.CountItems() == 1)
										{
											flags[size - 1] = 1;
										}
										else
										{
											throw new Exception("ERROR: Syntax error near '?'.");
										}
									}
									else
									{
										// 'l' allows at most two tokens. Alone it stores 2 for
										// days of month or 7 for days of week in slot size-2;
										// after a value it stores value+1, so day of week '5l'
										// stores 6 and '0l' stores 1, distinct from the unset 0.
										if (token.IndexOf("l") != -1)
										{
											if (tokens.CountItems() <= 2)
											{
												if (i == 0)
												{
													if (size == 35)
													{
														flags[size - 2] = 2;
													}
													else
													{
														if (size == 10)
														{
															flags[size - 2] = 7;
														}
													}
													if (i != tokens.CountItems() - 1)
													{
														string next = (string)tokens.PeekAt(i + 1);
														// After a leading 'l' the only token allowed is 'w',
														// and only in days of month.
														if (!(next.IndexOf("w") != -1 && size != 10))
														{
															throw new Exception("ERROR: Syntax error near 'L'.");
														}
													}
												}
												else
												{
													int value = CronHelpers.ParseInt(previous);
													flags[size - 2] = value + 1;
												}
											}
											else
											{
												throw new Exception("ERROR: Syntax error near 'L'.");
											}
										}
										else
										{
											// 'w' must be the second of exactly two tokens in days
											// of month: 'lw' stores 1 and '15w' stores 15 in slot
											// 32.
											if (token.IndexOf("w") != -1)
											{
												if (size == 35 && i == 1 && tokens.CountItems() == 2)
												{
													if (previous.IndexOf("l") != -1)
													{
														flags[size - 3] = 1;
													}
													else
													{
														int value = CronHelpers.ParseInt(previous);
														flags[size - 3] = value;
													}
												}
												else
												{
													throw new Exception("ERROR: Syntax error near 'W'.");
												}
											}
											else
											{
												// '#' needs exactly day, '#', n in days of week,
												// with n from 1 to 5: '5#3' sets flags[5] and stores
												// 3 in slot 7.
												if (token.IndexOf("#") != -1)
												{
													if (size == 10 && i == 1 && tokens.CountItems() == 3 && CronHelpers.IsInteger(previous))
													{
														i++;
														token = (string)tokens.PeekAt(i);
														int value = CronHelpers.ParseInt(token);
														if (value > 0 && value < 6)
														{
															flags[size - 3] = value;
														}
														else
														{
															throw new Exception("ERROR: Syntax error near '#', the " + value + " is over range.");
														}
													}
													else
													{
														throw new Exception("ERROR: Syntax error near '#'.");
													}
												}
												else
												{
													// A plain value may open the field or follow a
													// separator; two values in a row are rejected, e.g.
													// months 'january' tokenizes to '1', 'uar', 'y' and
													// fails at 'uar'.
													bool followsValue = previous != null && !previous.Equals("/") && !previous.Equals(",") && !previous.Equals("-") && !previous.Equals("#");
													if (followsValue)
													{
														throw new Exception("ERROR: Syntax error near '" + token + "'.");
													}
													int value = CronHelpers.ParseInt(token);
													if (value < first || value > last)
													{
														throw new Exception("ERROR: The " + value + " is over range.");
													}
													flags[value] = 1;
												}
											}
										}
									}
								}
							}
						}
					}
					previous = token;
				}
			}
			catch (Exception ex)
			{
				// Every error is rethrown with the field name in front, e.g. minutes '75' gives
				// 'Minutes: ERROR: The 75 is over range.'.
				throw new Exception(this.GetFieldName(size) + ": " + ex.Message);
			}
			return flags;
		}
		
		/// <summary>
		/// Maps sun to 0 through sat to 6, and '7' to '0'; other text comes back unchanged, so
		/// numbers pass through and unknown words fail later in the second pass.
		/// </summary>
		private string DayNameToNumber(string name)
		{
			string result;
			if (name.IndexOf("7") != -1)
			{
				result = "0";
			}
			else
			{
				if (name.IndexOf("sun") != -1)
				{
					result = "0";
				}
				else
				{
					if (name.IndexOf("mon") != -1)
					{
						result = "1";
					}
					else
					{
						if (name.IndexOf("tue") != -1)
						{
							result = "2";
						}
						else
						{
							if (name.IndexOf("wed") != -1)
							{
								result = "3";
							}
							else
							{
								if (name.IndexOf("thu") != -1)
								{
									result = "4";
								}
								else
								{
									if (name.IndexOf("fri") != -1)
									{
										result = "5";
									}
									else
									{
										if (name.Equals("sat"))
										{
											result = "6";
										}
										else
										{
											result = name;
										}
									}
								}
							}
						}
					}
				}
			}
			return result;
		}
		
		/// <summary>
		/// Tokens here are at most three characters, so each three-letter check matches only that
		/// name; numbers and unknown text are returned unchanged.
		/// </summary>
		private string MonthNameToNumber(string name)
		{
			string result;
			if (name.IndexOf("jan") != -1)
			{
				result = "1";
			}
			else
			{
				if (name.IndexOf("feb") != -1)
				{
					result = "2";
				}
				else
				{
					if (name.IndexOf("mar") != -1)
					{
						result = "3";
					}
					else
					{
						if (name.IndexOf("apr") != -1)
						{
							result = "4";
						}
						else
						{
							if (name.IndexOf("may") != -1)
							{
								result = "5";
							}
							else
							{
								if (name.IndexOf("jun") != -1)
								{
									result = "6";
								}
								else
								{
									if (name.IndexOf("jul") != -1)
									{
										result = "7";
									}
									else
									{
										if (name.IndexOf("aug") != -1)
										{
											result = "8";
										}
										else
										{
											if (name.IndexOf("sep") != -1)
											{
												result = "9";
											}
											else
											{
												if (name.IndexOf("oct") != -1)
												{
													result = "10";
												}
												else
												{
													if (name.Equals("nov"))
													{
														result = "11";
													}
													else
													{
														if (name.Equals("dec"))
														{
															result = "12";
														}
														else
														{
															result = name;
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
			return result;
		}
		
		/// <summary>
		/// Sizes other than the five field sizes give an empty name.
		/// </summary>
		private string GetFieldName(int size)
		{
			string name = "";
			switch (size)
			{
			case 60:
				name = "Minutes";
				break;
			case 24:
				name = "Hours";
				break;
			case 35:
				name = "Days of month";
				break;
			case 13:
				name = "Months";
				break;
			case 10:
				name = "Days of week";
				break;
			}
			return name;
		}
	}
}
