/*
 * Evaluates formatter expressions for a template engine: a formatter name plus a list of argument
 * expressions is applied to an attribute value, a feed item, a whole registry feed, a single
 * string or a static function call. Each formatting method first runs Setup, which evaluates every
 * argument expression against the current BusContext into formatterParts. It then picks either a
 * named formatter from the context or, in Format2 when no name was given, a static default, and
 * passes it those parts. Any failure is caught and re-thrown as a LocatedRsbException tied to the
 * template engine, with the arguments evaluated again so the failing call can be read in full.
 */
using System;
using MelmeTro;

namespace EltaFen
{
    internal sealed class FormatEvaluator
    {
        /// <summary>
        /// Argument expressions, each cast to Formatter and evaluated at runtime; stays null with
        /// the first constructor, in which case Setup does nothing.
        /// </summary>
        private ObjectList formatVariables = null;
        /// <summary>
        /// Results of the last Setup call, one string per argument in list order; remains null when
        /// there are no argument expressions, and is what formatters and static functions receive
        /// as extra parameters.
        /// </summary>
        private string[] formatterParts;
        /// <summary>
        /// Template engine used only as the location attached to thrown exceptions.
        /// </summary>
        private ConfigNode mTempEngine;
        /// <summary>
        /// Name of the formatter looked up on the BusContext; null selects the static defaults in
        /// Format2.
        /// </summary>
        private string mCacheKey;
        /// <summary>
        /// Source text shown, trimmed, in every error message.
        /// </summary>
        private string mFormattedText;
        /// <summary>
        /// Default formatters shared by all instances and used by Format2 when mCacheKey is null:
        /// one each for plain values, feeds and items.
        /// </summary>
        private static MelmeTro.RSBFormatter jpgFormatter = new AttributeFormatter();
        private static MelmeTro.GalveMexFormatter jpgFeedFormatter = new HtmlFeedFormatter();
        private static MelmeTro.RSBItemFormatter jpgItemFormatter = new TableItemFormatter();

        //// <summary>
        //// RSBFormatter
        //// </summary>
        //// <param name="pFormatter"></param>
        public FormatEvaluator(ConfigNode pTemplateEngine, string pFormatter)
        {
            // Leaves mCacheKey and formatVariables null, so Format2 falls back to the static
            // formatters and Setup evaluates nothing; pFormatter is kept only for error text.
            mFormattedText = "";
            this.mTempEngine = pTemplateEngine;
            string FormatterForErrorHandling = pFormatter;
            this.mFormattedText = FormatterForErrorHandling;
        }

        //// <summary>
        //// RSBFormatter
        //// </summary>
        //// <param name="pSource"></param>
        //// <param name="pFormatter"></param>
        //// <param name="templateEngine"></param>
        public FormatEvaluator(string pFormatter, ObjectList Formatvar, string pSource, ConfigNode templateEngine)
        {
            mFormattedText = "";
            // Null or empty formatter names are rejected here, so mCacheKey is non-null for
            // instances built this way.
            if ((pFormatter == null || pFormatter.Length <= 0))
            {
                throw new LocatedRsbException("rsb:format", "Malformed formatter, null formatter.", templateEngine);
            }
            else
            {
                mTempEngine = templateEngine;
                this.mCacheKey = pFormatter;
                this.formatVariables = Formatvar;
                // pSource is kept only for the error messages built in the catch blocks.
                mFormattedText = pSource;
            }
        }

        /// <summary>
        /// Runs before each format so the arguments are evaluated against the current context; an
        /// exception from any argument propagates into the caller's catch block, which reports it.
        /// </summary>
        private void Setup(BusContext cRSB)
        {
            if ((formatVariables == null))
            {
                // No formatter variables
                return;
            }

            formatterParts = new string[formatVariables.Count()];
            int arVarCounter = 0;

            for (; arVarCounter < formatVariables.Count();)
            {
                // Each item must be a Formatter, otherwise the cast throws.
                formatterParts[arVarCounter] = ((Formatter)formatVariables.GetItem(arVarCounter)).EvaluateRuntime(cRSB);
                arVarCounter++;
            }
        }


        //// <summary>
        //// Format
        //// </summary>
        //// <param name="cRSB"></param>
        //// <param name="pValue"></param>
        //// <returns></returns>
        public string Format2(BusContext cRSB, FeedData pValue, bool pEvaluate, string pName, int pType)
        {
            // If pType is not 2, 3 or 4, no branch runs and the empty string is returned.
            object FormattedText = "";

            try
            {

                // Set up the variables
                Setup(cRSB);

                // Type 2 formats an attribute reference parsed from pName.
                if (pType == 2)
                {
                    StreamInfo cAttributeDefinition = ValueConverter.ParseAttributeName(pName);

                    if (cAttributeDefinition == null)
                    {
                        string tempRef_msg = "Attempt to reference the value of an attribute using an invalid name " + pName;
                        throw new LocatedRsbException("rsb:format", tempRef_msg, mTempEngine);
                    }

                    // A closed reference formats a whole item node with an item formatter instead
                    // of a single value.
                    if (cAttributeDefinition.IsClosed)
                    {
                        object theformatter = (mCacheKey == null ? jpgItemFormatter : (object)cRSB.GetItemFormatter(mCacheKey));

                        object CachePointer = null;
                        // With evaluation on, a wildcard tag and a wildcard or missing source, the
                        // whole pValue is the item; otherwise the node named by pName is fetched.
                        if (pEvaluate && (cAttributeDefinition.Source == null || cAttributeDefinition.Source == "*") && cAttributeDefinition.Tag == "*")
                        {
                            CachePointer = pValue;
                        }
                        else
                        {
                            CachePointer = pValue.GetNode(pName, pEvaluate);
                        }

                        FormattedText = ((MelmeTro.RSBItemFormatter)theformatter).FormatItem(((MelmeTro.RSBItem)(new RssBusItem((FeedData)CachePointer))), formatterParts);
                    }
                    else
                    {
                        object theFormatter = (mCacheKey == null ? jpgFormatter : (object)cRSB.GetFormatter(mCacheKey));
                        // Example: source a and tag b give the lookup name a:b; with no source
                        // only the tag is used.
                        string attrName = (cAttributeDefinition.Source == null ? cAttributeDefinition.Tag : cAttributeDefinition.Source + ":" + cAttributeDefinition.Tag);
                        object attrValue = pValue.GetValue(attrName, pEvaluate);
                        // A value that is not an ObjectList leaves values null, which below
                        // becomes a single null argument.
                        ObjectList values = attrValue as ObjectList;
                        string[] newArgs = null;

                        // Without a position, every element is passed as an argument; each must be
                        // a string or the cast throws into the catch.
                        if (!cAttributeDefinition.IsReady)
                        {
                            if (values == null)
                            {
                                newArgs = new string[1];
                                newArgs[0] = null;
                            }
                            else
                            {
                                newArgs = new string[values.Count()];
                                for (int i = 0; i < values.Count(); i++)
                                {
                                    newArgs[i] = (string)values.GetItem(i);
                                }
                            }
                        }
                        else
                        {
                            // Position is 1-based: with three values, position 3 reads item 2,
                            // while position 4 yields a single null argument.
                            if (values == null || values.Count() < cAttributeDefinition.Position)
                            {
                                newArgs = new string[1];
                                newArgs[0] = null;
                            }
                            else
                            {
                                newArgs = new string[1];
                                // Position -1 asks for the element count, e.g. "3" for three
                                // values, and a name suffix on it is an error; when values is null
                                // the check above has already given null, not "0".
                                if (cAttributeDefinition.Position == -1)
                                {
                                    if (cAttributeDefinition.Name != null)
                                    {
                                        throw new LocatedRsbException("rsb:format", "Invalid array suffix " + cAttributeDefinition.Name, mTempEngine);
                                    }
                                    newArgs[0] = "" + values.Count();
                                }
                                else
                                {
                                    newArgs[0] = (string)values.GetItem(cAttributeDefinition.Position - 1);
                                }
                            }
                        }

                        FormattedText = ((MelmeTro.RSBFormatter)theFormatter).Format(newArgs, formatterParts);
                    }
                }
                else if (pType == 3)
                {
                    // Type 3 formats pValue itself as one item.
                    object theformatter = (mCacheKey == null ? jpgItemFormatter : (object)cRSB.GetItemFormatter(mCacheKey));
                    FormattedText = ((MelmeTro.RSBItemFormatter)theformatter).FormatItem(((MelmeTro.RSBItem)(new RssBusItem(pValue))), formatterParts);
                }
                else if (pType == 4)
                {
                    // Type 4 renders a whole feed: the registry entry named by
                    // pValue.GetName(pName) must be a non-empty list of FeedData.
                    object theFormatter = (mCacheKey == null ? jpgFeedFormatter : (object)cRSB.GetFeedFormatter(mCacheKey));

                    ObjectList aHashTable = (ObjectList)cRSB.Registry.Lookup(pValue.GetName(pName));

                    if ((aHashTable == null)
                        || (aHashTable.Count() == 0))
                    {
                        throw new LocatedRsbException("rsb:format", "No feed url found in :" + pName, mTempEngine);
                    }

                    // Only the first item reaches FeedStart with the formatter parts; later items
                    // go to FormatItem without them. Example: three items give FeedStart(0) +
                    // FormatItem(1) + FormatItem(2) + FeedEnd().
                    FormattedText = ((MelmeTro.GalveMexFormatter)theFormatter).FeedStart(((MelmeTro.RSBItem)(new RssBusItem((FeedData)aHashTable.GetItem(0)))), formatterParts);
                    for (int i = 1; i < aHashTable.Count(); i++)
                    {
                        FormattedText = (string)FormattedText + ((MelmeTro.GalveMexFormatter)theFormatter).FormatItem(((MelmeTro.RSBItem)(new RssBusItem((FeedData)aHashTable.GetItem(i)))));

                    }
                    FormattedText = (string)FormattedText + ((MelmeTro.GalveMexFormatter)theFormatter).FeedEnd();
                }
            }
            catch (Exception ex)
            {

                // This catch also wraps the LocatedRsbExceptions thrown above, so their text ends
                // up inside the new message. Label shape: with no formatter name, [ x ] followed
                // by the arguments, e.g. [ x ]("a"); with name k, [ x | k("a", "b") ].
                string tempRef_cFormatter = "[ " + pName;
                bool bracketsDone = false;
                if ((mCacheKey == null))
                {
                    tempRef_cFormatter = tempRef_cFormatter + " ]";
                    bracketsDone = true;
                }
                else
                {
                    tempRef_cFormatter = tempRef_cFormatter + " | " + mCacheKey;
                }
                object objectEval = "";
                if (formatVariables != null)
                {
                    object newArg2 = objectEval + "(";
                    for (int i = 0; i < formatVariables.Count(); i++)
                    {
                        if (i == 0)
                        {
                            newArg2 = (string)newArg2 + "\"";
                        }
                        else
                        {
                            newArg2 = (string)newArg2 + ", \"";
                        }
                        // Arguments are evaluated again; a failing one is shown between FAILED
                        // markers around its own text, so building the message does not throw.
                        try
                        {
                            newArg2 = (string)newArg2 + ((Formatter)formatVariables.GetItem(i)).EvaluateRuntime(cRSB);
                        }
                        catch (Exception e)
                        {
                            newArg2 = ((string)newArg2 + " FAILED -> " + Convert.ToString(((Formatter)formatVariables.GetItem(i))) + " <- FAILED ");
                        }
                        newArg2 = (string)newArg2 + "\"";
                    }
                    newArg2 = (string)newArg2 + ")";
                    objectEval = ((object)(newArg2));
                }
                object tempRef_tempRef_msg = "Formatter " + tempRef_cFormatter + (Convert.ToString(objectEval)) + (bracketsDone ? "" : " ]") + " failed in the evaluation of " + this.mFormattedText.Trim() + ". The error was:\n" + ArchiveException.GetExceptionString((System.Exception)ex);
                throw new LocatedRsbException("rsb:format", (string)tempRef_tempRef_msg, mTempEngine);

            }

            return (string)FormattedText;
        }

        //// <summary>
        //// Format
        //// </summary>
        //// <param name="pCRSB"></param>
        //// <param name="pValue"></param>
        //// <returns></returns>
        public string FormatValue(BusContext pCRSB, string pValue)
        {

            try
            {

                // Set up the variables
                Setup(pCRSB);

                object FormatFunction = pCRSB.GetFormatter(mCacheKey);

                string[] newArgs = new string[1];
                newArgs[0] = pValue;
                string tempRef_strRetVal = ((MelmeTro.RSBFormatter)(FormatFunction)).Format(newArgs, formatterParts);

                return tempRef_strRetVal;
            }
            catch (Exception ex)
            {
                object cFormatter = "";
                object cMessage = "";
                // The fallback label is written into mCacheKey itself, so it remains for later
                // calls on this instance.
                if (mCacheKey == null)
                {
                    mCacheKey = "[] - ValueOf";
                }
                cFormatter = mCacheKey;
                cMessage = "";
                if (formatVariables != null)
                {
                    // Each argument is listed on its own line, or as an Unable to evaluate note
                    // when it fails again.
                    for (int i = 0; i < formatVariables.Count(); i++)
                    {
                        try
                        {
                            cMessage = (string)cMessage + "\n";
                            cMessage = (string)cMessage + ((Formatter)formatVariables.GetItem(i)).EvaluateRuntime(pCRSB);
                        }
                        catch (Exception e)
                        {
                            cMessage = (string)cMessage + "Unable to evaluate: " + Convert.ToString(((Formatter)formatVariables.GetItem(i)));
                        }
                    }
                }
                throw new LocatedRsbException("rsb:format", "Formatter " + Convert.ToString(cFormatter) + " failed in the evaluation of " + this.mFormattedText.Trim() + ". The error was:\n" + ArchiveException.GetExceptionString(ex) + "\nValue: " + pValue + "\nParameters: " + cMessage, mTempEngine);
            }



        }

        //// <summary>
        //// StaticFormat
        //// </summary>
        //// <param name="pCRSB"></param>
        //// <param name="pClass"></param>
        //// <param name="pFunction"></param>
        //// <returns></returns>
        public string CallStaticFunction(BusContext pCRSB, string pClass, string pFunction)
        {

            // Calls a function by class and name with the evaluated arguments and returns its
            // result as text.
            try
            {
                // Set up the variables
                Setup(pCRSB);

                // Static function library
                if ((pClass != null))
                {
                    // A given class name is looked up in the built-in library's namespace.
                    pClass = "MelmeTro.BeldeVio." + pClass;
                }
                else
                {
                    // Without a class, the default function class in the same namespace is used.
                    pClass = "MelmeTro.BeldeVio.RSBFunctions";
                }

                // formatterParts is passed as it stands, so it is null when there are no argument
                // expressions.
                object StaticEval = pCRSB.InvokeFunction(pClass, pFunction, formatterParts);

                if (StaticEval == null)
                {
                    // A null result becomes the empty string rather than an error.
                    return "";
                }

                string tempRef_strRetVal2 = Convert.ToString(StaticEval);

                return (string)tempRef_strRetVal2;
            }
            catch (Exception ex)
            {
                object cFormatter = "";
                object cMessage = "";

                // If Setup failed, pClass is still the raw argument here; after that point it
                // carries the namespace prefix.
                cFormatter = "[ " + pClass + "." + pFunction;
                cMessage = "";
                if (formatVariables != null)
                {
                    object tempRef_cMessage2 = cMessage + "(";
                    for (int i = 0; i < formatVariables.Count(); i++)
                    {
                        if (i == 0)
                        {
                            tempRef_cMessage2 = (string)tempRef_cMessage2 + "\"";
                        }
                        else
                        {
                            tempRef_cMessage2 = (string)tempRef_cMessage2 + ", \"";
                        }
                        try
                        {
                            tempRef_cMessage2 = (string)tempRef_cMessage2 + ((Formatter)formatVariables.GetItem(i)).EvaluateRuntime(pCRSB);
                        }
                        catch (Exception e)
                        {
                            tempRef_cMessage2 = ((string)tempRef_cMessage2 + " FAILED -> " + Convert.ToString(((Formatter)formatVariables.GetItem(i))) + " <- FAILED ");
                        }
                        tempRef_cMessage2 = (string)tempRef_cMessage2 + "\"";
                    }
                    tempRef_cMessage2 = (string)tempRef_cMessage2 + ")";
                    cMessage = ((object)(tempRef_cMessage2));
                }
                // Label shape: [ Class.Func("a", "b") ], the same argument listing as in Format2.
                object tempRef_cFormatter = Convert.ToString(cFormatter) + Convert.ToString(cMessage) + " ]";
                object tempRef_msg = "Static function " + Convert.ToString(tempRef_cFormatter) + " failed in the evaluation of " + this.mFormattedText.Trim() + ". The error was:\n" + ArchiveException.GetExceptionString(ex);
                throw new LocatedRsbException("rsb:format", (string)tempRef_msg, mTempEngine);
            }

        }

    }
}
