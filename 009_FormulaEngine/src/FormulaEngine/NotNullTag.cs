/*
 * Builds the handler for an rsb:notnull element from its attr, action and item attributes, with
 * the operator fixed to "notnull". The actual test is left to the base conditional logic.
 */
using System;
using MelmeTro;

namespace FormulaEngine {
    internal sealed class NotNullTag : ConditionalElement {
        public NotNullTag(XmlNode node) {
            Element = node;
            ElseElement = null;
            ArrayListCursor cursor = Element.attributes.CreateCursor();
            while (cursor.IsAtEnd()) {
                XmlAttribute2 attribute = (XmlAttribute2)cursor.NextItem();
                string name = attribute.GetLocalName();
                string value = attribute.GetValue();
                if (TextHelper.EqualsIgnoreCase(name, "attr")) {
                    this.AttributeExpr = new FormatParser(value, Element);
                } else {
                    if (TextHelper.EqualsIgnoreCase(name, "action")) {
                        LoopControl = value;
                    } else {
                        if (TextHelper.EqualsIgnoreCase(name, "item")) {
                            ItemExpr = new FormatParser(value, Element);
                        } else {
                            // Any attribute other than attr, action or item fails construction, so
                            // a 'value' attribute is an error here.
                            throw new LocatedScriptException("rsb:notnull", "Unknown attribute " + name + ".", Element);
                        }
                    }
                }
            }
            this.Operator = "notnull";
            // Either attr or item is enough, even though the message names only attr; an element
            // with only action is rejected.
            if (!(this.AttributeExpr != null || ItemExpr != null)) {
                throw new LocatedScriptException("rsb:notnull", "Attribute 'attr' must be specified for rsb:notnull.", Element);
            }
        }
    }
}
