/*
 * Finds types and assemblies by filling a TypeRegistry from several sources, and falls back to
 * runtime loading when the registry has no entry. The constructor scans the assemblies in the
 * application's private search path, then the .dll and .exe files in the given directory, and then
 * adds the feed results gathered from that directory. Every scan goes through ScanAssembly, which
 * hands the assembly to the registry, logs any failure and rethrows it. LoadAssembly and FindType
 * ask the registry first, and load or resolve through reflection only on a miss, scanning whatever
 * they load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace FormulaEngine {
    internal sealed class AssemblyTypeLoader : AssemblyTypes
    {
        public AssemblyTypeLoader(string basePath, ErrorLogger logger)
        {
            // The registry has to exist before LoadDirectory runs, because every scan it triggers
            // writes into it.
            _errorLogger = logger;
            _registry = new TypeRegistry(logger);
            LoadDirectory(basePath);
        }

        public AssemblyTypes LoadAssembly(string assemblyName)
        {
            AssemblyTypes ret;
            try
            {
                // A registry hit returns without loading anything. On a miss the assembly is
                // loaded by name and scanned, and the registry's answer for it is returned.
                ret = _registry.Get(assemblyName);
                if (ret == null)
                {
                    Assembly asm = Assembly.Load(assemblyName);
                    ret = ScanAssembly(asm);
                }
                return ret;
            }
            catch (Exception e1)
            {
                try
                {
                    // Any exception from the lookup, the load or the scan lands here and gets one
                    // retry with a partial-name load.
                    Assembly asm = Assembly.LoadWithPartialName(assemblyName);
                    ret = ScanAssembly(asm);
                    return ret;
                }
                catch (Exception)
                {
                    // If the retry also fails, the first exception is logged rather than the
                    // retry's, and the caller gets null.
                    if (_errorLogger != null && assemblyName != null)
                        _errorLogger.LogException("Assembly " + assemblyName + " could not be located.", e1);
                    return null;
                }
            }
        }

        public ResolvedReference FindType(string type, int hint)
        {
            ResolvedReference ret = _registry.Get(type, hint);

            if (ret == null)
            {
                // Fallback lookup: case-insensitive, and it returns null instead of throwing when
                // the name is unknown.
                Type t = Type.GetType(type, false, true);

                if (t != null)
                {
                    ret = new ResolvedReference();
                    ret.ResolvedType = t;
                    // The whole defining assembly is scanned and the result is discarded. A scan
                    // failure propagates out of FindType because ScanAssembly rethrows.
                    ScanAssembly(ret.ResolvedType.Assembly);
                }
            }

            // Null when neither the registry nor Type.GetType knows the name.
            return ret;
        }

        public void DiscoverLoadedAssemblies()
        {
            LoadSearchPathAssemblies(new AssemblyVisitor(ScanAssembly));
            LoadFromExtensions(new AssemblyVisitor(ScanAssembly));
        }

        public void LoadDirectory(string path)
        {
            // A null or empty path skips all scanning, including the search path.
            if (path == null || path.Length == 0) return;

            DiscoverLoadedAssemblies();

            // Search only this directory.
            LoadExtensions(Directory.GetFiles(path, "*.dll"), new AssemblyVisitor(ScanAssembly));
            // Only the top level of the directory is searched. A missing directory makes
            // Directory.GetFiles throw, and nothing in this method catches it.
            LoadExtensions(Directory.GetFiles(path, "*.exe"), new AssemblyVisitor(ScanAssembly));

            FeedFileLoader gather = new FeedFileLoader(path, _errorLogger);
            ObjectList3 dlLoaders = gather.LoadFeeds();

            // Each item is cast to FeedResult, so an item of any other type ends the loop with an
            // InvalidCastException.
            for (int i = 0; i < dlLoaders.CountItems(); i++)
            {
                FeedResult loader = (FeedResult)dlLoaders.GetObject(i);
                _registry.Add(loader);
            }
        }

        private void LoadExtensions(IList<string> files, AssemblyVisitor visitor)
        {
            foreach (string file in files)
            {
                // Each file has its own try block, so a file that fails to load or scan is logged
                // and the rest still load. A scan failure is logged twice: once in ScanAssembly
                // and once here.
                try
                {
                    Assembly asm = Assembly.LoadFrom(file);
                    visitor(asm);
                }
                catch (Exception e)
                {
                    if (_errorLogger != null && file != null)
                        _errorLogger.LogException("Assembly " + file + " could not be loaded.", e);
                }
            }
        }

        private void LoadSearchPathAssemblies(AssemblyVisitor visitor)
        {
            String appbase = AppDomain.CurrentDomain.BaseDirectory;
            String relpath = AppDomain.CurrentDomain.RelativeSearchPath;
            String[] paths;

            // With no private search path, nothing is scanned.
            if (relpath != null)
            {
                paths = relpath.Split(';');

                foreach (String path in paths)
                {
                    String fullPath = path;
                    // Relative entries are joined to the base directory. For example, entry "bin"
                    // under base "app/" gives "app/bin". An empty entry, as from ";;", yields the
                    // base directory itself.
                    if (!Path.IsPathRooted(path))
                    {
                        fullPath = Path.Combine(appbase, path);
                    }
                    // A failing entry is logged, and the loop continues with the next one.
                    try
                    {
                        LoadExtensions(Directory.GetFiles(fullPath, "*.dll"), visitor);
                        LoadExtensions(Directory.GetFiles(fullPath, "*.exe"), visitor);
                    }
                    catch (Exception e)
                    {
                        if (_errorLogger != null)
                            _errorLogger.LogException("Error in loading types from the bin folder.", e);
                    }
                }
            }
        }

        private void LoadFromExtensions(AssemblyVisitor visitor)
        {
        }

        private AssemblyTypes ScanAssembly(Assembly asm)
        {
            try
            {
                return _registry.LoadExtensions(asm);
            }
            catch (Exception e)
            {
                if (_errorLogger != null && asm != null)
                    _errorLogger.LogException("Types from the assembly " + asm.FullName + " could not be discovered.", e);
                // Rethrown after logging so that LoadAssembly can try its fallback and
                // LoadExtensions can log and skip the file.
                throw e;
            }
        }

        /// <summary>
        /// Signature shared by the scan callbacks; ScanAssembly is the one passed here.
        /// </summary>
        private delegate AssemblyTypes AssemblyVisitor(Assembly asm);

        private TypeRegistry _registry;
        private ErrorLogger _errorLogger;
    }
}
