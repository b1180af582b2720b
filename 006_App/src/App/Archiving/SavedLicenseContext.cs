/*
 * Supplies saved license keys by loading, on first request, a table that maps a type's
 * assembly-qualified name to its key. The table comes from one of two places. One is the
 * application domain's LicenseFile, resolved against ApplicationBase and read through
 * LoadLicenses. The other is a "<assembly file name>.licenses" manifest resource of the given
 * assembly, the entry assembly, or a loaded assembly. LoadLicenseTable keeps a table only when its
 * embedded name matches the upper-cased file name. If nothing loads, an empty table is cached so
 * that later lookups return null without searching again.
 */
using System;
using System.IO;
using System.Net;
using System.Globalization;
using System.Collections;
using System.ComponentModel;
using System.Data.Common;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security;
using System.Security.Permissions;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;

namespace App.Archiving{
	/// <summary>
	/// License context that reads saved license keys from the application's license file
	/// or from a "&lt;file&gt;.licenses" resource.
	/// </summary>
	internal sealed class SavedLicenseContext : LicenseContext{
		/// <summary>
		/// Null until the first GetSavedLicenseKey call and never null afterwards, so the search
		/// runs once per context instance.
		/// </summary>
		internal Hashtable savedLicenses;

		public override string GetSavedLicenseKey(Type type, Assembly resourceAssembly){
			if (savedLicenses == null){
				Uri	uri = null;
				
				
				// The license-file URI is built only when no resource assembly is passed in, and
				// only when both LicenseFile and ApplicationBase are set.
				if ( resourceAssembly == null ){
					string value = AppDomain.CurrentDomain
											.SetupInformation.LicenseFile;
					string baseUri;
					new FileIOPermission(PermissionState.Unrestricted).Assert();
					try {
						baseUri = AppDomain.CurrentDomain
											.SetupInformation.ApplicationBase;
					} finally {
						// need to revert now! other code depends on this permission assert
						CodeAccessPermission.RevertAssert();
					}
					if (value != null && baseUri != null)
						uri = new Uri(new Uri(baseUri), value);
				}
				// Resources are searched only when there is no license-file URI. With no entry
				// assembly, the non-dynamic loaded assemblies are tried in order. The first one
				// that has a matching resource ends the loop, even if its table is then rejected.
				if (uri == null && resourceAssembly == null){
					resourceAssembly = System.Reflection.Assembly.GetEntryAssembly();
					
					if( null == resourceAssembly ){
						Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies();
						foreach( Assembly asm in asms){
							bool isDynamic = (asm is System.Reflection.Emit.AssemblyBuilder);
							if( isDynamic ) continue;
							
							// The resource name is the assembly's file name plus ".licenses":
							// App.exe gives App.exe.licenses, and the table name to match is
							// APP.EXE.
							string fileName = new Uri(asm.EscapedCodeBase,true).LocalPath;
							fileName = new FileInfo (fileName).Name ;
							Stream licenseStream = asm.GetManifestResourceStream(fileName+".licenses"); //assembly name + ".licenses"
							if (licenseStream == null)
								licenseStream = GetHeuristicallyLocatedLicensesResource(asm, fileName+".licenses");
							if (licenseStream != null){
								LoadLicenseTable(licenseStream, fileName.ToUpper(System.Globalization.CultureInfo.InvariantCulture), this);
								break;
							}
						}
					}else{ // resourceAssembly != null
						string fileName = new Uri(resourceAssembly.EscapedCodeBase,true).LocalPath;
						fileName = new FileInfo (fileName).Name ;
						string licenseResourceName = fileName+".licenses";
						Stream licenseStream = resourceAssembly.GetManifestResourceStream(licenseResourceName); //assembly name + ".licenses"
						// If the exact name misses, a case-insensitive match under the invariant
						// culture is tried over all resource names.
						if( licenseStream == null ){
							// search for the resource ignoring case
							string realLicenseResourceName = null;
							CompareInfo comparer = CultureInfo.InvariantCulture.CompareInfo;
							string[] strArr = resourceAssembly.GetManifestResourceNames();
							foreach( string name in strArr ){
								if( comparer.Compare(name, licenseResourceName, System.Globalization.CompareOptions.IgnoreCase) == 0){
									realLicenseResourceName = name;
									break;
								}
							}

							if( null != realLicenseResourceName ){
								licenseStream = resourceAssembly.GetManifestResourceStream(realLicenseResourceName);
							}
						}
						
						if( null != licenseStream ){
								LoadLicenseTable(licenseStream, fileName.ToUpper(System.Globalization.CultureInfo.InvariantCulture), this);
						}
					} // resourceAssembly != null					
				}
				// For a license file, the expected table name is the last URI segment up to its
				// last dot, upper-cased: ".../MyApp.licenses" gives MYAPP.
				if (uri != null && savedLicenses == null){
					Stream s = LoadLicenses(uri);
					if (s != null){
						string[] uriParts = uri.Segments;
						string uriFile = uriParts[uriParts.Length-1];
						uriFile = uriFile.Substring(0, uriFile.LastIndexOf("."));
						
						LoadLicenseTable(s, uriFile.ToUpper(System.Globalization.CultureInfo.InvariantCulture), this);
					}
				}
				if (savedLicenses == null)
					savedLicenses = new Hashtable();
			}
			string savedKey = ((string)savedLicenses[type.AssemblyQualifiedName]);
			return savedKey;
		}

    /// <summary>
    /// Performs the same case-insensitive search as above. With no match the original name is kept,
    /// so the result is whatever GetManifestResourceStream returns for it.
    /// </summary>
    private Stream GetHeuristicallyLocatedLicensesResource(Assembly asm, string resourceName) {
			CompareInfo comparer = CultureInfo.InvariantCulture.CompareInfo;
			string[]  strArr = asm.GetManifestResourceNames();
			foreach (string name in strArr) {
				if (comparer.Compare(name, resourceName, System.Globalization.CompareOptions.IgnoreCase) == 0) { // matches regardless of case
					resourceName = name;
					break;
				}
			}
			
			Stream licenseStream = asm.GetManifestResourceStream(resourceName);
      return licenseStream;
    }

		/// <summary>
		/// Expects an object array holding a name and a Hashtable. The table replaces savedLicenses
		/// only when the name equals the given upper-cased name; otherwise the field is left as it
		/// was. Types outside LicenseTableBinder's list make Deserialize throw
		/// SerializationException, after the permissions are reverted.
		/// </summary>
		internal void LoadLicenseTable(Stream s, string uri, SavedLicenseContext ctxt){
			IFormatter formatter = new BinaryFormatter();
			formatter.Binder = new LicenseTableBinder();
			new SecurityPermission(SecurityPermissionFlag.SerializationFormatter).PermitOnly();
			new SecurityPermission(SecurityPermissionFlag.SerializationFormatter).Assert();
			Object o;
			try {
				o = formatter.Deserialize(s);
			} finally {
				// need to revert now! other code depends on this permission assert
				CodeAccessPermission.RevertAssert();
				CodeAccessPermission.RevertPermitOnly();
			}
			if (o is Object[]){
				Object[] arr = (Object[]) o;
				if (arr[0] is String && ((string)arr[0]) == uri){
					ctxt.savedLicenses = (Hashtable)arr[1];
				}
			}
		}

		/// <summary>
		/// Opens the URI through WebClient under an asserted unrestricted permission set. Any read
		/// failure returns null, which the caller treats as no license file.
		/// </summary>
		private static Stream LoadLicenses(Uri uri) {
			Stream s = null;

			PermissionSet permissions = new PermissionSet(PermissionState.Unrestricted);
			permissions.Assert();
			
			try{
				WebClient syncRequest = new WebClient();
				s = syncRequest.OpenRead(uri.ToString ());
			
			}
			catch(Exception ){
				// the license file could not be read
			}
			
			finally{
				// need to revert now! other code depends on this permission assert
				CodeAccessPermission.RevertAssert();
			}
			
			return s;
		}

		// Only lets the license table types through the deserializer.
		private sealed class LicenseTableBinder : SerializationBinder {
			private static readonly string[] allowedTypes = new string[] {
				"System.Collections.Hashtable",
				"System.Collections.Comparer",
				"System.Collections.CaseInsensitiveComparer",
				"System.Collections.CaseInsensitiveHashCodeProvider",
				"System.Globalization.CompareInfo",
				"System.Globalization.TextInfo",
				"System.OrdinalComparer",
				"System.CultureAwareComparer"
			};

			/// <summary>
			/// Resolves a type only when its assembly's simple name is the core library's and its
			/// full name is in allowedTypes, then loads it from the core library. Anything else
			/// throws.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName) {
				Assembly coreLibrary = typeof(object).Assembly;
				if (assemblyName != null && new AssemblyName(assemblyName).Name == coreLibrary.GetName().Name
					&& Array.IndexOf(allowedTypes, typeName) >= 0)
					return coreLibrary.GetType(typeName, true);
				throw new SerializationException("Unexpected type in license data: " + typeName);
			}
		}
	}

}
