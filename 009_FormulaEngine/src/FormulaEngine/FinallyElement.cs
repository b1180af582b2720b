/*
 * Runs the children of an rsb:finally element in order, after checking when it is built that its
 * parent's namespace value is call, try, render or script. It contributes an empty description.
 */
using System;
using System.Xml;

using MelmeTro;

namespace FormulaEngine
{
    class FinallyElement : ElementHandlerBase
    {
        XmlNode element;
        public FinallyElement(XmlNode element)
        {
            this.element = element;
            // The parent's handler is created before the check, and any other parent value makes
            // construction fail with a located error.
            KeywordFactory.CreateHandler(this.element.GetParent());
            if (!this.element.GetParent().GetNamespaceUri().Equals("call") && !this.element.GetParent().GetNamespaceUri().Equals("try") && !this.element.GetParent().GetNamespaceUri().Equals("render")
                && !this.element.GetParent().GetNamespaceUri().Equals("script"))
            {
                throw new LocatedScriptException("rsb:finally", "rsb:finally is not allowed as a child of " + this.element.GetParent().GetName() + ".", this.element);
            }
        }
        public void Execute(FeedContext context)
        {
            context.ExecuteDeferred();
            context.SetPosition(this.element.ordinal);
            ObjectList3 children = this.element.GetChildren();
            ArrayListCursor cursor = children.CreateCursor();
            while (cursor.IsAtEnd())
            {
                XmlNode child = (XmlNode)cursor.NextItem();
                ElementHandlerBase handler = (ElementHandlerBase)child.userData;
                if (handler != null)
                {
                    handler.Execute(context);
                }
            }
        }
        /// <summary>
        /// Always empty, so finally blocks add nothing to the description of an enclosing element.
        /// </summary>
        public string GetDescription()
        {
            string description = "";
            return description;
        }
    }
}
