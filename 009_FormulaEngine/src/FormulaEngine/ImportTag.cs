/*
 * Handles rsb:import by capturing the lib, prefix and ns attributes as expressions at parse time
 * and evaluating them only when ImportInto is called with a feed context. The evaluated values are
 * handed to the context's resource resolver, which performs the actual library import.
 */
using System;
using MelmeTro;


namespace FormulaEngine {
    internal sealed class ImportTag : ElementHandlerBase {
        private FormatParser libExpr;
        protected internal XmlNode Owner;
        private FormatParser namespaceExpr;
        private FormatParser prefixExpr;
        public ImportTag(XmlNode node) {
            Owner = node;
            // The handler for the parent node is created here, before this element's own
            // attributes are read; the returned value is not kept.
            KeywordFactory.CreateHandler(node.GetParent());
            ArrayListCursor cursor = Owner.attributes.CreateCursor();
            while (cursor.IsAtEnd()) {
                XmlAttribute2 attribute = (XmlAttribute2)cursor.NextItem();
                string name = attribute.GetLocalName();
                string value = attribute.GetValue();
                if (TextHelper.EqualsIgnoreCase(name, "lib")) {
                    this.libExpr = new FormatParser(value, Owner);
                } else {
                    if (TextHelper.EqualsIgnoreCase(name, "prefix")) {
                        this.prefixExpr = new FormatParser(value, Owner);
                    } else {
                        if (TextHelper.EqualsIgnoreCase(name, "ns")) {
                            this.namespaceExpr = new FormatParser(value, Owner);
                        } else {
                            throw new LocatedScriptException("rsb:import", "Unknown attribute " + name + ".", Owner);
                        }
                    }
                }
            }
            // 'lib' is the only mandatory attribute.
            if (!(this.libExpr != null)) {
                throw new LocatedScriptException("rsb:import", "Attribute 'lib' must be specified for rsb:import.", Owner);
            }
            // A prefix needs a namespace, but a namespace may be given without a prefix.
            if (!(this.prefixExpr == null || this.namespaceExpr != null)) {
                throw new LocatedScriptException("rsb:import", "Attribute 'ns' must be specified with the 'prefix' attribute in rsb:import.", Owner);
            }
        }
        public void ImportInto(FeedContext context) {
            IResourceResolver resolver = context.GetCache();
            // Optional namespace and prefix expressions that were not given are passed as null, so
            // the resolver sees absent rather than empty values.
            resolver.ImportLibrary(this.libExpr.Evaluate(context), this.namespaceExpr != null ? this.namespaceExpr.Evaluate(context) : null, this.prefixExpr != null ? this.prefixExpr.Evaluate(context) : null);
        }
        public string GetLibName() {
            // This returns the literal text of the lib attribute, not its evaluated value, so it
            // needs no context.
            string name = this.libExpr.GetLiteralText();
            return name;
        }
    }
}
