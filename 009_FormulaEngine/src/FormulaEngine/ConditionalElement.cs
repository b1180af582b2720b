/*
 * Runs the child elements of a conditional script element when its test matches, and otherwise
 * runs an attached else element. Execute resolves the item under test from ItemExpr, or from
 * AttributeExpr as "item.attribute" or as a bare attribute on the input item. It then applies
 * Operator: null, notnull and hasvalue check presence, and other operators compare the attribute's
 * value with ValueExpr through Compare. AddElse must be called while the tree is built, so that
 * the else element is detached from the children and runs only when the test fails.
 */
using System;
using System.Data;
using System.Xml;

using MelmeTro;

namespace FormulaEngine
{
    class ConditionalElement : ElementHandlerBase, IConditional
    {
        /// <summary>
        /// Item and AttributeName are fields, not locals, so when no expression assigns them they
        /// keep the values from an earlier call.
        /// </summary>
        protected internal string AttributeName = null;
        protected internal AttributeItem Item = null;
        protected internal FormatParser AttributeExpr;
        protected internal string LoopControl;
        /// <summary>
        /// Operator defaults to "notnull", which matches whenever the item exists.
        /// </summary>
        protected internal string Operator = "notnull";
        /// <summary>
        /// Set only by AddElse, which removes the else node from the children so it does not run
        /// with the matched branch.
        /// </summary>
        protected internal ElementHandlerBase ElseElement;
        protected internal FormatParser ItemExpr;
        protected internal XmlNode Element;
        protected internal FormatParser ValueExpr;
        public ConditionalElement()
        {
        }
        /// <summary>
        /// equals, equalsignorecase and notequals compare strings. lessthan and greaterthan compare
        /// as numbers when both sides parse as doubles, and otherwise fall back to
        /// String.CompareTo. Any other operator, including null, notnull and hasvalue, returns
        /// false.
        /// </summary>
        bool Compare(string value, string expected)
        {
            bool matched = false;
            double left, right;
            bool result;
            if (this.Operator.Equals("equals"))
            {
                result = value.Equals(expected);
            }
            else
            {
                if (this.Operator.Equals("equalsignorecase"))
                {
                    result = TextHelper.EqualsIgnoreCase(value, expected);
                }
                else
                {
                    if (this.Operator.Equals("notequals"))
                    {
                        result = !value.Equals(expected);
                    }
                    else

                    {
                        // Example: "10" lessthan "9" is false numerically, although the string
                        // comparison would make it true. The string fallback is used only when a
                        // parse throws.
                        try
                        {
                            left = double.Parse(value);
                            right = double.Parse(expected);
                            if (this.Operator.Equals("lessthan"))
                            {
                                if (left < right)
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                if (this.Operator.Equals("greaterthan"))
                                {
                                    if (left > right)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            if (this.Operator.Equals("lessthan"))
                            {
                                if (value.CompareTo(expected) < 0)
                                {
                                    matched = true;
                                }
                            }
                            else
                            {
                                if (this.Operator.Equals("greaterthan"))
                                {
                                    if (value.CompareTo(expected) > 0)
                                    {
                                        matched = true;
                                    }
                                }
                            }
                        }
                        result = matched;
                    }
                }
            }
            return result;
        }
        public virtual void Execute(FeedContext context)
        {
            context.ExecuteDeferred();
            context.SetPosition(Element.ordinal);
            bool matched = false;
            int dot;
            string description, value;
            int count;
            string expected;
            ObjectList3 children;
            ArrayListCursor cursor;
            XmlNode child;
            ElementHandlerBase handler;
            if (ItemExpr != null)
            {
                Item = context.FindItem(ItemExpr.Evaluate(context));
            }
            if (this.AttributeExpr != null)
            {
                // Example: an AttributeExpr of "feed.title" looks up item "feed" and tests its
                // attribute "title". The expression is evaluated again for each of the three uses.
                if ((dot = this.AttributeExpr.Evaluate(context).IndexOf(".")) != -1)
                {
                    Item = context.FindItem(this.AttributeExpr.Evaluate(context).Substring(0, dot));
                    this.AttributeName = this.AttributeExpr.Evaluate(context).Substring(dot + 1);
                }
                else
                {
                    this.AttributeName = this.AttributeExpr.Evaluate(context);
                    // A bare attribute name applies to the input item unless ItemExpr has already
                    // chosen an item.
                    if (ItemExpr == null)
                    {
                        Item = context.GetInputItem();
                    }
                }
            }
            // With no item, null matches, hasvalue and notnull do not match, and every other
            // operator is an error because there is nothing to compare.
            if (Item == null)
            {
                if (this.Operator.Equals("null"))
                {
                    matched = true;
                }
                else
                {
                    if (this.Operator.Equals("hasvalue"))
                    {
                        matched = false;
                    }
                    else
                    {
                        if (!this.Operator.Equals("notnull"))
                        {
                            description = "";
                            if (ItemExpr != null)
                            {
                                description = "Item " + ItemExpr.Evaluate(context);
                            }
                            else
                            {
                                if (this.AttributeExpr != null)
                                {
                                    description = "Attribute " + this.AttributeExpr.Evaluate(context);
                                }
                            }
                            throw new LocatedScriptException("rsb:if", description +
                            " does not exist, only null and notnull operators can be evaluated.", Element);
                        }
                    }
                }
            }
            else

            {
                if (this.AttributeName != null)
                {
                    value = null;
                    count = Item.CountValues(this.AttributeName);
                    expected = ValueExpr != null ? ValueExpr.Evaluate(context) : null;
                    // The first value is compared only when the attribute has values and the value
                    // expression gives a non-null result. In that case even null, notnull and
                    // hasvalue go through Compare, which returns false for them.
                    if (count > 0 && expected != null)
                    {
                        value = Item.GetValue(this.AttributeName);
                        matched = this.Compare(value, expected);
                    }
                    else
                    {
                        // null matches when the attribute has zero values, and notnull matches
                        // when it has at least one.
                        if (this.Operator.Equals("null"))
                        {
                            if (count == 0)
                            {
                                matched = true;
                            }
                        }
                        else
                        {
                            if (this.Operator.Equals("notnull"))
                            {
                                if (count > 0)
                                {
                                    matched = true;
                                }
                            }
                            else
                            {
                                if (this.Operator.Equals("hasvalue"))
                                {
                                    value = Item.GetValue(this.AttributeName);
                                    // hasvalue needs a non-null, non-empty first value. An
                                    // empty-string value does not match.
                                    if (value != null && !value.Equals(""))
                                    {
                                        matched = true;
                                    }
                                }
                                else
                                {
                                    // A comparison operator reaches this branch when the attribute
                                    // has no values or there is no value to compare with, and it
                                    // always ends in a located error.
                                    if (count > 1)
                                    {
                                        throw new LocatedScriptException("rsb:if", "The attribute '" + this.AttributeName + "' has more than" +
                                        " one value. It cannot be compared with a single value.", Element);
                                    }
                                    if (value == null)
                                    {
                                        throw new LocatedScriptException("rsb:if", "The attribute '" + this.AttributeName + "' does not" +
                            " exist.", Element);
                                    }
                                    throw new LocatedScriptException("rsb:if", "The value '" + ValueExpr + "' against which the" +
                                        " attribute '" + this.AttributeName + "' was being compared evaluates to null.", Element);
                                }
                            }
                        }
                    }
                }
                else

                {
                    // When only an item is named, notnull matches, null does not match, and other
                    // operators are errors.
                    if (this.Operator.Equals("notnull"))
                    {
                        matched = true;
                    }
                    else
                    {
                        if (!this.Operator.Equals("null"))
                        {
                            throw new LocatedScriptException("rsb:if", "Only null and notnull operators can be evaluated" +
                            " on items, attribute must be specifed for other operators.", Element);
                        }
                    }
                }
            }
            // Each child node with an attached handler is executed in order while the cursor loop
            // runs. Nodes without a handler are skipped.
            if (matched)
            {
                children = Element.GetChildren();
                cursor = children.CreateCursor();
                while (cursor.IsAtEnd())
                {
                    child = (XmlNode)cursor.NextItem();
                    handler = (ElementHandlerBase)child.userData;
                    if (handler != null)
                    {
                        handler.Execute(context);
                    }
                }
                // The loop-control exceptions are thrown only after all children have run, and
                // only on the matched branch.
                if (LoopControl != null)
                {
                    if (TextHelper.EqualsIgnoreCase(LoopControl, "break"))
                    {
                        throw new BreakOutsideLoopException(Element);
                    }
                    if (TextHelper.EqualsIgnoreCase(LoopControl, "continue"))
                    {
                        throw new BreakSignal(Element);
                    }
                }
            }
            else
            {
                if (ElseElement != null)
                {
                    ElseElement.Execute(context);
                }
            }
        }
        /// <summary>
        /// Only children whose handler is an ElseElement are taken. Any other child is left in
        /// place.
        /// </summary>
        public void AddElse(XmlNode child)
        {
            if (child.userData is ElseElement)
            {
                Element.RemoveChild(child);
                ElseElement = (ElseElement)child.userData;
            }
        }
        /// <summary>
        /// Concatenates the children's descriptions and appends "else(...)" only when the else
        /// element's description is non-empty.
        /// </summary>
        public string GetDescription()
        {
            string description = "";
            ObjectList3 children = Element.GetChildren();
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
            if (ElseElement != null && ElseElement.GetDescription().Length > 0)
            {
                description = description + "else(" + ElseElement.GetDescription() + ")";
            }
            return description;
        }
    }
}
