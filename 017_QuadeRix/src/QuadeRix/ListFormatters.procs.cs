/*
 * Finds formatter types across assemblies and describes them. FormatterEntry holds one discovered
 * formatter, and its usage text is the stored Description or, failing that, the string returned by
 * the type's Info method. AssemblyCatalog puts assemblies into an AssemblyRegistry held in
 * holder.context. The constructor fills the registry only for a non-empty path: first the entry
 * assembly, then the app domain's private bin paths, then the code assemblies, and finally the
 * .dll and .exe files under the path. Load failures are logged through the optional Logger rather
 * than stopping the scan.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace QuadeRix {
    internal struct FormatterEntry {
        public string Alias;
        public string Name;
        public string TypeName;
        public int ShortNameLength;
        public Type ClrType;
        public string Description;
        public string GetUsage() {
			if (Description == null) {
				object instance = FileStreamService.y(ClrType, 951, 913);
				// With no Description, the type is instantiated and its parameterless Info method
				// is invoked, with the result cast to string.
				return (string)(ClrType.GetMethod("Info").Invoke(instance, null));
			}
			return Description;
		}
    }

    internal sealed class AssemblyCatalog
        :

    IFolderNavigator {
		private delegate IFolderNavigator AssemblyAction(Assembly p0);

        
		#region Fields
		private Logger lis;
		private PgpKey3.KeyHolder holder = new PgpKey3.KeyHolder();
		#endregion
        

        public AssemblyCatalog(string path, Logger lis) {
            this.lis = lis;
            // The registry is created with the same logger before Initialize, because every
            // loading step adds assemblies to it.
            this.holder.context = new AssemblyRegistry(lis);
            Initialize(path);
        }
		
		public IFolderNavigator LoadModule(string name) {
			object result;
			try {
				// Checks the registry first. Only when the registry has no navigator for the name
				// is the assembly loaded by name and registered.
				result = holder.context.FindAssembly(name);
				if ((result as IFolderNavigator) == null) {
					Assembly assembly = AssemblyLookup.LoadAssembly(new AssemblyName(name), 828, '\u0338');
					result = GenericAssembly(assembly);
				}
			}
			catch (Exception e1) {
				try {
					// A second loader is tried after any failure. If it also fails, the first
					// exception e1 is the one logged, and null is returned.
					Assembly assembly = (Assembly)MelmeTro.FileOps.Move.LoadAssembly(name, '\u008E', 234);
					result = GenericAssembly(assembly);
				}
				catch (Exception) {
                    if (lis != null && name != null) {
                        lis.Write("Assembly " + name + " could not be located.", e1);
                    }
					result = null;
				}
			}
			return(result as IFolderNavigator);
		}
		
		public TypeHandle FindFormatter(string name, int ver) {
			// A registry hit is returned directly. Otherwise the type is resolved globally,
			// wrapped in a new TypeHandle, and its assembly is registered.
			TypeHandle result = (TypeHandle)holder.context.FindType(name, ver);
			if (result == null) {
			    object type = AssemblyLookup.ResolveType(name, false, true, 324, 334);
				if ((type as Type) != null) {
					result = new TypeHandle();
					result.Type = (Type)type;
					GenericAssembly(AssemblyLookup.GetTypeAssembly(result.Type, '\u03D0', '\u03F0'));
				}
			}
			return(result);
		}
		
		public void LoadAssemblies() {
			FromEntryAssem(new AssemblyAction(GenericAssembly));
			FromAppDomain(new AssemblyAction(GenericAssembly));
			FromCodeAssemblies(new AssemblyAction(GenericAssembly));
		}

		public void Initialize(string path) {
			// A null or empty path loads nothing, so the registry stays empty until LoadModule or
			// FindFormatter adds to it.
			if (path == null || EncodeStream.GetStringLength(path, 560, 519) == 0) {
				return;
			}
			
			LoadAssemblies();
			FromBinFormWithStream(UdpConnection.GetFilesMatching(path, "*.dll", 767, 740), new AssemblyAction(GenericAssembly));
			FromBinFormWithStream(UdpConnection.GetFilesMatching(path, "*.exe", 297, 306), new AssemblyAction(GenericAssembly));
		}
		
		private void FromBinFormWithStream(IList<string> names, AssemblyAction callback) {
			// Each file has its own try block, so one bad file is logged and the rest are still
			// loaded.
			foreach(string v in names) {
                try {
				    Assembly a = EventListenerBase2.LoadAssembly(v, 242, 185) as Assembly;
				    callback(a);
                }
                catch (Exception e) {
                    if (lis != null && v != null) {
                        lis.Write("Assembly " + v + " could not be loaded.", e);
                    }
                }
			}
		}
		
		private void FromAppDomain(AssemblyAction callback) {
			string baseDir = MelmeTro.help.mft.pg_x12acksrecipient_rst.M(AlgorithmSequence.GetAppDomain(740, '\u02E1'), 809, 881) as string;
			string privatePath = AssemblyLookup.GetRelativeSearchPath(AlgorithmSequence.GetAppDomain(617, '\u026C'), 417, '\u0192') as string;
			if(privatePath != null) {
				// privatePath is split on ';'. Relative entries are joined to baseDir by plain
				// concatenation: a baseDir of "C:\app\" and an entry of "bin" give "C:\app\bin".
				string[] bdirs = (string[])MelmeTro.RnifportOps.ReceiveFile.SplitString(privatePath, new char[] { ';' }, '\u01D5', 502);
				foreach(string v in bdirs) {
					string fullpath = v;
					if (!TextAccumulator2.IsRootedPath(v, '\u01C2', '\u018C')) {
						fullpath = baseDir + v;
					}
                    try {
						FromBinFormWithStream(UdpConnection.GetFilesMatching(fullpath, "*.dll", 925, 902), callback);
						FromBinFormWithStream(UdpConnection.GetFilesMatching(fullpath, "*.exe", 36, 63), callback);
                    }
                    catch (Exception e) {
                        if (lis != null) {
                            lis.Write("Error in loading types from the bin folder.", e);
                        }
                    }
				}
			}
		}

		private void FromCodeAssemblies(AssemblyAction callback) {
			// Returns when there is no current context or no code assemblies.
			if (ContextProvider.GetCurrentContext('\u00A7', '\u00C3') == null || MelmeTro.includes.statusChart_rst.GetCodeAssemblies('\u0177', 299) == null) {
				return;
			}
			foreach (Assembly a in MelmeTro.includes.statusChart_rst.GetCodeAssemblies('\u00F6', 170)) {
				callback(a);
			}
		}
		
		private void FromEntryAssem(AssemblyAction callback) {
			try {
				string[] assems = new string[1];
				// Loads the assembly that contains AssemblyCatalog by its file location, the same
				// way the bin files are loaded.
				assems[0] = MatchElement.GetAssemblyLocation(AssemblyLookup.GetTypeAssembly(typeof(AssemblyCatalog), '\u0300', '\u0320'), ']', 65);
				FromBinFormWithStream(assems, callback);
			}
			catch(Exception loadEx) {
                if (lis != null) {
                    lis.Write("Error in loading types from the current assembly.", loadEx);
                }
			}
		}
		
		private IFolderNavigator GenericAssembly(Assembly a) {
			try {
                return(holder.context.Add(a) as IFolderNavigator);
			}
			catch (Exception e) {
                if (lis != null && a != null) {
				    lis.Write("Types from the assembly " + GetAssemblyFullName(a, 12, 39) + " could not be discovered.", e);
                }
			    // After logging, the exception is rethrown so the caller's own handler decides
			    // what happens next.
			    throw(e);
			}
		}
			
		public IEnumerable<ConnectorAssembly> EnumerateAssemblies() {
			// Logs each registered assembly at verbose level, then asks the registry again for the
			// sequence it returns.
			foreach (ConnectorAssembly asm in holder.context.GetAssemblies()) {
                if (lis != null) {
                    lis.WriteMessage("verbose", "Reporting assembly " + GetAssemblyFullName(asm.Assembly, 797, 822));
                }
			}
			return (holder.context.GetAssemblies());
		}
		
		public ConnectorAssembly LoadAssembly(string name) {
			// A null result stays null. A navigator that is not a ConnectorAssembly makes this
			// cast throw InvalidCastException.
			object assm = (ConnectorAssembly)LoadModule(name);
			return((ConnectorAssembly)assm);
		}

		internal static string GetAssemblyFullName<T0>(T0 assembly, short seed1, short seed2) where T0 : Assembly {
			return assembly.FullName;
		}
    }
}
