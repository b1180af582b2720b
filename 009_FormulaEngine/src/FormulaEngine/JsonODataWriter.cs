/*
 * Serializes OData results as JSON. It keeps ODataWriterBase's call order (Initialize, WriteEntry
 * per row, WriteFeed at the end) but replaces the header, entry, footer and error writers. The
 * header opens an object and an array, placed under a results key unless the format is Version1,
 * and optionally wrapped in a JSONP callback. Each entry is an object with a __metadata block
 * followed by its mapped properties. The footer closes the array, adds __next and __count when
 * present and flushes. Text collects in the base class's output and is also flushed in batches
 * while entries are written.
 */
using System;
using System.Linq;
using FormulaEngine;
using MelmeTro;

namespace FormulaEngine
{
    internal sealed class JsonODataWriter : ODataWriterBase
    {
        /// <summary>
        /// Property names of the per-entry metadata object written by WriteMetadata.
        /// </summary>
        public static string MetadataKey = "__metadata";
        public static string UriKey = "uri";
        public static string TypeKey = "type";

        /// <summary>
        /// Compared with JsonHelper.Version1 to choose the layout of header and footer.
        /// </summary>
        private String m_sResponseFormat;
        /// <summary>
        /// Entries written so far; a nonzero count means a comma goes before the next entry.
        /// </summary>
        private int m_nResponseFeedLength;
        /// <summary>
        /// Built by Initialize and written into every entry's metadata: the type name, and the uri
        /// prefix that the key predicate completes.
        /// </summary>
        private string m_sTypeName = null;
        private String m_sKeyPrefix = null;

        public JsonODataWriter()
        {
            m_nResponseFeedLength = 0;
            m_sResponseFormat = JsonHelper.Version2;
        }

        /// <summary>
        /// base.Initialize has to run first, because it fills queryOptions, baseUri and feedTitle.
        /// Container Db with collection Orders gives type InternalDbSchema.Orders; base svc/ with
        /// title Orders gives prefix svc/Orders.
        /// </summary>
        public override void Initialize(FeedContext context)
        {
            context.OutputOptions.I = null;
            base.Initialize(context);
            String container = queryOptions.GetValue("odata:container");
            String collection = queryOptions.GetValue("odata:title");
            m_sTypeName = "Internal" + container + "Schema." + collection;
            m_sKeyPrefix = baseUri + feedTitle;
        }

        /// <summary>
        /// Writes an error object holding the code and a message object with lang en-US and the
        /// value. The three closing braces close the message, the error and the outer object.
        /// Nothing is flushed here; the base class's SetErrorStatus calls this after setting the
        /// status.
        /// </summary>
        protected internal override void WriteError(FeedContext poContext, RSBException e)
        {
            String sCode = JsonHelper.EscapeJson(e.GetCode());
            String sMessage = JsonHelper.EscapeJson(e.GetMessage());

            output.Append("{\r\n");
            output.Append("\"error\": {\r\n");
            this.WriteValue("code", ODataWriterBase.EdmString, sCode);
            this.WriteSeparator();
            output.Append("\"message\": {\r\n");
            this.WriteValue("lang", ODataWriterBase.EdmString, "en-US");
            this.WriteSeparator();
            this.WriteValue("value", ODataWriterBase.EdmString, sMessage);
            output.Append("\r\n}");
            output.Append("\r\n}");
            output.Append("\r\n}");
        }
        protected internal override void WriteFeedHeader(FeedContext context, AttributeItem poResult)
        {
            String sCallback = this.GetCallback();
            if (!RequestHelpers.IsEmpty(sCallback))
            {
                output.Append("/**/").Append(sCallback).Append("(");
            }
            if (m_sResponseFormat.Equals(JsonHelper.Version1))
            {
                output.Append("{\r\n");
                output.Append("");
            }
            else
            {
                output.Append("{\r\n");
                output.Append("");
                output.Append("\"results\": ");
            }

            output.Append("[");
        }


        /// <summary>
        /// Incrementing entryIndex first gives keyless entries the predicates (1), (2) and so on.
        /// The key predicate is built before the metadata because WriteMetadata appends keyBuffer
        /// to the uri. Mapped keys missing from the row, within any $select, are set to empty so
        /// they print as null. Each mapped column with a known EDM type is then written after a
        /// comma, under its mapped spelling.
        /// </summary>
        protected internal override void WriteEntryContent(FeedContext context, AttributeItem poResult)
        {
            entryIndex++;

            this.WriteKeyPredicate(poResult);

            this.SetLocationHeader(context,keyBuffer.Text());

            // see if this is NOT the first record returned
            if (m_nResponseFeedLength > 0)
            {
                output.Append(", ");
            }

            output.Append("\r\n{");

            this.WriteMetadata(m_sKeyPrefix, m_sTypeName);

            // find and set all relationship values with empty strings so they are not queried on
            ArrayListCursor poRSEnumerator = propertyMappings.KeyList();
            while (poRSEnumerator.IsAtEnd())
            {
                string sKey = (string)poRSEnumerator.NextItem();
                if (selectedProperties.CountEntries() > 0 && !selectedProperties.ContainsKey(sKey))
                    continue;

                // relationship value
                if (poResult.CountValues(sKey) == 0)
                    poResult.SetAttr(sKey, "");
            }

            ObjectList3 oColumns = poResult.SelectValues("*");

            for (int j = 0; j < oColumns.CountItems(); j++)
            {
                string sFieldName = (string)oColumns.GetItem(j);
                if (!this.HasPropertyMapping(sFieldName))
                    continue;

                string sType = this.GetEdmType(sFieldName);
                if (sType.Length > 0)
                {
                    // serialize the value
                    string sValue = poResult.GetValue(sFieldName);

                    this.WriteSeparator();

                    sFieldName = this.GetColumnName(sFieldName);

                    WriteValue(sFieldName, sType, sValue);
                }
            }
            output.Append("\r\n}");
            entriesBuffered += 1;

            // The batch flush happens on the 151st buffered entry. m_nResponseFeedLength is not
            // reset by it, so the comma before later entries is still written.
            if (entriesBuffered > 150)
            {
                this.FlushResponse(context);
                entriesBuffered = 0;
            }
            m_nResponseFeedLength += 1;
        }

        /// <summary>
        /// Outside Version1, it takes the next context item with PopItem to read odata:nexturl for
        /// __next, and adds __count as a string when odata:count is set. It then closes any JSONP
        /// call and flushes everything left.
        /// </summary>
        protected internal override void WriteFeedFooter(FeedContext poContext)
        {
            output.Append("\r\n]");
            if (m_sResponseFormat.Equals(JsonHelper.Version1))
            {
                output.Append("}");
            }
            else
            {
                String sNextURL = poContext.PopItem().GetValue("odata:nexturl");
                if (sNextURL != null)
                {
                    output.Append(", \"__next\": \"" + sNextURL + "\"\r\n");
                }
                String rowCount = queryOptions.FindFirstValue("odata:count", true);
                if (RequestHelpers.IsEmpty(rowCount) == false)
                {
                    output.Append(", \"__count\": \"" + rowCount + "\"\r\n");
                }
                else
                {
                    output.Append("\r\n");
                }
                output.Append("}\r\n");
                output.Append("}");
            }

            String sCallback = this.GetCallback();
            if (RequestHelpers.IsEmpty(sCallback) == false)
            {
                output.Append(");");
            }

            this.FlushResponse(poContext);
        }


        /// <summary>
        /// The uri is sUri followed by the current key predicate, so svc/Orders with (5) gives
        /// svc/Orders(5). A comma separates uri and type only when both are present.
        /// </summary>
        private void WriteMetadata(string sUri, string sType)
        {
            // write the metadata uri and type field if enabled
            output.Append("\r\n\"").Append(JsonODataWriter.MetadataKey).Append("\": {\r\n");
            if (sUri != null)
            {
                output.Append("\"").Append(JsonODataWriter.UriKey).Append("\": \"").Append(sUri).Append(keyBuffer.Text()).Append("\"");
            }
            if (sType != null)
            {
                if (sUri != null)
                {
                    this.WriteSeparator();
                }
                output.Append("\"").Append(JsonODataWriter.TypeKey).Append("\": \"").Append(sType).Append("\"\r\n");
            }
            output.Append("}");
        }

        private void WriteSeparator()
        {
            output.Append(", ");
        }

        /// <summary>
        /// Returns the callback only if every character is a letter, digit, '_', '$' or '.', else
        /// null. jQuery.cb_1 is accepted; cb() is refused, and then no wrapper is written.
        /// </summary>
        private String GetCallback()
        {
            String sCallback = queryOptions.FindFirstValue("odata:callback", true);
            if (RequestHelpers.IsEmpty(sCallback))
                return null;
            foreach (char c in sCallback)
            {
                if (!(Char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '.'))
                    return null;
            }
            return sCallback;
        }


        /// <summary>
        /// Write a value in JSON format.
        /// </summary>
        /// <param name="sColName"></param>
        /// <param name="sType"></param>
        /// <param name="sValue"></param>
        private void WriteValue(string sColName, string sType, string sValue)
        {
            // A null name or type writes nothing. An empty value becomes JSON null. Strings and
            // doubles are quoted and escaped. Dates become quoted /Date(ms)/ literals, Int32
            // values are written raw, and booleans become true or false.
            if (sColName == null || sType == null) return;

            output.Append("\"").Append(sColName).Append("\": ");

            if (RequestHelpers.IsEmpty(sValue))
            {
                this.output.Append("null");
                return;
            }

            if (sType.Equals(ODataWriterBase.EdmString) || sType.Equals(ODataWriterBase.EdmDouble))
            {
                output.Append("\"").Append(JsonHelper.EscapeJson(sValue)).Append("\" ");
            }
            else if (sType.Equals(ODataWriterBase.EdmDateTime))
            {
                this.output.Append("\"").Append(JsonHelper.ToJsonDate(sValue)).Append("\"");
            }
            else if (sType.Equals(ODataWriterBase.EdmInt32))
            {
                this.output.Append(sValue);
            }
            else if (sType.Equals(ODataWriterBase.EdmBoolean))
            {
                this.output.Append(JsonHelper.ToJsonBoolean(sValue));
            }
        }
    }
}
