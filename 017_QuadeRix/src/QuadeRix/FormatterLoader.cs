/*
 * Turns a name and a kind into a live object: an operation, a formatter, an item formatter, a feed
 * formatter or a compiled script. The processor from the script context is asked to resolve
 * candidate type names. Each getter passes its kind constant to Find, or calls ResolveType
 * directly, and turns a null result into an RSBException that carries a category and the missing
 * name. Find tries several name forms in turn and asks LoadInstance for each. LoadInstance creates
 * an object and keeps it only when GetKind gives it the requested kind. GetFunction returns method
 * metadata rather than an instance.
 */
using System;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Reflection;
using MelmeTro;

namespace QuadeRix {
    internal sealed class FormatterLoader {
        /// <summary>
        /// The field point to an operation
        /// </summary>
        public const int OperationKind = 1;
        /// <summary>
        /// The field points to a feed formatter
        /// </summary>
        public const int FormatterKind = 2;
        /// <summary>
        /// The filed points to an item formatter
        /// </summary>
        public const int ItemFormatterKind = 3;
        /// <summary>
        /// The field points to a feed level formatter
        /// </summary>
        public const int FeedFormatterKind = 4;
        /// <summary>
        /// The field points to compiled script object
        /// </summary>
        public const int ScriptKind = 5;
        /// <summary>
        /// Namespace prefix for standard RSS/Atom formatters
        /// </summary>
        public const string FormattersNamespace = "MelmeTro.Formatters.";
        /// <summary>
        /// Namespace prefix for standard RSS/Atom feed formatters
        /// </summary>
        public const string FeedFormattersNamespace = "MelmeTro.FeedFormatters.";
        /// <summary>
        /// Namespace prefix for standard RSS/Atom items formatters
        /// </summary>
        public const string ItemFormattersNamespace = "MelmeTro.ItemFormatters.";
        /// <summary>
        /// The three-argument constructor stores its name in label and its logger in descriptor;
        /// the bool option argument is not stored.
        /// </summary>
        private StreamEventsBase.ConnectionState2 state;
        /// <summary>
        /// Constructor
        /// </summary>
        public FormatterLoader() {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public FormatterLoader(string name, bool option, Logger logger) {
            state.label = name;
            state.descriptor = logger;
        }
        /// <summary>
        /// Find operation.
        /// </summary>
        /// <param name="name">Operation type</param>
        public MelmeTro.RSBOperation GetOperation(string name, ScriptContext context) {
            object found;
            // Kind 1 is OperationKind. Find returns null when no candidate name yields an
            // RSBOperation, so a type that exists but is not an operation is reported as not
            // found.
            bool missing = (found = Find(name, 1, context)) == null;
            if (missing) {
                throw new MelmeTro.RSBException("rsb:load_operation", "The operation '" + name + "' could not be found.");
            }
            // The cast holds because LoadInstance only returns objects for which GetKind gave 1,
            // and GetKind gives 1 only for RSBOperation.
            return (MelmeTro.RSBOperation)found;
        }
        /// <summary>
        /// Find formatter
        /// </summary>
        /// <param name="name">Operation type</param>
        public MelmeTro.RSBFormatter GetFormatter(string name, ScriptContext context) {
            object found;
            // Kind 2 is FormatterKind. An object that is an RSBFormatter is classed 2 by GetKind
            // before any other formatter test.
            bool missing = (found = Find(name, 2, context)) == null;
            if (missing) {
                throw new MelmeTro.RSBException("rsb:load_formatter", "The formatter '" + name + "' could not be found.");
            }
            return (MelmeTro.RSBFormatter)found;
        }
        public MelmeTro.RSBItemFormatter GetItemFormatter(string name, ScriptContext context) {
            object found;
            // Kind 3 is ItemFormatterKind. GetKind tests GalveMexFormatter first, so an object
            // that is both kinds is classed 4 and never returned here.
            bool missing = (found = Find(name, 3, context)) == null;
            if (missing) {
                // All three formatter getters share the "rsb:load_formatter" category, so only the
                // message text tells which kind failed.
                throw new MelmeTro.RSBException("rsb:load_formatter", "The formatter '" + name + "' could not be found.");
            }
            return (MelmeTro.RSBItemFormatter)found;
        }
        /// <summary>
        /// Find feed formatter.
        /// </summary>
        /// <param name="name">Operation type</param>
        public MelmeTro.GalveMexFormatter GetFeedFormatter(string name, ScriptContext context) {
            object found;
            // Kind 4 is FeedFormatterKind, the only kind whose lookup in Find also tries
            // lowercased names.
            bool missing = (found = Find(name, 4, context)) == null;
            if (missing) {
                throw new MelmeTro.RSBException("rsb:load_formatter", "The formatter '" + name + "' could not be found.");
            }
            return (MelmeTro.GalveMexFormatter)found;
        }
        /// <summary>
        /// Find a script
        /// </summary>
        /// <param name="name">Operation type</param>
        public IKeywordResolver GetCompiledScript(string name, ScriptContext context) {
            // Find is bypassed: the exact name is resolved once with kind 5, and no namespace
            // prefix is tried.
            object found = context.GetProcessor().ResolveType(name, 5);
            // Counts as missing when the result is not a TypeHandle or its Type is null.
            bool missing = !(found is TypeHandle && (object)((TypeHandle)found).Type != null);
            if (missing) {
                throw new MelmeTro.RSBException("rsb:load_compiled_script", "The compiled script type '" + name + "' could not be found.");
            }
            // If the created object is not an IKeywordResolver, LoadInstance gives null and that
            // null is returned without an exception.
            return (IKeywordResolver)LoadInstance((TypeHandle)found, 5);
        }
        /// <summary>
        /// Find a function
        /// </summary>
        /// <param name="typeName">Type name</param>
        /// <param name="methodName">Method name</param>
        /// <param name="arguments">Method arguments</param>
        public System.Reflection.MethodInfo GetFunction(string typeName, string methodName, string[] arguments, ScriptContext context) {
            // No instance is created; the type is resolved only so that a method can be looked up
            // on it.
            object found = context.GetProcessor().ResolveType(typeName, 1);
            bool missing = !(found is TypeHandle && (object)((TypeHandle)found).Type != null);
            if (missing) {
                throw new MelmeTro.RSBException("rsb:load_function", "The function type '" + typeName + "' could not be found.");
            }
            // FindMethod chooses the method by name and the argument strings; a non-null result
            // that is not a MethodInfo would make this cast throw InvalidCastException.
            System.Reflection.MethodInfo method = (System.Reflection.MethodInfo)((TypeHandle)found).FindMethod(methodName, arguments);
            if (method == null) {
                throw new MelmeTro.RSBException("rsb:load_function", "The function '" + methodName + "' could not be found.");
            }
            return method;
        }
        /// <summary>
        /// Tries exactly one candidate name per kind, with no fallbacks. Operations get "MelmeTro."
        /// plus the mapped name. Kinds 2 and 3 pass the name through BuildPath before the namespace
        /// prefix. Kind 4 lowercases it under FeedFormattersNamespace. Any other kind, 5 included,
        /// gives null.
        /// </summary>
        object FindDirect(string name, int kind, ScriptContext context) {
            object result = null;
            IFolderLookup lookup = (IFolderLookup)context.GetProcessor();
            if (kind == 1) {
                string typeName;
                // A null from ToOperationName means no mapping applies, and the name is used as
                // given.
                if ((typeName = RsbUtilities.ToOperationName(name)) == null) {
                    typeName = name;
                }
                TypeHandle handle = lookup.ResolveType("MelmeTro." + typeName, kind);
                result = LoadInstance(handle, kind);
                return result;
            } else {
                if (kind == 2) {
                    return LoadInstance(lookup.ResolveType("MelmeTro.Formatters." + RfcConnection2.BuildPath<System.String>(name, 'š', 332), kind), kind);
                } else {
                    if (kind == 3) {
                        return LoadInstance(lookup.ResolveType(ItemFormattersNamespace + RfcConnection2.BuildPath<System.String>(name, 'ɺ', 599), kind), kind);
                    } else {
                        if (kind == 4) {
                            return LoadInstance(lookup.ResolveType(FeedFormattersNamespace + name.ToLowerInvariant(), kind), kind);
                        }
                    }
                }
            }
            // Reached only for kinds outside 1 to 4, where result is still null.
            return result;
        }
        /// <summary>
        /// Tries candidate type names in a fixed order and stops at the first instance whose kind
        /// matches. Operations are tried bare, then with the MelmeTro. prefix. Formatters also try
        /// the Formatters namespace, and then the ItemFormatters or FeedFormatters namespace for
        /// their own kind. Reordering the attempts changes which type wins when several names
        /// resolve.
        /// </summary>
        object Find(string name, int kind, ScriptContext context) {
            IFolderLookup lookup = (IFolderLookup)context.GetProcessor();
            string typeName;
            // The same name mapping as FindDirect; the unmapped name is kept in name for the
            // BuildPath and lowercase attempts further down.
            if ((typeName = RsbUtilities.ToOperationName(name)) == null) {
                typeName = name;
            }
            // The mapped name is tried unprefixed first, so a fully qualified type name wins over
            // any prefixed guess.
            TypeHandle handle = lookup.ResolveType(typeName, kind);
            object found = LoadInstance(handle, kind);
            if (found == null) {
                handle = lookup.ResolveType("MelmeTro." + typeName, kind);
                found = LoadInstance(handle, kind);
                if (found == null) {
                    handle = lookup.ResolveType(typeName, kind);
                    found = LoadInstance(handle, kind);
                    // Only formatter kinds continue past this point. Operations and scripts that
                    // failed the earlier attempts return null.
                    if ((found == null) && (kind == 2 || kind == 3 || kind == 4)) {
                        // Tried in order: "MelmeTro.Formatters." plus the mapped name, then plus
                        // BuildPath of the mapped name, then plus BuildPath of the original name.
                        found = LoadInstance(lookup.ResolveType("MelmeTro.Formatters." + typeName, kind), kind);
                        if (found == null) {
                            found = LoadInstance(lookup.ResolveType("MelmeTro.Formatters." + RfcConnection2.BuildPath<System.String>(typeName, ',', 1), kind), kind);
                        }
                        if (found == null) {
                            found = LoadInstance(lookup.ResolveType("MelmeTro.Formatters." + RfcConnection2.BuildPath<System.String>(name, 'Ϛ', 1015), kind), kind);
                        }
                        // Only item formatters search ItemFormattersNamespace and only feed
                        // formatters search FeedFormattersNamespace; kind 2 returns after the
                        // Formatters attempts.
                        if (found == null && (kind == 3)) {
                            found = LoadInstance(lookup.ResolveType(ItemFormattersNamespace + typeName, kind), kind);
                            if (found == null) {
                                found = LoadInstance(lookup.ResolveType(ItemFormattersNamespace + RfcConnection2.BuildPath<System.String>(typeName, '̹', 788), kind), kind);
                            }
                            if (found == null) {
                                found = LoadInstance(lookup.ResolveType(ItemFormattersNamespace + RfcConnection2.BuildPath<System.String>(name, 'Ū', 327), kind), kind);
                            }
                        } else {
                            if (found == null && (kind == 4)) {
                                found = LoadInstance(lookup.ResolveType(FeedFormattersNamespace + typeName, kind), kind);
                                if (found == null) {
                                    // Case variants follow the exact name. For example, with no
                                    // mapping, "Atom" is tried as "MelmeTro.FeedFormatters.Atom"
                                    // and then as "MelmeTro.FeedFormatters.atom".
                                    found = LoadInstance(lookup.ResolveType(FeedFormattersNamespace + typeName.ToLowerInvariant(), kind), kind);
                                }
                                if (found == null) {
                                    found = LoadInstance(lookup.ResolveType(FeedFormattersNamespace + name.ToLowerInvariant(), kind), kind);
                                }
                            }
                        }
                    }
                }
            }
            return found;
        }
        /// <summary>
        /// A null handle or a null Type counts as not found. Otherwise an object is created before
        /// its kind is checked, so a name that resolves to the wrong kind is still instantiated,
        /// then discarded, and Find moves on to its next candidate.
        /// </summary>
        object LoadInstance(TypeHandle handle, int kind) {
            if ((object)handle == null) {
                return null;
            } else {
                object instance = null;
                if ((object)handle.Type != null) {
                    instance = FileStreamService.y<System.Type>(handle.Type, 819, 789);
                }
                if (instance != null && GetKind(instance) == kind) {
                    return instance;
                } else {
                    return null;
                }
            }
        }
        /// <summary>
        /// The tests run in a fixed order (operation, formatter, feed formatter, item formatter,
        /// script), and an object of several types takes the first match. The result -1 never
        /// equals a requested kind, so LoadInstance rejects such objects.
        /// </summary>
        int GetKind(object instance) {
            int kind;
            if (instance is MelmeTro.RSBOperation) {
                kind = 1;
            } else {
                if (instance is MelmeTro.RSBFormatter) {
                    kind = 2;
                } else {
                    if (instance is MelmeTro.GalveMexFormatter) {
                        kind = 4;
                    } else {
                        if (instance is MelmeTro.RSBItemFormatter) {
                            kind = 3;
                        } else {
                            if (instance is IKeywordResolver) {
                                kind = 5;
                            } else {
                                return -1;
                            }
                        }
                    }
                }
            }
            return kind;
        }
        #region LoaderState
        internal sealed class LoaderState {
            internal CellRange2 Context;
            internal object[][] Slots;
            internal LoaderState() {
            }
        }
        #endregion
    }
}
