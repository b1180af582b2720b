/*
 * Runs an rsb:catch block: its parent hands it an error through SetError, runs Execute, then reads
 * IsHandled. When the rendered code pattern matches the error code, it marks itself handled, puts
 * the error's message, code and details on a reusable error item pushed as input, runs its
 * children, then pops and clears that item.
 */
using System;

namespace App.Metadata 
{
	internal sealed class RsbCatchHandler : IRsbElement 
	{
		private string itemName = null;
		private FormatTemplate code;

		private string codeValue;
		private RsbItem merge_in;
		private MelmeTro.RSBException error;
		private XmlNode cx;

		private bool sofar = false;
		
		public RsbCatchHandler(XmlNode node)
		{
			cx = node;
			sofar = false;
			ParserHelper.uJ(cx.GetParent());
			// Only a parent in the call, try, render or script namespace may contain a catch
			// block; any other parent is rejected during parsing.
			if(!(cx.GetParent().GetNamespaceUri().Equals("call") || cx.GetParent().GetNamespaceUri().Equals("try") || cx.GetParent().GetNamespaceUri().Equals("render") || cx.GetParent().GetNamespaceUri().Equals("script")))
			{

				throw new ScriptException("rsb:catch","rsb:catch is not allowed as a child of "+cx.GetParent().GetLocalName()+".",cx);
			}
			// Without a code attribute the pattern is *; any attribute other than code is
			// rejected.
			code = new FormatTemplate("*",cx);
			foreach(XmlAttribute i in cx.Attributes)
			{
				string attrName = i.GetLocalName ();
				string attrValue = i.GetValue ();
				if(attrName.Equals ("code"))
				{
					code = new FormatTemplate(attrValue,cx);
				}
				else
				{	
					throw new ScriptException("rsb:catch","Unknown attribute "+attrName+".", cx);
				}
			}
		}
		public bool IsHandled()
		{
			bool handled = sofar;
			
			return handled;
		}
		public void Execute(RequestContext context)
		{
			context.FlushPending();
			

			context.SetDepth(cx.Offset);
			if(error!=null)
			{
				// Static patterns are rendered once and kept in codeValue; dynamic ones are
				// rendered for each error.
				if(code.IsDynamic() || codeValue==null)
				{
					codeValue = code.Render(context);
				}

				if(WebUtils.MatchesIgnoreCase(error.GetCode(),codeValue))
				{
					sofar=true;
					string m=error.GetMessage();
					RsbItem n = context.PeekInput();

					// The error item is created under a unique name on the first match and reused
					// for later ones.
					if(merge_in==null || itemName==null)
					{
						itemName=context.MakeUniqueName(RsbCatchHandler.ErrorItemPrefix);
						merge_in = context.GetOrAddItem(itemName);
					}

					merge_in.SetAttribute("_description",m);
					merge_in.SetAttribute("_message",m);
					merge_in.SetAttribute("_code",error.GetCode());
					merge_in.SetAttribute("_details",error.GetDetails());
					// The input current when the error arrived is attached as a child, so the
					// block can still read it.
					merge_in.AddChild(n);

					context.PushInput(merge_in);
					try
					{
						foreach(XmlNode i in cx.GetChildren())
                		{
							IRsbElement e = (IRsbElement)i.UserData;
							if(e!= null) {e.Execute(context);}
		               	}
					}
					finally
					{
						context.PopInput();
						merge_in.RemoveAttributes(null);
						merge_in.ClearChildren();
					}
				}
			}
		}
		public string Describe()
		{
			string s="";
			return s;
		}
		/// <summary>Save all the incoming error information inside our error instance variables...</summary>
		public void SetError(MelmeTro.RSBException exception)
		{
			// Resets the handled flag so each new error must be matched again.
			sofar = false;
			error = exception;
		}


		private static string ErrorItemPrefix = "_error";
	}
}
