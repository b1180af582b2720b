/*
 * Builds the handler for an rsb:notequals element by reading attr, value, item and action
 * attributes into the inherited conditional fields. It sets the operator to "notequals" and leaves
 * the comparison to the base class.
 */
using System;
using MelmeTro;


namespace FormulaEngine {
    internal sealed class NotEqualsTag : ConditionalElement {
        public NotEqualsTag(XmlNode node) {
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
                    if (TextHelper.EqualsIgnoreCase(name, "value")) {
                        ValueExpr = new FormatParser(value, Element);
                    } else {
                        if (TextHelper.EqualsIgnoreCase(name, "item")) {
                            ItemExpr = new FormatParser(value, Element);
                        } else {
                            if (TextHelper.EqualsIgnoreCase(name, "action")) {
                                LoopControl = value;
                            } else {
                                // There is no 'case' attribute here, so case="ignore" is rejected
                                // as unknown, and the comparison always uses the "notequals"
                                // operator.
                                throw new LocatedScriptException("rsb:notequals", "Unknown attribute " + name + ".", Element);
                            }
                        }
                    }
                }
            }
            this.Operator = "notequals";
            // Both attr and value must be present; item and action are optional.
            if (!(this.AttributeExpr != null && ValueExpr != null)) {
                throw new LocatedScriptException("rsb:notequals", "Attribute 'attr' and 'value' must be specified for rsb:notequal.", Element);
            }
        }

    }
}
