/*
 * Keeps a registry of loaded operation sources and lookup indexes over what they provide.
 * ScanAssembly reflects over an assembly's concrete classes and indexes each one under every kind
 * it implements (operation, formatter, item formatter, feed formatter), while RegisterManifest
 * indexes each script block of a manifest as an operation. Each source is recorded once under its
 * lowercased name behind syncRoot, and each kind has its own IndexBucket with its own lock.
 * FindBinding returns the first binding indexed under a given name for the requested kind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using MelmeTro;

namespace shared30l
{
    internal sealed class OperationRegistry
    {
        /// <summary>
        /// Kind codes passed to FindBinding, recorded with each type in an AssemblyEntry, and given
        /// to each bucket for building formatter-style keys.
        /// </summary>
        private const int OPERATION = 1;
        private const int FORMATTER = 2;
        private const int ITEM_FORMATTER = 3;
        private const int FEED_FORMATTER = 4;

        /// <summary>
        /// Maps a lowercased assembly full name or manifest name to its AssemblyEntry; guarded by
        /// syncRoot.
        /// </summary>
        private Hashtable assemblies = new Hashtable();
        private object syncRoot = new object();
        private IndexBucket operations = new IndexBucket(OPERATION);
        private IndexBucket formatters = new IndexBucket(FORMATTER);
        private IndexBucket itemFormatters = new IndexBucket(ITEM_FORMATTER);
        private IndexBucket feedFormatters = new IndexBucket(FEED_FORMATTER);
        private Logger logger = null;

        public OperationRegistry(Logger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Returns the existing entry when a manifest with the same name, ignoring case, was
        /// already registered, so its blocks are indexed only once. Otherwise the entry is stored
        /// under the lock, and each script block is then indexed as an operation outside the lock,
        /// keyed by script name and operation name.
        /// </summary>
        public AssemblyEntry RegisterManifest(CertificateLookup manifest)
        {
            AssemblyEntry entry = null;

            lock (syncRoot)
            {
                entry = (AssemblyEntry)assemblies[manifest.ResultCache.Name.ToLower()];
                if (entry != null) return entry;

                entry = new AssemblyEntry(manifest);
                assemblies[manifest.ResultCache.Name.ToLower()] = entry;
            }

            for (int i = 0; i < manifest.Nodes.GetCount(); i++)
            {
                ScriptBlock block = (ScriptBlock)manifest.Nodes.GetItem(i);
                LookupResult binding = new LookupResult();
                binding.ScriptName = manifest.ResultCache.Name;
                binding.OperationName = block.Operation;
                AddBinding(binding, operations);
                entry.AddOperation(manifest.ResultCache.Name, block.Operation, block.GetInfo().GetText());
            }

            return entry;
        }

        /// <summary>
        /// Uses the same once-only rule as RegisterManifest, keyed by the assembly's lowercased
        /// full name. Non-classes, abstract types and interfaces are skipped; a class implementing
        /// several of the interfaces is indexed and recorded under each matching kind.
        /// </summary>
        public AssemblyEntry ScanAssembly(Assembly assembly)
        {
            AssemblyEntry entry;

            lock (syncRoot)
            {
                entry = (AssemblyEntry)assemblies[assembly.FullName.ToLower()];
                if (entry != null) return entry;

                entry = new AssemblyEntry(assembly);
                assemblies[assembly.FullName.ToLower()] = entry;
            }

            logger.Log("info", string.Concat("Looking for MelmeTro type implementations in ", assembly.FullName));

            Type operationType = typeof(RSBOperation);
            Type formatterType = typeof(RSBFormatter);
            Type itemFormatterType = typeof(RSBItemFormatter);
            Type feedFormatterType = typeof(GalveMexFormatter);

            // GetTypes throws ReflectionTypeLoadException if any type in the assembly cannot be
            // loaded.
            Type[] types = assembly.GetTypes();
            for (int i = 0; i < types.Length; i++)
            {
                Type type = types[i];
                if (!type.IsClass || type.IsAbstract || type.IsInterface) continue;

                LookupResult binding = new LookupResult();
                binding.Type = type;

                if (operationType.IsAssignableFrom(binding.Type))
                {
                    AddBinding(binding, operations);
                    entry.AddType(binding.Type, OPERATION);
                    logger.Log("info", string.Concat("In assembly ", assembly.FullName, " found operation ", binding.Type.FullName));
                }

                if (formatterType.IsAssignableFrom(binding.Type))
                {
                    AddBinding(binding, formatters);
                    entry.AddType(binding.Type, FORMATTER);
                    logger.Log("info", string.Concat("In assembly ", assembly.FullName, " found formatter ", binding.Type.FullName));
                }

                if (itemFormatterType.IsAssignableFrom(binding.Type))
                {
                    AddBinding(binding, itemFormatters);
                    entry.AddType(binding.Type, ITEM_FORMATTER);
                    logger.Log("info", string.Concat("In assembly ", assembly.FullName, " found item formatter ", binding.Type.FullName));
                }

                if (feedFormatterType.IsAssignableFrom(binding.Type))
                {
                    AddBinding(binding, feedFormatters);
                    entry.AddType(binding.Type, FEED_FORMATTER);
                    logger.Log("info", string.Concat("In assembly ", assembly.FullName, " found feed formatter ", binding.Type.FullName));
                }
            }

            return entry;
        }

        /// <summary>
        /// Normalises the name through AssemblyName so that a display-name string matches the key
        /// ScanAssembly stored from Assembly.FullName; returns null when no entry has that key.
        /// </summary>
        public AssemblyEntry FindByName(string name)
        {
            AssemblyName assemblyName = new AssemblyName(name);

            lock (syncRoot)
            {
                return (AssemblyEntry)assemblies[assemblyName.FullName.ToLower()];
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while other threads
        /// register sources.
        /// </summary>
        public IList<AssemblyEntry> GetAll()
        {
            lock (syncRoot)
            {
                IList<AssemblyEntry> result = new List<AssemblyEntry>();
                foreach (AssemblyEntry entry in assemblies.Values)
                {
                    result.Add(entry);
                }
                return result;
            }
        }

        /// <summary>
        /// Returns null for an unknown kind or for a name with no binding; the name must match an
        /// index key exactly, including case.
        /// </summary>
        public LookupResult FindBinding(string name, int kind)
        {
            switch (kind)
            {
                case OPERATION:
                    return FindFirst(name, operations);
                case FORMATTER:
                    return FindFirst(name, formatters);
                case ITEM_FORMATTER:
                    return FindFirst(name, itemFormatters);
                case FEED_FORMATTER:
                    return FindFirst(name, feedFormatters);
                default:
                    return null;
            }
        }

        /// <summary>
        /// When several bindings share a key, the one indexed first is returned.
        /// </summary>
        private LookupResult FindFirst(string name, IndexBucket bucket)
        {
            lock (bucket.SyncRoot)
            {
                IList<LookupResult> found = bucket.Lookup(name);
                if (found == null || found.Count == 0) return null;
                return found[0];
            }
        }

        /// <summary>
        /// Indexes under the bucket's lock and discards any exception from indexing, so the caller
        /// goes on with its next binding.
        /// </summary>
        private void AddBinding(LookupResult binding, IndexBucket bucket)
        {
            lock (bucket.SyncRoot)
            {
                try
                {
                    bucket.IndexBinding(binding);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Index for one kind. Each key maps to a list of bindings in the order they were added,
        /// and callers take SyncRoot before using it.
        /// </summary>
        private sealed class IndexBucket
        {
            private int kind;
            private Hashtable table = new Hashtable();
            private object syncRoot = new object();

            public object SyncRoot
            {
                get { return syncRoot; }
            }

            public IndexBucket(int kind)
            {
                this.kind = kind;
            }

            /// <summary>
            /// A reflected type is indexed under its full name and under a formatter name built
            /// from its namespace, type name and kind. A script binding is indexed under the script
            /// name with its extension changed to the operation name, and under the formatter name
            /// of that path. A binding with both a type and script names gets all four keys.
            /// </summary>
            public void IndexBinding(LookupResult binding)
            {
                if (binding.Type != null)
                {
                    string fullName = binding.Type.FullName;
                    string ns = binding.Type.Namespace;
                    Add(fullName, binding);
                    string formatterName = ScriptHelpers.ToFormatterName(string.Concat(ns, ".", binding.Type.Name), kind);
                    Add(formatterName, binding);
                }

                if (binding.OperationName != null && binding.ScriptName != null)
                {
                    string path = WebUtils.ChangeExtension(binding.ScriptName, binding.OperationName);
                    Add(path, binding);
                    string formatterName = ScriptHelpers.ToFormatterName(path, kind);
                    Add(formatterName, binding);
                }
            }

            public IList<LookupResult> Lookup(string name)
            {
                return Find(name);
            }

            /// <summary>
            /// Appends to the key's list, creating the list on first use, so a duplicate key keeps
            /// every binding instead of replacing the earlier one.
            /// </summary>
            private void Add(string key, LookupResult binding)
            {
                IList<LookupResult> list = Find(key);
                if (list == null)
                {
                    list = new List<LookupResult>();
                    table[key] = list;
                }
                list.Add(binding);
            }

            private IList<LookupResult> Find(string key)
            {
                return (IList<LookupResult>)table[key];
            }
        }
    }
}
