/*
 * Handles an rsb:catch child of call, try, render or script elements: the parent hands it an error
 * through SetError and then runs it. When the evaluated code equals the error's code, ignoring
 * case, it exposes the error's message, code and details in a reusable error item pushed as input,
 * runs its own children, and marks itself as matched so that IsHandled reports true.
 */
namespace FormulaEngine
{
	
	/*
	<summary>
            This class represents a rsb:catch instruction object.
	</summary> 
	*/
	internal sealed class CatchElement : ElementHandlerBase
	{
        static private string ErrorFieldName = "_error";
        private bool matched; //has matched
		private FormatParser codeExpr; //error to match
		private System.String code;
		private AttributeItem errorItem;
		
        /** Cached exception from the last call. */
        private MelmeTro.RSBException error;
		private XmlNode node;
		private System.String errorItemName = null;
		
		public CatchElement(XmlNode templateNode):base()
		{
			node = templateNode;
			matched = false;
			KeywordFactory.CreateHandler(node.GetParent());
			int count;
			// The parent check compares the parent's namespace URI against these four names, and
			// any other parent is rejected.
			if (!(node.GetParent().GetNamespaceUri().Equals("call") || node.GetParent().GetNamespaceUri().Equals("try") || node.GetParent().GetNamespaceUri().Equals("render") || node.GetParent().GetNamespaceUri().Equals("script")))
			{
				throw new LocatedScriptException("rsb:catch", "rsb:catch is not allowed as a child of " + node.GetParent().GetName() + ".", node);
			}

            // no code given matches every error
			count = 0;
			codeExpr = new FormatParser("*", node);
			ArrayListCursor cursor = node.attributes.CreateCursor();
			
			while (cursor.IsAtEnd())
			{
			    XmlAttribute2 attribute = (XmlAttribute2) cursor.NextItem();
			    string name = attribute.GetLocalName();
			    string value = attribute.GetValue();

			    if (name.Equals("code"))
			    {
			        codeExpr = new FormatParser(value, node);
			    }
			    else
			    {
			        throw new LocatedScriptException("rsb:catch", "Unknown attribute " + name + ".", node);
			    }
			    count++;
			}
			
		}
		
        /// <summary>
        /// Reports whether the most recent Execute matched the error given to SetError.
        /// </summary>
        public bool IsHandled()
		{
			bool handled = matched;
			
			return handled;
		}

        public void Execute(FeedContext context)
		{
			context.ExecuteDeferred();
			context.SetPosition(node.ordinal);
			
			if (!(error == null))
			{
				// A code without formatters is evaluated once and cached; a code with formatters
				// is evaluated again on every run.
				if (codeExpr.HasFormatters() || code == null)
				{
					code = codeExpr.Evaluate(context);
				}
				if (RequestHelpers.EqualsIgnoreCase(error.GetCode(), code))
				{
					matched = true;
					System.String message = error.GetMessage();
					AttributeItem input = context.GetInputItem();
					// The error item is created once under a generated unique name and reused for
					// later errors.
					if (errorItem == null || errorItemName == null)
					{
						errorItemName = context.GenerateUniqueName(CatchElement.ErrorFieldName);
						errorItem = context.GetOrAddItem(errorItemName);
					}
					
					errorItem.SetAttr("_description", message);
					errorItem.SetAttr("_message", message);
					errorItem.SetAttr("_code", error.GetCode());
					errorItem.SetAttr("_details", error.GetDetails());
					// The current input item is attached as a child, so its values stay reachable
					// while the error item is the input.
					errorItem.AddChild(input);
					context.PushInput(errorItem);
					
					try
					{
						ObjectList3 children = node.GetChildren();
						ArrayListCursor cursor = children.CreateCursor();
						while (cursor.IsAtEnd())
						{
							XmlNode child = (XmlNode) cursor.NextItem();
							ElementHandlerBase handler = (ElementHandlerBase) child.userData;
							if (!(handler == null))
							{
								handler.Execute(context);
							}
						}
					}
					finally
					{
						//restore the original;
                        context.TryPopInput();
						// The item is emptied after each use, so values from one error never
						// appear for the next.
						errorItem.ClearAttr(null);
						errorItem.ClearChildren();
					}
				}
			}
		}


        public System.String Describe()
		{
			System.String text = "";
			
			return text;
		}
		
		/*
		Sets the error for this catch.
		*/
		public void SetError(MelmeTro.RSBException exception)
		{
			// Resets the match flag so that IsHandled reflects only this error.
			matched = false;
			error = exception;
		}
	}
}
