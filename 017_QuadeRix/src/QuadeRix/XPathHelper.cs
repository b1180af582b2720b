/*
 * Resolves simple slash-separated paths against an INameProvider by building path strings such as
 * "a/b[2]/" and passing each to RemoveItem and then AddItem. ParseSteps splits the text into
 * XPathStep records, and MoveTo walks them one by one. FindMatchingElement turns a step with
 * non-numeric bracket conditions into an indexed sibling name by trying b[1], b[2] and so on.
 * SelectString and Matches are the entry points, and SelectString then reads the reached node or
 * its trailing attribute. Each call changes the handler's current path as a side effect.
 */
using System;
using System.Text;
using MelmeTro;

//Internal functions for XPath
namespace QuadeRix
{
    //
    // Helper class for xpath query
    //
    internal sealed class XPathHelper
    {
        //
        // Get first element via xpath
        //
        public static string SelectString(INameProvider handler, string xpath)
        {
            if(handler == null)
                throw new RSBException("XPathHelper", "XPath handler must be set");

            if(FileUtils.IsNullOrEmpty(xpath))
                return null;

            // ParseSteps returns null only for empty input, which is already excluded, so this
            // check just guards the casts below.
            object steps = ParseSteps(xpath);
            if(steps is TypedList<XPathStep> == false)
                return null;

            if(MoveTo(handler, (TypedList<XPathStep>)steps))
            {
                // MoveTo returns false for an empty list, so at least one step exists here. For
                // "a/b/@id" the value comes from LookupNamespace("id"), and for "a/b" it comes
                // from GetDefaultNote on the reached node.
                XPathStep last = (XPathStep)((TypedList<XPathStep>)steps).PeekAt(((TypedList<XPathStep>)steps).CountItems() - 1);
                if(last.Kind == XPathStep.AttributeKind)
                    return handler.LookupNamespace(last.Name);

                return handler.GetDefaultNote();
            }

            return null;
        }

        //
        // Set xpath on current node
        //
        public static bool Matches(INameProvider handler, string xpath)
        {
            if(handler == null)
                throw new RSBException("XPathHelper", "XPath handler must be set");

            if(FileUtils.IsNullOrEmpty(xpath))
                return false;

            return MoveTo(handler, ParseSteps(xpath));
        }

        //
        // Set current node based on search result to following search
        //
        private static bool MoveTo(INameProvider handler, TypedList<XPathStep> steps)
        {
            if(handler == null)
                throw new RSBException("XPathHelper", "XPath handler must be set");

            if(steps == null || steps.CountItems() == 0)
                return false;

            // names holds the segments reached so far so that ".." can rebuild path without its
            // last one. path is the prefix given to the handler and ends with "/" once it is
            // non-empty.
            TypedList<string> names = new TypedList<string>();
            StringBuilder path = new StringBuilder();
            for(int index = 0; index < steps.CountItems(); ++index)
            {
                object step = steps.PeekAt(index);
                // An attribute step moves nothing. It is accepted only as the last step, where the
                // walk ends with true at its owning element; anywhere else it throws.
                if(((XPathStep)step).Kind == XPathStep.AttributeKind)
                {
                    if(index == steps.CountItems() - 1)
                        return true;
                    throw new RSBException("XPathHelper", "@Attribute should at end of xpath");
                }

                string name = ((XPathStep)step).Name;
                // "." keeps path unchanged, but the handler is still checked and set again with it
                // below; as a first step that path is the empty string.
                if(name.Equals(".")) //current node
                {
                }
                else if(name.Equals("..")) //parent node
                {
                    // For "a/b/.." names is [a, b], so the path becomes "a/". The last name is
                    // dropped from names too, so a second ".." steps up once more.
                    path = new StringBuilder();
                    TypedList<string> kept = new TypedList<string>();
                    for(int j = 0; j < names.CountItems() - 1; ++j)
                    {
                        path.Append(names.PeekAt(j)).Append("/");
                        kept.Add((string)names.PeekAt(j));
                    }
                    names = kept;
                }
                else
                {
                    if(((XPathStep)step).Predicates != null && ((XPathStep)step).Predicates.CountItems() > 0)
                    {
                        // For "b[@id='x']" this may yield "b[2]", so the walk continues from that
                        // one sibling.
                        name = FindMatchingElement(handler, path.ToString(), ((XPathStep)step));
                        if(FileUtils.IsNullOrEmpty(name))
                            return false;
                    }

                    names.Add(name);
                    path.Append(name).Append("/");
                }

                // The first path the handler rejects ends the walk with false, before AddItem is
                // called for it.
                if(!handler.RemoveItem(path.ToString()))
                    return false;

                handler.AddItem(path.ToString());
            }

            return true;
        }

        //
        // find if element satisfies the condition
        //
        private static string FindMatchingElement(INameProvider handler, string parentPath, XPathStep step)
        {
            if(handler == null)
                throw new RSBException("XPathHelper", "XPath handler must be set");

            if(step == null || step.Kind != XPathStep.ElementKind)
                throw new RSBException("XPathHelper", "Node must be element type");

            if(step.Predicates == null || step.Predicates.CountItems() == 0) //only easy seach
                return step.Name;

            if(!handler.RemoveItem(parentPath + step.Name))
                return null;

            for(int predicateIndex = 0; predicateIndex < step.Predicates.CountItems(); ++predicateIndex)
            {
                object predicate = step.Predicates.PeekAt(predicateIndex);
                // Splits at the first "=" outside a leading quoted literal. For "@id='x'" left is
                // "@id" and right is "'x'", and in "'a=b'=." the inner "=" is skipped. Only a
                // quote in the first character is tracked.
                bool inString = predicate.ToString().StartsWith("\"") || predicate.ToString().StartsWith("\'"); //it's string
                char quote = predicate.ToString()[0];
                int pos = inString ? 1 : 0;
                for(; pos < predicate.ToString().Length; ++pos)
                {
                    char ch = predicate.ToString()[pos];
                    if(inString && ch == quote) //end of string
                    {
                        inString = false;
                    }
                    else if(inString == false && ch == '=') //end of var
                        break;
                }

                var left = predicate.ToString().Substring(0, pos); //var name
                object right = null;
                // Without "=", right stays null and the condition becomes a test that left is
                // non-empty.
                if(pos < predicate.ToString().Length)
                    right = predicate.ToString().Substring(pos + 1); //var value

                // Identical sides, as in [1=1], accept the unindexed name without visiting any
                // candidate.
                if(left.Equals(right)) //such as [1=1]
                    return step.Name;

                try
                {
                    // Candidates are tried in order until the handler rejects one, and the first
                    // that satisfies the condition is returned.
                    for(int position = 1; true; ++position)
                    {
                        var candidate = step.Name + "[" + position + "]";
                        if(!handler.RemoveItem(parentPath + candidate))
                            break;

                        handler.AddItem(parentPath + candidate);
                        string leftValue = null;
                        // Each side is a quoted literal with its quotes stripped, an attribute via
                        // LookupNamespace, "." via GetDefaultNote, or else a relative path read by
                        // a recursive SelectString that moves the handler.
                        if(left.StartsWith("\'") || left.StartsWith("\""))
                            leftValue = left.Substring(1, left.Length - 2);
                        else if(left.StartsWith("@"))
                            leftValue = handler.LookupNamespace(left.Substring(1));
                        else if(left.Equals("."))
                            leftValue = handler.GetDefaultNote();
                        else
                            leftValue = SelectString(handler, parentPath + candidate + "/" + left);

                        if(right == null)
                        {
                            if(!FileUtils.IsNullOrEmpty(leftValue))
                                return candidate;
                        }
                        else
                        {
                            // Reading the left side may have moved the handler, so the candidate
                            // is set again before the right side is read.
                            handler.AddItem(parentPath + candidate);
                            string rightValue = null;
                            if(right.ToString().StartsWith("\'") || right.ToString().StartsWith("\""))
                                rightValue = right.ToString().Substring(1, right.ToString().Length - 2);
                            else if(right.ToString().StartsWith("@"))
                                rightValue = handler.LookupNamespace(right.ToString().Substring(1));
                            else if(right.ToString().Equals("."))
                                rightValue = handler.GetDefaultNote();
                            else
                                rightValue = SelectString(handler, parentPath + candidate + "/" + right);

                            // Comparison is exact string equality, so "5" and "5.0" differ, and an
                            // empty left value never matches.
                            if(!FileUtils.IsNullOrEmpty(leftValue) && leftValue.Equals(rightValue))
                                return candidate;
                        }
                    }
                }
                finally
                {
                    // Resets the handler to the parent path whether a candidate was found or not,
                    // so the next predicate or the caller starts there.
                    handler.AddItem(parentPath);
                }
            }

            // The first predicate that finds a candidate decides the result; later predicates are
            // not checked.
            return null;
        }

        //
        // find all xpath section
        //
        private static TypedList<XPathStep> ParseSteps(string xpath)
        {
            if(FileUtils.IsNullOrEmpty(xpath))
                return null;

            TypedList<XPathStep> steps = new TypedList<XPathStep>();
            StringBuilder name = new StringBuilder();
            XPathStep step = new XPathStep();
            for(int pos = 0; pos < xpath.Length; ++pos)
            {
                char ch = xpath[pos];
                switch(ch)
                {
                    case '/':
                        // The step is stored on each "/" even with an empty name, so a leading "/"
                        // gives a first step named "".
                        step.Name = name.ToString();
                        steps.Add(step);
                        step = new XPathStep();
                        name.Length = 0;
                        break;
                    case '[': //get conditions
                        {
                            StringBuilder condition = new StringBuilder();
                            bool inString = false; //in string mark
                            char quote = '\"'; //current strings
                            // Reads up to the closing "]", keeping any "]" inside quotes. pos
                            // stays on the "]" so the outer loop steps past it, and without a "]"
                            // the rest of the path becomes the condition.
                            while(++pos < xpath.Length)
                            {
                                char current = xpath[pos];
                                if(inString)
                                {
                                    if(current == quote)
                                        inString = false;
                                }
                                else
                                {
                                    if(current == ']')
                                        break;
                                    else if(current == '\'' || current == '\"')
                                    {
                                        inString = true;
                                        quote = current;
                                    }
                                }
                                condition.Append(current);
                            }
                            // A numeric condition such as [2] stays in the name as "b[2]" for the
                            // handler; anything else becomes a predicate.
                            if(FileUtils.TryParseDouble(condition.ToString()))
                            {
                                name.Append('[').Append(condition).Append(']');
                            }
                            else
                            {
                                if(step.Predicates == null)
                                    step.Predicates = new TypedList<string>();
                                step.Predicates.Add(condition.ToString());
                            }
                        }
                        break;
                    // The "@" is not added to the name, so "@id" gives an attribute step named
                    // "id".
                    case '@':
                        step.Kind = XPathStep.AttributeKind;
                        break;
                    default:
                        name.Append(ch);
                        break;
                }
            }
            if(name.Length > 0)
            {
                step.Name = name.ToString();
                steps.Add(step);
            }

            return steps;
        }
    }
}
