/*
 * Builds the handler for an rsb:equals element by reading attr, action, item, value and case
 * attributes into the inherited conditional fields. The comparison itself is left to the base
 * class through the Operator string, which is either "equals" or its case-insensitive form.
 */
using System;
using MelmeTro;

namespace FormulaEngine {
    internal sealed class EqualsTag : ConditionalElement {
        private string caseMode;
        public EqualsTag(XmlNode node) {
            Element = node;
            ElseElement = null;
            ArrayListCursor cursor = Element.attributes.CreateCursor();
            while (cursor.IsAtEnd()) {
                XmlAttribute2 attribute = (XmlAttribute2)cursor.NextItem();
                string name = attribute.GetLocalName();
                string value = attribute.GetValue();
                if (TextHelper.EqualsIgnoreCase(name, "attr")) {
                    AttributeExpr = new FormatParser(value, Element);
                } else {
                    if (TextHelper.EqualsIgnoreCase(name, "action")) {
                        LoopControl = value;
                    } else {
                        if (TextHelper.EqualsIgnoreCase(name, "item")) {
                            ItemExpr = new FormatParser(value, Element);
                        } else {
                            if (TextHelper.EqualsIgnoreCase(name, "value")) {
                                ValueExpr = new FormatParser(value, Element);
                            } else {
                                if (TextHelper.EqualsIgnoreCase(name, "case")) {
                                    this.caseMode = value;
                                } else {
                                    // Attributes are matched by name in any letter case, and any
                                    // name outside these five aborts construction.
                                    throw new LocatedScriptException("rsb:equals", "Unknown attribute " + name + ".", Element);
                                }
                            }
                        }
                    }
                }
            }
            this.Operator = "equals";
            // Only "ignore" or "insensitive" (in any case) switch to the case-insensitive
            // operator; any other case value, such as "sensitive", leaves "equals".
            if (this.caseMode != null && (this.caseMode.ToLower().Equals("ignore") || this.caseMode.ToLower().Equals("insensitive"))) {
                this.Operator = "equalsignorecase";
            }
            // Both sides of the comparison are mandatory; item and action stay optional.
            if (!(AttributeExpr != null && ValueExpr != null)) {
                throw new LocatedScriptException("rsb:equals", "Attribute 'attr' and 'value' must be specified for rsb:equal.", Element);
            }
        }
    }
}
