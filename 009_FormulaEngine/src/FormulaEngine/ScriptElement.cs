/*
 * Binds a script node of a parsed XML document to a handler that checks access, serves operation
 * info and runs the node's body. The constructor reads the node's attributes. AddChild sorts child
 * handlers into catch, info, cache, restriction, finally, parameter, include and nested-script
 * slots, removing some of them from the node. Execute forwards to a lone nested script when there
 * is no info; otherwise it registers the info, enforces restrictions, matches method and host,
 * then answers an info request or runs the body with caching, catch handlers and a finally block.
 * ConnectorElement is a root-only container holding metadata and passing its language to inner
 * scripts.
 */
#region Using directives

using System;

using MelmeTro;

#endregion

namespace FormulaEngine
{
	internal class ScriptElement : ElementHandlerBase, IConditional
	{
		public ScriptElement()
		{
		}

		/// <summary>
		/// The parent's handler is created first and must be a ScriptElement, so a script can only
		/// nest inside another script. Any attribute other than method, lang*, js, python* or
		/// operation is rejected with an error.
		/// </summary>
		public ScriptElement(XmlNode element)
		{
			script = element;
			if(script.GetParent() != null)
			{
				KeywordFactory.CreateHandler(script.GetParent());
				if (!(script.GetParent().userData is ScriptElement))
				{
					throw new LocatedScriptException("rsb:script", "rsb:script can not be used here.", script);
				}
			}

			for(ArrayListCursor en=script.attributes.CreateCursor();en.IsAtEnd();)
			{
				XmlAttribute2 attr = (XmlAttribute2)en.NextItem();
				string name = attr.GetLocalName();
				string val = attr.GetValue();
				if(TextHelper.EqualsIgnoreCase(name, "method"))
				{
					// Stored lowercased; Execute later compares it with Equals against the
					// request's httpmethod value.
					m_method = val.ToLower();
					continue;
				}

				if( name.StartsWith("lang") )
				{
					Language = val;
					continue;
				}
				else if (name.Equals("js"))
				{
                    m_code = val;
					Language = "js";
					continue;
				}
                else if (name.StartsWith("python"))
				{
                    m_code = val;
					// The attribute's value becomes the inline code and its name becomes the
					// language. For example, python3="..." gives Language "python3", and Execute
					// then uses the executor name "python3Execute".
					Language = name;
					continue;
				}
				if(TextHelper.EqualsIgnoreCase(name, "operation"))
				{
                    // Execute's host check compares this value with the document path.
                    AllowedHost = val;
					continue;
				}
				
				throw new LocatedScriptException("rsb:set", "Unknown attribute \"" + name + "\".", script);
			}

			if (m_cache != null)
			{
				int icount = 0;				
				for (icount=0;icount<Scripts.CountItems();icount++)
				{
					ScriptElement child = (ScriptElement)Scripts.GetObject(icount);
					if (child.m_cache == null)
					{
						child.m_cache = m_cache;
					}
				}
				if (icount > 0)
				{
					m_cache = null;
				}
			}
		}

		/// <summary>
		/// Only restrictions whose RestrictMode is 0 are kept; any other mode is dropped without
		/// error.
		/// </summary>
		public void AddParameter(RestrictHandler object_sb)
		{
            bool exists = object_sb.RestrictMode == 0;
			if (exists)
			{
				m_restriction.AppendItem(object_sb);
			}
		}
		

		public virtual void Execute(FeedContext req)
		{
			ObjectList3 scripts = script.GetChildren();
			// A script without its own info whose only child is another script hands the whole
			// call to that child; GetOperation uses the same rule.
			if (m_info == null && scripts.CountItems() == 1 && ((XmlNode)scripts.GetObject(0)).userData is ScriptElement)
			{
				ScriptElement single = (ScriptElement)((XmlNode)scripts.GetObject(0)).userData;
				single.Execute(req);
				return;
			}

			// Without an rsb:info child, a default info named after the resolved file is created.
			// m_has_info then turns false, so the output item is not cleared later.
			if (m_info == null)
			{				
                m_info = new OperationInfo(RequestHelpers.GetResolvedFileName(script.document.crb));
				m_info.UseDefaultDescription = true;
				m_has_info = false;
			}

            if (m_info.Title == null || m_info.Title.Equals(""))
			{
				m_info.Title = RequestHelpers.GetResolvedFileName(script.document.crb);
			}

			// Info is registered once per resolved file name; an entry already present is left in
			// place.
			if (req.OutputOptions.ako.Lookup(RequestHelpers.GetResolvedFileName(script.document.crb)) == null)
            {
                req.OutputOptions.ako.Exchange(RequestHelpers.GetResolvedFileName(script.document.crb), m_info);
			}

			req.ExecuteDeferred();
			req.SetPosition(script.ordinal);
			bool authorized = true;
			bool visible = true;

			// With no restrictions, access is allowed; with one or more, at least one must
			// authorize. authMessage keeps the last non-empty message from those that refused, so
			// A refusing with "x" and then B with "" leaves "x".
			if(m_restriction.CountItems() > 0)
			{
				authorized = false;
			}

			string authMessage = "";
			for(ArrayListCursor en=m_restriction.CreateCursor();en.IsAtEnd();)
			{
                RestrictHandler sb = (RestrictHandler)en.NextItem();
				if(sb.Authorize(req))
				{
					authorized = true;
					break;
				}
				if (!RequestHelpers.IsEmpty(sb.GetAuthMessage()))
				{
                    authMessage = sb.GetAuthMessage();
				}
			}

			// A single restriction that is not visible makes the whole script invisible.
			for(ArrayListCursor en=m_restriction.CreateCursor();en.IsAtEnd();)
			{
                RestrictHandler sb = (RestrictHandler)en.NextItem();
				if(!sb.IsVisible)
				{
					visible = false;
					break;
				}
			}

            HttpContextInfo session = AppInfo.fU();
			// When session and session.f() exist and I() is null or H() is false, f() is called
			// with 401 and a wrapped authentication error is thrown. If I() is set and H() is
			// true, the error names I() as the user instead. Without session or f(), a generic
			// access error is thrown.
			if(!authorized)
			{
                if (session != null && session.f() != null)
                {
                    if (session.I() == null || !session.H())
                    {
                        session.f().f(401, "Access denied. " + authMessage);
                        throw new WrappedRsbException(new LocatedScriptException("rsb:restrict", "Authentication is required for access to this resource. " + authMessage, script));
                    }
                    throw new LocatedScriptException("rsb:restrict", "User [" + (session == null ? "No User" : session.I()) + "] is not allowed to access to this resource. " + authMessage, script);
                }
                throw new LocatedScriptException("rsb:restrict", "This user is not allowed access to the requested resource." + authMessage, script);
			}

			// When the script is invisible and M() is present, a match between the lowercased
			// resolved names of M().g() and this document makes f() send 401 and then call U().
			// Execution carries on afterwards.
			if (!visible)
			{
				string remoteUser = "";
                if (session != null && session.M() != null)
                {
                    remoteUser = RequestHelpers.GetResolvedFileName(session.M().g()).ToLower();
					if(RequestHelpers.GetResolvedFileName(script.document.crb.ToLower()).Equals(remoteUser))
					{
                        session.f().f(401, "Access denied");
                        session.f().U();
					}
				}
			}

			// The body runs only if this script declares no method, the request carries no
			// httpmethod value, or the two are equal; otherwise Execute does nothing more.
			string methodval = req.CurrentItem().GetValue(ConfigKeys.DataPrefix+"httpmethod");
			if (m_method == null || methodval == null || m_method.Equals(methodval))
			{
    			string newmethod = "";
				// The methods of nested scripts are joined for the info, so children "get" and
				// "post" give "get, post"; children without a method are skipped.
				for(int i=0;i<Scripts.CountItems();i++)
				{
					ScriptElement child = (ScriptElement)Scripts.GetObject(i);
					if(child.m_method != null && !child.m_method.Equals(""))
					{
						if (!newmethod.Equals(""))
						{
							newmethod = newmethod + ", ";
						}
						newmethod = newmethod + child.m_method;
					}
				}

				m_info.SetMethodsName(newmethod);

                // Proceeds when there is no parent, the parent is rsb:connector, AllowedHost is
                // "*", or the document path equals AllowedHost. Otherwise nothing runs and no
                // error is raised.
                if (!(script.GetParent() != null &&
                    !script.GetParent().GetName().Equals("rsb:connector") &&
                    !AllowedHost.Equals("*") && !script.document.crb.Equals(AllowedHost)))
                {
                    // An info request (option w equal to ConfigKeys.Info) is answered from the
                    // operation info and w is cleared afterwards; the body is not executed.
                    if (req.OutputOptions.w != null && req.OutputOptions.w.Equals(ConfigKeys.Info))
					{
						if (m_info != null)
						{
							m_info.HandleRequest(req);
						}
						else
						{
							string val = req.OutputOptions.f;
							if (val != null && (val.Equals("iqy") || val.Equals("wsdl")))
							{
								OperationInfo info = new OperationInfo("rsbscript");
								info.HandleRequest(req);
							}
							else
							{
								throw new LocatedScriptException("rsb:script", "Info is not available for the called operation.", script);
							}
						}
						req.OutputOptions.w = null;
					}
					else
					{
						try
						{
							try
							{
								// On a cache hit the method returns at once and OnComplete is not
								// called. The outer finally block still runs m_finally and the
								// trim.
								if (m_cache != null)
								{
									m_cache.Load(req);
									if (m_cache.IsCached())
									{
										return;
									}
								}

								if (m_info != null)
								{
									AttributeItem result = null;

                                    // Documents ending in the RSD or Torratia extension get an
                                    // operation result; all other documents get an info result.
                                    if (script.document.crb != null && (script.document.crb.EndsWith(ConfigKeys.RsdExtension) || script.document.crb.EndsWith(ConfigKeys.TorratiaExtension)))
                                    {
                                        result = m_info.BuildOperationResult(req.GetInputItem(), req);
                                    }
                                    else
                                    {
                                        result = m_info.BuildInfoResult(req.GetInputItem(), req);
                                    }

									AttributeItem output = req.GetOrAddItem(FeedContext.InputPrefix);
									AttributeItem current = req.CurrentItem();
									// Prefixes and URIs are paired by index, so the two lists are
									// read in step.
									for (int col = 0; col >= 0 && col < m_info.namespacePrefixes.CountItems(); col++)
									{
										string prefix = (string)m_info.namespacePrefixes.GetObject(col);
										string uri = (string)m_info.namespaceUris.GetObject(col);
										current.AddNamespace(prefix, uri);
									}

									// The input item is cleared before the result is added only
									// when this script had its own rsb:info and the akw option is
									// set. Otherwise the result is added beside existing content.
									if (m_has_info && req.GetOutputOptions().akw)
									{
										output.ClearAttr(null);
										output.ClearChildren();
									}
									output.AddChild(result);
								}

								// Without a language, the child handlers run in document order. A
								// BreakOutsideLoopException quietly ends the remaining children.
								// Any other exception goes to the catch handlers, with non-RSB
								// exceptions first wrapped under the "system" code.
								if (Language == null)
								{
									try
									{
										scripts = script.GetChildren();
										for(ArrayListCursor en=scripts.CreateCursor();en.IsAtEnd();)
										{
											XmlNode next = (XmlNode)en.NextItem();
											ElementHandlerBase handler = (ElementHandlerBase)next.userData;
											if (handler != null)
											{
												handler.Execute(req);
											}
										}
									}
									catch(BreakOutsideLoopException)
									{
									}
									catch(RSBException bre)
									{
										ExecuteErrors(bre, req);
									}
		                            catch(System.Exception ex)
		                            {
		                                RSBException bre = new RSBException("system", CodedException.GetExceptionMessage(ex));
		                                ExecuteErrors(bre, req);
		                            }
								}
		                        else
								{
		                            // A language without a dot gets "Execute" appended, so "js"
		                            // becomes "jsExecute"; a dotted name is used unchanged as the
		                            // executor name.
		                            string lang = Language;
									if (Language.IndexOf('.') == -1)
									{
										lang = Language + "Execute";
									}
									TextBuilder code = new TextBuilder();
									// Include text from ancestor scripts comes first, then this
									// script's own include text, then the body.
									CollectVariables(code, Language);

									scripts = script.GetChildren();
									// Without inline code, the body is the literal text of the
									// PrintRule children, in order; other child types are not part
									// of the code.
									if (m_code == null || m_code.Equals(""))
									{
										for(ArrayListCursor en=scripts.CreateCursor();en.IsAtEnd();)
										{
											XmlNode element = (XmlNode)en.NextItem();
											if (element.userData is PrintRule)
											{
												PrintRule t = (PrintRule)element.userData;
												t.IsLiteral = true;
												string text = t.GetText(null);
												code.Append(text);
											}
										}
		                            }
		                            else	
		                                code.Append(m_code);

									// The executor receives one item carrying the code, the
									// _rsbfile value, the info's default prefix and the current
									// item as a child.
									AttributeItem data = new AttributeItem();
									data.ReplaceAttr("rsb:script", code.Text());
									data.ReplaceAttr("_rsbfile", req.OutputOptions.U);

									if (m_info != null)
									{
										data.ReplaceAttr("rsb:defaultprefix", m_info.GetCurrentPrefix());
									}

									AttributeItem ht = req.CurrentItem();
		                            data.AddChild(ht);
		                            req.Execute(lang, null, null, null, data);
								}

								// Success reports OnComplete with no exception. A failure reports
								// it with the exception, which is then rethrown unchanged.
								if (m_cache != null)
								{
									m_cache.OnComplete(req, null);
								}
							}
							catch (System.Exception ex)
							{
								if (m_cache != null)
								{
									m_cache.OnComplete(req, ex);
								}
								throw;
							}
						}
						finally
						{
							// The finally element runs on every path, including cache hits and
							// errors. The nested finally trims the pending values even if that
							// element throws.
							try
							{
								if (m_finally != null)
								{
									m_finally.Execute(req);
								}
							}
							finally
							{
								if (m_info != null)
								{
									req.CurrentOutput().TrimPendingValues(m_info.GetNamespaceCount());
								}
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// Walks up through enclosing scripts before appending its own text, so outer includes come
		/// first: an outer js include "a" and an inner one "b" yield "ab".
		/// </summary>
		private void CollectVariables(TextBuilder r_code, string key)
		{
			if (this.script.GetParent() != null )
			{
				XmlNode pelement = this.script.GetParent();
				if (pelement.userData != null && pelement.userData is ScriptElement)
				{
					ScriptElement js_element = (ScriptElement)pelement.userData;
					js_element.CollectVariables(r_code, key);
				}
			}

			if (m_vars.Lookup(key) != null)
			{
				r_code.Append((string)m_vars.Lookup(key));
			}
		}

		/// <summary>
		/// Returns this script's cache. When it has none and its only child is a script, it returns
		/// that child's cache instead, following the chain down.
		/// </summary>
		public virtual CacheElement GetCache()
		{
			ObjectList3 scripts = script.GetChildren();
			ScriptElement ess = null;
			CacheElement ret_cache = null;
			if(m_cache != null || scripts.CountItems() != 1 || !(((XmlNode)scripts.GetObject(0)).userData is ScriptElement))
			{
				ret_cache = m_cache;
			}
			else
			{
				ess = (ScriptElement)((XmlNode)scripts.GetObject(0)).userData;
				ret_cache = ess.GetCache();
			}
			return ret_cache;
		}
		
		
		/// <summary>
		/// Same lookup as GetCache, applied to the parameter rule.
		/// </summary>
		public virtual ParameterRule GetOptions()
		{
			ObjectList3 scripts = script.GetChildren();
			ScriptElement ess = null;
			ParameterRule options = null;
			if(m_options != null || scripts.CountItems() != 1 || !(((XmlNode)scripts.GetObject(0)).userData is ScriptElement))
			{
				options = m_options;
			}
			else
			{
				ess = (ScriptElement)((XmlNode)scripts.GetObject(0)).userData;
				options = ess.GetOptions();
			}
			return options;
		}


		
		/// <summary>
		/// When not forwarding to a lone nested script, it also refreshes the info's method list
		/// from the nested scripts before returning m_info, which may be null.
		/// </summary>
		public virtual OperationInfo GetOperation()
		{
			ObjectList3 scripts = script.GetChildren();
			ScriptElement ess = null;
			OperationInfo info = null;
			if(m_info == null && scripts.CountItems() == 1 && ((XmlNode)scripts.GetObject(0)).userData is ScriptElement)
			{
				ess = (ScriptElement)((XmlNode)scripts.GetObject(0)).userData;
				info = ess.GetOperation();
			}
			else
			{
                string ret = "";
                for (int i = 0; i < Scripts.CountItems(); i++)
                {
                    ScriptElement child = (ScriptElement)Scripts.GetObject(i);
                    if (child.m_method != null && !child.m_method.Equals(""))
                    {
                        if (!ret.Equals(""))
                        {
                            ret = ret + ", ";
                        }

                        ret = ret + child.m_method;
                    }
                }

                if (m_info != null)
                {
                    m_info.SetMethodsName(ret);
                }

				info = m_info;
			}
			return info;
		}

		
		public virtual string GetRequestPath()
		{
            string path = script.document.crb;
			return path;
		}

		/// <summary>
		/// Catch handlers run in the order they were added, and each is given the error; the first
		/// that reports handled stops the loop. If none does, or there are none, the original
		/// exception is rethrown.
		/// </summary>
		private void ExecuteErrors(RSBException exp, FeedContext req)
		{
			bool handled = false;
			for (int i = 0; i < m_catches.CountItems(); i++)
			{
				CatchElement handler = (CatchElement)m_catches.GetObject(i);
				handler.SetError(exp);
				handler.Execute(req);
				handled = handler.IsHandled();

				if (handled)
                {
					break;
				}
			}
			if (!handled)
			{
				throw exp;
			}
		}
        
        /// <summary>
        /// Dispatches on the child handler's type. Catch, info, cache, restriction and finally
        /// handlers are removed from the node so they do not run as ordinary children, while nested
        /// scripts, parameter rules and includes stay. Info, cache and finally may appear once
        /// each, and a later parameter rule replaces an earlier one. Children of any other type are
        /// left alone.
        /// </summary>
        public virtual void AddChild(XmlNode o)
        {
            ScriptElement element = null;
          
            bool element_true = o.userData is CatchElement;
            if(element_true==true )
            {
                script.RemoveChild(o);
                m_catches.AppendItem(o.userData);
            }
            else
            {
                element_true = o.userData is InfoDirective;
                if( element_true == true )
                {
                    element_true = m_info == null;
                    if( element_true == true )
                    {	
                        m_info = ((InfoDirective)o.userData).GetOutput();
                    }
                    else
                    {
                        throw new LocatedScriptException("rsb:script", "rsb:info can not be repeated within a rsb:script section.", script);
                    }
                    script.RemoveChild(o);
                }
                else
                {
                    element_true = o.userData is ScriptElement;
                    if (element_true == true)
                    {
                        element = (ScriptElement)o.userData;
                        Scripts.AppendItem(element);
                    }
                    else
                    {
                        element_true = o.userData is ParameterRule;
                        if (element_true == true)
                        {
                            m_options = (ParameterRule)o.userData;
                        }
                        else
                        {
                            element_true = o.userData is CacheElement;
                            if( element_true == true )
                            {
                                element_true = m_cache == null;
                                if( element_true == true )
                                {
                                    m_cache = (CacheElement)o.userData;
                                }
                                else
                                {
                                    throw new LocatedScriptException("rsb:script", "rsb:cache can not be repeated within a rsb:script section.", script);
                                }
                                script.RemoveChild(o);
                            }
                            else
                            {
                                element_true = o.userData is RestrictHandler;
                                if(element_true == true)
                                {
                                    AddParameter((RestrictHandler)o.userData);
                                    script.RemoveChild(o);
                                }
                                else
                                {
                                    element_true = o.userData is FinallyElement;
                                    if( element_true == true )
                                    {
                                        element_true = (m_finally == null);
                                        if( element_true == true )
                                        {
                                            m_finally = (FinallyElement)o.userData;
                                        }
                                        else
                                        {
                                            throw new LocatedScriptException("rsb:script", "rsb:finally can not be repeated within a rsb:script section.", script);
                                        }
                                        script.RemoveChild(o);
                                    }
                                    else
                                    {
                                        element_true = o.userData is IncludeTag;
                                        if (element_true == true)
                                        {
                                            IncludeTag val = (IncludeTag)o.userData;
                                            string var = val.GetLanguage();
                                            element_true = var != null;
                                            if (element_true == true)
                                            {
                                                // Include text is appended per language key, so two
                                                // js includes "a" then "b" store "ab". An include
                                                // with no language or no content is ignored.
                                                string v = val.ReadContent();
                                                element_true = (v != null);
                                                if (element_true == true)
                                                {
                                                    element_true = m_vars.ContainsKey(var);
                                                    if (element_true)
                                                    {
                                                        m_vars.Exchange(var, (string)m_vars.Lookup(var) + v);
                                                    }
                                                    else
                                                    {
                                                        m_vars.Exchange(var, v);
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
		/// Without a language, the children's own script text is concatenated. With a language,
		/// only literal PrintRule text is collected, and a child whose text cannot be read adds
		/// nothing.
		/// </summary>
		public string GetScriptText()
		{
			string text = "";

			if (Language == null)
			{
				ObjectList3 script_list = script.GetChildren();
				for(ArrayListCursor en=script_list.CreateCursor();en.IsAtEnd();)
				{
					XmlNode el = (XmlNode)en.NextItem();
					ElementHandlerBase handler = (ElementHandlerBase)el.userData;
					if (handler != null)
					{
						text += handler.GetScriptText();
					}
				}
			}
			else
			{
				ObjectList3 script_list = script.GetChildren();
				for(ArrayListCursor en=script_list.CreateCursor();en.IsAtEnd();)
				{
					XmlNode el = (XmlNode)en.NextItem();
					if (el.userData is PrintRule)
					{
						PrintRule t = (PrintRule)el.userData;
						t.IsLiteral = true;
						try
						{
							text += t.GetText(null);
						}
						catch (System.Exception)
						{
						}
					}
				}
			}
			return text;
		}

		private XmlNode script;

		/// <summary>
		/// Single cache handler, set at most once by AddChild.
		/// </summary>
		private CacheElement m_cache = null;

		/// <summary>
		/// Catch handlers in the order they were added.
		/// </summary>
		private ObjectList3 m_catches = new ObjectList3();

        /// <summary>
        /// Maps a language key to its accumulated include text.
        /// </summary>
        private ObjectTable m_vars = new ObjectTable();

        /// <summary>
        /// Stays true unless Execute had to create a default info.
        /// </summary>
        private bool m_has_info = true;

		/// <summary>
		/// With a parent other than rsb:connector, the script runs only when this is "*" or equals
		/// the document path.
		/// </summary>
		public string AllowedHost = "*";

        private string m_code = null;

        /// <summary>
        /// Nested script handlers in the order they were added; used for the method list and also
        /// filled by ConnectorElement.
        /// </summary>
        public ObjectList3 Scripts = new ObjectList3();

		public string Language = null;

		/// <summary>
		/// Holds only restrictions with RestrictMode 0.
		/// </summary>
		private ObjectList3 m_restriction = new ObjectList3();

		private string m_method = null;

        private OperationInfo m_info = null;

        private ParameterRule m_options = null;

        private FinallyElement m_finally = null;
	}


	internal sealed class ConnectorElement : ScriptElement, ElementHandlerBase, IConditional
	{
		private XmlNode m_element;

		public ObjectTable Metadata = new ObjectTable();

		public ConnectorElement(XmlNode element)
		{
			m_element = element;

			if(m_element.GetParent() != null)
			{
				throw new LocatedScriptException("rsb:connector", "rsb:connector should be the root CXMLElement.", m_element);
			}

			for(ArrayListCursor en=m_element.attributes.CreateCursor();en.IsAtEnd();)
			{
				XmlAttribute2 attr = (XmlAttribute2)en.NextItem();
				string name = attr.GetLocalName();
				string val = attr.GetValue();

				if(TextHelper.EqualsIgnoreCase(name, "version"))
				{
                    Metadata.Exchange("version", val);
					continue;
				}

                else if (name.StartsWith("lang"))
				{
					Language = val;
					continue;
				}
				
				if(name.Equals("company"))
				{
					Metadata.Exchange("company", val);
					continue;
				}
				
				if(name.StartsWith("copy"))
				{
					Metadata.Exchange("copyright", val);
					continue;
				}
				
				if(name.StartsWith("trade"))
				{
					Metadata.Exchange("trademark", val);
					continue;
				}

				if(name.Equals("title"))
				{
					Metadata.Exchange("title", val);
					continue;
				}

				if(name.StartsWith("key"))
				{
					Metadata.Exchange("keywords", val);
					continue;
				}
				
				if(name.StartsWith("desc"))
				{
					Metadata.Exchange("description", val);
					continue;
				}

				if(name.Equals("url"))
				{
					Metadata.Exchange("url", val);
					continue;
				}

				throw new LocatedScriptException("rsb:connector", "Unknown attribute \"" + name + "\".", m_element);
			}
		}

        /// <summary>
        /// Always throws; only the scripts inside a connector run.
        /// </summary>
        public override void Execute(FeedContext req) { throw new RSBException("rsb:script_connector", "MelmeTro connectors cannot be executed by themselves, execute the operation inside."); }
		
		/// <summary>
		/// Only nested scripts are registered, and a connector language overrides each script's
		/// own. All other children are ignored because the base AddChild is not called.
		/// </summary>
		public override void AddChild(XmlNode o)
		{
			if(o.userData is ScriptElement)
			{
				ScriptElement element = (ScriptElement)o.userData;
				Scripts.AppendItem(element);
                bool lang_nonempty = Language != null;
                if (lang_nonempty == true)
				{
					element.Language = Language;
				}
			}
		}
	}
}
