/*
 * Represents a script element in a parsed document tree and runs it for a request. The constructor
 * checks that any parent is itself a script block and reads the method, language, inline code and
 * operation attributes. AddChild, called as nested elements are parsed, pulls error handlers,
 * info, cache, access rules and finally blocks out of the XML tree into fields, and gathers child
 * script blocks and per-language import text. Execute then applies the access rules and the method
 * and operation filters. It either answers an info request or runs the body, directly or as
 * generated script source, inside cache, error-handler and finally handling.
 */
using System;
using MelmeTro;

namespace App.Metadata
{
	internal class ScriptBlock : IRsbElement, IRsbContainer
	{
		#region private/protected members
		private XmlNode rsb;
		private CacheDirective m_Cache = null;
		private ObjectList actions = new ObjectList();
		private DatePartMap imports = new DatePartMap();
		/// <summary>
		/// Stays true only while info came from an InfoTag; Execute sets it false when it builds a
		/// default info, and that stops the incoming query from being cleared.
		/// </summary>
		private bool quiet = true;
        /// <summary>
        /// The default "*" lets a nested block run for any document path; any other value is
        /// compared with the document path in Execute.
        /// </summary>
        public String operation = "*";
		/// <summary>
		/// Holds inline source from a js or python* attribute; when set, it replaces the rendered
		/// child text in generated script.
		/// </summary>
		private String language_old = null;
		public ObjectList children = new ObjectList();
		/// <summary>
		/// Null means the child elements are executed directly; any other value sends generated
		/// source to a language handler.
		/// </summary>
		public String Language = null;
		private ObjectList requires = new ObjectList();
		private String method = null;
		private OperationExporter info = null;
		private ParameterElement after = null;
		private FinallyBlock finallys = null;
		#endregion

		public ScriptBlock() 
		{
		}
		
		public ScriptBlock(XmlNode ele)
		{
			rsb = ele;
			
			// Check for errors.
			if (rsb.GetParent() != null)
			{
				// If we're a child, check the parent to see if we're really legal..
				ParserHelper.uJ(rsb.GetParent());
				if (!(rsb.GetParent().UserData is ScriptBlock))
				{
					throw new ScriptException("rsb:script", "rsb:script can not be used here.", rsb);
				}
			}
		
			// Parse our attribtues.
			int c = 0;
			for (ObjectEnumerator elements = rsb.Attributes.CreateEnumerator(); elements.HasNext(); c++)
			{
				XmlAttribute att = ((XmlAttribute)elements.NextItem());
				String name = att.GetLocalName();
				String val = att.GetValue();
				if (StringHelper.ut(name, "method"))
				{
					// Lower-cased here, while Execute compares it case-sensitively with the
					// request's HTTP method.
					this.method = val.ToLower();
				}
				else if (name.StartsWith("lang"))
				{
					this.Language = val;
				}
				else if (name.Equals("js"))
				{
					language_old = val;
					this.Language = "js";
				}
				else if (name.StartsWith("python"))
				{
					// The attribute name itself becomes the language, so python3="..." sets
					// Language to "python3" and keeps the value as inline source.
					language_old = val;
					this.Language = name;
				}
				else if (StringHelper.ut(name, "operation"))
				{
					this.operation = val;
				}
				else
				{
					throw new ScriptException("rsb:set", "Unknown attribute \"" + name + "\".", rsb);
				}
			}

			// Helper code that promotes the cache for all of our children.
			if (m_Cache != null)
			{
				for (int i = 0; i < children.GetCount(); i++)
				{
					// Find this script.
					ScriptBlock script = (ScriptBlock)children.GetAt(i);

					// If we dont have a cache, grab ours.
					if (script.m_Cache == null)
						script.m_Cache = this.m_Cache;
				}

				// Make sure we didn't try this statement on our own cache.
				if (children.GetCount() > 0)
					this.m_Cache = null;
			}
		}

		public void AddAccessRule(AccessRule after)
		{
			// Rules whose axw is not zero are dropped and take no part in Execute's checks.
			if (after.axw == 0)
			{
				requires.AddItem(after);
			}
		}

		public virtual void Execute(RequestContext req)
		{
			ObjectList vec = rsb.GetChildren();

			// A block with no info whose only child node is another script block acts as a wrapper
			// and hands the whole request to that child.
			if (this.info == null && vec.GetCount() == 1 && (((XmlNode)vec.GetAt(0)).UserData is ScriptBlock))
			{
				ScriptBlock parent = (ScriptBlock) ((XmlNode)vec.GetAt(0)).UserData;
				parent.Execute(req);
				return;
			}

			if (this.info == null)
			{
				// A generated info is named after the document's file name, and its title falls
				// back to that same name below.
				this.info = new OperationExporter(WebUtils.GetFileName(rsb.Document.cpn));
				this.info.UseRsbInfoText = true;
				quiet = false;
			}

			if (this.info.Title == null || this.info.Title.Equals(""))
				this.info.Title = WebUtils.GetFileName(rsb.Document.cpn);


			// The file name is the key: info is handed over only when that key gives null, so the
			// first block run for a file keeps its entry.
			if (req.outputOptions.aje.uk(WebUtils.GetFileName(rsb.Document.cpn)) == null)
			{
				req.outputOptions.aje.ue(WebUtils.GetFileName(rsb.Document.cpn), info);
			}

			req.FlushPending();
			req.SetDepth(rsb.Offset);

			// Do content restrictions.
			bool restrictions = true;
			bool roles = true;
			if (requires.GetCount() > 0)
				restrictions = false;

			String users = "";
			String groups = "";
			for (ObjectEnumerator all_restricts = requires.CreateEnumerator(); all_restricts.HasNext();)
			{
				AccessRule restrict = (AccessRule)all_restricts.NextItem();
				if (restrict.uk(req) == true)
				{
					restrictions = true;
					break;
				}

				if (WebUtils.IsNullOrEmpty(restrict.uG()) == false)
					users = restrict.uG();

				if (WebUtils.IsNullOrEmpty(restrict.ub()) == false)
					groups = restrict.ub();

			}

			// roles turns false if any rule has q false; this denies access below only when the
			// identity's file name matches this document's, compared without case.
			for (ObjectEnumerator all_restricts = requires.CreateEnumerator(); all_restricts.HasNext();)
			{
				AccessRule restrict = (AccessRule)all_restricts.NextItem();
				if (restrict.q == false)
				{
					roles = false;
					break;
				}
			}

			ServerPath id = AppContext.Nu();
			if (!restrictions)
			{
				if (id != null && id.N() != null)
				{
					// Without an identity the caller gets a 401 status and a wrapped exception
					// asking for authentication; with one, a plain denial naming the user.
					if (!(id.o() != null && id.J()))
					{
						id.N().N(401, "Access denied. " + users);
						throw new WrappedRsbException(new ScriptException("rsb:restrict", "Authentication is required for access to this resource. " + users, rsb));
					}
					else
						throw new ScriptException("rsb:restrict", "User [" + (id == null ? "No User" : Convert.ToString(id.o())) + "] is not allowed to access to this resource. " + users, rsb);
				}
				else
					throw new ScriptException("rsb:restrict", "This user is not allowed access to the requested resource." + users, rsb);
			}

			if (!roles)
			{
				String host = "";
				if (id != null && id.u() != null)
				{
					host = WebUtils.GetFileName(id.u().a()).ToLower();
					if (WebUtils.GetFileName(rsb.Document.cpn.ToLower()).Equals(host))
					{
						id.N().N(401, "Access denied");
						id.N().q();
					}
				}
			}

			String cur_method = req.PeekItem().GetAttribute(ExportConstants.NW + "httpmethod");
			// A block bound to one HTTP method returns quietly, with no output or error, when the
			// request uses another; if either side is null the block runs.
			if (this.method != null && cur_method != null && !this.method.Equals(cur_method))
			{
				return;
			}

			// Combine our script methods.
			String methods = "";
			// Child blocks with methods "get" and "post" give "get, post"; children without a
			// method add nothing.
			for (int i = 0; i < children.GetCount(); i++)
			{
				ScriptBlock script = (ScriptBlock)children.GetAt(i);
				if (script.method != null && !script.method.Equals(""))
				{
					if (!methods.Equals(""))
						methods += ", ";
					methods += script.method;
				}
			}
			info.SetMethods(methods);

			// A nested block that is not directly under the connector and names an operation other
			// than "*" runs only when the document path equals that operation.
			if (rsb.GetParent() != null 
				&& !rsb.GetParent().GetLocalName().Equals("rsb:connector")
				&& !operation.Equals("*")
				&& !rsb.Document.cpn.Equals(operation))
					return;

			// In info mode the info object answers the request and the body is not run.
			if (req.outputOptions.c != null && req.outputOptions.c.Equals(ExportConstants.r))
			{
				// We are loading info only...
				if (this.info != null)
				{
					this.info.HandleRequest(req);
				}
				else
				{
					String n = req.outputOptions.N;
					if (n != null && (n.Equals("iqy") || n.Equals("wsdl")))
					{
						OperationExporter newinfo = new OperationExporter("rsbscript");
						newinfo.HandleRequest(req);
					}
					else
						throw new ScriptException("rsb:script", "Info is not available for the called operation.", rsb);

				}
				
				// Cancel the request.
				req.outputOptions.c = null;
			}
			else
			{
                
				try
				{
					// A cache hit returns early, but the finally part below still runs the finally
					// block and removes the namespace prefixes.
					if (m_Cache != null)
					{
						m_Cache.Execute(req);
						if (m_Cache.WasCached() == true)
						{
							return;
						}
					}

					if (this.info != null)
					{
						// Setup our params first...
						RsbItem newparams = null;
						// Paths ending in ExportConstants.Nk or Na build parameters from posted
						// data; every other path, a null one included, uses BuildOperationElement.
						if (rsb.Document.cpn == null || (!rsb.Document.cpn.EndsWith(ExportConstants.Nk) && !rsb.Document.cpn.EndsWith(ExportConstants.Na)))
						{
							newparams = this.info.BuildOperationElement(req.PeekInput(), req);
						}
						else
						{
							newparams = this.info.BuildPostDataResponse(req.PeekInput(), req);
						}

						RsbItem newquery = req.uv(RequestContext.InputKey);
						RsbItem oldparams = req.PeekItem();

						// Prefixes and URIs are read by the same index, so the two lists must be
						// the same length; they are added last to first.
						for (int j = this.info.NamespacePrefixes.GetCount() - 1; j >= 0; j--)
						{
							String key = (String)this.info.NamespacePrefixes.GetAt(j);
							String val = (String)this.info.NamespaceUris.GetAt(j);
							oldparams.AddNamespace(key, val);
						}

						// The incoming query is cleared before the new parameters are attached
						// only when info came from an InfoTag and ajm is set.
						if (quiet && req.GetOutputOptions().ajm)
						{
							newquery.RemoveAttributes(null);
							newquery.ClearChildren();
						}

						newquery.AddChild(newparams);
					}

					if (this.Language == null)
					{
						// Children run in document order; a break outside a loop just ends the
						// body, RSB errors go to HandleError, and other exceptions reach it
						// wrapped with code "system".
						try
						{
							// Execute non-script code.
							for (ObjectEnumerator things = rsb.GetChildren().CreateEnumerator(); things.HasNext();)
							{
								XmlNode nextthing = (XmlNode)things.NextItem();
								IRsbElement thing = (IRsbElement)nextthing.UserData;
								if (thing != null)
									thing.M(req);
							}
						}
						catch (BreakOutsideLoopException)
						{
						}
						catch (RSBException ex)
						{
							this.HandleError(ex, req);
						}
						catch (System.Exception ex)
						{
							RSBException error = new RSBException("system", ExceptionFormatter.uL(ex));
							this.HandleError(error, req);
						}
					}
					else
					{
						// Generate a new rsb:script for this request.
						String lang = this.Language;
						// Languages without a dot get "Execute" appended, so "js" becomes
						// "jsExecute", while a dotted name is used as it is.
						if (this.Language.IndexOf('.') == -1)
							lang = this.Language + "Execute";

						TextBuilder script = new TextBuilder();

						// Imports come first, from the outermost script block down to this one,
						// then either the inline attribute source or the rendered PrintElement
						// children.
						AppendImports(script, this.Language);
						
						if (language_old != null && !language_old.Equals(""))
						{
							script.uk(language_old);
						}
						else
						{
							for (ObjectEnumerator things = rsb.GetChildren().CreateEnumerator(); things.HasNext();)
							{
								XmlNode nextthing = (XmlNode)things.NextItem();
								if (nextthing.UserData is PrintElement)
								{
									PrintElement thing = ((PrintElement) nextthing.UserData);
									//Code generation for inline script should be independent of global script attribute
									thing.IsLiteral = true;
									String scripttext = thing.RenderText(null);
									script.uk(scripttext);
								}
							}
						}

						// Generate our script.
						RsbItem p = new RsbItem();
						// The generated source, the file setting and the info prefix travel as
						// attributes, and the current item is attached as a child before the
						// language handler is called.
						p.ReplaceAttribute("rsb:script", script.Nq());
						p.ReplaceAttribute("_rsbfile", req.outputOptions.q);

						if(info != null)
						    p.ReplaceAttribute("rsb:defaultprefix", info.GetPrefix());

						RsbItem oldparams = req.PeekItem();
						p.AddChild(oldparams);

						req.ProcessRequest(lang, null, null, null, p);
					}

					if (m_Cache != null)
					{
						m_Cache.FinishCache(req, null);
					}
				}
				catch (System.Exception e)
				{
					if (m_Cache != null)
					{
						// On failure the cache is finished with the exception instead of null, and
						// the exception is then rethrown.
						m_Cache.FinishCache(req, e);
					}

					throw e; 
				}
				finally
				{
					// Nested so that the namespace prefixes added for info are removed even when
					// the finally block throws.
					try
					{
						if (finallys != null)
						{
							finallys.M(req);
						}
					}
					finally
					{
						if (info != null)
							req.PeekOutput().RemoveNamespacePrefixes(info.GetSortIndex());
					}
				}
			}

			return;
		}

		/// <summary>
		/// Recurses to the parent first, so an outer block's imports for language u come before
		/// this block's: parent "A" and child "B" give "AB".
		/// </summary>
		private void AppendImports(TextBuilder q, string u)
		{
			if (rsb.GetParent() != null)
			{
				XmlNode v = rsb.GetParent();
				if (v.UserData != null && v.UserData is ScriptBlock)
				{
					ScriptBlock o = (ScriptBlock) v.UserData;
					o.AppendImports(q, u);
				}
			}

			if (imports.uk(u) != null)
			{
				q.uk((string) imports.uk(u));
			}
		}

		/// <summary>
		/// Uses the same single-child wrapper rule as Execute, descending until a block has its own
		/// cache or is not a wrapper.
		/// </summary>
		public virtual CacheDirective GetCache() 
		{
			ObjectList vec = rsb.GetChildren();

			if (this.m_Cache == null && vec.GetCount() == 1 && (((XmlNode)vec.GetAt(0)).UserData is ScriptBlock))
			{
				ScriptBlock parent = (ScriptBlock) ((XmlNode)vec.GetAt(0)).UserData;
				return parent.GetCache();
			}
			else 
			{ 
				return m_Cache;
			}
		}

		public virtual ParameterElement GetSerializer() 
		{ 
			ObjectList vec = rsb.GetChildren();
			if (after == null && vec.GetCount() == 1 && (((XmlNode)vec.GetAt(0)).UserData is ScriptBlock))
			{
				ScriptBlock parent = (ScriptBlock) ((XmlNode)vec.GetAt(0)).UserData;
				return parent.GetSerializer(); 
			}
			else
				return after;
		}

		/// <summary>
		/// Besides delegating through wrappers, each call recomputes the method list of the child
		/// blocks and stores it on info.
		/// </summary>
		public virtual OperationExporter GetInfo()
		{
			ObjectList vec = rsb.GetChildren();
			if (this.info == null && vec.GetCount() == 1 && (((XmlNode)vec.GetAt(0)).UserData is ScriptBlock))
			{
				ScriptBlock parent = (ScriptBlock) ((XmlNode)vec.GetAt(0)).UserData;
				return parent.GetInfo();
			}
			else 
			{ 
				// Combine our script methods.
				String methods = "";
				for (int i = 0; i < children.GetCount(); i++)
				{
					ScriptBlock script = (ScriptBlock)children.GetAt(i);
					if (script.method != null && !script.method.Equals(""))
					{
						if (!methods.Equals(""))
							methods += ", ";
						methods += script.method;
					}
				}

				if (info != null)
					info.SetMethods(methods);

				return info;
			}
		}

		public virtual string GetRequestPath()
		{
			String cpn = rsb.Document.cpn;
			return cpn;
		}

		/// <summary>
		/// Handlers are tried in the order AddChild received them. The first that reports the error
		/// handled stops the loop; if none does, or there are none, the error is rethrown.
		/// </summary>
		private void HandleError(RSBException ex, RequestContext response)
		{
			bool success = false;
			for (int i = 0; i < actions.GetCount(); i++)
			{
				RsbCatchHandler fel = (RsbCatchHandler)actions.GetAt(i);
				fel.SetError(ex);
				// Handle errors! Leave this area early.
				fel.Execute(response);
				if (success = fel.IsHandled())
				{
					break;
				}
			}
			if (! success)
			{
				throw ex;
			}
		}

		public virtual void AddChild(XmlNode newele)
		{
			// Deliegate children execution to their handlers...
			if (newele.UserData is RsbCatchHandler)
			{
				// Handlers, info, cache, access rules and finally blocks are removed from the
				// tree, so the body loop and GetScriptText never see them.
				rsb.RemoveChild(newele);
				actions.AddItem(newele.UserData);
			}
			else if (newele.UserData is InfoTag)
			{
				if (info == null)
				{
					info = ((InfoTag)newele.UserData).GetOutput();
				}
				else
				{
					throw new ScriptException("rsb:script", "rsb:info can not be repeated within a rsb:script section.", rsb);
				}
				rsb.RemoveChild(newele);
			}
			else if (newele.UserData is ScriptBlock)
			{
				ScriptBlock script = (ScriptBlock)newele.UserData;
				children.AddItem(script);
			}
			else if (newele.UserData is ParameterElement)
			{
				// A later serializer replaces an earlier one; unlike the elements above, it stays
				// in the tree.
				after = (ParameterElement)newele.UserData;
			}
			else if (newele.UserData is CacheDirective)
			{
				if (m_Cache == null)
				{
					m_Cache = (CacheDirective) (newele.UserData);
				}
				else
				{
					throw new ScriptException("rsb:script", "rsb:cache can not be repeated within a rsb:script section.", rsb);
				}
				rsb.RemoveChild(newele);
			}
			else if (newele.UserData is AccessRule)
			{
				this.AddAccessRule((AccessRule)newele.UserData);
				rsb.RemoveChild(newele);
			}
			else if (newele.UserData is FinallyBlock)
			{
				if (finallys == null)
				{
					finallys = ((FinallyBlock) (newele.UserData));
				}
				else
				{
					throw new ScriptException("rsb:script", "rsb:finally can not be repeated within a rsb:script section.", rsb);
				}
				rsb.RemoveChild(newele);
			}
			else if (newele.UserData is HeaderBlock)
			{
				HeaderBlock import = (HeaderBlock) newele.UserData;
				String name = import.ur();
				if (name != null)
				{
					String val = import.uG();
					if (val != null)
					{
						// Import text for the same language is joined in arrival order: "a" then
						// "b" gives "ab".
						if (imports.ContainsKey(name))
						{
							imports.ue(name, ((string)(imports.uk(name))) + val);
						}
						else
						{
							imports.ue(name, val);
						}
					}
				}
			}
		}

		/// <summary>
		/// With no language it joins the uv() result of every child element. With a language it
		/// joins the rendered PrintElement children, and a child that throws while rendering adds
		/// nothing.
		/// </summary>
		public String GetScriptText()
		{
			String rstring = "";

			if (this.Language == null)
			{
				ObjectList things = rsb.GetChildren();
				for (ObjectEnumerator v = things.CreateEnumerator(); v.HasNext(); )
				{
					XmlNode nextthing = (XmlNode)v.NextItem();
					IRsbElement thing = (IRsbElement)nextthing.UserData;
					if (thing != null)
					{
						rstring += thing.uv();
					}
				}
			}
			else
			{
				ObjectList things = rsb.GetChildren();
				for (ObjectEnumerator v = things.CreateEnumerator(); v.HasNext(); )
				{
					XmlNode nextthing = (XmlNode)v.NextItem();
					if (nextthing.UserData is PrintElement)
					{
						PrintElement thing = (PrintElement)nextthing.UserData;
						//Generate source code for inline script, the global script attribute
						//is not considered
						thing.IsLiteral = true;
						try
						{
							rstring += thing.RenderText(null);
						}
						catch (System.Exception)
						{
						}
					}
				}
			}

			return rstring;
		}
	}
}
