/*
 * Builds the handler for an rsb:check element. The constructor reads the attr, item, action and
 * value attributes into the inherited conditional fields and fixes the operator to "hasvalue". If
 * no value expression was given, Execute defers entirely to the base conditional logic. Otherwise
 * Execute evaluates the value expression itself and either runs the child handlers or the else
 * element.
 */
using System;
using MelmeTro;


namespace FormulaEngine {
    internal sealed class CheckTag : ConditionalElement {
        private FormatParser valueExpr;
        public CheckTag(XmlNode node) {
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
                    if (TextHelper.EqualsIgnoreCase(name, "item")) {
                        ItemExpr = new FormatParser(value, Element);
                    } else {
                        if (TextHelper.EqualsIgnoreCase(name, "action")) {
                            LoopControl = value;
                        } else {
                            if (TextHelper.EqualsIgnoreCase(name, "value")) {
                                this.valueExpr = new FormatParser(value, Element);
                            } else {
                                // Any other attribute name fails when the handler is built, so a
                                // misspelt attribute is reported at parse time with the element's
                                // location, not when the script runs.
                                throw new LocatedScriptException("rsb:check", "Unknown attribute " + name + ".", Element);
                            }
                        }
                    }
                }
            }
            // This operator is used by the base Execute path, which is taken when 'value' is
            // absent; the 'value' path below tests the result itself.
            this.Operator = "hasvalue";
            // At least one of attr or value is required, so an element with only item or action is
            // rejected.
            if (!(AttributeExpr != null || this.valueExpr != null)) {
                throw new LocatedScriptException("rsb:check", "Attribute 'attr' or 'value' must be specified for rsb:check.", Element);
            }
            if (!(this.valueExpr == null || (AttributeExpr == null && Item == null))) {
                throw new LocatedScriptException("rsb:check", "If 'value' is specified 'attr' may not be specfied in rsb:check.", Element);
            }
        }
        public override void Execute(FeedContext context) {
            string result;
            ObjectList3 children;
            ArrayListCursor cursor;
            XmlNode child;
            ElementHandlerBase handler;
            if (this.valueExpr == null) {
                base.Execute(context);
            } else {
                // The value expression is evaluated again against the current context on every
                // execution.
                result = this.valueExpr.Evaluate(context);
                // An empty string, or "false" in any letter case, counts as false; anything else,
                // for example "0" or "no", counts as true and runs the children.
                if (!(result.Equals("") || TextHelper.EqualsIgnoreCase(result, "false"))) {
                    children = Element.GetChildren();
                    cursor = children.CreateCursor();
                    while (cursor.IsAtEnd()) {
                        child = (XmlNode)cursor.NextItem();
                        // Each child's handler is taken from its userData, and children whose
                        // userData is null are skipped rather than failing.
                        handler = (ElementHandlerBase)child.userData;
                        if (handler != null) {
                            handler.Execute(context);
                        }
                    }
                } else {
                    // On a false result the assigned else element, if any, runs instead; with
                    // none, nothing executes.
                    if (ElseElement != null) {
                        ElseElement.Execute(context);
                    }
                }
            }
        }
    }
}
