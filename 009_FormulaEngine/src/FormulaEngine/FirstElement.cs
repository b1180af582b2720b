/*
 * Handles an rsb:first element, which is allowed only under an element whose handler is an
 * RsbCallElement or an Enumeration, and which must have no attributes. Execute runs the child
 * handlers in order, and GetDescription joins their descriptions.
 */
using System.Xml;

using MelmeTro;

namespace FormulaEngine
{
    class FirstElement : ElementHandlerBase
    {
        XmlNode element;
        public FirstElement(XmlNode element)
        {
            this.element = element;
            // The parent's handler is created first, and the check below then reads the parent's
            // userData to decide whether the placement is allowed.
            KeywordFactory.CreateHandler(this.element.GetParent());
            if (!(this.element.GetParent().userData is RsbCallElement) && !(this.element.GetParent().userData is Enumeration))
            {
                throw new LocatedScriptException("rsb:first", "rsb:first can only be within rsb:call or rsb:enum.", this.element);
            }
            // A null attribute list counts as having no attributes, and one or more attributes is
            // an error.
            if (element.attributes != null && element.attributes.CountItems() != 0)
            {
                throw new LocatedScriptException("rsb:first", "rsb:first should not have any attributes.", this.element);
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
        /// Builds the text in the same order as Execute runs the children.
        /// </summary>
        public string GetDescription()
        {
            string description = "";
            ObjectList3 children = this.element.GetChildren();
            ArrayListCursor cursor = children.CreateCursor();
            while (cursor.IsAtEnd())
            {
                XmlNode child = (XmlNode)cursor.NextItem();
                ElementHandlerBase handler = (ElementHandlerBase)child.userData;
                if (handler != null)
                {
                    description += handler.GetDescription();
                }
            }
            return description;
        }
    }
}
