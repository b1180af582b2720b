/*
 * Converts between vCard text and item attributes in both directions. WriteCard sorts the input
 * item's attribute names into standard vCard properties, "params:" parameter lists and custom
 * names, then writes a BEGIN:VCARD/END:VCARD block of property lines with their parameters. Read
 * loads the whole stream and passes it to a ReadCompletion built around this writer. The
 * IStringPairWriter entry points Append and Prepend receive name/value pairs and turn each
 * property into numbered output attributes, collected into an item that is pushed on END.
 * Per-property counters, the parameter table and currentProperty are shared across these calls.
 * Errors are kept in state.Error and rethrown after WriteCard or Read.
 */
namespace shared30E {
    internal sealed class VCardWriter : CardWriterBase, IStringPairWriter {
        /// <summary>
        /// Normalized name of the property last passed to Append; Prepend uses it to find that
        /// property's counter and to build its output key.
        /// </summary>
        private string currentProperty;
        /// <summary>
        /// Maps a parameter key (the part after "params:") to its list of values. WriteCard fills
        /// it, and CollectParameters reads it.
        /// </summary>
        private LockToken parameters;
        /// <summary>
        /// When set by Read from the "cardpropertyonly" input, Append drops names that no branch
        /// handles instead of outputting them as name#n.
        /// </summary>
        private bool propertiesOnly;
        private static string NewLine;
        /// <summary>
        /// Set of the standard property names WriteCard writes without the X-CUSTOM- prefix. Only
        /// key presence matters; every entry maps to the same marker object.
        /// </summary>
        private static LockToken cardProperties;
        private static object marker;
        private WriterState state;

        static VCardWriter() {
            NewLine = "\r\n";
            cardProperties = new LockToken();
            marker = new object();
            cardProperties.Put("BEGIN", marker);
            cardProperties.Put("END", marker);
            cardProperties.Put("SOURCE", marker);
            cardProperties.Put("KIND", marker);
            cardProperties.Put("BDAY", marker);
            cardProperties.Put("ANNIVERSARY", marker);
            cardProperties.Put("PRODID", marker);
            cardProperties.Put("REV", marker);
            cardProperties.Put("UID", marker);
            cardProperties.Put("VERSION", marker);
            cardProperties.Put("TITLE", marker);
            cardProperties.Put("ROLE", marker);
            cardProperties.Put("LANG", marker);
            cardProperties.Put("TZ", marker);
            cardProperties.Put("EMAIL", marker);
            cardProperties.Put("XML", marker);
            cardProperties.Put("NICKNAME", marker);
            cardProperties.Put("ORG", marker);
            cardProperties.Put("MEMBER", marker);
            cardProperties.Put("RELATED", marker);
            cardProperties.Put("CATEGORIES", marker);
            cardProperties.Put("NOTE", marker);
            cardProperties.Put("URL", marker);
            cardProperties.Put("FBURL", marker);
            cardProperties.Put("CALADRURI", marker);
            cardProperties.Put("CALURI", marker);
            cardProperties.Put("FN", marker);
            cardProperties.Put("N", marker);
            cardProperties.Put("PHOTO", marker);
            cardProperties.Put("LOGO", marker);
            cardProperties.Put("SOUND", marker);
            cardProperties.Put("KEY", marker);
            cardProperties.Put("GENDER", marker);
            cardProperties.Put("ADR", marker);
            cardProperties.Put("TEL", marker);
            cardProperties.Put("IMPP", marker);
            cardProperties.Put("GEO", marker);
            cardProperties.Put("CLIENTPIDMAP", marker);
        }

        /// <summary>
        /// Resets all per-card state. Append calls this on each BEGIN, so every card starts with an
        /// empty buffer, fresh counters and the item name "unnamed".
        /// </summary>
        public override void Initialize() {
            state.Buffer = new TextBuilder();
            TableHelper.ClearTable<System.Collections.Hashtable>(state.Counters, 'ʢ', 738);
            TableHelper.ClearTable<System.Collections.Hashtable>(parameters, 'ǖ', 406);
            state.Error = null;
            currentProperty = "";
            propertiesOnly = false;
            state.ItemName = "unnamed";
        }

        public override void WriteCard(System.IO.StreamWriter writer) {
            this.Prepare();
            MelmeTro.RSBContext context = GetContext();
            // When "cardpropertyonly" parses as true, custom names are neither collected nor
            // written.
            bool cardPropertyOnly = ParseHelper.BoolParser<string>(context.GetInput("cardpropertyonly"), 'ͧ', 878);
            try {
                MelmeTro.BeldeVio.WriteItem.Y<System.IO.TextWriter, string>(writer, StringAppender.Concat<string, string>("BEGIN:VCARD", NewLine, 460, 503), 335, 343);
                string prefix = context.GetInput("prefix");
                // A blank prefix becomes "*", so every attribute name of the input item is listed.
                if (StringUtil.IsBlank(prefix)) {
                    prefix = "*";
                }

                string[] names = context.GetInputItem().ListAttrs(prefix);
                LogBuffer cardNames = new LogBuffer();
                LogBuffer customNames = new LogBuffer();
                for (int j = 0; j < names.Length; j++) {
                    string name = names[j];
                    if (StringUtil.IsBlank(name)) {
                        continue;
                    }

                    string group = "";
                    string key = names[j];
                    // A name of the form "group:key" is split at its first colon. The group is
                    // normalized and the rest becomes the key; names without a colon keep an empty
                    // group and the full name as key.
                    int colon = IndexFinder.CharIndexFinder<string>(names[j], ':', 947, 'Ϊ');
                    if (colon > -1) {
                        group = TextNormalizer.StringNormalizer<string>(SliceHelper.SubstringHelper<string>(names[j], 0, colon, 584, 'Ɏ'), 10, 102);
                        key = TailHelper.SubstringAfter<string>(names[j], colon + 1, 101, '\u0002');
                    }

                    // Names that pass the cardProperties test on their normalized form are written
                    // as standard properties. This test is checked before the "params" group, so
                    // it takes precedence.
                    if (MelmeTro.BeldeVio.GetInfo.x<System.Collections.Hashtable, object>(cardProperties, TextNormalizer.StringNormalizer<string>(name, 149, 248), 'Á', 158)) {
                        BufferWriter.CollectionHelpers<System.Collections.ArrayList, object>(cardNames, name, 737, 696);
                    } else if (ValueMatcher.TextChecks<string, string>(group, "params", 704, 'ʀ')) {
                        int count = context.GetInputCount(name);
                        LogBuffer values = new LogBuffer(count);
                        if (!StringUtil.IsBlank(key)) {
                            for (int v = 0; v < count; v++) {
                                BufferWriter.CollectionHelpers<System.Collections.ArrayList, object>(values, context.GetInput(FormatHelper.StringFormatter<object, object, object>(name, "#", v + 1, 'Ǐ', 450)), 116, 45);
                            }
                        }

                        parameters.Put(key, values);
                    } else if (!cardPropertyOnly) {
                        BufferWriter.CollectionHelpers<System.Collections.ArrayList, object>(customNames, name, 25, 64);
                    }
                }

                // Standard properties are written before all custom ones, whatever order ListAttrs
                // returned.
                for (int v = 0; v < cardNames.Size(); v++) {
                    WriteProperty(writer, (string)cardNames.ItemAt(v), true);
                }

                if (!cardPropertyOnly) {
                    for (int v = 0; v < customNames.Size(); v++) {
                        WriteProperty(writer, (string)customNames.ItemAt(v), false);
                    }
                }

                writer.Write("END:VCARD" + NewLine);
            } catch (System.Exception ex) {
                state.Error = new MelmeTro.RSBException("rsb:write", ex.Message);
            }

            if (state.Error != null) {
                throw state.Error;
            }
        }

        private void WriteProperty(System.IO.StreamWriter writer, string name, bool isCardProperty) {
            MelmeTro.RSBContext context = GetContext();
            // A count above 1 writes indices 0..count-1. WritePropertyValue reads index 0 from the
            // plain name and index k from "name#(k+1)", so a count of 3 reads name, name#2 and
            // name#3.
            int count = context.GetInputCount(name);
            if (count > 1) {
                for (int index = 0; index < count; index++) {
                    WritePropertyValue(writer, name, index, isCardProperty);
                }
            } else {
                WritePropertyValue(writer, name, 0, isCardProperty);
            }
        }

        private void WritePropertyValue(System.IO.StreamWriter writer, string name, int index, bool isCardProperty) {
            MelmeTro.RSBContext context = GetContext();
            string inputName = name;
            string propertyName = TextNormalizer.StringNormalizer<string>(name, 255, 146);
            // Any group part before the first colon is dropped from the written property name;
            // only the text after the colon is kept.
            int colon = IndexFinder.CharIndexFinder<string>(propertyName, ':', 240, 'é');
            if (colon > -1) {
                propertyName = StringSlicer.Slice(propertyName, colon + 1);
            }

            if (index > 0) {
                inputName = FormatHelper.StringFormatter<object, object, object>(inputName, "#", index + 1, 'ȑ', 540);
            }

            // A custom name not starting with "X-" is prefixed with "X-CUSTOM-", so vCard readers
            // see an extension property. The test looks at the raw name, not the normalized one.
            if (!isCardProperty) {
                if (!TextChecker.StartsWith<string, string>(name, "X-", 786, '̗')) {
                    propertyName = StringAppender.Concat<string, string>("X-CUSTOM-", propertyName, 135, 188);
                }
            }

            LogBuffer propertyParameters = new LogBuffer();
            CollectParameters(name, index, propertyParameters);
            string value = context.GetInput(inputName);
            MelmeTro.BeldeVio.WriteItem.Y<System.IO.TextWriter, string>(writer, propertyName, 997, 1021);
            // Each collected parameter is written as ";HEADER=" followed by its QuoteForCsv text,
            // ahead of the colon and the value.
            for (int n = 0; n < propertyParameters.Size(); n++) {
                TextEscaper parameter = (TextEscaper)propertyParameters.ItemAt(n);
                MelmeTro.BeldeVio.WriteItem.Y<System.IO.TextWriter, string>(writer, ";", 455, 479);
                MelmeTro.BeldeVio.WriteItem.Y<System.IO.TextWriter, string>(writer, parameter.Header, 60, 36);
                MelmeTro.BeldeVio.WriteItem.Y<System.IO.TextWriter, string>(writer, "=", 788, 780);
                writer.Write(parameter.QuoteForCsv());
            }

            // The line ends with ":" plus the raw input value and CRLF.
            writer.Write(":" + value + NewLine);
        }

        /// <summary>
        /// Parameter keys are matched to a property by prefix. The header is the rest of the key
        /// past the property name and one separator character, as measured by
        /// TextMeasure.IndexOfHelper, and it is then normalized. Only the value at this
        /// occurrence's index is used, so occurrences beyond the end of a list get no such
        /// parameter.
        /// </summary>
        private void CollectParameters(string name, int index, LogBuffer result) {
            TokenEnumerator keys = (TokenEnumerator)parameters.GetKeyEnumerator();
            while (keys.MoveNext()) {
                string key = (string)keys.Current();
                if (TextChecker.StartsWith<string, string>(key, name, 346, 'ş')) {
                    LogBuffer values = (LogBuffer)parameters.Get(key);
                    if (index < values.Size() && TextMeasure.IndexOfHelper<string>(name, 658, 712) + 1 < TextMeasure.IndexOfHelper<string>(key, 19, 73)) {
                        TextEscaper parameter = new TextEscaper();
                        parameter.Header = TextNormalizer.StringNormalizer<string>(StringSlicer.Slice(key, TextMeasure.IndexOfHelper<string>(name, 81, 11) + 1), 370, 287);
                        parameter.Text = (string)values.ItemAt(index);
                        result.Add(parameter);
                    }
                }
            }
        }

        public override void Read(System.IO.StreamReader reader) {
            this.Prepare();
            propertiesOnly = ParseHelper.BoolParser<string>(GetContext().GetInput("cardpropertyonly"), 'ż', 373);
            ReadCompletion completion = new ReadCompletion(this);
            // The stream is read in 1024-character blocks until ReadBlock returns 0, and
            // everything is collected before parsing begins.
            char[] chunk = new char[1024];
            TextBuilder text = new TextBuilder();
            int read = 0;
            try {
                while ((read = ReaderHelper.ReadBlock<System.IO.TextReader>(reader, chunk, 0, 1024, 'Ϳ', '̔')) > 0) {
                    text.AppendChars(chunk, 0, read);
                }
            } catch (System.Exception) {
                // Any read failure is reported as an "rsb:read" RSBException with a fixed message;
                // the original exception is not kept.
                throw new MelmeTro.RSBException("rsb:read", "Unable to read from the file.");
            }

            completion.Complete(ObjectFormatter.BufferHelpers<object>(text, 589, 'Ȫ'));
            // Errors recorded in state.Error by Append, AddOutput or Prepend during parsing are
            // rethrown here.
            if (state.Error != null) {
                throw state.Error;
            }
        }

        public void Append(string name, string value) {
            currentProperty = TextNormalizer.StringNormalizer<string>(name, 767, 659);
            name = TextNormalizer.StringNormalizer<string>(name, 704, 685);
            // Each normalized property name gets its own Counter. The first occurrence creates it
            // and later ones increment it, and counter.Value suffixes the output names so a
            // repeated EMAIL yields distinct keys. Counting happens even when the context is null.
            Counter counter;
            if (!MelmeTro.BeldeVio.GetInfo.x<System.Collections.Hashtable, object>(state.Counters, currentProperty, 'ȗ', 584)) {
                counter = new Counter();
                state.Counters.Put(currentProperty, counter);
            } else {
                counter = (Counter)state.Counters.Get(currentProperty);
                counter.Increment();
            }

            MelmeTro.RSBContext context = GetContext();
            CsvTokenizer tokenizer = new CsvTokenizer();
            if (context == null) {
                return;
            }

            try {
                // BEGIN resets the card state, opens the table buffer and clears every attribute
                // of the output item. Any Counter created for BEGIN above is dropped by that
                // reset.
                if (ValueMatcher.TextChecks<string, string>(name, "BEGIN", 566, 'ɶ')) {
                    Initialize();
                    state.Buffer.Append("<table>");
                    context.GetOutputItem().ClearAttrs("*");
                } else if (ValueMatcher.TextChecks<string, string>(name, "END", 650, 'ˊ')) {
                    state.Buffer.Append("</table>");
                    context.PushItem(state.ItemName, ObjectFormatter.BufferHelpers<object>(state.Buffer, 510, 'ƙ'));
                } else if (ValueMatcher.TextChecks<string, string>(name, "SOURCE", 45, 'm') || ValueMatcher.TextChecks<string, string>(name, "KIND", 608, 'Ƞ') || ValueMatcher.TextChecks<string, string>(name, "BDAY", 450, 'Ƃ') || ValueMatcher.TextChecks<string, string>(name, "ANNIVERSARY", 940, 'Ϭ') || ValueMatcher.TextChecks<string, string>(name, "PRODID", 406, 'ǖ') || ValueMatcher.TextChecks<string, string>(name, "REV", 402, 'ǒ') || ValueMatcher.TextChecks<string, string>(name, "UID", 331, 'ċ') || ValueMatcher.TextChecks<string, string>(name, "VERSION", 575, 'ɿ') || ValueMatcher.TextChecks<string, string>(name, "TITLE", 1013, 'ε') || ValueMatcher.TextChecks<string, string>(name, "ROLE", 871, '̧') || ValueMatcher.TextChecks<string, string>(name, "LANG", 193, '\u0081') || ValueMatcher.TextChecks<string, string>(name, "TZ", 700, '˼') || ValueMatcher.TextChecks<string, string>(name, "EMAIL", 543, 'ɟ') || ValueMatcher.TextChecks<string, string>(name, "XML", 881, '̱') || ValueMatcher.TextChecks<string, string>(name, "NICKNAME", 729, 'ʙ') || ValueMatcher.TextChecks<string, string>(name, "ORG", 124, '<') || ValueMatcher.TextChecks<string, string>(name, "MEMBER", 701, '˽') || ValueMatcher.TextChecks<string, string>(name, "RELATED", 910, 'ώ') || ValueMatcher.TextChecks<string, string>(name, "CATEGORIES", 875, '̫') || ValueMatcher.TextChecks<string, string>(name, "NOTE", 674, 'ˢ') || ValueMatcher.TextChecks<string, string>(name, "URL", 943, 'ϯ') || ValueMatcher.TextChecks<string, string>(name, "FBURL", 343, 'ė') || ValueMatcher.TextChecks<string, string>(name, "CALADRURI", 634, 'Ⱥ') || ValueMatcher.TextChecks<string, string>(name, "CALURI", 1017, 'ι')) {
                    // The plain text properties are output unchanged under "<property>#<counter>".
                    AddOutput(context, FormatHelper.StringFormatter<object, object, object>(currentProperty, "#", counter.Value, 'ʏ', 642), value);
                } else if (ValueMatcher.TextChecks<string, string>(name, "FN", 856, '̘')) {
                    // FN also names the item pushed at END.
                    state.ItemName = value;
                    AddOutput(context, FormatHelper.StringFormatter<object, object, object>(currentProperty, "#", counter.Value, 'Ɗ', 391), value);
                } else if (ValueMatcher.TextChecks<string, string>(name, "N", 212, '\u0094')) {
                    // N is split on ';' into up to five parts, mapped in order to family name,
                    // given name, additional names, honorific prefixes and honorific suffixes.
                    // Fields past the fifth are ignored, and blank ones are dropped by AddOutput.
                    LogBuffer parts = new LogBuffer(5);
                    tokenizer.SetDelimiter(';');
                    tokenizer.SetInput(value);
                    while (tokenizer.HasMore()) {
                        BufferWriter.CollectionHelpers<System.Collections.ArrayList, object>(parts, tokenizer.ReadField(), 897, 984);
                    }

                    int count = parts.Size();
                    if (count > 0) {
                        AddOutput(context, "familyname", StringUtil.AsText(parts.ItemAt(0)));
                    }

                    if (count > 1) {
                        AddOutput(context, "givenname", StringUtil.AsText(parts.ItemAt(1)));
                    }

                    if (count > 2) {
                        AddOutput(context, "additionalnames", StringUtil.AsText(parts.ItemAt(2)));
                    }

                    if (count > 3) {
                        AddOutput(context, "honorificprefixes", StringUtil.AsText(parts.ItemAt(3)));
                    }

                    if (count > 4) {
                        AddOutput(context, "honorificsuffixes", StringUtil.AsText(parts.ItemAt(4)));
                    }
                } else if (ValueMatcher.TextChecks<string, string>(name, "PHOTO", 846, '̎') || ValueMatcher.TextChecks<string, string>(name, "LOGO", 620, 'Ȭ') || ValueMatcher.TextChecks<string, string>(name, "SOUND", 483, 'ƣ') || ValueMatcher.TextChecks<string, string>(name, "KEY", 629, 'ȵ')) {
                    // A value whose text before the first ':' is "data" is split into three
                    // outputs: the type up to ';', an encoding up to ',' if the rest contains a
                    // comma, and the remainder as the value. Any other value counts as a URI and
                    // is stored whole, with type "URI".
                    tokenizer.SetDelimiter(':');
                    tokenizer.SetInput(value);
                    if (tokenizer.HasMore() && ValueMatcher.TextChecks<string, string>(TextNormalizer.StringNormalizer<string>(tokenizer.ReadField(), 746, 646), "data", 484, 'Ƥ')) {
                        tokenizer.SetDelimiter(';');
                        if (tokenizer.HasMore()) {
                            AddOutput(context, FormatHelper.StringFormatter<object, object, object>(currentProperty, "_type#", counter.Value, 'ö', 251), tokenizer.ReadField());
                        }

                        if (IndexFinder.CharIndexFinder<string>(tokenizer.ReadRemainder(), ',', 800, '̹') > -1) {
                            tokenizer.SetDelimiter(',');
                            if (tokenizer.HasMore()) {
                                AddOutput(context, FormatHelper.StringFormatter<object, object, object>(currentProperty, "_encoding#", counter.Value, 'ϸ', 1013), tokenizer.ReadField());
                            }
                        }

                        AddOutput(context, FormatHelper.StringFormatter<object, object, object>(currentProperty, "#", counter.Value, 'ϰ', 1021), tokenizer.ReadRemainder());
                    } else {
                        AddOutput(context, FormatHelper.StringFormatter<object, object, object>(currentProperty, "_type#", counter.Value, 'ɩ', 612), "URI");
                        AddOutput(context, FormatHelper.StringFormatter<object, object, object>(currentProperty, "#", counter.Value, 'ȉ', 516), value);
                    }
                } else if (ValueMatcher.TextChecks<string, string>(name, "GENDER", 672, 'ˠ')) {
                    string gender = "unknown";
                    if (!StringUtil.IsBlank(value)) {
                        // Only the first character of the normalized value decides the result: M,
                        // F, O and N map to male, female, other and none. A blank value or any
                        // other letter gives "unknown". The key "gender" carries no counter
                        // suffix.
                        switch (StringIndexer.CharAt<string>(TextNormalizer.StringNormalizer<string>(value, 733, 688), 0, '®', 236)) {
                        case 'M':
                            gender = "male";
                            break;
                        case 'F':
                            gender = "female";
                            break;
                        case 'O':
                            gender = "other";
                            break;
                        case 'N':
                            gender = "none";
                            break;
                        default:
                            gender = "unknown";
                            break;
                        }
                    }

                    AddOutput(context, "gender", gender);
                } else if (ValueMatcher.TextChecks<string, string>(name, "ADR", 911, 'Ϗ')) {
                    // ADR is split on ';' into up to seven numbered fields: post office box,
                    // extended address, street, locality, region, postal code and country.
                    LogBuffer parts = new LogBuffer(5);
                    tokenizer.SetDelimiter(';');
                    tokenizer.SetInput(value);
                    while (tokenizer.HasMore()) {
                        BufferWriter.CollectionHelpers<System.Collections.ArrayList, object>(parts, tokenizer.ReadField(), 629, 556);
                    }

                    if (parts.Size() > 0) {
                        AddOutput(context, KeyHelper.PrefixedKeyBuilder<object, object>("adr_pobox#", counter.Value, 797, 858), StringUtil.AsText(parts.ItemAt(0)));
                    }

                    if (parts.Size() > 1) {
                        AddOutput(context, KeyHelper.PrefixedKeyBuilder<object, object>("adr_ext#", counter.Value, 994, 933), StringUtil.AsText(parts.ItemAt(1)));
                    }

                    if (parts.Size() > 2) {
                        AddOutput(context, KeyHelper.PrefixedKeyBuilder<object, object>("adr_street#", counter.Value, 948, 1011), StringUtil.AsText(parts.ItemAt(2)));
                    }

                    if (parts.Size() > 3) {
                        AddOutput(context, KeyHelper.PrefixedKeyBuilder<object, object>("adr_locality#", counter.Value, 707, 644), StringUtil.AsText(parts.ItemAt(3)));
                    }

                    if (parts.Size() > 4) {
                        AddOutput(context, KeyHelper.PrefixedKeyBuilder<object, object>("adr_region#", counter.Value, 963, 900), StringUtil.AsText(parts.ItemAt(4)));
                    }

                    if (parts.Size() > 5) {
                        AddOutput(context, KeyHelper.PrefixedKeyBuilder<object, object>("adr_code#", counter.Value, 633, 574), StringUtil.AsText(parts.ItemAt(5)));
                    }

                    if (parts.Size() > 6) {
                        AddOutput(context, KeyHelper.PrefixedKeyBuilder<object, object>("adr_country#", counter.Value, 842, 781), StringUtil.AsText(parts.ItemAt(6)));
                    }
                } else if (ValueMatcher.TextChecks<string, string>(name, "TEL", 935, 'ϧ')) {
                    tokenizer.SetInput(value);
                    tokenizer.SetDelimiter(':');
                    // A value containing ':' has its scheme field skipped first. If the rest
                    // contains "ext", the number ends at ';' and the extension is the text after
                    // '='. For example, "tel:+1-555-0100;ext=42" gives tel#n "+1-555-0100" and
                    // ext#n "42".
                    if (value.IndexOf(':') > -1)
                        tokenizer.ReadField();
                    string number = StringUtil.AsText(tokenizer.ReadRemainder());
                    if (SearchHelper.IndexOfOrdinal<string, string>(number, "ext", 547, 'Ȏ') > -1) {
                        tokenizer.SetDelimiter(';');
                        number = tokenizer.ReadField();
                        tokenizer.SetDelimiter('=');
                        tokenizer.ReadField();
                        AddOutput(context, string.Concat("ext#", counter.Value), StringUtil.AsText(tokenizer.ReadRemainder()));
                    }

                    AddOutput(context, string.Concat("tel#", counter.Value), number);
                } else if (name.Equals("IMPP")) {
                    // The first field before ':' becomes impp_protocol#n and the next field
                    // becomes impp#n.
                    tokenizer.SetDelimiter(':');
                    tokenizer.SetInput(value);
                    AddOutput(context, string.Concat("impp_protocol#", counter.Value), StringUtil.AsText(tokenizer.ReadField()));
                    AddOutput(context, string.Concat("impp#", counter.Value), StringUtil.AsText(tokenizer.ReadField()));
                } else if (name.Equals("GEO")) {
                    tokenizer.SetDelimiter(':');
                    tokenizer.SetInput(value);
                    // A "geo:"-style scheme before the first colon is skipped, and the rest is
                    // stored as geo#n.
                    if (value.IndexOf(':') > -1)
                        tokenizer.ReadField();
                    AddOutput(context, string.Concat("geo#", counter.Value), StringUtil.AsText(tokenizer.ReadRemainder()));
                } else if (name.Equals("CLIENTPIDMAP")) {
                    tokenizer.SetDelimiter(';');
                    tokenizer.SetInput(value);
                    // The first ';' field becomes part of the key, "<property>_<field>", and the
                    // second field is the value. No counter suffix is used.
                    AddOutput(context, currentProperty + "_" + StringUtil.AsText(tokenizer.ReadField()), StringUtil.AsText(tokenizer.ReadField()));
                } else if (!propertiesOnly) {
                    AddOutput(context, string.Concat(name, "#", counter.Value), value);
                }
            } catch (MelmeTro.RSBException ex) {
                state.Error = ex;
            }
        }

        private void AddOutput(MelmeTro.RSBContext context, string name, string value) {
            try {
                // A blank value is skipped entirely: it goes neither into the table buffer nor
                // into the context outputs.
                if (!StringUtil.IsBlank(value)) {
                    state.Buffer.Append("");
                    state.Buffer.Append(name);
                    state.Buffer.Append("");
                    state.Buffer.Append(value);
                    state.Buffer.Append("");
                    context.SetOutput(name, value);
                }
            } catch (MelmeTro.RSBException ex) {
                state.Error = ex;
            }
        }

        public void Prepend(string name, string value) {
            MelmeTro.RSBContext context = GetContext();
            if (context != null) {
                // Append must already have run for currentProperty, because its Counter is looked
                // up here. The output key is "<property>_<name>#<counter>", which ties the pair to
                // the current occurrence of that property.
                Counter counter = (Counter)state.Counters.Get(currentProperty);
                try {
                    context.SetOutput(ConcatHelper.ArrayJoiner(new object[] { currentProperty, "_", name, "#", counter.Value }, 853, '̙'), value);
                } catch (MelmeTro.RSBException ex) {
                    state.Error = ex;
                }
            }
        }

        /// <summary>
        /// Both tables are created once per instance. Initialize only clears them, and it depends
        /// on them existing.
        /// </summary>
        public VCardWriter() {
            state.Counters = new LockToken();
            parameters = new LockToken();
        }
    }
}
