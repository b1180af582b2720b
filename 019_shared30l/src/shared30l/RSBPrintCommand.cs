/*
 * Renders script elements into output bytes for a feed-producing runtime. PrintTemplate collects
 * literal or formatted template text and writes it to the session's current scope, and to the
 * default scope when asked. FormattedFeedWriter passes items and feed boundaries to a formatter
 * object and immediately writes and flushes each non-empty piece to the default scope.
 * RssItemTemplate picks an item, obtains its description either from an attribute or by running
 * its child processors into a temporary buffer, briefly overrides the item's description and
 * title, optionally pushes a meta item as input, dispatches the item to the first handler, then
 * restores the overridden values.
 */
using System;
using System.IO;
using MelmeTro;

namespace shared30l
{
		// <summary>
        // Summary description for the PrintTemplate class.
        internal sealed class PrintTemplate : IProcessor {

            /// <summary>
            /// Built on the first non-literal render from the buffer text at that moment and reused
            /// afterwards, so text appended after that render no longer changes non-literal output.
            /// </summary>
            private FormatString format = null;
            private XPathNode element;
            /// <summary>
            /// Starts with the element's text value in the constructor; AppendText adds further
            /// text after it.
            /// </summary>
            private OutputBuffer templateDoc = new OutputBuffer();
            internal bool LiteralMode = false;
            internal bool PrintToFeed = false;

            // <summary>
            // Constructor. Processes specified attributes.
            // <param name="element">Element in out datasource that we are processing</param>
            // <exception cref="MelmeTro.RSBException">Thrown if an unknown attribute found or any value is invalid</exception>
            public PrintTemplate(XPathNode element) {
                this.element = element;
                templateDoc.Append(this.element.TextValue);

                // Only "printtofeed" and "literal" are accepted; any other attribute throws. Each
                // value is passed through TransformText and compared with "true" ignoring case, so
                // any other value sets the flag false, and if an attribute repeats, the last one
                // wins.
                AttributeEnumerator  attrEnum = element.Attributes.Enumerate();
                while (attrEnum.MoveNext()) {
                    PrefixedEntry  curAttr      = (PrefixedEntry)attrEnum.Current();
                    string  curAttrName  = curAttr.GetName();
                    string  curAttrValue = curAttr.GetValue();

                    if (AttributeNameMatcher.Matches(curAttrName, "printtofeed")) {
                        if (StringChecks.EqualsIgnoreCase(EncodedSettingsSequence.TransformText(curAttrValue, 502, 386), "true", 910, 1005)) {
                            this.PrintToFeed = true;
                        } else {
                            this.PrintToFeed = false;
                        }
                    } else if (AttributeNameMatcher.Matches(curAttrName, "literal")) {
                        if (StringChecks.EqualsIgnoreCase(EncodedSettingsSequence.TransformText(curAttrValue, 852, 800), "true", 315, 344)) {
                            this.LiteralMode = true;
                        } else {
                            this.LiteralMode = false;
                        }
                    } else {
                        throw new RssScriptException("rsb:print", "Unknown attribute \"" + curAttrName + "\".", this.element);
                    }
                }
            } // of constructor
            
            /// <summary>
            /// Always returns an empty string.
            /// </summary>
            public string GetProcessName () {
                string sp = "";
                return sp;
            }

            // <summary>
            // Appends code to the template text
            internal void AppendText(string code)
            {              
                templateDoc.Append(code);
            }
             
            // <summary>
            // Renders the template and writes it to the current output.
            // <param name="rsbContext">Rsb Context object</param>
            public void Process(QuerySession rsbContext) {
                // The error handler is invoked and the depth set before rendering, so both are in
                // place while the template is evaluated.
                rsbContext.InvokeErrorHandler();
                rsbContext.SetDepth(this.element.Depth);
        
                try {
                    // Any exception from rendering or either write is wrapped in an
                    // RssScriptException tagged "rsb:print" that carries this element.
                    byte[] buff = RenderBytes(rsbContext);
					
                    // The bytes go to the current scope when there is one, and also to the default
                    // scope when PrintToFeed is set; with neither, nothing is written.
                    ByteStream dest = rsbContext.GetScope();
                    if (dest != null) {
                        dest.WriteBytes(buff);
                    }

                    if (PrintToFeed) {
                        if (rsbContext.defaultScope != null) {
                            rsbContext.defaultScope.WriteBytes(buff);
                        }
                    }
                }
                catch (System.Exception e) {
                    throw new RssScriptException("rsb:print", ServiceException.DescribeException(e), this.element);
                }
            }
            
            internal byte[] RenderBytes(QuerySession rsbContext) {
                byte[] ret = ArraySlicer.ToBytes(RenderText(rsbContext));
                return ret;
            }
			
			public string GetBufferText() {
				string ret = templateDoc.GetText();
				return ret;
			}

            internal string RenderText(QuerySession rsbContext) {
                string ret = "";
                // Literal mode returns the buffered text as is; otherwise placeholders are
                // resolved against the session each time, while the parsed format is cached.
                if (LiteralMode) {
                    ret = templateDoc.GetText();
                } else {
                    if (this.format == null) {
                        this.format = new FormatString(templateDoc.GetText(), this.element, false);
                    }
                    ret = this.format.EvaluateAtRuntime(rsbContext);
                }
                return ret;
            }

            /// <summary>
            /// Returns the local-time conversion of value; the ref argument itself is left
            /// unchanged.
            /// </summary>
            internal  static System.DateTime ConvertToLocalTime(ref System.DateTime value, int key1, int key2) {
				 return value.ToLocalTime();
			}
        }
        // of class PrintTemplate
        
        
        // Summary description for the FormattedFeedWriter class.
        internal sealed class FormattedFeedWriter : IPhaseHandler, IApplier {

            /// <summary>
            /// Supplies the text for the feed start, for each item and for the feed end.
            /// </summary>
            private MelmeTro.GalveMexFormatter fh_ = null; // main feedhelper object 
            /// <summary>
            /// Holds one pending piece of text at a time. WriteOutput replaces it with a new buffer
            /// after a successful write; if the write throws, the text stays and would precede the
            /// next piece.
            /// </summary>
            private OutputBuffer tmpOut = new OutputBuffer();
        
            public FormattedFeedWriter(MelmeTro.GalveMexFormatter _fh) {
                fh_ = _fh;
            }

            public void Apply (QuerySession rsbContext, ItemAttributes item) {
                // The item is wrapped with inheritance switched off before it is formatted.
                RssItemWrapper rbi = new RssItemWrapper(item);
                rbi.SetInherit(false);
                string text = fh_.FormatItem(rbi);
                // Text is buffered and written only when it is non-null and IsDifferent reports
                // that it differs from the empty string; otherwise this item produces no output.
                if (text != null && RsaKeyFactory.IsDifferent(text, "", 502, 390)) {
                    tmpOut.Append(text);
                    WriteOutput(rsbContext);
                }
            }

            public void Start(QuerySession rsbContext) {
                // Start emits the formatter's FeedEnd text, using the same non-null and non-empty
                // check as the other handlers.
                string endText = fh_.FeedEnd();
                if (endText != null && RsaKeyFactory.IsDifferent(endText, "", 910, 1022)) {
                    tmpOut.Append(endText);
                    WriteOutput(rsbContext);
                }
            }

            /// <summary>
            /// Each call writes and flushes immediately, so output is streamed piece by piece. When
            /// the default scope is null, the text is dropped but the buffer is still reset.
            /// </summary>
            private void WriteOutput(QuerySession rsbContext) {
                try {
                    byte[] outData = ArraySlicer.ToBytes(tmpOut.GetText());
                    if (rsbContext.defaultScope != null) {
                        rsbContext.defaultScope.WriteBytes(outData);
                        rsbContext.defaultScope.Flush();
                    }

                    //reset the output buffer
                    tmpOut = new OutputBuffer();
                } catch (System.Exception e) {
                    // Any failure while converting, writing or flushing is rethrown as an
                    // RSBException that includes the described cause.
                    throw new MelmeTro.RSBException("rsb:repsonse", "Unable to write to the response." + 
                                                    "The write failed because of the following error." +
                                                    ServiceException.DescribeException(e));
                }
            }

            /// <summary>
            /// Passes the supplied exception straight back to the caller.
            /// </summary>
            public void Fail(QuerySession rsbContext, MelmeTro.RSBException e) {
                throw e;
            }

            private static string contentType = "application/xml";
            
            public void Finish(QuerySession rsbContext) {
                // Finish builds the FeedStart text from the item at the top of the input stack,
                // passing null as the second argument.
                string startText = fh_.FeedStart( new RssItemWrapper(rsbContext.PeekInput()) , null);
                if (startText != null && RsaKeyFactory.IsDifferent(startText, "", 315, 331)) {
                    tmpOut.Append(startText);
                    WriteOutput(rsbContext);
                }
            }
         }
        // of class FormattedFeedWriter
        
        
        internal sealed class RssItemTemplate :  IProcessor {
            
            /// <summary>
            /// Each format field stays null when its attribute is absent, and Process uses that
            /// null to choose its path.
            /// </summary>
            private FormatString encoding_;
            private FormatString description_;
            private FormatString startitem_;
            private ItemAttributes currentItem;
            private FormatString meta_;
            private XPathNode element;
            private FormatString rss_title_;
    
            // Constructor. Processes specified attributes.
            // <param name="element">Element in our data source that we are processing</param>
            // <exception cref="MelmeTro.RSBException">Thrown if an unknown attribute found or any value is invalid</exception>
            public RssItemTemplate(XPathNode element) {
                this.element = element;

                AttributeEnumerator  attrEnum = this.element.Attributes.Enumerate();
                while (attrEnum.MoveNext()) {
                    PrefixedEntry  curAttr      = (PrefixedEntry)attrEnum.Current();
                    string  curAttrName  = curAttr.GetName();
                    string  curAttrValue = curAttr.GetValue();

                    // Branches are tried in order and the first match wins. "item" and "title" are
                    // matched by AttributeNameMatcher; the other names are passed through
                    // TransformText and checked with StartsWithPrefix against "desc", "meta" and
                    // "encod". Anything else throws.
                    if (AttributeNameMatcher.Matches(curAttrName, "item")) {
                        startitem_ = new FormatString(curAttrValue, this.element);
                    } else if (AttributeNameMatcher.Matches(curAttrName, "title")) {
                        this.rss_title_ = new FormatString(curAttrValue, this.element);
                    } else if (HmacHelper.StartsWithPrefix(EncodedSettingsSequence.TransformText(curAttrName, 869, 785), "desc", 597, 600)) {
                        description_ = new FormatString(curAttrValue, this.element);
                    } else if (HmacHelper.StartsWithPrefix(EncodedSettingsSequence.TransformText(curAttrName, 16, 100), "meta", 740, 745)) {
                        this.meta_ = new  FormatString(curAttrValue, this.element);
                    } else if (HmacHelper.StartsWithPrefix(EncodedSettingsSequence.TransformText(curAttrName, 656, 740), "encod", 617, 612)) {
                        encoding_ = new FormatString(curAttrValue, this.element);
                    } else {
                        throw new RssScriptException("rsb:push", "Unknown attribute " + curAttrName + ".", this.element);
                    }
                }
            } // of constructor        


            // <summary>
            // Parses the current push element actions.
            // <param name="rsbContext">Rsb Context object</param>
            public void Process(QuerySession rsbContext) {
                rsbContext.InvokeErrorHandler();
                rsbContext.SetDepth(this.element.Depth);

                bool cdata = false;
                string description             = null;
                string title = null;
                StringList savedDescription = null;
                StringList savedTitle = null;

                // CDATA mode is on only when the evaluated encoding, after TransformText, equals
                // "cdata" ignoring case.
                if (encoding_ != null && StringChecks.EqualsIgnoreCase(EncodedSettingsSequence.TransformText(encoding_.EvaluateAtRuntime(rsbContext), 188, 200), "cdata", 460, 431)){
                    cdata = true;
                }

                if (startitem_ != null) {
                    // A named item is looked up in the session; when it is not found, an exception
                    // is thrown, and the name is evaluated again to build the message.
                    this.currentItem = rsbContext.FindItem(startitem_.EvaluateAtRuntime(rsbContext));
                    if (this.currentItem == null) {
                        throw new RssScriptException("rsb:push", "No such item " + startitem_.EvaluateAtRuntime(rsbContext),
                                                 this.element );
                    }               
                } else {
                    // Without an item attribute, the item at the top of the output stack is used.
                    this.currentItem = rsbContext.PeekOutput() ;
                }

                if (this.rss_title_ != null) {
                    title = this.rss_title_.EvaluateAtRuntime(rsbContext);
                }

                // Without a desc attribute, the description is produced by running the child
                // processors with the current scope redirected to a memory buffer.
                if (description_ == null) {
                    ByteStream savedStream = null;
                    try {
                        MemoryBuffer tempStream = new MemoryBuffer();

                        savedStream = rsbContext.GetCurrentScope();
                        // The real scope is saved before it is replaced, and the finally block
                        // restores it even when a child fails.
                        rsbContext.SetCurrentScope(tempStream);

                        StringList items = this.element.ToList();
                        AttributeEnumerator iter = items.Enumerate();
                        while (iter.MoveNext()) {
                            XPathNode child = (XPathNode)iter.Current();
                            // Children whose Tag is null have no processor and are skipped.
                            IProcessor pPHandler = (IProcessor)child.Tag;
                            if (pPHandler != null) {
                                pPHandler.Process(rsbContext);
                            }
                        }
                        byte[] buff = tempStream.ToArray();
                        // Captured bytes are also copied to the saved real stream, so the
                        // children's output still appears there as well as becoming the
                        // description; an empty capture leaves the description null.
                        if (buff.Length > 0) {
                            if (savedStream != null) {  // write temp to real output                            
                                savedStream.WriteBytes(buff);
                            }

                            description = ArraySlicer.ToText(buff);
                        }
                    } catch (System.IO.IOException  ) {
                        throw new RssScriptException("rsb:push", "Unable to write to the template stream.", this.element);
                    } finally {
                        rsbContext.SetCurrentScope(savedStream);
                        // An empty captured description is set to null, so the item's existing
                        // description is not overridden.
                        if (description != null && StringChecks.EqualsIgnoreCase(description, "", 193, 162)) {
                            description = null;
                        }
                    }
                } else {
                    description = description_.EvaluateAtRuntime(rsbContext);
                }

                if (description != null) {
                    // Previous values are saved before the override and put back in the finally
                    // block after dispatch, so the new description and title are visible only to
                    // the handlers.
                    savedDescription = currentItem.GetValues("rss:description", false);
                    currentItem.SetValue("rss:description", description);
                }
                if (title != null) {
                    savedTitle = currentItem.GetValues("rss:title", false);
                    currentItem.SetValue("rss:title", title);
                }
                if (cdata) {
                    // This flag is set on the item but not restored afterwards, so it stays on the
                    // item after Process returns.
                    currentItem.SetValue("_cdata_description", "true");
                }
                ItemAttributes savedMeta = null;
                // A meta item is pushed as input only when its name resolves; a name that is not
                // found is ignored without error.
                if (this.meta_ != null) {
                    savedMeta = rsbContext.FindItem(this.meta_.EvaluateAtRuntime(rsbContext));
                }

                if (savedMeta != null)
                    rsbContext.PushInput(savedMeta);

                try {
                    // Handlers see the item with the overridden values and, if pushed, the meta
                    // item on top of the input stack.
                    rsbContext.DispatchFirstHandler(currentItem);
                } finally {
                    if (description != null) {
                        currentItem.SetValues("rss:description", savedDescription);
                    }
                    if (title != null) {
                        currentItem.SetValues("rss:title", savedTitle);
                    }
                    // Popping only when a push happened keeps the input stack balanced even when
                    // dispatch throws.
                    if (savedMeta != null)
                        rsbContext.PopInput();
                }
                
            } // Process
            
            /// <summary>
            /// Always returns an empty string.
            /// </summary>
            public string GetProcessName () {
                string sp = "";
                return sp;
            }
            
            /// <summary>
            /// Fills time through GetSystemTime and returns that call's result.
            /// </summary>
            internal static bool FillSystemTime(ref nsoftware.Sys.Internal.Public.SYSTEMTIME time, int key1, int key2) {
				return nsoftware.Sys.Internal.Public.RtlLib.GetSystemTime(ref time);
			}
        } // of class RssItemTemplate
}
