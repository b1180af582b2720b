/*
 * Finds assemblies and registers them with an AsmManager so their types can be looked up later.
 * Construction stores the logger and creates the manager. When given a non-empty directory, it
 * then loads this class's own assembly, every assembly on the app domain's relative search path,
 * any ASP.NET code assemblies, and each .dll and .exe in that directory. Each loaded assembly goes
 * to Discover, which hands it to the manager. Later lookups by assembly name or type name ask the
 * manager first, fall back to the runtime loader and register whatever assembly they find. Load
 * failures are logged through the stored logger and mostly skipped.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Web;
using System.Web.Compilation;

namespace EltaFen
{
	internal sealed class AssemblyTypeDiscoverer : ITypeSource
	{        
        /// <summary>
        /// Callback applied to each loaded assembly; every load path in this class passes Discover.
        /// </summary>
        private delegate ITypeSource AssemblyAction(Assembly t);
        
        private AsmManager amgr = null;
        /// <summary>
        /// Payload holds the logger; each logging site checks it for null first, so a null logger
        /// only silences the error messages.
        /// </summary>
        private FileServiceRouter.RouterState state = new FileServiceRouter.RouterState();

        /// <summary>
        /// All loading happens here; with a null or empty path nothing is loaded and the manager
        /// starts empty.
        /// </summary>
        public AssemblyTypeDiscoverer(string pPath, Logger logger)
        {
            state.Payload = logger;
            amgr = new AsmManager(logger);
            LoadFromDirectory(pPath);
        }
        
        /// <summary>
        /// Tries three ways in order: the manager's bin lookup, then Assembly.Load with aname as a
        /// display name, then, if either throws, Assembly.LoadFrom with aname as a file path. If
        /// that also fails, it logs the first exception rather than the second and returns null.
        /// </summary>
        public ITypeSource FindAssemblyTypes(string aname)
        {
            ITypeSource pinfo;
            try
            {
                pinfo = amgr.LoadFromBin(aname);
                if(pinfo == null)
                {
                    Assembly asm = Assembly.Load(new AssemblyName(aname));
                    pinfo = Discover(asm);
                }
            }
            catch(Exception e)
            {
                try
                {
                    Assembly lasm = Assembly.LoadFrom(aname);
                    pinfo = Discover(lasm);
                }
                catch(Exception)
                {
                    if(state.Payload != null && aname != null)
                    {
                        state.Payload.LogError("Assembly " + aname + " could not be located.", e);
                    }
                    pinfo = null;
                }
            }
            
            return pinfo;
        }
        
        /// <summary>
        /// Returns the manager's resolver when it has one. Otherwise Type.GetType is asked without
        /// throwing and ignoring case, and a found type gets a new resolver. Returns null if
        /// neither finds the type.
        /// </summary>
        public MethodResolver FindType(string name, int mode)
        {
            MethodResolver resolver = amgr.FindType(name, mode);
            if(resolver == null)
            {
                Type t = Type.GetType(name, false, true);
                if(t != null)
                {
                    resolver = new MethodResolver();
                    resolver.TargetType = t;
                    // The returned ITypeSource is not needed; the call registers the type's
                    // assembly so later lookups find it in the manager.
                    Discover(resolver.TargetType.Assembly);
                }
            }
            return resolver;
        }
        
        /// <summary>
        /// Order is the current assembly, then search-path folders, then ASP.NET code assemblies.
        /// </summary>
        public void LoadAllAssemblies()
        {
            LoadCurrentAssembly(new AssemblyAction(this.Discover));
            LoadSearchPathAssemblies(new AssemblyAction(this.Discover));
            LoadCodeAssemblies(new AssemblyAction(this.Discover));
        }
        
        public void LoadFromDirectory(string path)
        {
            if(path != null && path.Length != 0)
            {
                LoadAllAssemblies();
                LoadAssemblies(Directory.GetFiles(path, "*.dll"), new AssemblyAction(this.Discover));
                LoadAssemblies(Directory.GetFiles(path, "*.exe"), new AssemblyAction(this.Discover));
            }
        }
        
        /// <summary>
        /// Each file is loaded by path; a load failure or a rethrow from Discover is logged with
        /// the file name and the loop moves on to the next file.
        /// </summary>
        private void LoadAssemblies(IList<string> lib, AssemblyAction callback)
        {
            foreach(string s in lib)
            {
                try
                {
                    Assembly lasm = Assembly.LoadFrom(s);
                    callback(lasm);
                }
                catch(Exception e)
                {
                    if(state.Payload != null && s != null)
                    {
                        state.Payload.LogError("Assembly " + s + " could not be loaded.", e);
                    }
                }
            }
        }
        
        private void LoadSearchPathAssemblies(AssemblyAction callback)
        {
            string binpath = AppDomain.CurrentDomain.BaseDirectory;
            string epath = AppDomain.CurrentDomain.RelativeSearchPath;
            // With no private search path there is nothing to scan.
            if(epath == null) return;
            
            string[] paths = epath.Split(new char[]{';'});
            
            foreach(string tpath in paths)
            {
                string basepath = tpath;
                
                // Relative entries are resolved against the base directory; an empty entry
                // resolves to the base directory itself.
                if(!Path.IsPathRooted(tpath))
                {
                    basepath = Path.Combine(binpath, tpath);
                }
                
                // A missing or unreadable folder is logged and the next entry is tried.
                try
                {
                    LoadAssemblies(Directory.GetFiles(basepath, "*.dll"), callback);
                    LoadAssemblies(Directory.GetFiles(basepath, "*.exe"), callback);
                }
                catch(Exception e)
                {
                    if(state.Payload != null)
                    {
                        state.Payload.LogError("Error in loading types from the bin folder.", e);
                    }
                }
            }
        }
        
        private void LoadCodeAssemblies(AssemblyAction callback)
        {
            // Only runs inside an HTTP request where the build manager exposes code assemblies.
            if(HttpContext.Current == null || BuildManager.CodeAssemblies == null) return;
            
            IEnumerator ien = BuildManager.CodeAssemblies.GetEnumerator();
                       
            // There is no try here, so an exception rethrown by Discover leaves this method and
            // stops LoadAllAssemblies.
            while(ien.MoveNext())
            {
                Assembly asm = (Assembly)ien.Current;
                callback(asm);
            }
        }
        
        private void LoadCurrentAssembly(AssemblyAction callback)
        {
            try
            {
                // This class's own assembly is loaded by its file location so it goes through the
                // same path as every other file.
                string[] paths = new string[]{typeof(AssemblyTypeDiscoverer).Assembly.Location};
                LoadAssemblies(paths, callback);
            }
            catch(Exception e)
            {
                if(state.Payload != null)
                {
                    state.Payload.LogError("Error in loading types from the current assembly.", e);
                }
            }
        }
        
        /// <summary>
        /// Registers the assembly with the manager and returns what it reports. An error is logged
        /// with the assembly's full name and rethrown, so each caller decides whether to continue.
        /// </summary>
        private ITypeSource Discover(Assembly asm)
        {
            ITypeSource pinfo = null;
            try
            {
                pinfo = amgr.LoadFromAsm(asm);
            }
            catch(Exception e)
            {
                if(state.Payload != null && asm != null)
                {
                    state.Payload.LogError("Types from the assembly " + asm.FullName + " could not be discovered.", e);
                }
                throw e;
            }
            return pinfo;
        }
        
        public IEnumerable<AssemblyEntry> GetDiscoveredTypes()
        {
            // This pass only writes a verbose log line per entry; the value returned below comes
            // from a second call to LoadFromAsms.
            foreach(AssemblyEntry pinfo in amgr.LoadFromAsms())
            {
                if(state.Payload != null)
                {
                    state.Payload.LogMessage("verbose", "Reporting assembly " + pinfo.asm.FullName);
                }
            }
            
            object rinfo = amgr.LoadFromAsms();
            return (IEnumerable<AssemblyEntry>)rinfo;
        }
        
        /// <summary>
        /// Casts the lookup result to AssemblyEntry; a null from a failed lookup passes through as
        /// null.
        /// </summary>
        public AssemblyEntry GetTypeSource(string aname)
        {
            return (AssemblyEntry)FindAssemblyTypes(aname);
        }
	}
    
    /// <summary>
    /// Describes one formatter type found in an assembly, as read by ListFormatters when it builds
    /// its output.
    /// </summary>
    internal struct FormatterTypeInfo
    {
        public string Alias;
        public string Identifier;
        public string AssemblyName;
        /// <summary>
        /// Passed to MakeShortPath as the length when building the alias.
        /// </summary>
        public int ShortNameLength;
        public Type ItemType;
        public string OverrideName;

        /// <summary>
        /// Prefers OverrideName. Otherwise it creates ItemType through its parameterless
        /// constructor and invokes its public Info method, so the type needs both and Info must
        /// return a string.
        /// </summary>
        public string ResolveName()
        {
            if(OverrideName != null)
            {
                return OverrideName;
            }
            object instance = Activator.CreateInstance(ItemType);
            return (string)ItemType.GetMethod("Info").Invoke(instance, null);
        }
    }
}
