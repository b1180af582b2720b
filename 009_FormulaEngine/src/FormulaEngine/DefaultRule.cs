using System;
using System.Xml;
using System.Xml.Serialization;

namespace FormulaEngine
{
	/// <summary> implements the rsb:default tag. </summary>
    internal sealed class DefaultRule : ElementHandlerBase
    {
        /// <summary>
        /// Stores the node for which the rsb:default was constructed.
        /// </summary>
		private XmlNode node;
		
		/// <summary>
		/// The default block must sit directly under rsb:select; the select keeps it apart from its
		/// cases.
		/// </summary>
		public DefaultRule(XmlNode node)
        {
            this.node = node;
            // The parent's handler is created first, so the select exists when this default
            // attaches to it.
            KeywordFactory.CreateHandler(this.node.GetParent());
            bool isInSelect = (this.node.GetParent().GetName().Equals("rsb:select"));
            if (!isInSelect)
            {
                throw new LocatedScriptException("rsb:default", "rsb:default cannot be a child of " + this.node.GetParent().GetName() + ".", this.node);
            }
        }
		
		/// <summary> Executes the node.
		/// 
		/// </summary>
		/// <param name="context">The document context that stores all the script data.
		/// </param>
		public void Execute(FeedContext context)
		{
			// Runs all children in order with the position set to the default's node.
			context.ExecuteDeferred();
			context.SetPosition(this.node.ordinal);
			ObjectList3 children = this.node.GetChildren();
			ArrayListCursor cursor = children.CreateCursor();
            while (cursor.IsAtEnd())
            {
                XmlNode child = (XmlNode)cursor.NextItem();
                ElementHandlerBase handler = (ElementHandlerBase)child.userData;
                bool isEmpty = handler == null;
                if (!isEmpty)
                {
                    handler.Execute(context);
                }
            }

        }
		
		public string ToScript()
		{
			// A default contributes no text itself; the select wraps its output.
			string script = "";
            return script;
        }
    }
}
