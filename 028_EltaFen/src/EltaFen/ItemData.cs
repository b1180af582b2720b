/*
 * Stores named values in numbered slots: attributes maps each name to an int slot, and values
 * holds what sits in each slot, which is a string, an ObjectList of several values, or null.
 * Lookups go through FindIndex, which tries the exact name and then each scope name as a
 * "scope:name" prefix. Writers such as SetObject and AddValue reuse the slot FindIndex finds, or
 * take a fresh one from NextSlot. AddValue turns a slot into a list when a name gets a second
 * value, and PositionIndex remembers slots first given null so that null survives as the list's
 * first entry. CollectMatches, Clone and CopyFrom walk the attribute keys to filter or copy them.
 */
using System;
using System.IO;
using MelmeTro;

namespace EltaFen
{
    internal sealed class ItemData
    {
        // Fields
        private const int MaxIndex = 4096;
        /// <summary>
        /// Maps each name to its slot number, stored as a boxed int that IndexOf, FindIndex, Clone
        /// and NextSlot read back with an (int) cast.
        /// </summary>
        private ArgumentTable attributes = new ArgumentTable();
        /// <summary>
        /// Slot contents, indexed by the numbers kept in attributes; the list can be shorter than a
        /// mapped slot number until StoreItemAt grows it.
        /// </summary>
        private ObjectList values = new ObjectList();
        /// <summary>
        /// Prefixes that FindIndex tries in order when a bare name, one without a colon, is not
        /// found directly.
        /// </summary>
        private ObjectList scopeNames = new ObjectList();
        private bool caseSensitive = false;
        /// <summary>
        /// Slot numbers whose first stored value was null, so that AddValue can keep that null as
        /// the first list entry when a second value arrives.
        /// </summary>
        internal ItemRegistry<int> PositionIndex = new ItemRegistry<int>();

        // Methods
        public bool GetCaseSensitive()
        {
            return caseSensitive;
        }

        /// <summary>
        /// Only the switch from case-sensitive to case-insensitive is refused, and only once
        /// attributes exist; passing true never throws.
        /// </summary>
        public void SetCaseSensitive(bool value)
        {
            if (!value && attributes.Size() > 0)
            {
                throw new RSBException("RSBItem", "An item that already has attributes cannot be changed from case-sensitive to case-insensitive.");
            }
            caseSensitive = value;
        }

        public ArgumentTable GetAttributes()
        {
            return attributes;
        }

        public void SetAttributes(ArgumentTable table)
        {
            attributes = table;
        }

        /// <summary>
        /// Looks up the exact name only, without the scope-name fallback that FindIndex adds, and
        /// returns -1 when the name is absent.
        /// </summary>
        public int IndexOf(string name)
        {
            if (attributes.ContainsKey(name))
            {
                return (int)attributes.Get(name);
            }
            return -1;
        }

        public ObjectList GetItemList()
        {
            return values;
        }

        /// <summary>
        /// Checks the range before delegating, so an out-of-range index is reported here instead of
        /// being silently dropped by StoreItemAt.
        /// </summary>
        public void SetItemAt(string value, int index)
        {
            if (index < 0 || index > MaxIndex)
            {
                throw new RSBException("rsb:item", "Invalid index " + index);
            }
            this.StoreItemAt(value, index);
        }

        /// <summary>
        /// Grows the list to index + 1 before writing, e.g. index 3 on a one-element list makes it
        /// four long; out-of-range indexes are ignored without an error.
        /// </summary>
        public void StoreItemAt(object value, int index)
        {
            if (index >= 0 && index <= MaxIndex)
            {
                if (values.Size() < index + 1)
                {
                    values.SetSize(index + 1);
                }
                values.SetElementAt(value, index);
            }
        }

        /// <summary>
        /// A name that is not found gives index -1, which GetItemAt turns into null.
        /// </summary>
        public object GetValue(string name)
        {
            int index = this.FindIndex(name);
            return GetItemAt(index);
        }

        public object GetItemAt(int index)
        {
            // index + 1 <= Size is the same test as index < Size.
            if (index >= 0 && index + 1 <= values.Size())
            {
                return values.Get(index);
            }
            return null;
        }

        /// <summary>
        /// position picks an entry in a multi-value slot; a plain string answers only position 0,
        /// and a missing slot or a position past the list's end gives null.
        /// </summary>
        public string GetStringAt(int index, int position)
        {
            string result = null;
            if (index >= 0 && index + 1 <= values.Size())
            {
                object value = values.Get(index);
                if (value is string && position == 0)
                {
                    result = (string)value;
                }
                else if (value is ObjectList)
                {
                    if (((ObjectList)value).Size() > position)
                    {
                        // Entries of a multi-value slot are cast to string here.
                        result = (string)((ObjectList)value).Get(position);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Presents a single string as a one-element list so callers can treat both slot shapes
        /// alike; a stored list is returned as that same object, and a name with no value gives
        /// null.
        /// </summary>
        public ObjectList GetListOf(string name)
        {
            ObjectList result = null;
            object value = GetValue(name);
            if (value is string)
            {
                result = new ObjectList();
                result.Add(value);
            }
            else if (value is ObjectList)
            {
                result = (ObjectList)value;
            }
            return result;
        }

        public void SetItems(ObjectList list)
        {
            values = list;
        }

        public ObjectList GetScopeNames()
        {
            return scopeNames;
        }

        public void SetScopeNames(ObjectList list)
        {
            scopeNames = list;
        }

        /// <summary>
        /// For each attribute key, splits it at the first colon into a prefix and a name, and puts
        /// keys that match the filter into matches with an empty value. For example "ns:title"
        /// gives prefix "ns" and name "title", while "a@b:c" keeps the whole key as the name
        /// because its colon comes after the '@'.
        /// </summary>
        public void CollectMatches(StreamInfo filter, ArgumentTable matches, bool recursive)
        {
            ListCursor cursor = ValueConverter.GetKeyCursor(attributes);
            while (cursor.HasNext())
            {
                bool prefixMatched = false;
                bool nameMatched = false;
                string key = (string)cursor.Next();
                string prefix = "";
                string name = "";
                int colon = key.IndexOf(':');
                if (colon != -1)
                {
                    int at = key.IndexOf('@');
                    if (at >= 0 && colon > at)
                    {
                        colon = -1;
                    }
                }
                if (colon != -1)
                {
                    prefix = ByteConverter.SubstringRange(key, 0, colon);
                    name = ByteConverter.SubstringFrom(key, colon + 1);
                }
                else
                {
                    name = key;
                }
                // With a Source pattern the prefix is wildcard-matched; without one, only
                // unprefixed keys pass, unless feature 5 is supported and Tag is "*", which lets
                // every prefix through.
                if (filter.Source != null)
                {
                    if (WildcardMatcher2.MatchCore(prefix, filter.Source))
                    {
                        prefixMatched = true;
                    }
                }
                else
                {
                    if (string.Equals(prefix, ""))
                    {
                        prefixMatched = true;
                    }
                    if (ServerFeatures.IsFeatureSupported(5) && string.Equals(filter.Tag, "*"))
                    {
                        prefixMatched = true;
                    }
                }
                if (filter.Tag != null)
                {
                    // IsClosed selects wildcard matching of the name; otherwise the name must
                    // equal Tag exactly, and a null Tag matches nothing.
                    if (filter.IsClosed)
                    {
                        if (WildcardMatcher2.MatchCore(name, filter.Tag))
                        {
                            nameMatched = true;
                        }
                    }
                    else if (string.Equals(filter.Tag, name))
                    {
                        nameMatched = true;
                    }
                }
                // Nothing is added while filter.IsReady is set, even when both the prefix and the
                // name match.
                if (prefixMatched && nameMatched && !filter.IsReady)
                {
                    matches.Put(key, "");
                }
            }
        }

        /// <summary>
        /// Tries the exact name first. A bare name without a colon then falls back to each scope in
        /// order, e.g. scopes ["x","y"] and name "title" try "x:title", then "y:title", and stop at
        /// the first hit.
        /// </summary>
        public int FindIndex(string name)
        {
            object index = attributes.Get(name);
            if (index == null && name.IndexOf(':') == -1)
            {
                for (int i = 0; i < scopeNames.Size(); i++)
                {
                    string scope = (string)scopeNames.ElementAt(i);
                    index = attributes.Get(scope + ":" + name);
                    if (index != null)
                    {
                        break;
                    }
                }
            }
            if (index == null)
            {
                return -1;
            }
            return (int)index;
        }

        /// <summary>
        /// Delegates to SetString and returns true in every case.
        /// </summary>
        public bool TrySetValue(string name, string value, bool overwrite)
        {
            SetString(name, value);
            return true;
        }

        /// <summary>
        /// Adds rather than replaces: a second value for a name turns the slot into an ObjectList,
        /// and later values are appended to that list.
        /// </summary>
        public void AddValue(string name, string value)
        {
            int index = this.FindIndex(name);
            if (index == -1)
            {
                // New slots are numbered past every slot in use, so indexes never collide.
                index = NextSlot();
                attributes.Put(name, index);
                this.StoreItemAt(value, index);
                if (value == null)
                {
                    PositionIndex.Add(index);
                }
            }
            else
            {
                // The slot number can lie past the end of values; such a slot counts as empty.
                object existing = null;
                if (values.Size() > index)
                {
                    existing = values.Get(index);
                }
                if (existing == null)
                {
                    // A slot listed in PositionIndex had null stored on purpose, so the null is
                    // kept as the first list entry and the slot is dropped from tracking.
                    int position = PositionIndex.IndexOf(index);
                    if (position >= 0)
                    {
                        ObjectList list = new ObjectList();
                        list.Add(null);
                        list.Add(value);
                        this.StoreItemAt(list, index);
                        PositionIndex.RemoveElementAt(position);
                    }
                    else
                    {
                        this.StoreItemAt(value, index);
                        if (value == null)
                        {
                            PositionIndex.Add(index);
                        }
                    }
                }
                else if (existing is string)
                {
                    // Example: adding "a" and then "b" leaves the list ["a","b"] in the slot.
                    ObjectList list = new ObjectList();
                    list.Add(existing);
                    list.Add(value);
                    this.StoreItemAt(list, index);
                }
                else if (existing is ObjectList)
                {
                    ((ObjectList)existing).Add(value);
                }
            }
        }

        public void SetString(string name, string value)
        {
            SetObject(name, value);
        }

        /// <summary>
        /// Replaces whatever the slot held, and takes a new slot only when FindIndex finds none, so
        /// a scoped match is overwritten under its scoped key.
        /// </summary>
        public void SetObject(string name, object value)
        {
            int index = this.FindIndex(name);
            if (index == -1)
            {
                index = NextSlot();
                attributes.Put(name, index);
            }
            this.StoreItemAt(value, index);
        }

        /// <summary>
        /// Null clears all slot contents but keeps the name map. Otherwise the exact given name is
        /// removed from attributes, and the slot FindIndex found is nulled, which may belong to a
        /// scoped key.
        /// </summary>
        public void CopyItems(ObjectList names)
        {
            if (names == null)
            {
                values = new ObjectList();
            }
            else
            {
                for (int i = 0; i < names.Size(); i++)
                {
                    string name = (string)names.ElementAt(i);
                    int index = this.FindIndex(name);
                    if (index != -1)
                    {
                        attributes.RemoveKey(name);
                        if (values.Size() > index)
                        {
                            values.SetElementAt(null, index);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the case flag, every name-to-slot entry with its slot number unchanged, and the
        /// slot list position by position; scope names and PositionIndex start empty in the copy. A
        /// null source gives null.
        /// </summary>
        public static ItemData Clone(ItemData source)
        {
            if (source == null)
            {
                return null;
            }
            ItemData copy = new ItemData(source.GetCaseSensitive());
            ArgumentTable copyAttributes = copy.GetAttributes();
            ListCursor cursor = ValueConverter.GetKeyCursor(source.attributes);
            while (cursor.HasNext())
            {
                string key = (string)cursor.Next();
                int index = (int)source.attributes.Get(key);
                copyAttributes.Put(key, index);
            }
            ObjectList copyValues = copy.GetItemList();
            copyValues.SetSize(source.values.Size());
            for (int i = 0; i < source.values.Size(); i++)
            {
                copyValues.SetElementAt(source.values.ElementAt(i), i);
            }
            return copy;
        }

        /// <summary>
        /// Reads each source value through its source slot and writes it with SetObject, so names
        /// new to this object get fresh slots here instead of the source's numbers.
        /// </summary>
        public void CopyFrom(ItemData source)
        {
            if (source != null)
            {
                ListCursor cursor = ValueConverter.GetKeyCursor(source.attributes);
                while (cursor.HasNext())
                {
                    string key = (string)cursor.Next();
                    int index = (int)source.attributes.Get(key);
                    object value = source.GetItemAt(index);
                    SetObject(key, value);
                }
            }
        }

        
        /// <summary>
        /// Sets only the case flag; all collections start empty from their field initializers.
        /// </summary>
        public ItemData(bool caseSensitive)
        {
            this.caseSensitive = caseSensitive;
        }

        /// <summary>
        /// Returns one past the highest slot in use, counting both the list length and every mapped
        /// index, e.g. two stored slots and indexes {0, 5} give 6.
        /// </summary>
        private int NextSlot()
        {
            int next = values.Size();
            ListCursor cursor = ValueConverter.GetKeyCursor(attributes);
            while (cursor.HasNext())
            {
                int index = (int)attributes.Get((string)cursor.Next());
                if (index >= next)
                {
                    next = index + 1;
                }
            }
            return next;
        }
        
        /// <summary>
        /// Writes one "[i]=value" line per slot, each ending in CRLF.
        /// </summary>
        public override string ToString()
        {
            TextBuffer buffer = new TextBuffer();
            for (int i = 0; i < values.Size(); i++)
            {
                // A slot holding an ObjectList is printed through its own text form.
                object item = values.ElementAt(i);
                string value = item is ObjectList ? item.ToString() : (string)item;
                buffer.Append("[").Append(i).Append("]").Append("=");
                buffer.Append(value);
                buffer.Append("\r\n");
            }
            return buffer.ToString();
        }

        // Nested Types
        internal sealed class MissingFileHolder
        {
            internal FileNotFoundException Failure;
        }

        /// <summary>
        /// Holder that groups a key and a label with a FeedData.
        /// </summary>
        internal sealed class NameValueHolder
        {
            internal string Key;
            internal string Label;
            internal FeedData Details;
        }
    }
}
