/*
 * Builds a tree of JsonNode objects from path/value pairs and renders it as text. AddPathWithKind
 * first turns a "$"-style path into slash form and splits it into segments. It then walks down
 * from a top-level node in state.Spec that has a matching name, creating object, array or value
 * nodes as needed. Bracketed index segments go to AddIndexed, which pads arrays with null-valued
 * fillers up to the index. state.Node is the cursor that AddPathWithKind and AddIndexed share, and
 * it is reset to null after each path, so every path starts again at the top level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web;
namespace QuadeRix {
    internal class PathTreeBuilder {
        /// <summary>
        /// When true, AddPathWithKind passes each path through the two FileUtils.FirstNonEmpty
        /// calls before splitting it; set through SetUseSimplePaths.
        /// </summary>
        protected internal bool useSimplePaths;
        /// <summary>
        /// Passed to WriteTo of every top-level node in ToString; set through SetKeepEmpty.
        /// </summary>
        protected internal bool defaultKind;
        protected internal TextBuilder buffer;
        protected internal TypedList<int> indexes;
        /// <summary>
        /// state.Spec holds the top-level nodes in the order they were first added; state.Node is
        /// the walking cursor during one AddPathWithKind call and is null between calls.
        /// </summary>
        private ObjectToString.ConversionState state;
        public PathTreeBuilder() {
            state = new ObjectToString.ConversionState();
            useSimplePaths = false;
            defaultKind = true;
            state.Name = "";
            this.buffer = new TextBuilder(1024);
            indexes = new TypedList<int>();
            state.Spec = new UntypedList();
        }
        /// <summary>
        /// Pairs paths and values by position and adds them only when both lists have the same
        /// count; otherwise the builder starts empty.
        /// </summary>
        public PathTreeBuilder(UntypedList paths, UntypedList values) {
            state = new ObjectToString.ConversionState();
            useSimplePaths = false;
            defaultKind = true;
            state.Name = "";
            this.buffer = new TextBuilder(1024);
            indexes = new TypedList<int>();
            state.Spec = new UntypedList();

            if (paths.CountItems() == values.CountItems())
            {
                for (int i = 0; i < paths.CountItems(); i++)
                {
                    // An exception while adding one pair skips only that pair, and the remaining
                    // pairs are still added.
                    try
                    {
                        AddPathPair(FileUtils.DefaultIfEmpty((string)paths.PeekAt(i), ""), FileUtils.DefaultIfEmpty((string)values.PeekAt(i), ""));
                    }
                    catch (Exception xex1)
                    { 
                    
                    }
                }
            }
        }

        public void SetUseSimplePaths(bool value) {
            this.useSimplePaths = value;
        }

        public void SetKeepEmpty(bool value) {
            this.defaultKind = value;
        }

        /// <summary>
        /// Adds the path with an empty value, so a new last segment becomes a value node with empty
        /// text.
        /// </summary>
        public void AddRootPath(string path) {
            AddPathPair(path, "");
        }

        public void AddPathPair(string path, string value) {
            AddPathWithKind(path, value, JsonNode.ValueTypeNone);
        }

        public void AddPathWithKind(string path, string value, int valueType) {
            try
            {
                // Paths that do not start with '$' come back unchanged from ConvertJsonPath.
                path = this.ConvertJsonPath(path);
                if (useSimplePaths)
                {
                    path = FileUtils.FirstNonEmpty(path, "/Row[", "[");
                    path = FileUtils.FirstNonEmpty(path, "/Row", "[0]");
                }
                string[] parts = (string[])FileUtils.SplitByChar(path, false, '/');

                for (int m = 0; m < parts.Length; m++) {
                    string part = parts[m];
                    // Segments matching the empty string are skipped, so empty segments between
                    // slashes add no node.
                    if (TextHelper2.Matches(part, "", 1006, 985))
                        continue;
                    bool isLast = m == parts.Length - 1;
                    string name = StripPredicate(part);
                    // A single -1 means the segment has no index. IndexOfChar must find '[' past
                    // the first character before ParseIndexes is called, so a segment that starts
                    // with '[' is not parsed for indexes.
                    int[] positions = new int[1];
                    positions[0] = -1;

                    if (SocketSupport.IndexOfChar(part, '[', 375, 305) > 0)
                    {
                        positions = ParseIndexes(part);
                    }

                    // Indexed segments become arrays, the last unindexed segment becomes a value
                    // and every other segment becomes an object; for "a/b[2]/c" that gives object
                    // a, array b and value c.
                    int nodeType = JsonNode.NodeTypeObject;
                    if (positions[0] >= 0)
                    {
                        nodeType = JsonNode.NodeTypeArray;
                    }
                    else
                    {
                        if (isLast)
                        {
                            nodeType = JsonNode.NodeTypeValue;
                        }
                    }

                    string text = "";
                    // Only the last segment carries text. A value whose TrimText form starts with
                    // '[' or '{' is stored in that TrimText form, and any other value is stored as
                    // given.
                    if (isLast) {
                        if (FileUtils.IsNullOrEmpty(value))
                            text = value;
                        else if (DotStuffedReader.CharAt<string>(EnumParser.TrimText<string>(value, 159, 149), 0, '̫', 827) == '[' || DotStuffedReader.CharAt<string>(EnumParser.TrimText<string>(value, 411, 401), 0, 'Ǩ', 504) == '{')
                            text = EnumParser.TrimText<string>(value, 51, 57);
                        else
                            text = value;
                    }

                    // At the top level the first node in state.Spec with a matching name is
                    // reused, so repeated paths share one root.
                    if (state.Node == null)
                    {
                        IEnumerator items = (IEnumerator)MySqlKeys.GetItemEnumerator<ArrayList>(state.Spec, 9, 89);
                        try {
                            while (items.MoveNext()) {
                                if (TextHelper2.Matches(((JsonNode)items.Current).GetName(), name, 376, 335)) {
                                    state.Node = (JsonNode)items.Current;
                                    break;
                                }
                            }
                        } finally {
                            // The enumerator is disposed even when the search exits through break
                            // or an exception.
                            IDisposable disposable = items as IDisposable;
                            if (disposable != null)
                                disposable.Dispose();
                        }

                        // No matching root was found, so a new one is created with the type chosen
                        // above and appended to state.Spec.
                        if (state.Node == null)
                        {
                            state.Node = new JsonNode(nodeType, name, "");
                            SessionHandler.CollectState<ArrayList, object>(state.Spec, state.Node, 3, 102);
                        }

                        // With an index, the cursor stays on the root and AddIndexed builds the
                        // array levels beneath it.
                        if (positions[0] >= 0) {
                            AddIndexed(positions, isLast, nodeType, text, valueType);
                        } else {
                            if (isLast) {

                                // A leaf that already has children keeps them and gets no value;
                                // so after adding "a/b", a later "a" with a value leaves a as an
                                // object.
                                if (state.Node.GetChildren().CountItems() == 0)
                                {
                                    state.Node.SetNodeType(nodeType);
                                    state.Node.SetValue(text);
                                }
                            } else state.Node.SetNodeType(JsonNode.NodeTypeObject);
                        }


                    }
                    else {

                        // Below the top level, the first child with a matching name is reused; the
                        // search runs over all children.
                        bool found = false;
                        int foundIndex = -1;

                        for (int j = 0; !found && j < state.Node.GetChildren().CountItems(); j++)
                        {
                            if (TextHelper2.Matches(state.Node.GetChild(j).GetName(), name, 573, 522))
                            {
                                found = true;
                                foundIndex = j;
                            }
                        }
                        if (!found) {
                            // A new array child is attached and becomes the cursor before
                            // AddIndexed fills in the indexed elements.
                            if (nodeType == JsonNode.NodeTypeArray) {
                                JsonNode added = new JsonNode(JsonNode.NodeTypeArray, name, "");
                                state.Node.AddChild(added);
                                state.Node = added;

                                AddIndexed(positions, isLast, nodeType, text, valueType);
                            }
                            else
                            {
                                // The value type is given only to the last segment; intermediate
                                // nodes get ValueTypeNone.
                                JsonNode added = new JsonNode(nodeType, name, isLast ? text : "", isLast ? valueType : JsonNode.ValueTypeNone);
                                state.Node.AddChild(added);
                                state.Node = added;
                            }
                        }
                        else {

                            // An existing child becomes the cursor; with an index, AddIndexed then
                            // works inside it.
                            if (positions[0] >= 0)
                            {
                                state.Node = state.Node.GetChild(foundIndex);
                                AddIndexed(positions, isLast, nodeType, text, valueType);
                            }
                            else {
                                state.Node = state.Node.GetChild(foundIndex);
                                // The same rule as at the root applies: an existing child is
                                // overwritten only when it is a leaf with no children.
                                if (isLast && state.Node.GetChildren().CountItems() == 0) {
                                    state.Node.SetNodeType(nodeType);
                                    state.Node.SetValue(text);
                                }
                            }
                        }
                    }

                }
            }
            catch (MelmeTro.RSBException ex) {
                // Only RSBException, such as the one ParseIndexes throws, is wrapped as a
                // BusException carrying its details; other exceptions pass through unchanged.
                throw new BusException("Error adding XPath: " + (ex as MelmeTro.RSBException).GetDetails());
            }
            finally {
                // Resetting the cursor here makes the next path start at the top level even after
                // a failure part-way through.
                state.Node = null;
            }
        }

        /// <summary>
        /// Turns "$.store.book[0].title" into "/store/book[0]/title": the '$' is dropped, dots
        /// outside quotes become single slashes, numeric brackets are kept and quote characters are
        /// never written. For "$['a.b']" the quoted dot is kept and the bracket and quotes
        /// disappear, giving "/a.b".
        /// </summary>
        private string ConvertJsonPath(string path) {

            if (SocketSupport.IndexOfChar(path, '$', 204, 138) == 0) {

                path = TextCodec.TailOfString(path, 1);

                TextBuilder result = new TextBuilder("/");
                bool inQuotes = false;
                char previous = '/';

                for (int m = 0; m < path.Length; m++) {
                    if (DotStuffedReader.CharAt<string>(path, m, 'ň', 344) == '.') {
                        if (inQuotes) {
                            result.Append(".");
                        }
                        else {
                            // A slash is added only if the output does not already end with one,
                            // so ".." or "$." do not produce empty segments.
                            if (result[result.Length - 1] != '/')
                                result.Append("/");
                        }
                    }
                    else {
                        if (DotStuffedReader.CharAt<string>(path, m, 'ɺ', 618) == '[') {
                            // A bracket that opens a quoted name acts as a separator rather than
                            // an index.
                            if (DotStuffedReader.CharAt<string>(path, m + 1, 'ɢ', 626) != '\'') {
                                result.Append("[");
                            }
                            else {
                                if (result[result.Length - 1] != '/')
                                    result.Append("/");
                            }
                        }
                        else {
                            if (DotStuffedReader.CharAt<string>(path, m, 'Ő', 320) == '\'') {
                                if (inQuotes) {
                                    inQuotes = false;
                                }
                                else
                                {
                                    inQuotes = true;
                                }
                            }
                            else {
                                if (DotStuffedReader.CharAt<string>(path, m, 'ų', 355) == ']') {
                                    // A ']' right after a closing quote ends a quoted name and is
                                    // dropped.
                                    if (previous != '\'') {
                                        result.Append(']');
                                    }
                                }
                                else
                                {
                                    result.Append(DotStuffedReader.CharAt<string>(path, m, 'ú', 234));
                                }
                            }
                        }
                    }
                    // previous records the raw input character, quotes included, so the ']' check
                    // above can see a quote that was never written.
                    previous = DotStuffedReader.CharAt<string>(path, m, 'ʁ', 657);
                }
                return result.ToString();

            }

            return path;

        }

        /// <summary>
        /// Appends fillers until node has count children; for count 3 and one existing child it
        /// adds two. It does nothing when the node already has count or more children. Fillers have
        /// an empty name, a null value and ValueTypeNull.
        /// </summary>
        private void PadChildren(JsonNode node, int count, int nodeType) {
            int i = node.GetChildren().CountItems();

            for (; i < count; i++) {
                JsonNode filler = new JsonNode(nodeType, "", (string)null, JsonNode.ValueTypeNull);
                node.AddChild(filler);
            }
        }

        /// <summary>
        /// Works from the cursor on a named node, with positions holding one index per bracket
        /// level; "m[1][0]" gives {1, 0}. Callers only reach here with nodeType set to
        /// NodeTypeArray, so inner levels are padded and created as arrays.
        /// </summary>
        private void AddIndexed(int[] positions, bool isLast, int nodeType, string text, int valueType) {

            JsonNode created = null;

            // A node that is not yet an array has its current content wrapped as element 0. For
            // example, "a"="x" followed by "a[1]"="y" gives the array ["x", "y"].
            if (state.Node.GetNodeType() != JsonNode.NodeTypeArray) {
                if (state.Node.GetNodeType() == JsonNode.NodeTypeValue)
                    created = new JsonNode(JsonNode.NodeTypeValue, "", state.Node.GetValue(), state.Node.GetValueType());
                else{
                    created = new JsonNode(JsonNode.NodeTypeObject, "", "", JsonNode.ValueTypeNone, state.Node.GetChildren());
                }
                state.Node.SetNodeType(JsonNode.NodeTypeArray);
                state.Node.ClearChildren();
                state.Node.AddChild(created);
                created = null;
            }

            for (int p = 0; p < positions.Length; p++) {

                if (isLast) {
                    // Padding first makes the child count at least the index; fillers at the last
                    // level are values for a leaf and objects otherwise.
                    PadChildren(state.Node, positions[p], p == positions.Length - 1 ? JsonNode.NodeTypeValue : nodeType);
                }
                else {
                    PadChildren(state.Node, positions[p], p == positions.Length - 1 ? JsonNode.NodeTypeObject : nodeType);
                }

                // An index equal to the child count means a new element is appended; a smaller
                // index reuses the element already there.
                if (positions[p] == state.Node.GetChildren().CountItems()) {
                    if (p == positions.Length - 1) {
                        if (isLast) {
                            // A leaf element is skipped only when text is null and valueType is
                            // not ValueTypeNull; the cursor then stays on the array.
                            if (!(text == null && valueType != JsonNode.ValueTypeNull)) {
                                created = new JsonNode(JsonNode.NodeTypeValue, "", text, valueType);
                            }
                        }
                        else {
                            created = new JsonNode(JsonNode.NodeTypeObject, "", "");
                        }
                    }
                    else {
                        created = new JsonNode(nodeType, "", "");
                    }

                    if (created != null) {
                        state.Node.AddChild(created);
                        state.Node = created;
                    }
                }
                else {

                    // The existing element at this index becomes the cursor.
                    state.Node = state.Node.GetChild(positions[p]);

                    if (p == positions.Length - 1) {
                        if (isLast) {
                            // A reused element is given the leaf value only when it has no
                            // children, so nested content is never replaced by a value.
                            if (state.Node.GetChildren().CountItems() == 0) {
                                state.Node.SetNodeType(JsonNode.NodeTypeValue);
                                state.Node.SetValue(text);
                                state.Node.SetValueType(valueType);
                            }
                        }
                        else {
                            state.Node.SetNodeType(JsonNode.NodeTypeObject);
                        }
                    }
                    else {

                        // Reaching an existing element at an inner level makes it an array for the
                        // next index.
                        state.Node.SetNodeType(JsonNode.NodeTypeArray);
                    }

                }

            }

        }

        public void SetTextValue(string value) {
            state.Name = value;
        }

        public void ReserveTail(string value) {

        }

        public void ReserveHead(string value) {

        }

        public void ReserveSuffix(string value) {

        }

        /// <summary>
        /// Reads every bracket index of a segment in order, so "b[2][0]" gives {2, 0}. Without a
        /// ']' past the first character it returns {-1}, meaning no index.
        /// </summary>
        private int[] ParseIndexes(string part) {
            int[] result;
            string[] segments;
            int i, start;

            if (SocketSupport.IndexOfChar(part, ']', 986, 924) > 0)
            {
                segments = (string[])FileUtils.SplitByChar(part, true, ']');
                result = new int[segments.Length];
                for (i = 0; i < segments.Length; i++) {

                    try {

                        start = SocketSupport.IndexOfChar(segments[i], '[', 921, 991);
                        result[i] = FileUtils.ParseIntOrThrow(OpmlReader.SliceFrom<string>(segments[i], start + 1, 56, 54));
                    }
                    catch (Exception exf) {
                        // Any non-integer index raises RSBException, which AddPathWithKind turns
                        // into a BusException.
                        throw new MelmeTro.RSBException("JsonWriter Error", "Illegal XPath, predicate only supports indicies. XPath=" + part);
                    }
                }
            }
            else {
                result = new int[1];
                result[0] = -1;
            }
            return result;
        }

        /// <summary>
        /// Returns the name before the first '['; "b[2]" gives "b".
        /// </summary>
        private string StripPredicate(string part) {
            int start = SocketSupport.IndexOfChar(part, '[', 358, 288);
            if (start >= 0)
                return TextCodec.Substring(part, 0, start);
            return part;
        }

        /// <summary>
        /// Writes the top-level nodes one after another, and returns an empty string when the
        /// output is just "[]" or "{}".
        /// </summary>
        public override string ToString() {
            TextBuilder result = new TextBuilder();
            for (int i = 0; i < state.Spec.CountItems(); i++)
                ((JsonNode)state.Spec.PeekAt(i)).WriteTo("", result, defaultKind);
            if (TextHelper2.Matches(EdiHelpers.FormatAsString<object>(result, '˙', 671), "[]", 142, 185) || TextHelper2.Matches(EdiHelpers.FormatAsString<object>(result, '"', 100), "{}", 515, 564))
            {
                return "";
            }
            else
            {
                return result.ToString();
            }
        }
    }
}
