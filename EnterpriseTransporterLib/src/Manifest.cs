namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Xml;
    using System.Xml.Schema;
    using System.IO;
    using System.Diagnostics;
    using System.Reflection;
    using System.Globalization;

    /// <summary>
    /// Manifest class, which represents a manifest XML file
    /// </summary>
    public class Manifest
    {
        /// <summary>
        /// Default manifest file path
        /// </summary>
        private string manifestPath = "manifest.xml";
        /// <summary>
        /// Kept as a field so the catch blocks in Load can read its position and close it.
        /// </summary>
        private XmlReader xmlReader;
        private XmlDocument xmlDoc;
        /// <summary>
        /// Keyed by user Email.
        /// </summary>
        private Dictionary<string, BlackBerryUser> userDictionary;
        /// <summary>
        /// Destination service name mapped to its user count; rebuilt by DestinationBesList.
        /// </summary>
        private Dictionary<string, int> besList;
        private string destinationLabel;
        private string defaultDestinationServer;
        private string defaultDestinationGroup;
        private string defaultDestinationITPolicy;
        private string defaultDestinationSWConfig;
        private string defaultDestinationPbxGateway;
        private string defaultDestinationClassOfService;
        private string sourceLabel;
        private string defaultSourceServer;
        /// <summary>
        /// Option fields hold the raw attribute text as read or set, not parsed booleans.
        /// </summary>
        private string optionBulk;
        private string optionTurbo;
        private string optionTriggerSlowSync;
        private string optionIgnoreWarnings;
        private string optionMigrateWlan;
        private string optionMigrateMvs;
        /// <summary>
        /// Set by UpdateLastRunMeta and not stored in the file; until then it is DateTime.MinValue.
        /// </summary>
        private DateTime startTime;

        /// <summary>
        /// Initializes a new instance of the Manifest class.
        /// </summary>
        public Manifest()
        {
            xmlDoc = new XmlDocument();
            besList = new Dictionary<string, int>();
            userDictionary = new Dictionary<string, BlackBerryUser>();
        }

        #region Properties
        /// <summary>
        /// Gets the path of the manifest file.
        /// </summary>
        public string ManifestPath
        {
            // Stays "manifest.xml", relative to the working directory, until Load sets it; Save
            // writes to this path.
            get { return manifestPath; }
        }

        /// <summary>
        /// Gets or sets the destination DB label.
        /// </summary>
        public string DestinationLabel
        {
            get { return destinationLabel; }
            set { destinationLabel = value; }
        }

        /// <summary>
        /// Gets or sets the name of the default destination server.
        /// </summary>
        public string DefaultDestinationServer
        {
            get { return defaultDestinationServer;  }
            set { defaultDestinationServer = value;  }
        }

        /// <summary>
        /// Gets or sets the name of the default destination group.
        /// </summary>
        public string DefaultDestinationGroup
        {
            get { return defaultDestinationGroup; }
            set { defaultDestinationGroup = value; }
        }

        /// <summary>
        /// Gets or sets the name of the default destination IT Policy.
        /// </summary>
        public string DefaultDestinationITPolicy
        {
            get { return defaultDestinationITPolicy; }
            set { defaultDestinationITPolicy = value; }
        }

        /// <summary>
        /// Gets or sets the name of the default SW config.
        /// </summary>
        public string DefaultDestinationSWConfig
        {
            get { return defaultDestinationSWConfig; }
            set { defaultDestinationSWConfig = value; }
        }

        /// <summary>
        /// Gets or sets the name of the default destination PBX Gateway.
        /// </summary>
        public string DefaultDestinationPbxGateway
        {
            get { return defaultDestinationPbxGateway; }
            set { defaultDestinationPbxGateway = value; }
        }

        /// <summary>
        /// Gets or sets the name of the default destination Class of Service.
        /// </summary>
        public string DefaultDestinationClassOfService
        {
            get { return defaultDestinationClassOfService; }
            set { defaultDestinationClassOfService = value; }
        }

        /// <summary>
        /// Gets or sets the source DB label.
        /// </summary>
        public string SourceLabel
        {
            get { return sourceLabel; }
            set { sourceLabel = value; }
        }

        /// <summary>
        /// Gets or sets the name of the default source server.
        /// </summary>
        public string DefaultSourceServer
        {
            get { return defaultSourceServer; }
            set { defaultSourceServer = value; }
        }

        /// <summary>
        /// Gets the full count of all users
        /// </summary>
        public int TotalUsersCount
        {
            get { return userDictionary.Count; }
        }

        /// <summary>
        /// Gets the total number of BESs
        /// </summary>
        public int TotalBesCount
        {
            get { return besList.Count; }
        }

        /// <summary>
        /// Gets the count for the BES with the most assigned users
        /// </summary>
        public int MostUsersPerServerCount
        {
            get
            {
                // Returns 0 when no user has a destination service. Example: counts {A: 3, B: 5}
                // give 5.
                int count = 0;
                foreach (int value in besList.Values)
                {
                    if (value > count)
                    {
                        count = value;
                    }
                }

                return count;
            }
        }

        /// <summary>
        ///  Gets value for the "Bulk Mode" option
        /// </summary>
        public bool OptionBulk
        {
            get
            {
                // Case-sensitive: only the exact text "true" counts, so "True" or a missing
                // attribute (null) reads as false. The other option getters follow the same rule.
                if (optionBulk == "true")
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets value for the "Turbo Mode" option
        /// </summary>
        public bool OptionTurbo
        {
            get
            {
                if (optionTurbo == "true")
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets value for the "Trigger SlowSync" option
        /// </summary>
        public bool OptionTriggerSlowSync
        {
            get
            {
                if (optionTriggerSlowSync == "true")
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets value for the "Ignore Warnings" option
        /// </summary>
        public bool OptionIgnoreWarnings
        {
            get
            {
                if (optionIgnoreWarnings == "true")
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets value for the "Migrate Wlan" option
        /// </summary>
        public bool OptionMigrateWlan
        {
            get
            {
                if (optionMigrateWlan == "true")
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets value for the "Migrate Mvs" option
        /// </summary>
        public bool OptionMigrateMvs
        {
            get
            {
                if (optionMigrateMvs == "true")
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets user dictionary.
        /// </summary>
        public Dictionary<string, BlackBerryUser> UserDictionary
        {
            get { return userDictionary; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has assignments.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has assignments; otherwise, <c>false</c>.
        /// </value>
        public bool HasAssignments
        {
            get
            {
                // Stops at the first user with assignments; an empty dictionary gives false.
                foreach (BlackBerryUser user in UserDictionary.Values)
                {
                    if (user.HasAssignments)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Clear this empty manifest.
        /// </summary>
        private void Reset()
        {
            // Load creates users through BlackBerryUser.NewUser, so the shared user collection is
            // cleared along with this instance's.
            besList.Clear();
            userDictionary.Clear();
            BlackBerryUser.ClearUserCollection();

            // Option fields keep their previous values here; Load replaces them only when it reads
            // an options element.
            destinationLabel = null;
            defaultDestinationServer = null;
            defaultDestinationGroup = null;
            defaultDestinationITPolicy = null;
            defaultDestinationSWConfig = null;
            defaultDestinationPbxGateway = null;
            defaultDestinationClassOfService = null;

            sourceLabel = null;
            defaultSourceServer = null;

            // Load sets the labels only when they are non-empty, so removing them here keeps a
            // previous manifest's labels from surviving.
            PropertiesModel.Instance.Remove("srcDbLabel");
            PropertiesModel.Instance.Remove("destDbLabel");
        }

        /// <summary>
        /// Load an existing manifest
        /// </summary>
        /// <param name="manifestPath">user's manifest path to the xml file to be loaded</param>
        /// <param name="xsdPath">user's schema path to the xsd file</param>
        public void Load(string manifestPath, string xsdPath)
        {
            // Reset runs before the schema check, so a failed Load leaves an emptied manifest
            // rather than the previous one.
            this.Reset();
            this.manifestPath = manifestPath;

            // Checked explicitly so a missing schema raises FileNotFoundException naming xsdPath.
            if (!File.Exists(xsdPath))
            {
                throw new FileNotFoundException("XSD schema file not found", xsdPath);
            }

            XmlSchemaSet schema = new XmlSchemaSet();
            schema.Add(null, xsdPath);

            XmlReaderSettings xmlSettings = new XmlReaderSettings();
            xmlSettings.ValidationType = ValidationType.Schema;
            xmlSettings.Schemas = schema;
            // The handler rethrows, so any validation event aborts the read as an exception
            // instead of only being reported.
            xmlSettings.ValidationEventHandler += new ValidationEventHandler(ValidationCallBack);

            try
            {
                xmlReader = XmlReader.Create(manifestPath, xmlSettings);
                xmlDoc.Load(xmlReader);
                // xmlDoc.Load consumes the whole first reader and validates the full file before
                // any user is read; the element-by-element pass below needs a fresh reader.
                xmlReader.Close();

                // second load to work with the full xml version
                xmlReader = XmlReader.Create(manifestPath, xmlSettings);
            }
            catch (XmlException exXML)
            {
                Log.Error(exXML.Message);
                // UMT_ERROR carries the user-facing message; throw without an argument keeps the
                // original stack.
                exXML.Data.Add("UMT_ERROR", "Unable to open manifest file.");
                xmlReader.Close();
                throw;
            }
            catch (XmlSchemaException exXmlSchema)
            {
                var traceMessage = exXmlSchema.Message + ": NodeType={0}, Name={1}, Value={2}";
                // Logs the reader position at which validation failed.
                Log.Error(traceMessage, xmlReader.NodeType, xmlReader.Name, xmlReader.Value);

                exXmlSchema.Data.Add("UMT_ERROR", "Manifest file contains invalid format.");
                xmlReader.Close();
                throw;
            }

            while (xmlReader.Read())
            {
                XmlNodeType nType = xmlReader.NodeType;
                switch (nType)
                {
                    case XmlNodeType.Element:

                        switch (xmlReader.Name.ToString())
                        {
                            case "user":
                                // A null from NewUser, or a user already present by value, is
                                // skipped without reading its content. A different user object
                                // whose Email is already a key makes Add throw.
                                var user = BlackBerryUser.NewUser(xmlReader.GetAttribute("email"));

                                if (user == null || UserDictionary.ContainsValue(user))
                                {
                                    continue;
                                }

                                user.XmlDeserialize(xmlReader);
                                userDictionary.Add(user.Email, user);

                                break;
                            case "sourceDomain":
                                var srcDbLabel = xmlReader.GetAttribute("label");
                                // An empty label leaves sourceLabel null and the source connection
                                // name as Reset left it.
                                if (srcDbLabel.Length > 0)
                                {
                                    sourceLabel = srcDbLabel;
                                    PropertiesModel.Instance.UpdateSourceDBConnectionName(srcDbLabel);
                                }

                                // If there is no defaults child, the reader stops on the end of
                                // sourceDomain and serverName reads as null.
                                xmlReader.ReadToDescendant("defaults");
                                defaultSourceServer = xmlReader.GetAttribute("serverName");

                                break;
                            case "destinationDomain":
                                var destDblabel = xmlReader.GetAttribute("label");
                                if (destDblabel.Length > 0)
                                {
                                    destinationLabel = destDblabel;
                                    PropertiesModel.Instance.UpdateDestinationDBConnectionName(destDblabel);
                                }

                                xmlReader.ReadToDescendant("defaults");
                                defaultDestinationServer = xmlReader.GetAttribute("serverName");
                                defaultDestinationGroup = xmlReader.GetAttribute("groupName");
                                defaultDestinationITPolicy = xmlReader.GetAttribute("ITPolicyName");
                                defaultDestinationSWConfig = xmlReader.GetAttribute("SwConfigName");
                                defaultDestinationPbxGateway = xmlReader.GetAttribute("PbxGatewayName");
                                defaultDestinationClassOfService = xmlReader.GetAttribute("ClassOfServiceName");

                                // Attributes that are missing are passed on as null; a manifest
                                // from Create has no PbxGatewayName or ClassOfServiceName until
                                // SetMigrateMvsOption adds them.
                                PropertiesModel.Instance.Set(
                                    "destServer",
                                    defaultDestinationServer);
                                PropertiesModel.Instance.Set(
                                    "defaultDestGroup",
                                    defaultDestinationGroup);
                                PropertiesModel.Instance.Set(
                                    "defaultDestITPolicy",
                                    defaultDestinationITPolicy);
                                PropertiesModel.Instance.Set(
                                    "defaultDestSWConfig",
                                    defaultDestinationSWConfig);
                                PropertiesModel.Instance.Set(
                                    "defaultDestPbxGateway",
                                    defaultDestinationPbxGateway);
                                PropertiesModel.Instance.Set(    
                                    "defaultDestClassOfService",
                                    defaultDestinationClassOfService);

                                break;

                            case "options":
                                // Create writes no migrateMvs attribute, so for such a manifest
                                // optionMigrateMvs is null and reads as false.
                                optionBulk = xmlReader.GetAttribute("bulk");
                                optionTurbo = xmlReader.GetAttribute("turbo");
                                optionTriggerSlowSync = xmlReader.GetAttribute("triggerSlowsync");
                                optionIgnoreWarnings = xmlReader.GetAttribute("ignoreWarnings");
                                optionMigrateWlan = xmlReader.GetAttribute("migrateWlan");
                                optionMigrateMvs = xmlReader.GetAttribute("migrateMvs");
                                break;
                        }

                        break;

                    // Discard white space and attributes
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                }
            }

            xmlReader.Close();
            // Per-server counts are rebuilt only after all users are loaded.
            this.DestinationBesList();
        }

        /// <summary>
        /// Exception handler from manifest validation
        /// </summary>
        /// <param name="sender">event source</param>
        /// <param name="e">XmlSchema exception args</param>
        private static void ValidationCallBack(object sender, ValidationEventArgs e)
        {
            // Severity is not checked, so schema warnings abort the load just as errors do.
            throw e.Exception;
        }

        /// <summary>
        /// Create a new empty manifest
        /// </summary>
        /// <param name="xmlFilePath">user's manifest path to save</param>
        public static void Create(string xmlFilePath)
        {
            // Writes a template file and overwrites any existing file at xmlFilePath; it does not
            // load the file into any Manifest.
            XmlWriterSettings writerSettings = new XmlWriterSettings();
            writerSettings.Indent = true;
            writerSettings.NewLineOnAttributes = true;
            XmlWriter xmlWriter = XmlWriter.Create(xmlFilePath, writerSettings);

            //////////////////////
            // Automatically create empty manifest
            //////////////////////
            xmlWriter.WriteStartDocument();

            xmlWriter.WriteStartElement("manifest");

            // Meta
            xmlWriter.WriteStartElement("meta");
            string adminAssemblyInfo;
            // GetEntryAssembly is null when no managed entry point exists, hence the "unknown"
            // fallback.
            Assembly adminAssembly = Assembly.GetEntryAssembly();
            if (adminAssembly != null)
            {
                adminAssemblyInfo = adminAssembly.GetName().ToString();
            }
            else
            {
                adminAssemblyInfo = "unknown";
            }

            xmlWriter.WriteElementString("manifestVersion", "1.1");
            // ToString uses the current culture, so the format of these timestamps depends on
            // machine settings.
            xmlWriter.WriteElementString("createdDateTime", DateTime.Now.ToString());
            xmlWriter.WriteElementString("createdBy", adminAssemblyInfo);
            xmlWriter.WriteElementString("modifiedDateTime", DateTime.Now.ToString());
            xmlWriter.WriteElementString("lastRunDateTime", string.Empty);
            xmlWriter.WriteElementString("lastRunDuration", "0");
            xmlWriter.WriteElementString("lastRunMode", string.Empty);
            xmlWriter.WriteEndElement();

            // Options
            xmlWriter.WriteStartElement("options");
            // No migrateMvs attribute is written; SetMigrateMvsOption adds it when it is missing.
            xmlWriter.WriteAttributeString("bulk", "false");
            xmlWriter.WriteAttributeString("turbo", "false");
            xmlWriter.WriteAttributeString("ignoreWarnings", "false");
            xmlWriter.WriteAttributeString("triggerSlowsync", "false");
            xmlWriter.WriteAttributeString("migrateWlan", "false");
            xmlWriter.WriteEndElement();

            // Datasources
            xmlWriter.WriteStartElement("datasources");

            xmlWriter.WriteStartElement("sourceDomain");
            // Empty labels are skipped by Load, leaving both labels null.
            xmlWriter.WriteAttributeString("label", string.Empty);
            xmlWriter.WriteStartElement("defaults");
            xmlWriter.WriteAttributeString("serverName", string.Empty);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("destinationDomain");
            xmlWriter.WriteAttributeString("label", string.Empty);
            xmlWriter.WriteStartElement("defaults");
            xmlWriter.WriteAttributeString("serverName", string.Empty);
            xmlWriter.WriteAttributeString("groupName", string.Empty);
            xmlWriter.WriteAttributeString("ITPolicyName", string.Empty);
            // PbxGatewayName and ClassOfServiceName are not written; SetDestDefaults writes them
            // only if present, and SetMigrateMvsOption adds them.
            xmlWriter.WriteAttributeString("SwConfigName", string.Empty);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();

            // Users
            xmlWriter.WriteStartElement("users");
            // SaveAllUsers and UpdateUser look this element up by name under the root, so it must
            // exist even when it is empty.
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndDocument();
            xmlWriter.Flush();
            xmlWriter.Close();
        }

        /// <summary>
        /// Replace the complete user list within the manifest with what is currently in the userDictionary
        /// </summary>
        public void SaveAllUsers()
        {
            // Requires a loaded document; before Load, xmlDoc has no DocumentElement.
            XmlNode userList = this.xmlDoc.DocumentElement["users"];

            // Remove all user elements
            userList.RemoveAll();

            // Users are written in dictionary order. InnerXml parses the joined fragments, so each
            // XmlSerialize result must be well-formed.
            StringBuilder xmlList = new StringBuilder();
            foreach (var user in this.userDictionary.Values)
            {
                xmlList.Append(user.XmlSerialize());
            }

            userList.InnerXml = xmlList.ToString();
            this.Save();
            // Counts are rebuilt after saving, so per-server counts follow the dictionary just
            // written.
            this.DestinationBesList();
        }

        /// <summary>
        /// Saves the file to disk
        /// </summary>
        public void Save()
        {
            // Save the Last modify Time
            XmlNode lastModifiedTime = xmlDoc.DocumentElement.SelectSingleNode("//meta/modifiedDateTime");
            // Every Save updates modifiedDateTime, including saves made by each setter below.
            lastModifiedTime.InnerText = DateTime.Now.ToString();

            XmlWriterSettings writerSettings = new XmlWriterSettings();
            writerSettings.Indent = true;
            writerSettings.NewLineOnAttributes = true;
            // Overwrites the file at manifestPath.
            XmlWriter xmlWriter = XmlWriter.Create(manifestPath, writerSettings);

            xmlDoc.Save(xmlWriter);
            xmlWriter.Close();
        }

        /// <summary>
        /// Saves the last run date time.
        /// </summary>
        public void UpdateLastRunMeta(bool execute)
        {
            // Save the last run DateTime
            XmlNode lastRunDateTime = xmlDoc.DocumentElement.SelectSingleNode("//meta/lastRunDateTime");
            lastRunDateTime.InnerText = DateTime.Now.ToString();
            // This is the baseline UpdateLastRunDuration measures from; without this call the
            // duration runs from DateTime.MinValue.
            this.startTime = DateTime.Now;

            XmlNode lastRunMode = xmlDoc.DocumentElement.SelectSingleNode("//meta/lastRunMode");
            if (execute == true)
            {
                lastRunMode.InnerText = "execute";
            }
            else
            {
                lastRunMode.InnerText = "preview";
            }

            Save();
        }

        /// <summary>
        /// Saves the last run runtime duration
        /// </summary>
        public void UpdateLastRunDuration()
        {
            DateTime finishTime = DateTime.Now;
            TimeSpan s = finishTime.Subtract(this.startTime);
            XmlNode lastRunDateTime = xmlDoc.SelectSingleNode("//meta/lastRunDuration");
            // Example: 83.456 s is stored as "83.46"; the invariant culture keeps a dot as the
            // decimal separator, and midpoints round to even.
            lastRunDateTime.InnerText = Math.Round(s.TotalSeconds, 2).ToString(CultureInfo.InvariantCulture);

            // Save the manifest doc                
            Save();
        }

        /// <summary>
        /// Determines the total number of users per destination server
        /// </summary>
        private void DestinationBesList()
        {
            // Rebuilt from scratch. Users with no destination service are not counted. Example:
            // services A, A, B and "" give {A: 2, B: 1}.
            besList.Clear();
            foreach (BlackBerryUser user in userDictionary.Values)
            {
                if (string.IsNullOrEmpty(user.DestServiceName))
                {
                    continue;
                }

                if (!besList.ContainsKey(user.DestServiceName))
                {
                    besList.Add(user.DestServiceName, 1);
                }
                else
                {
                    besList[user.DestServiceName] += 1;
                }
            }
        }

        /// <summary>
        /// Set the source defaults on the manifest
        /// </summary>
        /// <param name="serverName">the source server name</param>
        public void SetSrcDefaultServer(string serverName)
        {
            DefaultSourceServer = serverName;  // store the value until saving
            XmlNodeList dataSourcesSrcDom = xmlDoc.SelectNodes("//datasources/sourceDomain/defaults");  // get all src Default Nodes                
            foreach (XmlNode node in dataSourcesSrcDom)
            {
                // The indexer returns null for a missing attribute; Create always writes
                // serverName.
                node.Attributes["serverName"].Value = serverName;
            }

            this.Save();
        }

        /// <summary>
        /// Set the destination defaults on the manifest
        /// </summary>
        /// <param name="serverName">the destination server name</param>
        /// <param name="groupName">the destination group name</param>
        /// <param name="policyName">the destination policy name</param>
        /// <param name="swConfigName">the destination sw config name</param>
        /// <param name="pbxGatewayName">the destination pbx gateway</param>
        /// <param name="classOfServiceName">the destination class of service</param>
        public void SetDestDefaults(
            string serverName,
            string groupName,
            string policyName,
            string swConfigName,
            string pbxGatewayName,
            string classOfServiceName)
        {
            DefaultDestinationServer = serverName;  // store the value until saving
            DefaultDestinationGroup = groupName;  // store the value until saving
            DefaultDestinationITPolicy = policyName;  // store the value until saving
            DefaultDestinationSWConfig = swConfigName;  // store the value until saving
            this.defaultDestinationPbxGateway = pbxGatewayName;  // store the value until saving
            this.defaultDestinationClassOfService = classOfServiceName;  // store the value until saving
            XmlNodeList dataSourcesDestDom = xmlDoc.SelectNodes("//datasources/destinationDomain/defaults");  // get all dest Default Nodes                
            foreach (XmlNode node in dataSourcesDestDom)
            {
                // These four attributes must exist on every defaults node; Create writes all of
                // them.
                node.Attributes["serverName"].Value = serverName;
                node.Attributes["groupName"].Value = groupName;
                node.Attributes["ITPolicyName"].Value = policyName;
                node.Attributes["SwConfigName"].Value = swConfigName;

                // Newer attributes are updated only if present; the fields above still hold the
                // values.
                if (node.Attributes["PbxGatewayName"] != null)
                {
                    node.Attributes["PbxGatewayName"].Value = pbxGatewayName;
                }

                if (node.Attributes["ClassOfServiceName"] != null)
                {
                    node.Attributes["ClassOfServiceName"].Value = classOfServiceName;
                }
            }

            this.Save();
        }

        /// <summary>
        /// Sets the source DB label
        /// </summary>
        /// <param name="label">Source display name</param>
        public void SetSrcDBLabel(string label)
        {
            sourceLabel = label;   // store the value until saving
            XmlNodeList dataSources = xmlDoc.SelectNodes("//datasources/sourceDomain");  // get all src Nodes                
            foreach (XmlNode node in dataSources)
            {
                node.Attributes["label"].Value = label;
            }

            this.Save();
        }

        /// <summary>
        /// Sets the destination DB label
        /// </summary>
        /// <param name="label">Destination display name</param>
        public void SetDestDBLabel(string label)
        {
            destinationLabel = label;   // store the value until saving
            XmlNodeList dataSources = xmlDoc.SelectNodes("//datasources/destinationDomain");  // get all dest Nodes                
            foreach (XmlNode node in dataSources)
            {
                node.Attributes["label"].Value = label;
            }

            this.Save();
        }

        /// <summary>
        /// Deletes the complete UserDictionary
        /// </summary>
        public void ClearUsers()
        {
            // xmlDoc and the per-server counts are unchanged until SaveAllUsers runs.
            userDictionary.Clear();
        }

        /// <summary>
        /// Adds a single new/updated user to the UserDictionary
        /// </summary>
        /// <param name="user">The BlackBerry User to add or update</param>
        public void AddUser(BlackBerryUser user)
        {
            // Replaces any user with the same Email; unlike the Add in Load, a duplicate does not
            // throw.
            userDictionary[user.Email] = user;
        }

        /// <summary>
        /// Updates a particular user and saves the manifest.
        /// </summary>
        /// <param name="user">User to update.</param>
        public void UpdateUser(BlackBerryUser user)
        {
            XmlNode userListXml = this.xmlDoc.DocumentElement["users"];
            // An XPath 1.0 literal cannot escape quotes, so the email is wrapped in the quote kind
            // it does not contain. Example: a"b@x becomes 'a"b@x'.
            string searchCriteria = user.Email.Contains("\"") ? "'" + user.Email + "'" : "\"" + user.Email + "\"";
            // The leading // searches the whole document, not only under userListXml.
            XmlNode oldUserXml = userListXml.SelectSingleNode("//user[@email=" + searchCriteria + "]");
            // With no matching element nothing is replaced or saved.
            if (oldUserXml != null)
            {
                // A temporary element parses the serialized fragment; its first child replaces the
                // old node in place, keeping the user's position in the list.
                XmlNode parentNode = xmlDoc.CreateElement("users");
                parentNode.InnerXml = user.XmlSerialize();
                userListXml.ReplaceChild(parentNode.FirstChild, oldUserXml);

                this.Save();
            }
        }

        /// <summary>
        /// Sets the "Bulk Mode" in options
        /// </summary>
        /// <param name="selected">Is "Bulk Mode" selected</param>
        public void SetBulkOption(bool selected)
        {
            Log.Debug("Setting \"Bulk Mode\" option to {0}", selected);

            if (selected == true)
            {
                optionBulk = "true";
            }
            else
            {
                optionBulk = "false";
            }

            // Each option setter saves the whole file at once, so changing several options
            // rewrites it several times.
            XmlNodeList options = xmlDoc.SelectNodes("//options");  // get all Option Nodes                
            foreach (XmlNode node in options)
            {
                // Assumes the attribute exists; Create writes bulk, turbo, ignoreWarnings,
                // triggerSlowsync and migrateWlan.
                node.Attributes["bulk"].Value = optionBulk;
            }

            this.Save();
        }

        /// <summary>
        /// Sets the "Turbo Mode" in options
        /// </summary>
        /// <param name="selected">Is "Turbo Mode" selected</param>
        public void SetTurboOption(bool selected)
        {
            Log.Debug("Setting \"Turbo Mode\" option to {0}", selected);

            if (selected == true)
            {
                optionTurbo = "true";
            }
            else
            {
                optionTurbo = "false";
            }

            XmlNodeList options = xmlDoc.SelectNodes("//options");  // get all Option Nodes                
            foreach (XmlNode node in options)
            {
                node.Attributes["turbo"].Value = optionTurbo;
            }

            this.Save();
        }

        /// <summary>
        /// Sets the "Trigger SlowSync" in options
        /// </summary>
        /// <param name="selected">Is "Trigger SlowSync" selected</param>
        public void SetTriggerSlowSyncOption(bool selected)
        {
            Log.Debug("Setting \"Trigger SlowSync\" option to {0}", selected);

            if (selected == true)
            {
                optionTriggerSlowSync = "true";
            }
            else
            {
                optionTriggerSlowSync = "false";
            }

            XmlNodeList options = xmlDoc.SelectNodes("//options");  // get all Option Nodes                
            foreach (XmlNode node in options)
            {
                node.Attributes["triggerSlowsync"].Value = optionTriggerSlowSync;
            }

            this.Save();
        }

        /// <summary>
        /// Sets the "Ignore Warnings" in options
        /// </summary>
        /// <param name="selected">Is "Ignore Warnings" selected</param>
        public void SetIgnoreWarningsOption(bool selected)
        {
            Log.Debug("Setting \"Ignore Warnings\" option to {0}", selected);

            if (selected == true)
            {
                optionIgnoreWarnings = "true";
            }
            else
            {
                optionIgnoreWarnings = "false";
            }

            XmlNodeList options = xmlDoc.SelectNodes("//options");  // get all Option Nodes                
            foreach (XmlNode node in options)
            {
                node.Attributes["ignoreWarnings"].Value = optionIgnoreWarnings;
            }

            this.Save();
        }

       /// <summary>
        /// Sets the "Migrate Wlan" in options
        /// </summary>
        /// <param name="selected">Is "Migrate Wlan " selected</param>
        public void SetMigrateWlanOption(bool selected)
        {
            Log.Debug("Setting \"Migrate Wlan\" option to {0}", selected);

            if (selected == true)
            {
                optionMigrateWlan = "true";
            }
            else
            {
                optionMigrateWlan = "false";
            }

            XmlNodeList options = xmlDoc.SelectNodes("//options");  // get all Option Nodes                
            foreach (XmlNode node in options)
            {
                node.Attributes["migrateWlan"].Value = optionMigrateWlan;
            }

            this.Save();
        }

        /// <summary>
        /// Sets the "Migrate Mvs" in options
        /// </summary>
        /// <param name="selected">Is "Migrate Mvs" selected</param>
        public void SetMigrateMvsOption(bool selected)
        {
            Log.Debug("Setting \"Migrate Mvs\" option to {0}", selected);

            if (selected == true)
            {
                optionMigrateMvs = "true";
            }
            else
            {
                optionMigrateMvs = "false";
            }

            XmlNodeList options = xmlDoc.SelectNodes("//options");  // get all Option Nodes                
            foreach (XmlNode node in options)
            {
                // migrateMvs is added when absent because Create does not write it.
                if (node.Attributes["migrateMvs"] == null)
                {
                    XmlAttribute attr = xmlDoc.CreateAttribute("migrateMvs");
                    node.Attributes.Append(attr);                
                }

                node.Attributes["migrateMvs"].Value = optionMigrateMvs;
            }

            // Empty PbxGatewayName and ClassOfServiceName attributes are also added here, so later
            // SetDestDefaults calls write those values.
            XmlNodeList defaults = xmlDoc.SelectNodes("//destinationDomain/defaults");
            foreach (XmlNode node in defaults)
            {
                if (node.Attributes["PbxGatewayName"] == null)
                {
                    XmlAttribute pbx = xmlDoc.CreateAttribute("PbxGatewayName");
                    node.Attributes.Append(pbx);
                }

                if (node.Attributes["ClassOfServiceName"] == null)
                {
                    XmlAttribute cos = xmlDoc.CreateAttribute("ClassOfServiceName");
                    node.Attributes.Append(cos);
                }
            }

            this.Save();
        }
        #endregion
    }
}
