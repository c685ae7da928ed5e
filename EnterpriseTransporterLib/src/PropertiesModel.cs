/*
 * Keeps the application's configuration as an in-memory name/value collection, built by
 * AppProperties from command-line arguments and stored settings. Reads and writes go to that
 * collection. The database-connection methods also update the stored connection list and raise
 * NotifyEvent so listeners see new connection settings. One shared instance is reached through
 * Instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    /// <summary>
    /// This class holds all UMT configuration data.  It simplifies how child
    /// classes get and set these values without knowing where the configuration
    /// is persisted.  The behavior of this class is much like a NameValueCollection
    /// but it fires an event if the database connection settings are modified.
    /// </summary>
    public class PropertiesModel
    {
        /// <summary>
        /// Raised only by the source and destination connection methods, never by Set, Remove or
        /// the indexer.
        /// </summary>
        private event EventHandler<EventArgs> notifyEvent;

        private ArgProperties argProperties;
        private NameValueCollection properties;
        private static PropertiesModel instance;
        private readonly Object waitLock = new Object();

        private PropertiesModel()
        {
            properties = new NameValueCollection();
        }

        /// <summary>
        /// singleton - there can be only one!
        /// </summary>
        public static PropertiesModel Instance
        {
            // Created on first access.
            get {
                if (instance == null)
                {
                    instance = new PropertiesModel();
                }
                return instance;
            }
        }

        /// <summary>
        /// Replaces the whole collection with what AppProperties builds, so values set earlier are
        /// discarded. When args is null, AppProperties receives a null ArgProperties.
        /// </summary>
        public NameValueCollection Build(String[] args)
        {
            if (args != null)
            {
                argProperties = new ArgProperties(args);
            }
            else
            {
                argProperties = null;
            }

            // build the property model in a particular order
            lock (waitLock)
            {
                AppProperties.Open();
                properties = AppProperties.Build(argProperties);
            }
            return properties;
        }

        private void Notify()
        {
            if (notifyEvent != null)
            {
                notifyEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Check if the collection contains a particular key
        /// </summary>
        /// <param name="key">Key to check</param>
        public Boolean Contains(String key)
        {
            // NameValueCollection.Get returns null both for a missing key and for a key stored
            // with a null value. A key cleared to null by the connection-name methods therefore
            // reads as absent.
            if (properties.Get(key) == null)
                return false;
            else
                return true;
        }

        public void Clear()
        {
            properties.Clear();
        }

        public void Set(String key, String value)
        {
            lock (waitLock)
            {
                properties.Set(key, value);
            }
        }

        public void Remove(String key)
        {
            lock (waitLock)
            {
                if (Contains(key))
                {
                    properties.Remove(key);
                }
            }
        }

        /// <summary>
        /// The static connection methods pass straight to AppProperties and leave the in-memory
        /// collection and NotifyEvent untouched.
        /// </summary>
        public static void AddDBConnection(string label, string sqlConnectionString)
        {
            AppProperties.AddDBConnection(label, sqlConnectionString);
        }

        /// <summary>
        /// Removes the stored connection, clears both source keys whatever label is passed, and
        /// then notifies listeners.
        /// </summary>
        public void DeleteSourceDBConnection(string label)
        {
            AppProperties.DeleteDBConnection(label);
            properties.Remove("srcDbLabel");
            properties.Remove("srcDBConnString");
            Notify();
        }

        public void DeleteDestinationDBConnection(string label)
        {
            AppProperties.DeleteDBConnection(label);
            properties.Remove("destDbLabel");
            properties.Remove("destDBConnString");
            Notify();
        }

        public static SortedDictionary<string, string> GetDBList()
        {
            return AppProperties.GetDBList();
        }

        public static void UpdateDBConnection(string label, string connectionString)
        {
            AppProperties.UpdateDBConnection(label, connectionString);
        }

        /// <summary>
        /// Looks the label up in the stored list. If found, both source keys take the label and its
        /// connection string. If not found, or if the label is null, both keys are set to null,
        /// with a warning only for a non-null label. Example: a missing "Prod" gives null keys and
        /// a warning. Listeners are notified either way.
        /// </summary>
        public void UpdateSourceDBConnectionName(string label)
        {
            // if the label is null, set the connection strings to null.
            SortedDictionary<string, string> dbList;
            dbList = GetDBList();
            if (label != null && dbList.ContainsKey(label))
            {
                properties.Set("srcDbLabel", label);
                properties.Set("srcDBConnString", dbList[label]);
            }
            else
            {
                properties.Set("srcDbLabel", null);
                properties.Set("srcDBConnString", null);
                if (label != null)
                {
                    Log.ConsoleWarning("Source DB label \"{0}\" not found in config file", label);
                }
            }
            Notify();
        }

        /// <summary>
        /// Acts only for a label already in the stored list: it sets the keys, writes the new
        /// string to storage and notifies listeners. An unknown label changes nothing and raises no
        /// event.
        /// </summary>
        public void UpdateSourceDBConnection(string label, string connectionString)
        {
            if (GetDBList().ContainsKey(label))
            {
                properties.Set("srcDbLabel", label);
                properties.Set("srcDBConnString", connectionString);
                UpdateDBConnection(label, connectionString);
                Notify();
            }
        }

        /// <summary>
        /// Same lookup and outcomes as the source version, applied to the destination keys.
        /// </summary>
        public void UpdateDestinationDBConnectionName(string label)
        {
            SortedDictionary<string, string> dbList;
            dbList = GetDBList();
            if (label != null && dbList.ContainsKey(label))
            {
                properties.Set("destDbLabel", label);
                properties.Set("destDBConnString", dbList[label]);
            }
            else
            {
                properties.Set("destDbLabel", null);
                properties.Set("destDBConnString", null);
                if (label != null)
                {
                    Log.ConsoleWarning("Destination DB label \"{0}\" not found in config file", label);
                }
            }
            Notify();
        }

        public void UpdateDestinationDBConnection(string label, string connectionString)
        {
            if (GetDBList().ContainsKey(label))
            {
                properties.Set("destDbLabel", label);
                properties.Set("destDBConnString", connectionString);
                UpdateDBConnection(label, connectionString);
                Notify();
            }                      
        }

        public static void UpdateAppSetting(string key, string value)
        {
            AppProperties.UpdateAppSetting(key, value);
        }

        #region Getters and Setters
        /// <summary>
        /// Reads take no lock; writes use the same lock as Set.
        /// </summary>
        public string this[string param]
        {
            get { return properties[param]; }
            set
            {
                lock (waitLock)
                {
                    properties.Set(param, value);
                }
            }
        }

        public event EventHandler<EventArgs> NotifyEvent
        {
            add
            {
                notifyEvent += value;
            }
            remove
            {
                notifyEvent -= value;
            }
        }
        #endregion

    }
}
