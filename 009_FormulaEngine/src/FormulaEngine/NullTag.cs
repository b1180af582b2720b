/*
 * Builds the handler for an rsb:null element from its attr, action and item attributes, with the
 * operator fixed to "null" for the base conditional logic.
 */
using System;
using MelmeTro;

namespace FormulaEngine {
    internal sealed class NullTag : ConditionalElement {
        public NullTag(XmlNode node) {
            Element = node;
            ElseElement = null;
            ArrayListCursor cursor = Element.attributes.CreateCursor();
            while (cursor.IsAtEnd()) {
                XmlAttribute2 attribute = (XmlAttribute2)cursor.NextItem();
                string name = attribute.GetLocalName();
                string value = attribute.GetValue();
                if (TextHelper.EqualsIgnoreCase(name, "attr")) {
                    // Attribute names are compared in any letter case, so ATTR and attr are
                    // treated the same.
                    this.AttributeExpr = new FormatParser(value, Element);
                } else {
                    if (TextHelper.EqualsIgnoreCase(name, "action")) {
                        LoopControl = value;
                    } else {
                        if (TextHelper.EqualsIgnoreCase(name, "item")) {
                            ItemExpr = new FormatParser(value, Element);
                        } else {
                            throw new LocatedScriptException("rsb:notexist", "Unknown attribute " + name + ".", Element);
                        }
                    }
                }
            }
            this.Operator = "null";
            // Either attr or item satisfies this check, even though the message names only attr;
            // an element with only action is rejected.
            if (!(this.AttributeExpr != null || ItemExpr != null)) {
                throw new LocatedScriptException("rsb:null", "Attribute 'attr' must be specified for rsb:null.", Element);
            }
        }

    }
}
