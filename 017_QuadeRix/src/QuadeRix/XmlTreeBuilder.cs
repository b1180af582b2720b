/*
 * Builds a tree of JsonElement objects from slash-separated paths, each with an optional bracket
 * index and a value, and renders it through ToString. AddPathCore walks each segment from a
 * top-level element with a matching name and, for index N, moves to the N-th like-named child,
 * counting from zero. It creates elements where they are missing and moves current down one level
 * per segment. The kind argument and the "Row" segment name decide whether a repeated element
 * becomes an array item, a sibling or a "Row" child, and rowMode switches to a separate set of
 * those rules. RSBException failures surface as BusException.
 */
using System;
using System.Runtime;
using System.Collections;
using System.Collections.Generic;
using System.Data;
namespace QuadeRix {
    internal class XmlTreeBuilder {

        private JsonElement current;

        /// <summary>
        /// When true, values of kind NullType pass through FileUtils.XmlEscape before they are
        /// stored.
        /// </summary>
        protected internal bool encodeValues = false;
        /// <summary>
        /// Selects the rowMode branch of AddPathCore and makes new top-level elements arrays or
        /// objects depending on whether the next segment is named "Row".
        /// </summary>
        protected internal bool rowMode = false;
        /// <summary>
        /// Passed to WriteTo of every top-level element in ToString; set through SetKeepEmpty.
        /// </summary>
        protected internal bool keepEmpty = true;

        private LiteralDataPacket.EventQueueHolder roots = new LiteralDataPacket.EventQueueHolder();

        public XmlTreeBuilder() {
            this.roots.l = new UntypedList() as UntypedList;
        }

        /// <summary>
        /// Adds paths and values paired by position only when both lists have the same count; a
        /// pair that throws is skipped and the others are still added.
        /// </summary>
        public XmlTreeBuilder(UntypedList paths, UntypedList values) {
            this.roots.l = new UntypedList();

            if (paths.CountItems() == values.CountItems()) {
                for (int i = 0; i < paths.CountItems(); i++) {
                    try {
                        AddPathValue(FileUtils.DefaultIfEmpty((string)paths.PeekAt(i), ""), FileUtils.DefaultIfEmpty((string)values.PeekAt(i), ""));
                    } catch (Exception xex1) {

                    }
                }
            }
        }

        public void SetEncodeValues(bool value)
        {
            this.encodeValues = value;
        }

        public void SetRowMode(bool value) {
            this.rowMode = value;
        }

        public void SetKeepEmpty(bool value) {
            keepEmpty = value;
        }

        /// <summary>
        /// Adds the path with an empty value and kind NullType.
        /// </summary>
        public void AddPath(string path) {
            AddPathValueWithKind(path, "", JsonElement.NullType);
        }

        public void AddPathValue(string path, string value) {
            AddPathValueWithKind(path, value, JsonElement.NullType);
        }

        public void AddPathValueWithKind(string path, string value, int kind)
        {
            // Passes nestValue as true, so array-kind values on a new element are stored as
            // unnamed child items rather than on the element itself.
            AddPathCore(path, value, kind, true);
        }

        /// <summary>
        /// Walks one path and leaves "current" reset to null at the end, so the next path starts
        /// again from the top-level elements, also after a failure that escapes mid-path.
        /// </summary>
        public void AddPathCore(string path, string value, int kind, bool nestValue) {
            try {
                // The value is prepared once, before the walk: NullType values may be escaped,
                // ObjectType values go through TrimText, and other kinds are left unchanged.
                string[] parts = (string[])FileUtils.SplitByChar(path, false, '/');

                if (!FileUtils.IsNullOrEmpty(value))
                {
                    if (kind == JsonElement.NullType)
                    {
                        value = EncodeIfNeeded(value);
                    }
                    else if (kind == JsonElement.ObjectType)
                    {
                        value = EnumParser.TrimText<string>(value, 493, 487);
                    }
                }

                for (int l = 0; l < parts.Length; l++) {
                    string part = parts[l];
                    if (TextHelper2.Matches(part, "", 644, 691))
                        continue;

                    bool isLast = l == parts.Length - 1;
                    // Index 0 is assumed when the segment has no bracket past its first character.
                    int position = 0;

                    string name = StripPredicate(part);

                    if (SocketSupport.IndexOfChar(part, '[', 1012, 946) > 0)
                        position = ParseIndex(part);

                    // Top-level elements are looked up by name only; the segment's index is not
                    // used to choose among them.
                    if (current == null)
                    {
                        IEnumerator items = (IEnumerator)MySqlKeys.GetItemEnumerator<ArrayList>(roots.l, 22, 70);
                        try {
                            while (items.MoveNext()) {
                                if (TextHelper2.Matches(((JsonElement)items.Current).GetElementName(), name, 938, 925)) {
                                    current = (JsonElement)items.Current;
                                    break;
                                }
                            }
                        } finally {
                            IDisposable disposable = items as IDisposable;
                            if (disposable != null)
                                disposable.Dispose();
                        }

                        if (current == null)
                        {
                            // For a new top-level leaf of ArrayType with a non-null value, the
                            // value goes into an unnamed child item; otherwise it is set directly,
                            // and the kind is recorded in both cases.
                            current = new JsonElement(name, "");
                            if (isLast)
                            {
                                if (kind == JsonElement.ArrayType && value != null)
                                {
                                    JsonElement item = new JsonElement("", value);
                                    current.AddChild(item);
                                }
                                else
                                {
                                    current.SetValue(value);
                                }

                                current.SetValueType(kind);
                            }
                            else
                            {
                                // parts[l + 1] exists here because this segment is not the last
                                // one; "Items/Row[0]/id" makes Items an array, while "Items/id"
                                // makes it an object.
                                if (rowMode && kind <= JsonElement.NullType)
                                {
                                    if (TextHelper2.Matches(StripPredicate(parts[l + 1]), "Row", 991, 1000))
                                    {
                                        current.SetValueType(JsonElement.ArrayType);
                                    }
                                    else
                                    {
                                        current.SetValueType(JsonElement.ObjectType);
                                    }
                                }
                            }
                            SessionHandler.CollectState<ArrayList, object>(roots.l, current, 234, 143);
                        }
                        else
                        {

                            // An existing top-level element with ArrayType and an index above 0
                            // gets the value appended as an item, wrapped in a "Row" array element
                            // if its first child is already a "Row".
                            if (kind == JsonElement.ArrayType && position > 0)
                            {
                                JsonElement item = new JsonElement("", value);
                                if (current.GetChildren().CountItems() > 0 && TextHelper2.Matches(current.GetChild(0).GetElementName(), "Row", 744, 735))
                                {
                                    JsonElement row = new JsonElement("Row", "", JsonElement.ArrayType);
                                    row.AddChild(item);
                                    current.AddChild(row);
                                }
                                else
                                {
                                    current.AddChild(item);
                                }
                            }
                            else
                            {
                                if (isLast)
                                {
                                    // An existing top-level leaf only has its kind raised above
                                    // NullType; its value is not changed.
                                    if (kind > JsonElement.NullType)
                                        current.SetValueType(kind);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The count stops once matched reaches position, so foundIndex is the
                        // position-th like-named child (from 0), or the last one seen when there
                        // are fewer.
                        bool found = false;
                        int matched = -1;
                        int foundIndex = -1;
                        for (int k = 0; matched < position && k < current.GetChildren().CountItems(); k++) {
                            if (TextHelper2.Matches(current.GetChild(k).GetElementName(), name, 595, 612))
                            {
                                found = true;
                                foundIndex = k;
                                // For array leaves, matched jumps to the child's item count minus
                                // one, so the index is compared with the items already stored. For
                                // example, "tags" holding 2 items and path "tags[2]" give matched
                                // 1, which leads to an append.
                                if (isLast && ((kind == JsonElement.ArrayType && !TextHelper2.Matches(name, "Row", 480, 471)) || (rowMode && current.GetChild(k).GetValueType() == JsonElement.ArrayType)))
                                {
                                    matched = current.GetChild(k).GetChildren().CountItems() - 1;
                                }
                                else
                                {
                                    matched++;
                                }
                            }
                        }

                        if (rowMode)
                        {
                            // No like-named child exists, so a new one is added; only a leaf
                            // receives the value, and a parent named "Row" is made an object.
                            if (!found)
                            {
                                JsonElement added = new JsonElement(name, !isLast ? "" : value, kind);
                                if (TextHelper2.Matches(current.GetElementName(), "Row", 177, 134))
                                {
                                    current.SetValueType(JsonElement.ObjectType);
                                }
                                current.AddChild(added);
                                current = added;
                            }
                            else
                            {
                                // The index names an existing occurrence, so the cursor moves into
                                // it; a leaf also has its value overwritten.
                                if (matched == position)
                                {
                                    if (isLast)
                                    {
                                        current = current.GetChild(foundIndex);
                                        current.SetValue(value);
                                    }
                                    else
                                    {
                                        current = current.GetChild(foundIndex);
                                    }
                                }
                                else
                                {
                                    if (foundIndex >= 0 && foundIndex < current.GetChildren().CountItems())
                                    {
                                        JsonElement existing = current.GetChild(foundIndex);
                                        if (isLast)
                                        {
                                            // A scalar leaf becomes an array whose first item is
                                            // its old value, and the new value is appended as the
                                            // next item unless the element already holds "Row"
                                            // children.
                                            if (existing.GetChildren().CountItems() == 0 && existing.GetValueType() != JsonElement.ArrayType)
                                            {
                                                JsonElement moved = new JsonElement("", existing.GetValue(), existing.GetValueType());
                                                existing.SetValue("");
                                                existing.SetValueType(JsonElement.ArrayType);
                                                existing.AddChild(moved);
                                            }
                                            if (existing.GetChildren().CountItems() == 0 || !TextHelper2.Matches(existing.GetChild(0).GetElementName(), "Row", 490, 477))
                                            {
                                                JsonElement item = new JsonElement("", value, kind);
                                                existing.AddChild(item);
                                            }
                                        }
                                        else
                                        {
                                            if (TextHelper2.Matches(name, "Row", 106, 93))
                                            {
                                                JsonElement row = new JsonElement("Row", "", kind < JsonElement.ObjectType ? JsonElement.ObjectType : kind);
                                                if (isLast)
                                                {
                                                    row.AddChild(new JsonElement("", value, kind));
                                                }
                                                current.AddChild(row);
                                                current = row;
                                            }
                                            else
                                            {
                                                // Without "Row" children, the element's existing
                                                // children are moved into a first "Row", and a
                                                // second, empty "Row" is appended and becomes the
                                                // cursor. So "order/item/name" followed by
                                                // "order/item[1]/name" makes item an array of two
                                                // rows.
                                                if (existing.GetChildren().CountItems() == 0 || !TextHelper2.Matches(existing.GetChild(0).GetElementName(), "Row", 844, 891))
                                                {
                                                    JsonElement row = new JsonElement("Row", JsonElement.ObjectType, new UntypedList((ICollection)existing.GetChildren()));
                                                    existing.ClearChildren();
                                                    existing.SetValueType(JsonElement.ArrayType);
                                                    existing.AddChild(row);
                                                    row = new JsonElement("Row", "", JsonElement.ObjectType);
                                                    existing.AddChild(row);
                                                    current = row;
                                                }
                                                else
                                                {
                                                    // When the element already holds rows, an index
                                                    // equal to the row count appends a new "Row"; any
                                                    // other index reuses the last row.
                                                    if (position == existing.GetChildren().CountItems())
                                                    {
                                                        JsonElement row = new JsonElement("Row", "", JsonElement.ArrayType);
                                                        existing.AddChild(row);
                                                        current = row;
                                                    }
                                                    else
                                                    {
                                                        current = existing.GetChild(existing.GetChildren().CountItems() - 1);
                                                    }
                                                }
                                            }

                                        }
                                    }
                                    else
                                    {
                                        // The exception is wrapped as a BusException by the catch
                                        // below.
                                        throw new MelmeTro.RSBException("Invalid Xpath", "XPath index is invalid.  You have skipped a repeated element.");
                                    }
                                }
                            }

                        }
                        else
                        {
                            if (!found)
                            {
                                JsonElement added;
                                // The parent of an array-kind leaf is forced to an object. With
                                // nestValue or an empty value, the value goes into an unnamed
                                // child item; otherwise it is stored on the new element.
                                if (isLast && kind == JsonElement.ArrayType && value != null)
                                {
                                    current.SetValueType(JsonElement.ObjectType);
                                    if (nestValue || FileUtils.IsNullOrEmpty(value)) {
                                        added = new JsonElement(name, "", kind);
                                        JsonElement item = new JsonElement("", value);
                                        added.AddChild(item);
                                    }
                                    else {
                                        added = new JsonElement(name, value, kind);
                                    }
                                    
                                }
                                else
                                {
                                    // Before the first "Row" is added, each non-"Row" sibling is
                                    // renamed "Row" and typed as an array, and a copy of its old
                                    // name, value and type is added as its child; an object-typed
                                    // parent becomes an array.
                                    if (TextHelper2.Matches(name, "Row", 664, 687))
                                    {
                                        for (int k = 0; k < current.GetChildren().CountItems(); k++) {
                                            if (!TextHelper2.Matches(current.GetChild(k).GetElementName(), "Row", 415, 424))
                                            {
                                                JsonElement child = current.GetChild(k);
                                                JsonElement moved = new JsonElement(child.GetElementName(), child.GetValue(), child.GetValueType());
                                                child.SetElementName("Row");
                                                child.SetValue("");
                                                child.SetValueType(JsonElement.ArrayType);
                                                child.AddChild(moved);
                                            }
                                        }
                                        if (current.GetValueType() == JsonElement.ObjectType)
                                        {
                                            current.SetValueType(JsonElement.ArrayType);
                                        }

                                        // A "Row" element gets at least ObjectType, as smaller
                                        // kinds are raised to it.
                                        added = new JsonElement(name, !isLast ? "" : value, kind < JsonElement.ObjectType ? JsonElement.ObjectType : kind);
                                    }
                                    else
                                    {
                                        if (!isLast)
                                        {
                                            // A non-leaf segment is added as an object, and a
                                            // parent named "Row" is made an object too.
                                            if (TextHelper2.Matches(current.GetElementName(), "Row", 927, 936))
                                            {
                                                current.SetValueType(JsonElement.ObjectType);
                                            }
                                            added = new JsonElement(name, "", JsonElement.ObjectType);
                                        }
                                        else
                                        {
                                            if (kind == JsonElement.ArrayType)
                                            {
                                                current.SetValueType(JsonElement.ObjectType);
                                            }
                                            added = new JsonElement(name, value, kind);
                                        }
                                    }
                                }
                                // The new element is attached and becomes the cursor for the next
                                // segment.
                                current.AddChild(added);
                                current = added;
                            }
                            else {

                                if (matched == position)
                                {
                                    if (isLast)
                                    {
                                        current = current.GetChild(foundIndex);
                                        current.SetValue(value);
                                    }
                                    else
                                    {
                                        current = current.GetChild(foundIndex);
                                    }
                                }
                                else
                                {
                                    // An index exactly one past the last existing occurrence adds
                                    // a new occurrence; a larger gap is handled below.
                                    if (matched == position - 1)
                                    {
                                        JsonElement existing = current.GetChild(foundIndex);

                                        // A new "Row" sibling is appended under the current
                                        // element and becomes the cursor.
                                        if (TextHelper2.Matches(name, "Row", 219, 236))
                                        {
                                            JsonElement row = new JsonElement("Row", "", kind < JsonElement.ObjectType ? JsonElement.ObjectType : kind);
                                            if (isLast)
                                            {
                                                row.AddChild(new JsonElement("", value, kind));
                                            }
                                            current.AddChild(row);
                                            current = row;
                                        }
                                        else
                                        {

                                            // For an array leaf, the value is appended inside the
                                            // found element, wrapped in a "Row" array element when
                                            // that element already holds rows. The cursor stays on
                                            // the parent.
                                            if (isLast && kind == JsonElement.ArrayType)
                                            {
                                                JsonElement item = current.GetChild(foundIndex);
                                                if (item.GetChildren().CountItems() > 0 && TextHelper2.Matches(item.GetChild(0).GetElementName(), "Row", 758, 705))
                                                {
                                                    JsonElement row = new JsonElement("Row", "", JsonElement.ArrayType);
                                                    row.AddChild(new JsonElement("", value));
                                                    item = row;
                                                }
                                                else
                                                {
                                                    item = new JsonElement("", value);
                                                }
                                                current.GetChild(foundIndex).AddChild(item);
                                            }
                                            else
                                            {
                                                // A scalar leaf becomes an array holding its old
                                                // value followed by the new one.
                                                if (isLast && existing.GetChildren().CountItems() == 0 && existing.GetValueType() != JsonElement.ArrayType)
                                                {
                                                    JsonElement moved = new JsonElement("", existing.GetValue(), existing.GetValueType());
                                                    existing.SetValue("");
                                                    existing.SetValueType(JsonElement.ArrayType);
                                                    existing.AddChild(moved);
                                                    JsonElement item = new JsonElement("", value, kind);
                                                    existing.AddChild(item);
                                                }
                                                else
                                                {

                                                        // In all remaining cases the repeated element is
                                                        // added as a new like-named sibling, which becomes
                                                        // the cursor.
                                                        JsonElement item = new JsonElement(name, value, kind);
                                                        current.AddChild(item);
                                                        current = item;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // When the index skips occurrences, a leaf only moves to
                                        // the last match and takes the new kind, keeping its
                                        // value; a non-leaf throws.
                                        if (isLast)
                                        {
                                            current = current.GetChild(foundIndex);
                                            current.SetValueType(kind);
                                        }
                                        else
                                        {
                                            throw new MelmeTro.RSBException("Invalid Xpath", "XPath index is invalid.  You have skipped a repeated element.");
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (MelmeTro.RSBException ex) {
                // Only RSBException is converted to BusException; the finally block below still
                // resets current.
                throw new BusException("Error adding XPath: " + (ex as MelmeTro.RSBException).GetDetails());
            }
            finally {
                current = null;
            }
        }

        /// <summary>
        /// Parses the text TextCodec.Substring cuts from after the first '[' up to the first ']',
        /// or "0" when either bracket is missing; a non-integer raises RSBException.
        /// </summary>
        private int ParseIndex(string part) {
            int start = SocketSupport.IndexOfChar(part, '[', 180, 242);
            int end = SocketSupport.IndexOfChar(part, ']', 829, 891);
            string text = "0";
            if (start >= 0 && end >= 0) {
                text = TextCodec.Substring(part, start + 1, end);
            }

            int index;
            try {
                index = FileUtils.ParseIntOrThrow(text);
                return index;
            }
            catch (Exception xe) {
                throw new MelmeTro.RSBException("JsonWriter Error", "Illegal XPath, predicate only supports indicies. XPath=" + part);
            }            
        }
        /// <summary>
        /// A null value passes through unchanged; otherwise escaping happens only when encodeValues
        /// is set.
        /// </summary>
        private string EncodeIfNeeded(string value) {
            if (value == null)
                return value;
            if (encodeValues)
                return FileUtils.XmlEscape(value);
            return value;
        }

        /// <summary>
        /// Returns the name before the first '['; "item[1]" gives "item".
        /// </summary>
        private string StripPredicate(string part) {
            int start = SocketSupport.IndexOfChar(part, '[', 132, 194);
            if (start >= 0)
                return TextCodec.Substring(part, 0, start);
            return part;
        }

        /// <summary>
        /// Writes the top-level elements one after another, and returns an empty string when the
        /// output is just "[]" or "{}".
        /// </summary>
        public override string ToString() {

            TextBuilder result = new TextBuilder();
            for (int i = 0; i < roots.l.CountItems(); i++) {
                ((JsonElement)roots.l.PeekAt(i)).WriteTo("", result, keepEmpty);
            }
            
            if (TextHelper2.Matches(EdiHelpers.FormatAsString<object>(result, 'ë', 173), "[]", 211, 228) || TextHelper2.Matches(EdiHelpers.FormatAsString<object>(result, 'ʨ', 750), "{}", 350, 361))
                return "";
            return result.ToString();
        }

    }
}
