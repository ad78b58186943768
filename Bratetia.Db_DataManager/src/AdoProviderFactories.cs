namespace Bratetia.Db_DataManager
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    /// <summary>Provides an instance of a <see cref="DbProviderFactory" /> by invariant name</summary>
    public class AdoProviderFactories
    {
        private static Dictionary<string, string> providers;

        private AdoProviderFactories()
        {
        }

        /// <summary>
        /// Runs once, before first use, and fills the name-to-type map that GetFactory and
        /// GetVersion read; every lookup after this only reads the map.
        /// </summary>
        static AdoProviderFactories()
        {
            providers = new Dictionary<string, string>();
            // Providers that may ship beside the application; a local copy wins over the machine
            // configuration entry with the same invariant name.
            var knownProviders = new Dictionary<string, string>
            {
                { "Npgsql", "Npgsql.dll" },
                { "System.Data.SQLite", "System.Data.SQLite.dll" },
                { "Oracle.DataAccess.Client", "Oracle.DataAccess.dll" }
            };

            string appDirectory = string.Empty;
            appDirectory = GetExecutePath();
            DataTable providerTable = DbProviderFactories.GetFactoryClasses();

            if (providerTable != null)
            {
                foreach (DataRow row in providerTable.Rows)
                {
                    string invarName = row["InvariantName"].ToString();
                    string assQName = row["AssemblyQualifiedName"].ToString();

                    // A known provider is taken from the local folder when its dll is there, and
                    // from machine configuration otherwise, so the name is added only once.
                    if (knownProviders.ContainsKey(invarName))
                    {
                        // If the dll exists but fails to load or holds no factory type,
                        // RegisterAdditionalProvider returns false and machine configuration is used.
                        if (!RegisterAdditionalProvider(appDirectory, invarName, knownProviders[invarName]))
                        {
                            // Register from providers machine configuration
                            providers.Add(invarName, assQName);
                        }

                        // Remove from known providers
                        knownProviders.Remove(invarName);
                    }
                    else
                    {
                        // Register the provider
                        providers.Add(invarName, assQName);
                    }
                }
            }

            // Maybe there's some additional providers available
            foreach (var item in knownProviders)
            {
                // Known providers not listed in machine configuration are still registered when
                // their dll is in the folder; the return value is ignored because a missing file
                // just means no entry.
                RegisterAdditionalProvider(appDirectory, item.Key, item.Value);
            }
        }

        /// <summary>
        /// Get appplication executing path
        /// </summary>
        internal static string GetExecutePath()
        {
            // RelativeSearchPath is set for web applications, where the bin folder differs from
            // the base directory.
            string currentPath = GetWebDirectory();
            if (string.IsNullOrEmpty(currentPath))
            {
                currentPath = AppDomain.CurrentDomain.BaseDirectory;
            }

            return currentPath;
        }

        /// <summary>
        /// Get current web directory to re.
        /// </summary>
        /// <returns>The current web, null if can not found it.</returns>
        internal static string GetWebDirectory()
        {
            return AppDomain.CurrentDomain.RelativeSearchPath;
        }

        /// <summary>Gets the <see cref="DbProviderFactory" /> specified.</summary>
        /// <param name="providerInvariantName">Name of the provider invariant.</param>
        /// <returns>Provider instance if it's in fact a provider; otherwise null</returns>
        /// <exception cref="System.FieldAccessException">
        /// Cannot access dynamically provider factory instance
        /// </exception>
        public static DbProviderFactory GetFactory(string providerInvariantName)
        {
            string pInfo;
            // Unknown names return null, not an exception.
            if (!providers.TryGetValue(providerInvariantName, out pInfo))
            {
                return null;
            }

            // Type.GetType returns null when the assembly-qualified name cannot be resolved.
            Type pType = Type.GetType(pInfo);
            if (pType == null)
            {
                return null;
            }

            // Get Provider instance
            FieldInfo fi = pType.GetField("Instance", BindingFlags.Public | BindingFlags.Static);
            // Reads the public static Instance field of the factory type; a type without that
            // field makes fi null and this throws NullReferenceException.
            return (DbProviderFactory)fi.GetValue(null);
        }

        /// <summary>Registers the additional provider.</summary>
        /// <param name="appDir">The application directory.</param>
        /// <param name="iName">The invariant name of the provider.</param>
        /// <param name="dll">The assembly file name, without directory.</param>
        /// <returns>
        /// true if the dll file and necessary provider class are loaded; otherwise, false
        /// </returns>
        private static bool RegisterAdditionalProvider(string appDir, string iName, string dll)
        {
            FileInfo fInfo = new FileInfo(Path.Combine(appDir, dll));
            if (!fInfo.Exists)
            {
                return false;
            }

            Type factoryType;
            try
            {
                var providerAssembly = Assembly.LoadFrom(fInfo.FullName);
                var providerFacType = typeof(DbProviderFactory);

                // Takes the first type in the dll assignable to DbProviderFactory; if there is none,
                // factoryType is null and false is returned.
                factoryType = providerAssembly.GetTypes().FirstOrDefault(t => providerFacType.IsAssignableFrom(t));
            }
            catch (Exception)
            {
                return false;
            }

            if (factoryType == null)
            {
                return false;
            }

            // Add throws on a duplicate name, so each invariant name must reach this only once.
            providers.Add(iName, factoryType.AssemblyQualifiedName);

            return true;
        }

        /// <summary>Gets the version of the required provider.</summary>
        /// <param name="providerInvariantName">Name of the provider invariant.</param>
        /// <returns>A System.Version instance with the declared version</returns>
        public static Version GetVersion(string providerInvariantName)
        {
            string pInfo;
            if (!providers.TryGetValue(providerInvariantName, out pInfo))
            {
                return null;
            }

            var tInfos = pInfo.Split(',');
            var tValue = tInfos.Select(t => t.Trim()).FirstOrDefault(t => t.StartsWith("Version=", StringComparison.InvariantCultureIgnoreCase));

            // Throws NullReferenceException when the name has no Version part.
            return new Version(tValue.Split('=')[1]);
        }
    }
}
