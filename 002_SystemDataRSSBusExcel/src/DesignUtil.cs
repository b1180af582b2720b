namespace System.Data.RSSBus.Excel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Data;
    using System.Reflection;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;

    /// <summary>
    /// Helpers for the design-time dialogs. Designer types are looked up by name at run time, so
    /// this assembly has no compile-time reference to the designer assembly.
    /// </summary>
    internal static class DesignUtil
    {
        /// <summary>
        /// The VS Designer assembly name for VS 2008.
        /// </summary>
        public const string VS_DESIGNER_2008_ASSEMBLY = "Microsoft.VSDesigner, Version=9.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";

        /// <summary>
        /// The VS Designer assembly name for VS 2010.
        /// </summary>
        public const string VS_DESIGNER_2010_ASSEMBLY = "Microsoft.VSDesigner, Version=10.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";

        /// <summary>
        /// Retrieves the parent window from the design host.
        /// </summary>
        /// <returns>The parent window handle.</returns>
        public static IWin32Window GetParentWindowHandle(IServiceProvider provider)
        {
            if (provider != null)
            {
                // Returns null when there is no provider or no IUIService, and callers then show
                // their dialogs without an owner.
                IUIService uiService = (IUIService)provider.GetService(typeof(IUIService));
                if (uiService != null)
                {
                    return uiService.GetDialogOwnerWindow();
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the data adapter wizard via reflection.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="adapter">The adapter.</param>
        /// <returns>An instance of the data adapter wizard.</returns>
        public static Form GetDataAdapterWizard(IServiceProvider serviceProvider, IDbDataAdapter adapter)
        {
            // If the type cannot be resolved, GetVSType returns null and CreateInstance throws
            // ArgumentNullException.
            Type wizardType = GetVSType("Microsoft.VSDesigner.Data.VS.DataAdapterWizard");

            // The argument order must match the wizard's constructor: service provider first, then
            // the adapter.
            return (Form) Activator.CreateInstance(wizardType, new object[] { serviceProvider, adapter });
        }

        /// <summary>
        /// Gets the schema generation dialog via reflection.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <returns>An instance of the schema generation dialog.</returns>
        public static Form GetSchemaGenDialog(IServiceProvider serviceProvider)
        {
            Type wizardType = GetVSType("Microsoft.VSDesigner.Data.VS.SchemaGeneratorDialog");
            
            return (Form) Activator.CreateInstance(wizardType, new object[] { serviceProvider });
        }

        /// <summary>
        /// Gets the data preview dialog via reflection.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="obj">The component.</param>
        /// <returns>An instance of the data preview dialog.</returns>
        public static Form GetPreviewDialog(IServiceProvider serviceProvider, object obj)
        {
            Type wizardType = GetVSType("Microsoft.VSDesigner.Data.VS.DataPreviewDialog");

            return (Form) Activator.CreateInstance(wizardType, new object[] { serviceProvider, obj });
        }

        /// <summary>
        /// Opens a message box indicating the user is using the wrong version of the component.
        /// </summary>
        /// <param name="parentWindowHandle">The parent window handle.</param>
        public static void ShowIncorrectVersionMessage(IWin32Window parentWindowHandle)
        {
            if (parentWindowHandle != null)
            {
                MessageBox.Show(parentWindowHandle, "Design time support is not available for the .NET 2.0 version of the components. Please use the .NET 4.0 assemblies to enable design time support. ", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else
            {
                MessageBox.Show("Design time support is not available for the .NET 2.0 version of the components. Please use the .NET 4.0 assemblies to enable design time support. ", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Gets a list of connections using reflection.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="providerName">Provider to filter the connections.</param>
        /// <returns>List of connection objects.</returns>
        public static List<ConnectionInfo> GetConnections(IServiceProvider serviceProvider, string providerName)
        {
            Type connMgrType = GetVSType("Microsoft.VSDesigner.Data.VS.VsConnectionManager");
            // Uses the first public constructor and passes the service provider as its only
            // argument.
            ConstructorInfo conn = connMgrType.GetConstructors()[0];
            object connMgr = conn.Invoke(new object[] { serviceProvider });

            int connCount = (int) connMgrType.GetMethod("GetConnectionCount").Invoke(connMgr, null);

            MethodInfo GetConnectionName = connMgrType.GetMethod("GetConnectionName");
            MethodInfo GetProvider = connMgrType.GetMethod("GetProvider");
            MethodInfo GetConnectionString = connMgrType.GetMethod("GetConnectionString");

            List<ConnectionInfo> connections = new List<ConnectionInfo>();

            if (connCount > 0)
            {
                for (int i = 0; i < connCount; i++)
                {
                    // A connection whose lookup throws is skipped, and the loop goes on with the
                    // next index.
                    try
                    {
                        string constringvalue = (string) GetConnectionString.Invoke(connMgr, new object[] { i });
                        string providervalue = (string) GetProvider.Invoke(connMgr, new object[] { i });
                        string providerconn = (string) GetConnectionName.Invoke(connMgr, new object[] { i });

                        // This is an ordinal, case-sensitive match. A null providerName throws
                        // inside the try on every pass, so the result is an empty list.
                        if (providerName.Equals(providervalue))
                        {
                            connections.Add(new ConnectionInfo(providerconn, constringvalue));
                        }

                    }
                    catch (Exception)
                    {}

                }
            }

            return connections;
        }

        /// <summary>
        /// Gets the an object type from the assembly using reflection by adjusting its name for the version of the Visual Studio.
        /// </summary>
        /// <param name="name">The name of the type.</param>
        /// <returns>The object type.</returns>
        public static Type GetVSType(string name)
        {
            // Major version 2 is the CLR 2 runtime, which maps to designer 9.0; every other
            // runtime maps to designer 10.0.
            if (Environment.Version.Major == 2)
                return Type.GetType(string.Format("{0}, {1}", name, VS_DESIGNER_2008_ASSEMBLY));
            return Type.GetType(string.Format("{0}, {1}", name, VS_DESIGNER_2010_ASSEMBLY));
        }

        /// <summary>
        /// Gets a unique name.
        /// </summary>
        /// <param name="container">The dataset container.</param>
        /// <param name="baseName">The base name.</param>
        /// <returns>A unique command name.</returns>
        public static string UniqueCommandName(IContainer container, string baseName)
        {
            // Stays null when there is no container.
            string name = null;
            if (container != null)
            {
                ComponentCollection collection = container.Components;
                // Numbering starts at 1. With baseName "cmd" and cmd1 and cmd2 taken, the result
                // is cmd3. The name indexer returns null for a free name.
                int i = 1;
                name = baseName + i.ToString();
                while (collection[name] != null)
                {
                    i++;
                    name = baseName + i.ToString();
                }
            }
            return name;
        }
    }
}
