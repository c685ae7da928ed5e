using System.Collections.Generic;
using System.IO;
using System.Configuration;
using System.Collections.Specialized;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    /// <summary>
    /// Reads and writes the executable's own config file. Each change is saved to disk, then its
    /// section is refreshed.
    /// </summary>
    internal static class AppProperties
    {
        #region configurable properties
        /// <summary>
        /// Merge the given properties over the application config file settings
        /// </summary>
        /// <param name="argProperties"></param>
        /// <returns></returns>
        internal static NameValueCollection Build(ArgProperties argProperties)
        {
            //do a refresh first to make sure there are not old settings from before file's last save
            ConfigurationManager.RefreshSection("appSettings");

            // This copy is what gets merged. ConfigurationManager.AppSettings itself is never
            // changed by command-line values.
            NameValueCollection DefaultProperties = new NameValueCollection(ConfigurationManager.AppSettings);

            if (argProperties != null)
            {
                foreach (string key in argProperties.AllKeys)
                {
                    // Do not log credentials
                    if (key == "baspassword" || key == "dominopassword")
                    {
                        Log.Debug("Existing property copied: " + key + " = ********");
                    }
                    else
                    {
                        Log.Debug("Existing property copied: " + key + " = " + argProperties[key]);
                    }
                    
                    // Set replaces the value. Add on an existing key would append it, so the key
                    // would read as "old,new".
                    if (DefaultProperties[key] != null)
                    {
                        //over-write an existing value
                        DefaultProperties.Set(key, argProperties[key]);
                        Log.Warning("Config file property: " + key + " is being over-written with the value: " +
                            ((key == "baspassword" || key == "dominopassword") ? "********" : argProperties[key]));
                    }
                    else
                    {
                        //add a new value
                        DefaultProperties.Add(key, argProperties[key]);
                    }
                }
            }
            return DefaultProperties;
        }

        #endregion

        #region Database

        /// <summary>
        /// Get a collection of all the named connection strings
        /// </summary>
        /// <returns></returns>
        public static SortedDictionary<string,string> GetDBList()
        {
            SortedDictionary<string, string> dballlist = new SortedDictionary<string, string>();
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None); 

            foreach (ConnectionStringSettings setting in config.ConnectionStrings.ConnectionStrings)
            {
                // Names come back sorted by SortedDictionary, including entries inherited from
                // machine-level config.
                dballlist.Add(setting.Name, setting.ConnectionString);
            } 
            
            return dballlist;
        }

        /// <summary>
        /// Update a named DB connection string
        /// </summary>
        /// <param name="connectionString"></param>
        public static void UpdateDBConnection(string label, string connectionString)
        {
            // This is two separate saves. If the add fails, it swallows the error, and the old
            // entry stays deleted.
            DeleteDBConnection(label);
            AddDBConnection(label, connectionString); 
        }

        /// <summary>
        /// Remove a named DB connection strings
        /// </summary>
        public static void DeleteDBConnection(string label)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            config.ConnectionStrings.ConnectionStrings.Remove(label);
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("connectionStrings");
        }

        /// <summary>
        /// Add a named DB connection string
        /// </summary>
        /// <param name="connectionString"></param>
        public static void AddDBConnection(string label, string sqlConnectionString)
        {
            //valid sql connection string?
            if (new System.Data.SqlClient.SqlConnectionStringBuilder(sqlConnectionString) != null)
            {
                // A malformed string has already thrown ArgumentException from the builder above,
                // so nothing is saved for it.
                try
                {
                    Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                
                    ConnectionStringSettings setting = new ConnectionStringSettings();
                    setting.Name = label;
                    setting.ConnectionString = sqlConnectionString;
                    // The provider is always fixed to SqlClient, whatever the caller intended.
                    setting.ProviderName = "System.Data.SqlClient";

                    config.ConnectionStrings.ConnectionStrings.Add(setting);
                    
                    config.Save(ConfigurationSaveMode.Modified);
                    ConfigurationManager.RefreshSection("connectionStrings");
                }
                catch (ConfigurationErrorsException) { }
            }
        }      

        /// <summary>
        /// encrypt and protect database configuration
        /// </summary>
        public static void ProtectConnectionStrings()
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);  
            ConfigurationSection connStrings = config.GetSection("connectionStrings");

            //don't re-protect already protected
            if (connStrings == null || connStrings.SectionInformation.IsProtected)
            { return; }

            // The section is encrypted with Windows DPAPI before it is written back.
            connStrings.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
            // ForceSave and Full make sure the section is written, even though no setting value
            // changed.
            connStrings.SectionInformation.ForceSave = true;
            config.Save(ConfigurationSaveMode.Full);
        }

        /// <summary>
        /// unencrypt database configuration strings
        /// </summary>
        public static void UnprotectConnectionStrings()
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None); 
            
            try
            {
                // Reading a protected section that cannot be decrypted throws
                // ConfigurationErrorsException, so this read is inside the try.
                ConfigurationSection connStrings = config.GetSection("connectionStrings");
                //don't unprotect unprotected connection strings
                if (connStrings == null || !connStrings.SectionInformation.IsProtected)
                { return; }

                connStrings.SectionInformation.UnprotectSection();
                connStrings.SectionInformation.ForceSave = true;
                config.Save(ConfigurationSaveMode.Full);

            }
            catch (ConfigurationErrorsException e)
            {
                Log.Error(e.Message);

                // in case of corruption, delete the connectionStrings section
                config.Sections.Remove("connectionStrings");
                // If the section cannot be decrypted or saved, the whole connectionStrings section
                // is dropped from the file, and every stored connection string is lost.
                config.Save(ConfigurationSaveMode.Modified);
            }
        }

        #endregion

        #region AppSettings

        /// <summary>
        /// Update a named application setting
        /// </summary>
        /// <param name="key"></param>
        public static void UpdateAppSetting(string key, string value)
        {
            // Remove first, so Add writes a single fresh entry. If the add fails, the key ends up
            // absent.
            DeleteAppSetting(key);
            AddAppSetting(key, value);
        }

        /// <summary>
        /// Remove a named application setting
        /// </summary>
        /// <param name="key"></param>
        public static void DeleteAppSetting(string key)
        {
            // Save errors are swallowed, and the caller gets no signal that the file was left
            // unchanged.
            try
            {
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                config.AppSettings.Settings.Remove(key);
                config.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("appSettings");
            }
            catch (ConfigurationErrorsException) { }

        }


        /// <summary>
        /// Add a named application setting
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void AddAppSetting(string key, string value)
        {
            try
            {
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                config.AppSettings.Settings.Add(key, value);
                config.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("appSettings");
            }
            catch (ConfigurationErrorsException) { }

        }

        /// <summary>
        /// Get the config for the app
        /// </summary>
        public static void Open()
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            //un-read only the config.exe file so that SaveAs can over-write if needed
            FileInfo Finfo = new FileInfo(config.FilePath);
            // Clearing read-only lets the Save calls below overwrite the file.
            if (Finfo.IsReadOnly) { Finfo.IsReadOnly = false; }

            // A missing key counts as "true", so encryption is the default. The compare is
            // case-sensitive, so "True" or "yes" decrypts the section.
            if (ConfigurationManager.AppSettings["encryptConnectionStrings"] == "true" ||
                ConfigurationManager.AppSettings["encryptConnectionStrings"] == null)
            {
                ProtectConnectionStrings();
            }
            else
            {
                UnprotectConnectionStrings();
            }
            
            // Refresh so later ConfigurationManager reads see what was just saved, not cached
            // values.
            ConfigurationManager.RefreshSection("appSettings");
            ConfigurationManager.RefreshSection("connectionStrings");
        }

        #endregion
    } // End Class
} // End Namespace
