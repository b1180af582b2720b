/*
 * Evaluates formatter expressions and static function calls in a script. A FormatExpression stores
 * the formatter name, its unevaluated parameter parsers and the source text in one ErrorContext.
 * Each public method first evaluates the parameters into argument strings. It then picks a
 * formatter from the context or a shared default and applies it to an attribute value, an item, a
 * feed list or a plain value. Any failure is caught and rethrown as an RsbScriptException whose
 * message rebuilds the call, with each parameter re-evaluated and those that fail again marked.
 */
using System;
using MelmeTro;
using MelmeTro.BeldeVio;

namespace QuadeRix
{
	/// <summary>
	/// This class represents a formatter call within a script.
	/// </summary>
	internal sealed class FormatExpression
	{
	    /// <summary>
	    /// These defaults are static, so every instance shares them; they are used whenever no
	    /// formatter name was given.
	    /// </summary>
	    private static MelmeTro.RSBFormatter DefaultFormatter = new AttributeValueFormatter();
	    private static MelmeTro.GalveMexFormatter DefaultFeedFormatter = new HtmlFeedFormatter();
	    private static MelmeTro.RSBItemFormatter DefaultItemFormatter = new HtmlItemFormatter();
		/// <summary>
		/// This source node is passed to every RsbScriptException thrown here, so errors point at
		/// the script location.
		/// </summary>
		private XPathNode mSymbolTable;

		/// <summary>
		/// mCall holds all per-call state. Target is the formatter name, Connection the parameter
		/// parsers, Arguments their evaluated strings, and Reason the source text quoted in error
		/// messages.
		/// </summary>
		private BusConnectException.ErrorContext mCall;
		
		/// <summary>
		/// Constructor for a plain value.
		/// </summary>
		/// <param name="SymbolTable">Source node (for error reporting).</param>
		/// <param name="pValue">Value to be assigned to the formatter.</param>
		public FormatExpression(XPathNode SymbolTable, string pValue)
		{
			// The plain-value form leaves Target and Connection unset, so Format2 falls back to
			// the default formatters and no parameters are evaluated.
			mCall = new BusConnectException.ErrorContext();
			object obj = "";
		    mCall.Reason = (string) obj;
			this.mSymbolTable = SymbolTable;
			mCall.Reason = (string)pValue;
		}	

		/// <summary>
		/// Constructor for a named formatter.
		/// </summary>
		/// <param name="FunctionName">Formatter name.</param>
		/// <param name="Parameters">List of parameters.</param>
		/// <param name="pValue">Value to be assigned to the formatter.</param>
		/// <param name="SymbolTable">Source node (for error reporting).</param>
		public FormatExpression(string FunctionName, UntypedList Parameters, string pValue, XPathNode SymbolTable)
		{
			mCall = new BusConnectException.ErrorContext();
			// A null or empty name is rejected, so a named formatter always has a non-empty
			// Target.
			if (FunctionName == null || FunctionName.Length <= 0)
			{
			  throw new RsbScriptException("rsb:format", "Malformed formatter, null formatter.", SymbolTable);
			}

			this.mSymbolTable = SymbolTable;
					
			
			mCall.Target = FunctionName;

			mCall.Connection = Parameters;
			mCall.Reason = pValue;
		}

		/// <summary>
		/// Evaluates and stores the parameters.
		/// </summary>
		/// <param name="mContext">Execution context.</param>
		private void EvaluateParameters(ScriptContext mContext)
		{ 
			// Without a parameter list, Arguments keeps whatever value it already had.
			if (mCall.Connection == null)
			{
				return;
			}

			// Each call allocates a new array sized to the parameter count. Each parser is
			// evaluated against the given context in order.
			mCall.Arguments = new string[mCall.Connection.CountItems()];
		
		
			for (int t = 0; t < mCall.Connection.CountItems(); t++)
			{     
		
				this.mCall.Arguments[t] = ((FormatParser)this.mCall.Connection.GetAt(t)).EvaluateRequired(mContext);
				
			}
		}


		/// <summary>
		/// Evaluates the formatter call.
		/// </summary>
		/// <param name="mContext">Execution context.</param>
		/// <param name="pParent">The item the formatter is applied to.</param>
		/// <param name="pParentType">The kind of reference that decides which type of formatter is used.</param>
		public string Format2(ScriptContext mContext, ChannelInfo pParent, bool times, string executionString, int pParentType)
		{
			// pParentType selects the branch: 2 formats an attribute reference parsed from
			// executionString, 3 formats the parent item itself, and 4 formats a feed list. Any
			// other value returns the empty string.
			string ret = "";
			
			try
			{						
				this.EvaluateParameters(mContext);

				if (pParentType == 2) // Attribute
				{
					
					object symbolData = RsbUtilities.ParseUri(executionString);

					// A name that does not parse to a ColumnReader is reported as an invalid
					// attribute name.
					if (symbolData as ColumnReader != null)
					{					
						// An empty reference formats a whole item with an item formatter instead
						// of formatting single values.
						if ((symbolData as ColumnReader).IsEmpty)
						{														                        

							object formt = DefaultItemFormatter;
							if (mCall.Target != null)
							{
								formt = mContext.GetItemFormatter(mCall.Target);													
							}

							object vals = null;
							
							// The parent is formatted as it stands only when times is set, the
							// local name is absent or "*", and the namespace is "*". Otherwise a
							// copy is made through CopyAttributes with executionString and times.
							if (times && ((symbolData as ColumnReader).LocalName == null || TextHelper2.Matches<string, string>((symbolData as ColumnReader).LocalName, "*", 795, 812)) && TextHelper2.Matches<string, string>((symbolData as ColumnReader).NamespaceUri, "*", 732, 747))
							{
								vals = pParent;
							}
							else
							{
								 vals = pParent.CopyAttributes(executionString, times);
							}
               
							ret = (formt as MelmeTro.RSBItemFormatter).FormatItem(new ItemWrapper(vals as ChannelInfo), mCall.Arguments);
            
            
						}
						else // functions or constants
						{											
							object formt = DefaultFormatter;
							if (mCall.Target != null)
							{       
								formt = mContext.GetFormatter(mCall.Target);						
							}
							
							// With no local name, the namespace URI alone is the lookup key;
							// otherwise the key is built from the local name, ":" and the
							// namespace URI.
							object symbolValue = 
										(symbolData as ColumnReader).LocalName == null ? 
												(symbolData as ColumnReader).NamespaceUri : 
														TransferPump.ReplaceText<string, string, string>((symbolData as ColumnReader).LocalName, ":", (symbolData as ColumnReader).NamespaceUri, '\u0080', '\u008B');

						
							object value = pParent.GetAttrValues(symbolValue as string, times);


							object param = null;
							
							// A non-attribute reference passes every value found to the formatter.
							// A missing list becomes a one-element array holding null.
							if ((symbolData as ColumnReader).IsAttribute == false)
							{	
								if (value as UntypedList == null)
								{
									param = new string[] {null}; // no sub value => null
								}
								else
								{
									param = new string[((UntypedList)value).CountItems()];
								
									for(int i=0;i< ((UntypedList)value).CountItems();i++)
									{
										((string[])param)[i] = (string)((UntypedList)value).GetAt(i);
									}
								}
							}
							else 
							{
								// Indices are 1-based: with three values, Index 2 reads GetAt(1).
								// An Index above the count yields null instead of failing.
								if (value as UntypedList == null)
								{
									param = new string[] {null};
								}
								else if ((value as UntypedList).CountItems() < (symbolData as ColumnReader).Index )
								{
									param = new string[] {null};
									
								}
								else// get the right value!
								{
									param = new string[] { null };
									// Index -1 asks for the number of values, so with three values
									// the formatter receives the count as text. A name attached to
									// such a reference is rejected as an invalid array suffix.
									if ((symbolData as ColumnReader).Index == -1)
									{                                                
										if ((symbolData as ColumnReader).Name != null)
										{
											throw new RsbScriptException("rsb:format", PathAndCryptoSupport.JoinPaths<string, string>("Invalid array suffix ", (symbolData as ColumnReader).Name, 367, 328), mSymbolTable);									
										}
										
										((string[])param)[0] = 
											MelmeTro.BeldeVio.Profile.ToStringOf<object, object> (
																						"", 
																						(object)((UntypedList)value).CountItems(), 
																						18,
																						31
																					); 
	
									}
									else
									{
										((string[])param)[0] = (string)((UntypedList)value).GetAt((symbolData as ColumnReader).Index - 1);
									}
									
								}
							}
							
							ret = (formt as MelmeTro.RSBFormatter).Format((string[])param,mCall.Arguments);
							
						}
					}
					else
					{
						throw (new RsbScriptException("rsb:format", 
							PathAndCryptoSupport.JoinPaths<string, string>("Attempt to reference the value of an attribute using an invalid name ", executionString, 346, 381),											 mSymbolTable));
					}
				}
				
				else if (pParentType == 3)
				{
					
					// Item formatting wraps the parent in an ItemWrapper and passes the evaluated
					// arguments.
					object formt = DefaultItemFormatter;
					if (mCall.Target != null)
					{
						formt = mContext.GetItemFormatter(mCall.Target);													
					}
					
					ret = (formt as MelmeTro.RSBItemFormatter).FormatItem(new ItemWrapper(pParent), mCall.Arguments);
				}
				
				else if (pParentType == 4) //ITEM_LIST
				{
					// Feed formatting uses a third formatter family, looked up through
					// GetFeedFormatter.
					object formt = DefaultFeedFormatter;
					if (mCall.Target != null)
					{
						formt = mContext.GetFeedFormatter(mCall.Target);
					}

					// The parent's attribute named by executionString is passed to the context's
					// outputs to get the feed items. A null or empty result is reported as no feed
					// URL.
					object feedSymbols = (UntypedList)mContext.outputs.k(pParent.GetAttributeValue(executionString));
					if ((feedSymbols as UntypedList) == null || (feedSymbols as UntypedList).CountItems() == 0)
					{						
						throw (new RsbScriptException("rsb:format", 
							PathAndCryptoSupport.JoinPaths<string, string>("No feed url found in :", executionString, 555, 524),
							 mSymbolTable));	
					}

					
					// The first item opens the feed through FeedStart together with the arguments.
					// Each later item is appended through FormatItem without them, and FeedEnd is
					// appended last. With one item, only FeedStart and FeedEnd contribute.
					ret = 
						(formt as MelmeTro.GalveMexFormatter).FeedStart (new ItemWrapper ((ChannelInfo) (feedSymbols as UntypedList).GetAt(0)), mCall.Arguments);
					
					for(int i = 1;i < (feedSymbols as UntypedList).CountItems(); i++)
					{
						ret = PathAndCryptoSupport.JoinPaths<string, string>(ret, (formt as MelmeTro.GalveMexFormatter).FormatItem(new ItemWrapper((ChannelInfo) (feedSymbols as UntypedList).GetAt(i))), 317, 282);
					}

					ret = PathAndCryptoSupport.JoinPaths<string, string>(ret, (formt as MelmeTro.GalveMexFormatter).FeedEnd(), 179, 148);
											
				}												
			}
			catch (System.Exception  e)
			{
				// Every exception is rewrapped here, including the RsbScriptExceptions raised
				// above. closed records whether " ]" has already been added: without a formatter
				// name the bracket closes before the parameter list, otherwise after it.
				bool closed = false;
				string infosetData =  PathAndCryptoSupport.JoinPaths<string, string>("[ ", executionString, 360, 335);

				if (mCall.Target == null)
				{
					infosetData = PathAndCryptoSupport.JoinPaths<string, string>(infosetData, " ]", 386, 421);
					closed = true;
				}
				else
				{
					infosetData = TransferPump.ReplaceText<string, string, string>(infosetData, " | ", mCall.Target, 'ā', 'Ċ');
				}
    
				object filterParams = "";
				
				if (mCall.Connection != null)
				{
					// For the message, parameters are re-evaluated one by one, quoted and
					// separated by commas. A parameter that fails again is shown between FAILED
					// markers instead of aborting the report.
					filterParams = PathAndCryptoSupport.JoinPaths<string, string>(filterParams as string, "(", 402, 437);

					for (int i = 0; i < mCall.Connection.CountItems(); i++)
					{   
						if (i == 0)
						{
							filterParams = PathAndCryptoSupport.JoinPaths<string, string>(filterParams as string, "\"", 1011, 980);
						}
						else
						{                            
							filterParams = PathAndCryptoSupport.JoinPaths<string, string>(filterParams as string, ", \"", 365, 330);
						}

						try
						{                        
							filterParams = 
								PathAndCryptoSupport.JoinPaths<string, string>(filterParams as string, 
								((FormatParser)(this.mCall.Connection.GetAt(i))).EvaluateRequired(mContext) 
																		,396,427); 
						}
						catch (System.Exception)
						{
							filterParams = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(filterParams as string, " FAILED -> ", 
											EdiHelpers.FormatAsString<object>((FormatParser)(mCall.Connection.GetAt(i)), 'Ι', 991),
											" <- FAILED ", 'Ɵ', 443);
						}
						
						filterParams = PathAndCryptoSupport.JoinPaths<string, string>(filterParams as string, "\"", 760, 735);
					}
                
					filterParams = (string) filterParams + ")";
				}


				string extra = infosetData + (filterParams as string);
                
				if (!closed)
				{
					extra = extra + " ]"; 
				}


				// The message quotes the trimmed source text and the inner exception's message.
				string estr = "rsb:format";
				string[] s7 = new string[]
				{
					"Formatter ", extra, " failed in the evaluation of ", mCall.Reason.Trim(), ". The error was:\n", ProtocolException.GetMessage(e)
				};

				throw (
						new RsbScriptException(estr, string.Concat(s7), mSymbolTable)
					  )
					;
			}

			return ret;
		}

		/// <summary>
		/// Applies the formatter to a value.
		/// </summary>
		/// <param name="mContext">Execution context.</param>
		/// <param name="pValue">Value to be formatted.</param>
		public string ValueOf(ScriptContext mContext, string pValue)
		{
			System.IComparable<string> ret;

			try
			{
				this.EvaluateParameters(mContext);

				// Unlike Format2, the formatter is always looked up by Target with no default, and
				// the value is passed as a one-element array.
				object formt = mContext.GetFormatter(mCall.Target);
				
				object param = new string[]{pValue};
				
				ret = (formt as MelmeTro.RSBFormatter).Format((string[])param,mCall.Arguments);
				
			}
			catch (System.Exception e)
			{
				// Without a formatter name, a fixed label is used. It is stored in mCall.Target,
				// so it stays set for later calls on this instance.
				if (mCall.Target == null)
				{
					this.mCall.Target = "[] - ValueOf"; 
				}

				
				object filterParams = "";
				
				if (mCall.Connection != null)
				{
					// Here each parameter is prefixed with a newline rather than quoted. A failing
					// one is reported with "Unable to evaluate: " and its parser text.
					for (int i = 0; i < mCall.Connection.CountItems(); i++)
					{
						try
						{
							filterParams = PathAndCryptoSupport.JoinPaths<string, string>(filterParams as string, "\n", 873, 846);
							filterParams = 
											PathAndCryptoSupport.JoinPaths<string, string>
														( 
															filterParams as string, 
															((FormatParser)(this.mCall.Connection.GetAt(i))).EvaluateRequired(mContext), 442, 413
														); 
						}
						catch (System.Exception)
						{
							filterParams = TransferPump.ReplaceText<string, string, string>((string)filterParams, "Unable to evaluate: ", EdiHelpers.FormatAsString<object>((FormatParser)(mCall.Connection.GetAt(i)), 'ʇ', 705), 'Ͷ', 'ͽ');
						}   
					}
				}
                
				string estr = "rsb:format";
   
				// Besides the call and the error, this message lists the input value and the
				// parameters on separate lines.
				string[] s2 = new string[]
				                                {
				                                 "Formatter ", mCall.Target, " failed in the evaluation of ", EnumParser.TrimText<string>(mCall.Reason, 553, 547), ". The error was:\n", ProtocolException.GetMessage(e), 
				                                 "\nValue: ", pValue, "\nParameters: ", filterParams as string
				                                };

				throw (
						new RsbScriptException(
						       estr,
						       string.Concat(s2),
						       mSymbolTable
						       ));
			}
			
			// A formatter result that is not a string comes back as null through the as cast.
			return (object)ret as string;
		}
		
		/// <summary>
		///   Evaluates a static function call.
		/// </summary>
		/// <param name="mContext">Execution context.</param>
		/// <param name="libName">Library that holds the function.</param>
		/// <param name="pFunctionName">Function name.</param>
		public string CallStaticFunction(ScriptContext mContext, string libName, string pFunctionName)
		{

			try
			{
				this.EvaluateParameters(mContext);

				// A null library name selects the RSBFunctions class. Otherwise the name is built
				// from "MelmeTro.BeldeVio", "." and libName.
				if (libName != null) 
				{
                    libName = TransferPump.ReplaceText<string, string, string>("MelmeTro.BeldeVio", ".", libName, 'Ȳ', 'ȹ');
				}
				else 
				{
                    libName = "MelmeTro.BeldeVio.RSBFunctions";
				}
				object r = mContext.InvokeFunction(libName, pFunctionName, mCall.Arguments);
				// A null result becomes the empty string; any other result is converted to text.
				if (r == null)
				{
				  return "";
				}
				
				return EdiHelpers.FormatAsString<object>(r, 'ŕ', 275);
				
			}
			catch (System.Exception e)
			{
				// libName holds the rebuilt name only if the failure came after it was resolved;
				// otherwise it is the name as passed. Parameters are quoted and failures marked
				// the same way as for formatters.
				string callText = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("[ ", libName, ".", pFunctionName, 'τ', 992);

				object filterParams = "";

				if (mCall.Connection != null)
				{
					filterParams = PathAndCryptoSupport.JoinPaths<string, string>(filterParams as string, "(", 399, 424);

					for (int i = 0; i < mCall.Connection.CountItems(); i++)
					{   
						if (i == 0)
						{
							filterParams = PathAndCryptoSupport.JoinPaths<string, string>(filterParams as string, "\"", 313, 286);
						}
						else
						{                            
							filterParams = PathAndCryptoSupport.JoinPaths<string, string>(filterParams as string, ", \"", 87, 112);
						}

						try
						{                        
							filterParams = PathAndCryptoSupport.JoinPaths<string, string>(filterParams as string, ((FormatParser)(this.mCall.Connection.GetAt(i))).EvaluateRequired(mContext) , 578, 613);
						}
						catch (System.Exception)
						{
							filterParams = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(filterParams as string, " FAILED -> ",
							 EdiHelpers.FormatAsString<object>((FormatParser)(mCall.Connection.GetAt(i)), 'ʗ', 721)
							 , " <- FAILED ", '˰', 724);						
						}
						
						filterParams = PathAndCryptoSupport.JoinPaths<string, string>(filterParams as string, "\"", 982, 1009);
					}

					filterParams = PathAndCryptoSupport.JoinPaths<string, string>(filterParams as string, ")", 479, 504);
					
				}
				
				// The parameter list follows the function name, and the closing bracket is added
				// last.
				callText = PathAndCryptoSupport.JoinPaths<string, string>(callText, filterParams as string, 132, 163);
				callText = PathAndCryptoSupport.JoinPaths<string, string>(callText, " ]", 172, 139);

				string estr = "rsb:format";

				string[] s2 = new string[]
				{
					"Static function ", callText, " failed in the evaluation of ", mCall.Reason.Trim(), ". The error was:\n", ProtocolException.GetMessage(e)
				};

				throw (
						new RsbScriptException(estr,
						       string.Concat(s2),
						       mSymbolTable
						       ));
			}

		}
	}
}
