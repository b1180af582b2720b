/*
 * Discovers extension types and script bundles for the metadata layer. TypeLoader feeds assemblies
 * from the application's private bin folders and a given directory, plus the bundles a
 * ScriptLoader finds there, into one TypeRegistry, and answers lookups from it with a Type.GetType
 * fallback. TypeFinder wraps a single assembly or bundle: it reads descriptive metadata, collects
 * TypeEntry records and resolves a name to a Binding by interface and kind. Load failures during
 * scans are logged through the optional TimeUtil and the scan continues.
 */
namespace App.Metadata {
	internal sealed class TypeLoader: App.Metadata.ITypeResolver {
		/// <summary>
		/// The registry must exist before LoadDirectory fills it. With a null or empty directory it
		/// stays empty, since the bin folders are only scanned from LoadDirectory.
		/// </summary>
		public TypeLoader(string directory, TimeUtil log) {
			this.log = log;
			this.registry = new TypeRegistry(log);
			this.LoadDirectory(directory);
		}

		/// <summary>
		/// The registry is asked first; on a miss the assembly is loaded by name and registered.
		/// Any exception, from loading or registering, triggers a retry with LoadWithPartialName.
		/// If that also throws, the first exception is logged and null returned.
		/// </summary>
		public App.Metadata.ITypeResolver LoadAssembly(string name) {
			App.Metadata.ITypeResolver resolver;

			try {
				if ((resolver = this.registry.uY(name)) == null) {
					var assembly = System.Reflection.Assembly.Load(name);
					resolver = this.RegisterAssembly(assembly);
				}
				return resolver;
			} catch (System.Exception e) {
				try {
					var assembly = System.Reflection.Assembly.LoadWithPartialName(name);
					return this.RegisterAssembly(assembly);
				} catch (System.Exception) {
					if (log != null && name != null) {
						log.uY("Assembly " + name + " could not be located.", e);
					}

					return null;
				}
			}
		}

		/// <summary>
		/// On a registry miss, Type.GetType is tried with throwing off and case ignored. A hit
		/// gives a Binding with only ValueType set, whatever kind was asked. The type's assembly is
		/// then registered, and an exception from that propagates. Returns null when both lookups
		/// fail.
		/// </summary>
		public Binding FindType(string name, int kind) {
			var binding = this.registry.uS(name, kind);
			if (binding == null) {
				var type = System.Type.GetType(name, false, true);

				if (type != null) {
					binding = new Binding();
					binding.ValueType = type;
					this.RegisterAssembly(binding.ValueType.Assembly);
				}
			}
			return binding;
		}

		public void ScanAllAssemblies() {
			this.ScanBinFolders(new TypeLoader.AssemblyHandler(this.RegisterAssembly));
			this.ScanExtraLocations(new TypeLoader.AssemblyHandler(this.RegisterAssembly));
		}

		public void LoadDirectory(string directory) {
			if (directory == null || directory.Length == 0) {
				return;
			}

			// Bin folders come first, then the top level of directory for .dll and then .exe
			// files, then script bundles. GetFiles throws for a missing directory, and that
			// exception is not caught here.
			this.ScanAllAssemblies();
			this.LoadFiles(System.IO.Directory.GetFiles(directory, "*.dll"), new TypeLoader.AssemblyHandler(this.RegisterAssembly));
			this.LoadFiles(System.IO.Directory.GetFiles(directory, "*.exe"), new TypeLoader.AssemblyHandler(this.RegisterAssembly));
			ScriptLoader loader = new ScriptLoader(directory, log);
			ObjectList scripts = loader.LoadScripts();
			for (int i = 0; i < scripts.GetCount(); ++i) {
				ScriptBundle bundle = (ScriptBundle)scripts.GetAt(i);
				this.registry.uf(bundle);
			}
		}

		/// <summary>
		/// Each file is loaded and handled in its own try block, so a load failure or a rethrown
		/// RegisterAssembly error is logged and the loop moves on.
		/// </summary>
		private void LoadFiles(System.Collections.Generic.IList<string> files, TypeLoader.AssemblyHandler handler) {
			foreach (var file in files) {
				try {
					System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFrom(file);
					handler(assembly);
				} catch (System.Exception error) {
					if (log != null && file != null) {
						log.uY("Assembly " + file + " could not be loaded.", error);
					}
				}
			}
		}

		private void ScanBinFolders(TypeLoader.AssemblyHandler handler) {
			string baseDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
			string searchPath = System.AppDomain.CurrentDomain.RelativeSearchPath;

			// RelativeSearchPath is null when the AppDomain has no private bin path, and nothing
			// is scanned then. A relative entry such as bin is resolved against BaseDirectory, and
			// an empty entry from a doubled ';' resolves to BaseDirectory itself. A folder that
			// cannot be read is logged and the next one is tried.
			if (searchPath != null) {
				string[] folders = searchPath.Split(';');

				foreach (string folder in folders) {
					string path = folder;
					if (!System.IO.Path.IsPathRooted(folder)) {
						path = System.IO.Path.Combine(baseDirectory, folder);
					}

					try {
						this.LoadFiles(System.IO.Directory.GetFiles(path, "*.dll"), handler);
						this.LoadFiles(System.IO.Directory.GetFiles(path, "*.exe"), handler);
					} catch (System.Exception error) {
						if (log != null) {
							log.uY("Error in loading types from the bin folder.", error);
						}
					}
				}
			}
		}

		private void ScanExtraLocations(TypeLoader.AssemblyHandler handler) {
		}

		/// <summary>
		/// The failure is logged with the assembly's full name, then rethrown, so each caller
		/// chooses whether to skip or stop.
		/// </summary>
		private App.Metadata.ITypeResolver RegisterAssembly(System.Reflection.Assembly assembly) {
			try {
				return this.registry.uv(assembly);
			} catch (System.Exception error) {
				if (log != null && assembly != null) {
					log.uY("Types from the assembly " + assembly.FullName + " could not be discovered.", error);
				}

				throw error;
			}
		}

		private App.Metadata.TypeRegistry registry;
		private App.Metadata.TimeUtil log;
		/// <summary>
		/// Lets LoadFiles and ScanBinFolders take the registration step as a parameter; every
		/// caller here passes RegisterAssembly.
		/// </summary>
		private delegate App.Metadata.ITypeResolver AssemblyHandler(System.Reflection.Assembly assembly);
	}
} // namespace App.Metadata

namespace App.Metadata {
	/// <summary>
	/// Only one of assembly and bundle is set, by whichever constructor is used; the other stays
	/// null.
	/// </summary>
	internal sealed class TypeFinder: App.Metadata.TypeFinderBase, App.Metadata.ITypeResolver {
		public TypeFinder(System.Reflection.Assembly assembly) {
			this.assembly = assembly;
		}

		public TypeFinder(App.Metadata.ScriptBundle bundle) {
			this.bundle = bundle;
		}

		/// <summary>
		/// An assembly takes precedence, and its metadata is read afresh on each call. With neither
		/// source an RSBException is thrown.
		/// </summary>
		public App.Metadata.ExportOptions GetAssemblyInfo() {
			if (this.assembly != null) {
				return this.ReadAssemblyInfo(this.assembly);
			} else if (bundle != null) {
				return bundle.Metadata;
			} else {
				throw new MelmeTro.RSBException("rsb:internal_error", "The MelmeTro type finder failed to locate the connector.");
			}
		}

		/// <summary>
		/// Records a compiled type under a name normalized for its kind, together with its full and
		/// assembly-qualified names and the Type itself.
		/// </summary>
		public void AddType(System.Type type, int kind) {
			App.Metadata.TypeEntry entry = default(App.Metadata.TypeEntry);
			entry.q = WebUtils.NormalizeFormatterName(type.FullName, kind);
			entry.u = type.FullName;
			entry.N = type.AssemblyQualifiedName;
			entry.cqp = kind;
			entry.cqq = type;
			entries.Add(entry);
		}

		/// <summary>
		/// Records a script file under its path with the extension replaced, always as kind 1,
		/// keeping the source text instead of a Type.
		/// </summary>
		public void AddEntry(string path, string extension, string source) {
			string name = WebUtils.ChangeRsbExtension(path, extension);
			App.Metadata.TypeEntry entry = default(App.Metadata.TypeEntry);
			entry.q = WebUtils.NormalizeFormatterName(name, 1);
			entry.u = name;
			entry.N = name;
			entry.cqp = 1;
			entry.c = source;
			entries.Add(entry);
		}

		/// <summary>
		/// Always returns null.
		/// </summary>
		public App.Metadata.ITypeResolver LoadAssembly(string name) {
			App.Metadata.ITypeResolver resolver = null;
			return resolver;
		}

		/// <summary>
		/// With an assembly, each FullName is matched by suffix, so yuirte matches
		/// MelmeTro.Formatters.yuirte and any other name ending that way. The first match whose
		/// interface fits kind wins: 1 RSBOperation, 2 RSBFormatter, 3 RSBItemFormatter, 4
		/// GalveMexFormatter. With a bundle, any non-null name binds, with the bundle's footer as
		/// BindingName.
		/// </summary>
		public Binding FindType(string name, int kind) {
			Binding binding = new Binding();

			if (this.assembly != null) {
				System.Type[] types = this.assembly.GetTypes();

				for (int i = 0; i < types.Length; ++i) {
					System.Type type = types[i];
					if (!type.FullName.EndsWith(name)) {
						continue;
					} else if (type.GetInterface(typeof(MelmeTro.RSBOperation).FullName) != null && kind == 1) {
						binding.ValueType = type;
						break;
					} else if (type.GetInterface(typeof(MelmeTro.RSBFormatter).FullName) != null && kind == 2) {
						binding.ValueType = type;
						break;
					} else if (type.GetInterface(typeof(MelmeTro.RSBItemFormatter).FullName) != null && kind == 3) {
						binding.ValueType = type;
						break;
					} else if (type.GetInterface(typeof(MelmeTro.GalveMexFormatter).FullName) != null && kind == 4) {
						binding.ValueType = type;
						break;
					}
				}
			} else if (bundle != null) {
				binding.Key = name;
				binding.BindingName = bundle.Metadata.footer;
			}

			if (binding.ValueType != null || binding.Key != null) {
				return binding;
			} else {
				return null;
			}
		}

		private App.Metadata.ExportOptions ReadAssemblyInfo(System.Reflection.Assembly assembly) {
			// Standard attributes are recognised by comparing their ToString() with the attribute
			// type name.
			object[] attributes = assembly.GetCustomAttributes(true);
			App.Metadata.ExportOptions info = new App.Metadata.ExportOptions();
			info.remarks = assembly.GetName().Version.ToString();

			foreach (object attribute in attributes) {
				if (attribute.ToString().Equals("System.Reflection.AssemblyCompanyAttribute")) {
					info.prefix = ((System.Reflection.AssemblyCompanyAttribute)attribute).Company;
				} else if (attribute.ToString().Equals("System.Reflection.AssemblyConfigurationAttribute")) {
					info.suffix = ((System.Reflection.AssemblyConfigurationAttribute)attribute).Configuration;
				} else if (attribute.ToString().Equals("System.Reflection.AssemblyTitleAttribute")) {
					info.description = ((System.Reflection.AssemblyTitleAttribute)attribute).Title;
				} else if (attribute.ToString().Equals("System.Reflection.AssemblyDescriptionAttribute")) {
					info.header = ((System.Reflection.AssemblyDescriptionAttribute)attribute).Description;
				} else if (attribute.ToString().Equals("System.Reflection.AssemblyProductAttribute")) {
					info.label = ((System.Reflection.AssemblyProductAttribute)attribute).Product;
				} else if (attribute.ToString().Equals("System.Reflection.AssemblyCopyrightAttribute")) {
					info.separator = ((System.Reflection.AssemblyCopyrightAttribute)attribute).Copyright;
				} else if (attribute.ToString().Equals("SolviTiaorAttribute")) {
					// Read by reflection, so no compile-time reference to this attribute is
					// needed. A missing property stores an empty string, and a property returning
					// null leaves the field unset.
					System.Reflection.PropertyInfo property = attribute.GetType().GetProperty("Keywords");
					string keywords = "";

					if (property != null) {
						keywords = (string)property.GetValue(attribute, null);
					}

					if (keywords != null) {
						info.caption = keywords;
					}

					property = attribute.GetType().GetProperty("URL");
					string url = "";

					if (property != null) {
						url = (string)property.GetValue(attribute, null);
					}

					if (url != null) {
						info.notes = url;
					}

					property = attribute.GetType().GetProperty("Platforms");
					string platforms = "";

					if (property != null) {
						platforms = (string)property.GetValue(attribute, null);
					}

					if (platforms != null) {
						info.footnote = platforms;
					}
				}
			}

			// Location can throw, for instance on a dynamic assembly; the simple assembly name
			// then fills both fields. Otherwise template is the lowercased file name.
			try {
				info.footer = assembly.Location;
				info.template = System.IO.Path.GetFileName(assembly.Location).ToLower();
			} catch (System.Exception) {
				info.footer = assembly.GetName().Name;
				info.template = assembly.GetName().Name;
			}

			return info;
		}

		/// <summary>
		/// Returns the list itself, so a caller's changes to it show up in this finder.
		/// </summary>
		public System.Collections.Generic.IList<App.Metadata.TypeEntry> GetEntries() {
			return entries;
		}

		private System.Reflection.Assembly assembly;
		private App.Metadata.ScriptBundle bundle;
		/// <summary>
		/// Initialised here so AddType and AddEntry work with either constructor.
		/// </summary>
		private System.Collections.Generic.IList<App.Metadata.TypeEntry> entries = new System.Collections.Generic.List<App.Metadata.TypeEntry>();
	}
} // namespace App.Metadata
