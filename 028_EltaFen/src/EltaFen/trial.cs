/*
 * Keeps a static registry of entries, each keyed by a table path and holding an attribute table
 * copied from an item plus an optional item array, and answers lookups against it. Registration
 * runs under a shared lock object, while the lookup methods read the same registry without taking
 * it. ResolveAttributeChain reads an "...otherattrs" attribute as a ';'-separated list of
 * name=value pairs. The column-map builders and ExpandTemplates use that data to build maps and to
 * fill "{name}" placeholders in a chosen pattern. Localizer builds RSBException instances whose
 * text is translated for the current locale and formatted with arguments, and LockHolder wraps a
 * ReaderWriterLock.
 */
using System;
using System.Collections;

namespace EltaFen
{
    internal class Localizer {
        public static string DefaultLocale="en";
        public static string JapaneseLocale="jp";
        /// <summary>
        /// Starts at DefaultLocale, so messages are used untranslated until SetLocale picks another
        /// locale.
        /// </summary>
        private static string currentLocale=DefaultLocale;

        /// <summary>
        /// The monitor entered through LockObject is the old locale string, and the finally exits
        /// that same object, so the exit still matches after currentLocale has been reassigned.
        /// </summary>
        public static void SetLocale(string locale) {
            string previous = currentLocale;
            MelmeTro.FeedOps.Diff.LockObject<object>(previous, 315, 347);
            try {
                currentLocale = locale;
            } finally {
                System.Threading.Monitor.Exit(previous);
            }
        }

        /// <summary>
        /// Yields "" whenever StringHelper.EX(message) holds, so those messages are dropped, not
        /// formatted.
        /// </summary>
        private static string FormatArguments(string message, object[] args) {
            string result = "";
            if (!StringHelper.EX(message)) {
                result = (string)RsaKeyParts.FormatMessage<string>(message, args, 829, 868);
            }
            return result;
        }

        /// <summary>
        /// The name doubles as the lookup key and the fallback text. It is passed to source.lN only
        /// when a source is given and currentLocale differs from DefaultLocale. args must be
        /// non-null, because its Length is read; an empty array skips formatting.
        /// </summary>
        public static string LookupMessage(ErrorSource source, string name, object[] args) {
            string message = name;
            bool useDefault = source == null || S3FileService.S3Location.StringEquals<string, string>(currentLocale, DefaultLocale, 878, 788);
            if (!useDefault) {
                message = source.lN(currentLocale, message);
            }
            if (args.Length > 0) {
                message = FormatArguments(message, args);
            }
            return message;
        }

        public static MelmeTro.RSBException CreateError(ErrorSource source, string code, string name, object[] args) {
            return BuildError(source, code, name, null, args);
        }

        /// <summary>
        /// The message is resolved before construction. When inner is present,
        /// StringHelper.Mq(inner) is also attached to the new exception, in addition to passing
        /// inner as its cause.
        /// </summary>
        public static MelmeTro.RSBException BuildError(ErrorSource source, string code, string name, Exception inner, object[] args) {
            string message = LookupMessage(source, name, args);
            MelmeTro.RSBException error = new MelmeTro.RSBException(code, message, inner);
            if (inner != null) {
                QuadeRix.RestrictKeyword.SetExceptionDetails<MelmeTro.RSBException, string>(error, StringHelper.Mq(inner), '̖', 'Ϳ');
            }
            return error;
        }
    }
    /// <summary>
    /// RSBException的派生异常类.
    /// </summary>
    internal class LocalizedException : MelmeTro.RSBException {
        /// <summary>
        /// Both constructors pass an empty code to RSBException; the second derives its message
        /// from the wrapped exception.
        /// </summary>
        public LocalizedException(string message):base("",message){}
        public LocalizedException(Exception inner):base("",(string)ErrorText.l<Exception>(inner,'ɱ',638),inner){}

        internal sealed class ByteTables {
            internal int Position;
            internal bool Found;
        }
    }
    /// <internalonly/>
    /// <summary>
    /// 线程安全读写锁类
    /// </summary>
    internal class LockHolder {
        private System.Threading.ReaderWriterLock readerWriterLock=new System.Threading.ReaderWriterLock();
        public LockHolder(){ readerWriterLock=new System.Threading.ReaderWriterLock(); }
        public void AcquireWriterLock(){ReadOnlyItemException.U<System.Threading.ReaderWriterLock>(this.readerWriterLock,1000,977,'ϣ');}
        public void ReleaseWriterLock(){AttributeAccessor.L<System.Threading.ReaderWriterLock>(this.readerWriterLock,805,840);}
        public void AcquireReaderLock(){CharBuffer2.s<System.Threading.ReaderWriterLock>(this.readerWriterLock,1000,1015,'\u0381');}
        public void ReleaseReaderLock(){EventRunner.E<System.Threading.ReaderWriterLock>(this.readerWriterLock,'ǣ','ƚ');}
    }
    internal class AttributeRegistry {
        private AttributeRegistry(){}
        /// <summary>
        /// 存储某数据库条目.
        /// </summary>
        /// <param name="item">需要存储的条目.</param>
        /// <param name="tablePath">TablePath</param>
        public static void Register(MelmeTro.RSBItem item,string tablePath){RegisterWithItems(item,tablePath,(MelmeTro.RSBItem[])null);}
        /// <summary>
        /// 存储某数据库条目.
        /// </summary>
        /// <param name="item">需要存储的条目.</param>
        /// <param name="tablePath">TablePath</param>
        /// <param name="items">表格信息(可忽略).</param>
        public static void RegisterWithItems(MelmeTro.RSBItem item, string tablePath, MelmeTro.RSBItem[] items) {
            // The object is kept in a local so the finally exits the same monitor that LockObject
            // was given, even on the early return below.
            object lockTarget;
            MelmeTro.FeedOps.Diff.LockObject<object>(lockTarget = syncRoot, 904, 1000);
            try {
                IEnumerator enumerator = (IEnumerator)ResourcePath.GetItemsEnumerator<ArrayList>(entries, 'ʃ', 'ʆ');
                try {
                    // The first registration for a path is kept: if any existing key satisfies
                    // StringHelper.qX against tablePath, the method returns without copying
                    // attributes or replacing the items.
                    while (enumerator.MoveNext()) {
                        ItemEntry entry = (ItemEntry)enumerator.Current;
                        if (StringHelper.qX(entry.Key, tablePath)) {
                            return;
                        }
                    }
                } finally {
                    IDisposable disposable = enumerator as IDisposable;
                    if (disposable != null) {
                        disposable.Dispose();
                    }
                }
                // Attributes are copied one by one into a new table, so later changes to the item
                // do not reach the stored entry.
                AttributeTable attributes = new AttributeTable();
                for (int index = 0; index < item.ListAttrs().Length; index++) {
                    string name = item.ListAttrs()[index];
                    attributes.p(name, item.GetAttr(name));
                }
                ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(entries, new ItemEntry(tablePath, attributes, items), 931, 933);
            } finally {
                System.Threading.Monitor.Exit(lockTarget);
            }
        }
        /// <summary>
        /// 从指定表格中取得特定的额外属性.
        /// </summary>
        /// <param name="tablePath">表格表达式</param>
        /// <param name="name">额外属性名称.</param>
        public static string FindAttributeValue(string tablePath, string name) {
            // The first entry that matches and holds the lower-cased name answers the lookup. A
            // matching entry without that name does not stop the scan, and "" is returned when
            // nothing matches.
            for (int index = 0; index < entries.m(); index++) {
                ItemEntry entry = (ItemEntry)entries.E(index);
                if (StringHelper.qX(entry.Key, tablePath)) {
                    if (AesDecryptStream.TableHasKey<object, Hashtable>(entry.Attributes, ObjectStack.ToLowerText<string>(name, 410, 423), 'u', 94)) {
                        return (string)entry.Attributes.X(ObjectStack.ToLowerText<string>(name, 368, 333));
                    }
                }
            }
            return "";
        }
        /// <summary>
        /// 检查字符串数组中是否包含指定的字符串.
        /// </summary>
        public static bool ContainsString(string[] values, string value) {
            for (int index = 0; index < values.Length; index++) {
                if (StringHelper.qX(values[index], value)) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 取得条目属性.
        /// </summary>
        /// <param name="name">属性名</param>
        /// <param name="item">条目</param>
        public static string GetItemAttribute(string name, MelmeTro.RSBItem item) {
            // An RSBException from GetAttr is swallowed, so a missing attribute reads as "".
            string value = "";
            try {
                value = item.GetAttr(name);
            } catch (MelmeTro.RSBException) {
            }
            return value;
        }
        /// <summary>
        /// 获取特定条目的属性的值.
        /// </summary>
        public static string ResolveAttribute(string attribute, string name, string tablePath) {
            return ResolveAttributeChain(attribute, name, null, tablePath, null);
        }
        /// <summary>
        /// 获取特定条目的属性的值.
        /// </summary>
        public static string ResolveAttributeInContext(string attribute, string name, MelmeTro.RSBContext context, string tablePath) {
            return ResolveAttributeChain(attribute, name, context, tablePath, null);
        }
        /// <summary>
        /// 获取特定条目的属性的值.
        /// </summary>
        public static string ResolveAttributeChain(string attribute, string name, MelmeTro.RSBContext context, string tablePath, MelmeTro.RSBItem item) {
            // The lookup key is attribute joined with "otherattrs", and it is looked up under
            // tablePath. When StringHelper.EX holds for the found text and an item is supplied,
            // the item's own attribute wins over parsing; an RSBException on either path gives "".
            string otherAttrs = "";
            try {
                otherAttrs = FindAttributeValue(tablePath, EventDispatcher.JoinPair<string, string>(attribute, "otherattrs", 993, 933));
                if (StringHelper.EX(otherAttrs) && item != null) {
                    return item.GetAttr(name);
                }
            } catch (MelmeTro.RSBException) {
                return "";
            }
            string[] pairs = (string[])StringHelper.EE(otherAttrs, ";");
            for (int index = 0; index < pairs.Length; index++) {
                // Each piece is split at its first '=' only, so "a=b=c" gives key "a" and value
                // "b=c". A matching piece with no '=' returns "", and the first piece whose key
                // matches wins.
                string[] parts = (string[])CallKeyword.SplitString<string>(pairs[index], new char[] { '=' }, 2, '\u008A', 201);
                if (StringHelper.qX(name, parts[0])) {
                    return parts.Length > 1 ? parts[1] : "";
                }
            }
            return "";
        }
        /// <summary>
        /// 获取特定表格的条目列表.
        /// </summary>
        public static MelmeTro.RSBItem[] GetItemsByKey(string tablePath) {
            // Returns the Items of the first matching entry. It is null when no entry matches, and
            // also when the entry was stored through Register, which passes no items.
            IEnumerator enumerator = (IEnumerator)ResourcePath.GetItemsEnumerator<ArrayList>(entries, 'ϓ', 'ϖ');
            try {
                while (enumerator.MoveNext()) {
                    ItemEntry entry = (ItemEntry)enumerator.Current;
                    if (StringHelper.qX(tablePath, entry.Key)) {
                        return entry.Items;
                    }
                }
            } finally {
                IDisposable disposable = enumerator as IDisposable;
                if (disposable != null) {
                    disposable.Dispose();
                }
            }
            return null;
        }
        /// <summary>
        /// 获取条目列表的额外属性信息.
        /// </summary>
        public static AttributeTable BuildColumnMap(string attribute, MelmeTro.RSBContext context, MelmeTro.RSBItem[] items, bool columnFirst) {
            // A null context yields an empty map. With columnFirst, the "columnname" value is
            // given to map.p first and the lower-cased attribute value second; otherwise the order
            // is swapped.
            AttributeTable map = new AttributeTable();
            if (context != null) {
                try {
                    for (int index = 0; index < items.Length; index++) {
                        MelmeTro.RSBItem item = items[index];
                        string columnName = item.GetAttr("columnname");
                        string value = "";
                        if (!StringHelper.EX(item.GetAttr(attribute))) {
                            value = item.GetAttr(attribute);
                        }
                        if (columnFirst) {
                            map.p(columnName, ObjectStack.ToLowerText<string>(value, 672, 669));
                        } else {
                            map.p(ObjectStack.ToLowerText<string>(value, 387, 446), columnName);
                        }
                    }
                } catch (Exception) {
                }
                string[] names = context.GetInputItem().ListAttrs("*otherattrs");
                for (int index = 0; index < names.Length; index++) {
                    string name = names[index];
                    // The prefix before "otherattrs" becomes the attribute name, for example
                    // "fontotherattrs" gives "font". Its value is resolved with a null table path,
                    // so the lookup runs against the entry registered under a null key, if there
                    // is one.
                    string attributeName = ByteConverter.SubstringRange(name, 0, ConnectionOptions.IndexOfText<string, string>(name, "otherattrs", 973, 964));
                    if (columnFirst) {
                        map.p(attributeName, ResolveAttributeInContext(attributeName, attribute, context, (string)null));
                    } else {
                        map.p(ResolveAttributeInContext(attributeName, attribute, context, (string)null), attributeName);
                    }
                }
            }
            return map;
        }
        /// <summary>
        /// 获取条目列表的额外属性信息.
        /// </summary>
        public static AttributeTable BuildItemColumnMap(string tablePath, string attribute, ItemList2<MelmeTro.RSBItem> items, bool columnFirst) {
            // Same column mapping as BuildColumnMap, but it reads an ItemList2 and needs no
            // context. The second pass takes the otherattrs names from the registered attributes
            // of tablePath, not from a context.
            AttributeTable map = new AttributeTable();
            try {
                ItemEnumerator<MelmeTro.RSBItem> itemEnumerator = (ItemEnumerator<MelmeTro.RSBItem>)items.Q();
                try {
                    while (itemEnumerator.MoveNext()) {
                        MelmeTro.RSBItem item = (MelmeTro.RSBItem)itemEnumerator.Q;
                        string columnName = item.GetAttr("columnname");
                        string value = "";
                        if (!StringHelper.EX(item.GetAttr(attribute))) {
                            value = item.GetAttr(attribute);
                        }
                        if (columnFirst) {
                            map.p(columnName, ObjectStack.ToLowerText<string>(value, 184, 133));
                        } else {
                            map.p(ObjectStack.ToLowerText<string>(value, 184, 133), columnName);
                        }
                    }
                } finally {
                    if (itemEnumerator != null) {
                        ((IDisposable)itemEnumerator).Dispose();
                    }
                }
            } catch (Exception) {
            }
            IEnumerator enumerator = (IEnumerator)ResourcePath.GetItemsEnumerator<ArrayList>(entries, 'ũ', 'Ŭ');
            try {
                while (enumerator.MoveNext()) {
                    ItemEntry entry = (ItemEntry)enumerator.Current;
                    if (StringHelper.qX(entry.Key, tablePath)) {
                        IDictionaryEnumerator attributes = (IDictionaryEnumerator)MelmeTro.FileOps.ListDir.GetEntryEnumerator<Hashtable>(entry.Attributes, 52, 'B');
                        try {
                            while (attributes.MoveNext()) {
                                DictionaryEntry pair = (DictionaryEntry)attributes.Current;
                                string name = (string)ProxyChannel.GetEntryKey(ref pair, 648, 664);
                                // Only keys that pass ContainsHelper.R against "otherattrs" are
                                // used; their prefix is resolved through ResolveAttribute under
                                // the same tablePath.
                                if (ContainsHelper.R<string, string>(name, "otherattrs", 382, 331)) {
                                    string attributeName = ByteConverter.SubstringRange(name, 0, ConnectionOptions.IndexOfText<string, string>(name, "otherattrs", 505, 496));
                                    if (columnFirst) {
                                        map.p(attributeName, ResolveAttribute(attributeName, attribute, tablePath));
                                    } else {
                                        map.p(ResolveAttribute(attributeName, attribute, tablePath), attributeName);
                                    }
                                }
                            }
                        } finally {
                            IDisposable disposable = attributes as IDisposable;
                            if (disposable != null) {
                                disposable.Dispose();
                            }
                        }
                    }
                }
            } finally {
                IDisposable disposable = enumerator as IDisposable;
                if (disposable != null) {
                    disposable.Dispose();
                }
            }
            return map;
        }
        /// <summary>
        /// Convenience overloads differ only in their defaults: group "TablePath", separator ";"
        /// and usePrefix true, unless the caller overrides them.
        /// </summary>
        public static string ResolveTablePath(string tablePath,string attribute,ItemList2<TemplatePart> parts,string basePath){return ExpandTemplates(tablePath,attribute,parts,basePath,"TablePath",";",true);}
        public static string ResolveTableWithSeparator(string tablePath,string attribute,ItemList2<TemplatePart> parts,string basePath,string group,string separator){return ExpandTemplates(tablePath,attribute,parts,basePath,group,separator,true);}
        public static string ResolveTableWithFlag(string tablePath,string attribute,ItemList2<TemplatePart> parts,string basePath,string group,bool usePrefix){return ExpandTemplates(tablePath,attribute,parts,basePath,group,";",usePrefix);}
        public static string ResolveTableWithDefault(string tablePath,string attribute,ItemList2<TemplatePart> parts,string basePath,string group){return ExpandTemplates(tablePath,attribute,parts,basePath,group,";",true);}
        /// <summary>
        /// 用模板部分替换表格表达式中的占位符.
        /// </summary>
        public static string ExpandTemplates(string tablePath, string attribute, ItemList2<TemplatePart> parts, string basePath, string group, string separator, bool usePrefix) {
            string result = "";
            // The lookup key is the lower-cased group joined with the lower-cased attribute, so
            // group "TablePath" with attribute "X" queries the joined "tablepath" and "x".
            string value = FindAttributeValue(tablePath, EventDispatcher.JoinPair<string, string>(ObjectStack.ToLowerText<string>(group, 862, 867), ObjectStack.ToLowerText<string>(attribute, 736, 733), 855, 787));
            string[] candidates = (string[])StringHelper.EE(value, separator);
            // Swap sort by count of '{', most first, so the pattern with the most placeholders is
            // tried first. For example, "b{x};a{x}{y}" is tried as "a{x}{y}" and then "b{x}".
            for (int outer = 0; outer < candidates.Length; outer++) {
                for (int inner = outer + 1; inner < candidates.Length; inner++) {
                    int outerCount = 0;
                    int innerCount = 0;
                    for (int index = 0; index < ConnectionBase.MeasureLength<string>(candidates[outer], 620, 'ɸ'); index++) {
                        if (CharAccessor.V<string>(candidates[outer], index, '˧', 684) == '{') {
                            outerCount++;
                        }
                    }
                    for (int index = 0; index < ConnectionBase.MeasureLength<string>(candidates[inner], 743, '˳'); index++) {
                        if (CharAccessor.V<string>(candidates[inner], index, 'Ž', 310) == '{') {
                            innerCount++;
                        }
                    }
                    if (innerCount > outerCount) {
                        string swap = candidates[outer];
                        candidates[outer] = candidates[inner];
                        candidates[inner] = swap;
                    }
                }
            }
            // The parts list is changed in place: a part whose placeholder was replaced is removed
            // from it. The removed parts are appended back only when the candidate still has
            // braces, so after a successful match the caller's list has lost them.
            for (int index = 0; index < candidates.Length; index++) {
                ItemList2<TemplatePart> used = new ItemList2<TemplatePart>();
                result = candidates[index];
                // position advances only when no replacement happened. After a removal the same
                // position is read again, so the loop ends once every remaining part has been
                // tried.
                int position = 0;
                while (position < parts.b()) {
                    TemplatePart part = (TemplatePart)parts.Q(position);
                    // With usePrefix, a part built without a prefix has Prefix "", so its
                    // placeholder is "{}".
                    string name = usePrefix ? part.Prefix : part.Name;
                    string placeholder = AttributeEncoder.JoinText<string, string, string>("{", ObjectStack.ToLowerText<string>(name, 447, 386), "}", '͍', 795);
                    if (MelmeTro.BeldeVio.GetProfile.ContainsText<string, string>(result, placeholder, 767, 682)) {
                        result = MelmeTro.BeldeVio.ListFormatters.ReplaceText<string, string, string>(result, placeholder, part.Format, 639, 'ȿ');
                        used.Add(part);
                        parts.Remove(part);
                    } else {
                        position++;
                    }
                }
                // The first candidate left with neither '{' nor '}' is accepted. For example, with
                // only part x mapped to "1", "a{x}{y}" becomes "a1{y}" and is rejected, then
                // "b{x}" becomes "b1" and is accepted.
                if (ItemFilter.IndexOfChar<string>(result, '{', 86, 92) == -1 && ItemFilter.IndexOfChar<string>(result, '}', 253, 247) == -1) {
                    break;
                }
                ItemEnumerator<TemplatePart> restore = (ItemEnumerator<TemplatePart>)used.Q();
                try {
                    while (restore.MoveNext()) {
                        parts.Add((TemplatePart)restore.Q);
                    }
                } finally {
                    if (restore != null) {
                        ((IDisposable)restore).Dispose();
                    }
                }
            }
            // The result is treated as resolved unless it still holds both braces; then basePath
            // is prefixed, so "b1" with basePath "p/" gives "p/b1". An empty candidate array
            // returns basePath alone, and a result with both braces gives "".
            int open = result.IndexOf('{');
            int close = result.IndexOf('}');
            if (open == -1 || close == -1) {
                return basePath + result;
            }
            return "";
        }
        /// <summary>
        /// 合并两个条目数组.
        /// </summary>
        public static MelmeTro.RSBItem[] ConcatItems(MelmeTro.RSBItem[] first, MelmeTro.RSBItem[] second) {
            // Both arrays must be non-null; the result holds first's items followed by second's.
            MelmeTro.RSBItem[] result = new MelmeTro.RSBItem[second.Length + first.Length];
            // Starts at -1 because each copy pre-increments target before writing.
            int target = -1;
            for (int index = 0; index < first.Length; index++) {
                target++;
                result[target] = first[index];
            }
            for (int index = 0; index < second.Length; index++) {
                target++;
                result[target] = second[index];
            }
            return result;
        }
        /// <summary>
        /// Static and shared by every caller; RegisterWithItems changes it only while holding
        /// syncRoot.
        /// </summary>
        private static ItemRegistry<ItemEntry> entries = new ItemRegistry<ItemEntry>();
        /// <summary>
        /// 全局互锁对象.
        /// </summary>
        private static readonly object syncRoot = new object();
        /// <summary>
        /// Key is the table path that the lookups match against; Items stays null for entries
        /// stored through Register.
        /// </summary>
        public sealed class ItemEntry {
            public AttributeTable Attributes;
            /// <summary>
            /// TablePath
            /// </summary>
            public string Key;
            public MelmeTro.RSBItem[] Items;
            public ItemEntry(string key, AttributeTable attributes, MelmeTro.RSBItem[] items) {
                Attributes = attributes;
                Key = key;
                Items = items;
            }
        }
        /// <summary>
        /// ExpandTemplates reads Prefix or Name to build the "{...}" placeholder and substitutes
        /// Format. Constructors that are not given a prefix or suffix set them to "".
        /// </summary>
        public sealed class TemplatePart {
            public string Name;
            public string Format;
            public string Prefix;
            public string Suffix;
            public TemplatePart(string name,string format){
                this.Name = name;
                Format = format;
                Prefix = "";
                Suffix = "";
            }
            public TemplatePart(string name, string format, string prefix, string suffix) {
                this.Name = name;
                Format = format;
                Prefix = prefix;
                Suffix = suffix;
            }
            public TemplatePart(string name, string format, string suffix) {
                this.Name = name;
                Format = format;
                Prefix = "";
                Suffix = suffix;
            }
        }
    }
}
