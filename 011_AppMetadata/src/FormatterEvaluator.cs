/*
 * Applies a named formatter, or a default when no name is set, to values taken from an item, a
 * feed or a plain string. The FormatTemplate arguments are first rendered against the request
 * context. FormatNode chooses by mode: 2 for an attribute or item reference, 3 for the whole item,
 * 4 for a feed held in the context's feedStore; any other mode returns the empty string. Every
 * failure is rethrown as a ScriptException tied to f_Node. Its message names the reference, the
 * formatter, the arguments and f_ValueOfName.
 */
using System;

using MelmeTro;

namespace App.Metadata {
  sealed class FormatterEvaluator {
    /// <summary>
    /// f_Arguments holds FormatTemplate objects; f_Args holds their rendered strings. f_Args is
    /// rebuilt on each call and stays null when there are no arguments, so formatters then receive
    /// null.
    /// </summary>
    ObjectList f_Arguments = null;
    string[] f_Args = null;
    string f_FormatterName = null;
    string f_ValueOfName = "";
    XmlNode f_Node = null;

    /// <summary>
    /// Leaves the formatter name and arguments null, so FormatNode falls back to the static default
    /// formatters.
    /// </summary>
    public FormatterEvaluator(XmlNode p_Node, string p_ValueOfName) {
      f_Node = p_Node;
      f_ValueOfName = p_ValueOfName;
    }

    public FormatterEvaluator(string p_FormatterName, ObjectList p_Arguments, string p_ValueOfName, XmlNode p_Node){
      // The second constructor rejects a null or empty formatter name.
      bool valid = (p_FormatterName != null && p_FormatterName.Length > 0);
      if (!valid) {
        throw new ScriptException("rsb:format", "Malformed formatter, null formatter.", p_Node);
      }
      
      f_Node = p_Node;
      f_FormatterName = p_FormatterName;
      f_Arguments = p_Arguments;

      f_ValueOfName = p_ValueOfName;
    }

    private void prepareArguments( RequestContext inv ) {
      if (f_Arguments == null) {
        return;
      }
      // The array is reallocated on every call, because the templates may render differently for
      // each request context.
      f_Args = new string[f_Arguments.GetCount()];
      for( int i = 0 ; i < f_Arguments.GetCount() ; i++ ) {
          // this.arguments.Get(i) can't be null
          // here.
          f_Args[i] = ((FormatTemplate)f_Arguments.GetAt(i)).Render( inv );
      }
    }

    /// <summary>
    /// Default formatters are static, so every instance shares them.
    /// </summary>
    private static MelmeTro.RSBFormatter C_NULL_FORMATTER = new AttributeValueFormatter();
    private static MelmeTro.GalveMexFormatter C_NULL_FEEDFORMATTER = new HtmlFeedFormatter();
    private static MelmeTro.RSBItemFormatter C_NULL_ITEMFORMATTER = new HtmlItemFormatter();
    /// <summary>
    /// K is the request context, e the source item, x is passed to GetValues and CopyMatching as
    /// hideAttributes, m is the reference text and u the mode.
    /// </summary>
    public string FormatNode(RequestContext K, RsbItem e, bool x, string m, int u)  {
      const int FORMAT_ATTRIBUTE = 2;
      const int FORMAT_VALUE = 3;
      const int FORMAT_FEED = 4;

      string retVal = "";

      try {
        this.prepareArguments(K);

        if (u == FORMAT_ATTRIBUTE) {
          ParseState t_LookupAnswer = WebUtils.ParseQualifiedName(m);
          if (t_LookupAnswer == null) {
            throw new ScriptException("rsb:format", "Attempt to reference the value of an attribute using an invalid name " + m, f_Node);
          } else {
            // When IsValid is false, values of a single attribute go through an RSBFormatter;
            // otherwise the item path below hands an item to an RSBItemFormatter.
            if (!t_LookupAnswer.IsValid) {
              // Use regular retrieval
              MelmeTro.RSBFormatter t_Formatter;
              if (f_FormatterName == null) {
                t_Formatter = C_NULL_FORMATTER;
              } else {
                t_Formatter = K.GetFormatter(f_FormatterName);
              }
              // rsb:attribute case.
              string t_AttributeName = (t_LookupAnswer.Guid == null) ? t_LookupAnswer.Link : t_LookupAnswer.Guid + ":" + t_LookupAnswer.Link;
              // The lookup name is "Guid:Link" when a Guid is present. For example, Guid "a" and
              // Link "b" give "a:b".
              ObjectList t_RawValue = e.GetValues( t_AttributeName, x ); 
              string[] t_Value = null;
              // Without IsEnabled, every raw value is passed on. A missing value list becomes a
              // one-element array holding null.
              if (!t_LookupAnswer.IsEnabled) {    // if not list, use the first element
                if (t_RawValue == null) {
                  t_Value = new string[1];
                  t_Value[0] = null;
                }
                else {
                  t_Value = new string[t_RawValue.GetCount()];
                  for(int i = 0; i < t_RawValue.GetCount() ; i++) {
                    t_Value[i] = (string)t_RawValue.GetAt(i);
                  }
                }
              } else {
                // ItemIndex is 1-based. With values ["x","y"], index 2 gives "y", index 3 gives
                // null, and index -1 gives the count "2" unless ErrorCode is set.
                if (t_RawValue == null || t_RawValue.GetCount() < t_LookupAnswer.ItemIndex) {
                  t_Value = new string[1];
                  t_Value[0] = null;
                } else {
                  t_Value = new string[1];
                  // if after the attribute doesn't have a number after it.
                  if (t_LookupAnswer.ItemIndex == -1) {
                    if (t_LookupAnswer.ErrorCode != null) {
                      throw new ScriptException("rsb:format", "Invalid array suffix "+t_LookupAnswer.ErrorCode, f_Node);
                    }
                    t_Value[0] = ""+(t_RawValue.GetCount());
                  } else {
                    t_Value[0] = (string)t_RawValue.GetAt(t_LookupAnswer.ItemIndex-1);
                  }
                }
              }
          
              retVal = t_Formatter.Format(t_Value, f_Args);
            } else {
              MelmeTro.RSBItemFormatter t_Formatter;
              if (f_FormatterName == null) {
                t_Formatter = C_NULL_ITEMFORMATTER;
              } else {
                t_Formatter = K.GetItemFormatter(f_FormatterName);
              }
              RsbItem t_Item;
              // When attributes are hidden and the reference is "*" or "*:*", the item is used as
              // is; any other reference is narrowed through CopyMatching.
              if (x && (t_LookupAnswer.Guid == null || t_LookupAnswer.Guid.Equals("*")) && t_LookupAnswer.Link.Equals("*")) {
                t_Item = e;
              } else {
                t_Item = e.CopyMatching(m, x);
              }
              retVal = t_Formatter.FormatItem( new ItemWrapper(t_Item), f_Args);
            }
          }
        } else if (u == FORMAT_VALUE) {
          MelmeTro.RSBItemFormatter t_Formatter;
          if (f_FormatterName == null) {
            t_Formatter = C_NULL_ITEMFORMATTER;
          } else {
            t_Formatter = K.GetItemFormatter(f_FormatterName);
          }
          retVal = t_Formatter.FormatItem( new ItemWrapper(e), f_Args);
          
        } else if (u == FORMAT_FEED) {
          MelmeTro.GalveMexFormatter t_Formatter;
          if (f_FormatterName == null) {
            t_Formatter = C_NULL_FEEDFORMATTER;
          } else {
            t_Formatter = K.GetFeedFormatter(f_FormatterName);
          }
          // The item's attribute m is the key into feedStore. The first entry goes to FeedStart
          // with the arguments, the rest go to FormatItem without them, and FeedEnd closes the
          // output. A missing or empty list throws.
          ObjectList t_ParamCollection = (ObjectList)K.feedStore.Get(e.GetAttribute(m));
          if (t_ParamCollection == null || t_ParamCollection.GetCount() == 0) {
            throw new ScriptException("rsb:format", "No feed url found in :" + m, f_Node);
          }

          retVal = t_Formatter.FeedStart( new ItemWrapper((RsbItem)(t_ParamCollection.GetAt(0))), f_Args );
          for(int i = 1; i < t_ParamCollection.GetCount(); i++ ) {
            retVal += t_Formatter.FormatItem( new ItemWrapper((RsbItem)(t_ParamCollection.GetAt(i))) );
          }
          retVal += t_Formatter.FeedEnd();
        }
        return retVal;
      } catch( Exception t_Ex) {
        bool notnull_FormatterName = false;
        // Builds the message label. With m "x", no formatter and one argument "1", it reads [ x
        // ]("1"). With formatter f it reads [ x | f("1") ].
        string t_BigName = "[ " + m;

        if (f_FormatterName == null) {
          t_BigName += " ]";
          notnull_FormatterName = true;
        } else {
          t_BigName = t_BigName + " | " + f_FormatterName;
        }

        string t_Arguments = "";
        if (f_Arguments != null) {
          t_Arguments += "(";
          for(int i = 0 ; i < f_Arguments.GetCount(); i++) {
            if (i == 0) {
              t_Arguments += "\"";
            } else {
              t_Arguments += ", \"";
            }
            try {
              // Arguments are rendered again for the message. An argument that fails shows its
              // template text between FAILED markers instead of a value.
              t_Arguments += ((FormatTemplate)f_Arguments.GetAt(i)).Render( K );
            } catch (Exception) {
              t_Arguments = t_Arguments + " FAILED -> " + ((FormatTemplate)f_Arguments.GetAt(i)).ToString() + " <- FAILED ";
            }
            t_Arguments += "\"";
          }
          t_Arguments += ")";
        }

        t_BigName += t_Arguments;

        if (!notnull_FormatterName) {
          t_BigName += " ]";
        }
        throw new ScriptException("rsb:format", "Formatter " + t_BigName + " failed in the evaluation of " + this.f_ValueOfName.Trim() + ". The error was:\n" + ExceptionFormatter.GetStackTrace(t_Ex), f_Node);
      }
    }

    public string FormatValueOf(RequestContext inv, string v) {
      try {
        this.prepareArguments(inv);

        // The single value is wrapped in a one-element array, so formatters get the same input
        // shape as attribute formatting.
        MelmeTro.RSBFormatter t_Formatter = inv.GetFormatter(f_FormatterName);
        string[] t_Value = new string[1];
        t_Value[0] = v;
        return t_Formatter.Format(t_Value, f_Args);
      } catch (Exception t_Ex) {
        if ( f_FormatterName == null ) {
          // Label used in the message when no formatter name was given.
          f_FormatterName = "[] - ValueOf";
        }

        string t_Arguments = "";
        if (f_Arguments != null) {
          for(int i = 0 ; i < f_Arguments.GetCount(); i++) {
            try {
              // Each argument goes on its own line after "Parameters:" in the message.
              t_Arguments += "\n";
              t_Arguments += ((FormatTemplate)f_Arguments.GetAt(i)).Render( inv );
            } catch (Exception) {
              t_Arguments = t_Arguments + "Unable to evaluate: " + ((FormatTemplate)f_Arguments.GetAt(i)).ToString();
            }
          }
        }

        throw new ScriptException("rsb:format", "Formatter " + f_FormatterName + " failed in the evaluation of " + this.f_ValueOfName.Trim() + ". The error was:\n" + ExceptionFormatter.GetStackTrace(t_Ex) + "\nValue: " + v + "\nParameters: " + t_Arguments, f_Node);
      }
    }
  }
}
