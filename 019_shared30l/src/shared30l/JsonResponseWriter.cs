/*
 * Streams query results as one JSON object whose items array holds one object per item, optionally
 * wrapped in parentheses. Finish runs first, each Apply or Fail appends one object, and Start
 * writes the closing brackets, so calls must come in that order for well-formed output. All text
 * goes through a shared buffer that WriteBuffer encodes, sends to the session's default scope and
 * then replaces, so every call writes its own piece at once. The separator field carries the comma
 * between objects across calls.
 */
using System;


using MelmeTro;



namespace shared30l
{
    internal sealed class JsonResponseWriter : IPhaseHandler, IApplier
        {
            public static string JsonContentType = "application/json";

            private bool skipRss = false;

            /// <summary>
            /// Empty until the first Apply, then ",\n", so the first object has no leading comma
            /// and later ones do.
            /// </summary>
            private string separator = "";

            private TextBuffer buffer = new TextBuffer();

            /// <summary>
            /// Writes pu's attributes as comma-separated "name":value pairs, sorting the names
            /// first when there are any. A name with no registry entry is skipped, as is one whose
            /// link passes the StringHelper.p check for "rss" while skipRss is set. Exactly one
            /// value gives a JSON string and any other count gives an array, so a name "a" with
            /// values x and y gives "a":["x","y"], and zero values give "a":[].
            /// </summary>
            private void WriteAttributes(ItemAttributes pu)
            {
                NodeList params_ = pu.ListAttrNames(null, false);
                if (params_.nU() > 0)
                {
                    MelmeTro.FeedOps.Random.SortList(params_, 958,919);
                }
    
                int written = 0;
                for (int n = 0; n < params_.nU(); n++)
                {
                    string str = "";
                    string param = (string) params_.y(n);
                    RegistryEntry uri = WebUtils.rG(param);
    
                    if (uri == null || (uri.Link != null && StringHelper.p(uri.Link, "rss", 100, 7)
                        && skipRss))
                    {
                        continue;
                    }
    
                    NodeList _cvals = pu.GetValues(param, true);
                    if (_cvals.nU() == 1)
                    {
                        str = "\"" + Escape((string) _cvals.y(0)) + "\"";
                    }
                    else
                    {
                        str = "[";
                        for (int i = 0; i < _cvals.nU(); i++)
                        {
                            if (i != 0)
                            {
                                str = str + ",";
                            }
                            str = str + "\"";
                            str = str + Escape((string) _cvals.y(i));
                            str = str + "\"";
                        }
                        str = str + "]";
                    }
    
                    // Counts pairs actually written rather than loop positions, so skipped names
                    // never leave a leading or doubled comma.
                    if (written != 0)
                    {
                        buffer.nq(",");
                    }
    
                    buffer.nq("\"" + Escape(param) + "\":" + str);
                    written++;
                }
            }
    
            /// <summary>
            /// Appends one item object with the current separator in front, makes later objects
            /// comma-prefixed, and flushes immediately.
            /// </summary>
            public void Apply(QuerySession pK, ItemAttributes pu)
            {
                buffer.nq(this.separator + "{");
                WriteAttributes(pu);
                buffer.nq("}");
                    
                this.separator = ",\n";
                    
                this.WriteBuffer(pK);
            }
    
            /// <summary>
            /// Closes the array and object opened by Finish, adding the closing parenthesis only
            /// when the ExParen text is absent from settings, which matches the opening.
            /// </summary>
            public void Start(QuerySession pK)
            {
                if(WebUtils.ContainsText(ConfigKeys.ExParen, pK.settings)){
                    buffer.nq("]}");
                }else{
                    buffer.nq("]})");
                }
                WriteBuffer(pK);
            }
    
            /// <summary>
            /// Encodes the buffer text to bytes and, when a default scope exists, writes and
            /// flushes it; the buffer is replaced even without a scope, so that text is dropped.
            /// Any failure is rethrown as an rsb:json_repsonse RSBException carrying the described
            /// cause.
            /// </summary>
            private void WriteBuffer(QuerySession pK)
            {
                try{
                    byte[] content = ByteConverter.rs(buffer.h());
                    if (!(pK.defaultScope == null))
                    {
                        pK.defaultScope.WriteBytes(content);
                        pK.defaultScope.Flush();
                    }
                    buffer = new TextBuffer();
                }catch (Exception e){
                    throw new RSBException("rsb:json_repsonse", "Unable to write JSON to the response." + "The write failed because of the following error." + ServiceException.DescribeException(e));
                }
            }
    
            /// <summary>
            /// Writes an error object with rsb:ecode and rsb:emessage in place of an item; it uses
            /// the current separator but does not change it.
            /// </summary>
            public void Fail(QuerySession pK, RSBException pQ)
            {
                buffer.nq(this.separator + "{");
                buffer.nq("\"" + Escape("rsb:ecode") + "\":\"" + Escape(MelmeTro.FeedOps.Sort.ReadErrorField(pQ, 473, 392)) + "\",");
                buffer.nq("\"" + Escape("rsb:emessage") + "\":\"" + Escape(ServiceException.ExtractMessage(pQ, 268, 275)) + "\"");
                buffer.nq("}");
    
                this.WriteBuffer(pK);
            }
    
            /// <summary>
            /// JSON-escapes one string: quote, backslash, slash, newline, carriage return, tab,
            /// backspace and form feed become backslash sequences, and every other character is
            /// copied as is, so a/"b becomes a\/\"b. pu must not be null, since its Length is read.
            /// </summary>
            private string Escape(string pu)
            {
                string str = "";
                for (int i = 0; i < pu.Length; i++)
                {
                    char ch_ = pu[i];
                    if (ch_ == '"')
                    {
                        str += "\\\"";
                    }
                    else if (ch_ == '\n')
                    {
                        str += "\\n";
                    }
                    else if (ch_ == '\r')
                    {
                        str += "\\r";
                    }
                    else if (ch_ == '\t')
                    {
                        str += "\\t";
                    }
                    else if (ch_ == '\b')
                    {
                        str += "\\b";
                    }
                    else if (ch_ == '\f')
                    {
                        str += "\\f";
                    }
                    else if (ch_ == '/')
                    {
                        str += "\\/";
                    }
                    else if (ch_ == '\\')
                    {
                        str += "\\\\";
                    }
                    else
                    {
                        str += ch_;
                    }
                }
                string ret = str;
                return ret;
            }
    
            
            /// <summary>
            /// Must run before any Apply, because it sets skipRss and writes the opening of the
            /// array. The download name comes from rss:title, falling back to melmetro.json.
            /// </summary>
            public void Finish(QuerySession pK)
            {
                if(WebUtils.ContainsText(ConfigKeys.ExNonRss,pK.settings)){
                    skipRss = true;
                }
                string filename = "melmetro.json";
                
                ItemAttributes hd = pK.GetCurrentInput();
                string title = hd.GetAttr("rss:title");
                if(!(title == null)){
                    filename = title + ".json";
                } 
                
                if (!(pK.GetItem(HttpHeaderAttributes.HttpHeadersName) == null))
                {
                    pK.GetItem(HttpHeaderAttributes.HttpHeadersName).SetAttr("Content-Disposition", "attachment; filename=" + filename);
                }

                // This parenthesis test must stay in step with Start, which closes with "]}" or
                // "]})" under the same condition.
                if(WebUtils.ContainsText(ConfigKeys.ExParen, pK.settings)){
                    buffer.nq("{\"items\":[");    
                }else{
                    buffer.nq("({\"items\":[");    
                }
                
            }

    }
}
