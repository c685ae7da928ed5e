/*
 * Models one mailbox user being moved from a source to a destination BlackBerry domain, holding
 * both sides' identifiers, assignment names, device data and per-run migration state. NewUser
 * keeps one instance per email in a static registry keyed without regard to case. XmlSerialize and
 * XmlDeserialize write and restore a user, and Validate decides whether the user may migrate.
 * Validate runs a warning tier and then an error tier through ValidateFromAttributes and, for
 * Notes users, ValidateNotesUser; both fill the same per-instance result and message tables. The
 * Notes checks read static per-server caches and per-user BBSD states, which CheckNotesOnServer,
 * CheckStateDatabase and CheckBbsdMarkedForDeletion must fill first. The static ExecuteMode flag
 * chooses whether State and StateDetails use the preview slots or the execute slots.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Domino;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    /// <summary>
    /// An object representing a BlackBerry user
    /// </summary>
    public class BlackBerryUser
    {
        /// <summary>
        /// Dictionary of known users
        /// </summary>
        private static readonly Dictionary<string, BlackBerryUser> emailList = new Dictionary<string, BlackBerryUser>();

        // Storage for source and destination user data
        private string destRoutingInfo;
        /// <summary>
        /// Destination service name. The Notes checks use it as the key into the static server
        /// caches, and XmlSerialize writes it as both the destServer attribute and the
        /// destinationDomain serverName.
        /// </summary>
        private string destServiceName;
        private string destMachineName;
        /// <summary>
        /// Assignment names are kept apart from their resolved ids below. The warning tier only
        /// checks an id when its name is non-empty.
        /// </summary>
        private string destGroup;
        private string destITPolicy;
        private string destSWConfig;
        private string destPbxGateway;
        private string destClassOfService;
        /// <summary>
        /// Resolved destination ids. The warning tier reports a named assignment as not existing on
        /// the destination when its id is zero or less, for example DestGroup "Sales" with
        /// DestGroupId 0.
        /// </summary>
        private int destGroupId;
        private int destITPolicyId;
        private int destSWConfigId;
        /// <summary>
        /// Must be positive for the error tier to pass. Zero, the default when nothing was loaded,
        /// makes the user invalid.
        /// </summary>
        private int destServerConfigId;
        private int destPbxGatewayId;
        private int destClassOfServiceId;
        /// <summary>
        /// Compared with Constants.Version417 in the Notes warning tier. XmlSerialize writes it,
        /// but XmlDeserialize reads and discards the destination version.
        /// </summary>
        private Version destServerVersion;
        /// <summary>
        /// Written and restored as the destinationDomain Id element.
        /// </summary>
        private int destUserConfigId;
        private int destDeviceUserId;
        /// <summary>
        /// A positive value raises a warning that an administrator with the same name or email
        /// already exists on the destination.
        /// </summary>
        private int destBasUserId;
        private string displayName;
        private string email;
        private string pin;
        /// <summary>
        /// The warning tier flags both routing-info strings when they are null or empty.
        /// </summary>
        private string srcRoutingInfo;
        private string srcServiceName;
        private Version srcServerVersion;
        private int srcServerConfigId;
        private int srcUserConfigId;
        private int srcDeviceUserId;
        /// <summary>
        /// Not read by any check in this class; it is exposed through SrcBasUserId.
        /// </summary>
        private int srcBasUserId;
        private int srcAgentId;
        private int srcRedirectionState;
        /// <summary>
        /// A value greater than zero makes the user invalid as externally managed. Zero or negative
        /// passes.
        /// </summary>
        private int srcExternalDataSourceId;
        /// <summary>
        /// Must be non-empty in the error tier, and travels through XML in the commonData block.
        /// </summary>
        private string serverDN;
        /// <summary>
        /// Must be non-empty in the error tier. It is not serialized, so a deserialized user gets
        /// it only from a later data load.
        /// </summary>
        private string mailboxDN;
        /// <summary>
        /// Source store type, exposed as MailStoreType. It must be Exchange, Notes or GroupWise and
        /// must equal destMailStoreType.
        /// </summary>
        private MailStoreType srcMailStoreType;
        private MailStoreType destMailStoreType;
        /// <summary>
        /// Name of the user's BBSD. CheckStateDatabase opens it and drops its first ten characters
        /// for the log, and the Notes error tier requires it to be non-empty.
        /// </summary>
        private string mailStoreDisplayName;
        /// <summary>
        /// Holds a UserConfigStatus value as an int. Running, Completed and RestoreMessagingData
        /// pass the warning tier.
        /// </summary>
        private int srcUserStatus;
        /// <summary>
        /// Holds an ITAdminCmdStatus value as an int. Only Idle passes the warning tier.
        /// </summary>
        private int srcITPolicyStatus;
        /// <summary>
        /// The error tier accepts any value of zero or more.
        /// </summary>
        private int deviceType;
        /// <summary>
        /// Null until loaded or deserialized. A null value does not count as greater than
        /// Version431 in the address book check.
        /// </summary>
        private Version deviceVersion;

        // Data validation
        private string previewStateDetails = String.Empty;
        /// <summary>
        /// Both detail strings start empty because Validate appends to whichever one StateDetails
        /// selects.
        /// </summary>
        private string executeStateDetails = String.Empty;
        private bool destUserConfigIdIsAvailable;
        private bool destUserBbsdExists;
        private bool userIsInSource;
        private bool userIsNotInDestination;
        private bool destDataLoaded;
        private bool srcDataLoaded;
        /// <summary>
        /// Starts true so the policy warning appears only after a load has cleared the flag.
        /// </summary>
        private bool policyCanBeApplied = true;
        /// <summary>
        /// Starts true for the same reason as policyCanBeApplied.
        /// </summary>
        private bool deviceCanSlowSync = true;
        /// <summary>
        /// Paired with currentEncryptionAlgorithm in the error tier. Either being Both, or the two
        /// being equal, passes.
        /// </summary>
        private EncryptionAlgorithm destSupportedEncryption;
        private EncryptionAlgorithm currentEncryptionAlgorithm;

        // Work queue
        private int pendingWorkQueueItems;

        // State management
        private BlackBerryUserStatus previewState;
        /// <summary>
        /// Set to local DateTime.Now by the State setter, and written with the invariant culture.
        /// </summary>
        private DateTime previewStateTime;
        private BlackBerryUserStatus executeState;
        private DateTime executeStateTime;
        /// <summary>
        /// Once true, the State and StateDetails getters return the execute slots even when
        /// executeMode is false.
        /// </summary>
        private bool complete;

        // Job user is a part of
        private Job job;

        /// <summary>
        /// Exposed through Skipped. No check in this class reads it.
        /// </summary>
        private bool skipped;

        // Execution direction - *should* be common to all user instances
        private static bool executeMode;

        /// <summary>
        /// When true, the user fails the error tier under the NestedTriggers key.
        /// </summary>
        private bool nestedTriggersDisabled;
        /// <summary>
        /// Set only in NewUser from the regex test. Validation does not read it; the error tier
        /// checks only that Email is non-empty.
        /// </summary>
        private bool illegalEmail;
        /// <summary>
        /// Last overall result of Validate, exposed read-only outside derived types.
        /// </summary>
        private ValidationState validationState;
        /// <summary>
        /// Read by the address book warning in the common tier and by the duplicate contacts
        /// warning in the Notes tier.
        /// </summary>
        private bool addressBookSyncEnabled;
        /// <summary>
        /// When true, the Notes error tier reports a duplicate BBSD on the destination.
        /// </summary>
        private bool duplDestBbsd;
        /// <summary>
        /// Reset and set by CheckBbsdMarkedForDeletion. Both Notes tiers combine it with
        /// canDeleteProfilesDocs for the destination.
        /// </summary>
        private bool bbsdMarkedDelete;
        /// <summary>
        /// Stays Unknown until CheckStateDatabase runs for the source. Unknown falls to the "Unable
        /// to verify" branch in the Notes error tier.
        /// </summary>
        private NotesState srcBbsdState = NotesState.Unknown;
        private NotesState destBbsdState = NotesState.Unknown;
        /// <summary>
        /// Checked as a warning when the allowMixedMode property is "true", and as an error
        /// otherwise.
        /// </summary>
        private bool invalidDestMixedMode;
        private bool destNoServerCaps;
        private bool bulkSrpIdMismatch;
        private bool versionIncompatibility;
        /// <summary>
        /// Starts true, so the public folder warning appears only after a load clears it.
        /// </summary>
        private bool publicFoldersPublished = true;

        // We keep a static dictionary of servers passed and failed based on whether
        // they can find the BBSD on the server. This way we don't have to run 
        // the notes validation over and over again if many users are migrating
        // from the same domain
        private static List<string> serversPassed = new List<string>();
        /// <summary>
        /// Failure reason per server. It also holds destination servers that opened but lacked
        /// replica permission (NoPermissionToReplicate), and later checks treat those servers as
        /// reachable.
        /// </summary>
        private static Dictionary<string, NotesState> serversFailed = new Dictionary<string, NotesState>();
        /// <summary>
        /// Records for each destination server that opened whether the Notes user may delete
        /// profile documents. Source servers are never added here.
        /// </summary>
        private static Dictionary<string, bool> canDeleteProfilesDocs = new Dictionary<string, bool>();
        /// <summary>
        /// Table of all validation states
        /// </summary>
        private Dictionary<string, ValidationState> validationResults = new Dictionary<string, ValidationState>();

        /// <summary>
        /// Table of all validation messages for every validation results
        /// </summary>
        private Dictionary<string, string> validationMsgs = new Dictionary<string, string>();

        /// <summary>
        /// 'Lock' object to make validation state checks locking.
        /// </summary>
        private Object validationLocker = new Object();

        // Detects a duplicate user config record on the source
        private bool duplicateUserConfigRecords;

        // PIMSync Data available for user
        protected DataSet srcPimSyncData;

        // UserConfig Data available for user
        protected DataTable srcUserConfigData;

        // Restricted constructor so that every object is accounted for
        protected BlackBerryUser(string userEmail)
        {
            // The email is stored as given, untrimmed and in its original case. NewUser keys the
            // registry by the uppercase form.
            Email = userEmail;
            // Both slots start as NotStarted, so State reads NotStarted in either mode until a
            // setter runs.
            previewState = BlackBerryUserStatus.NotStarted;
            executeState = BlackBerryUserStatus.NotStarted;
        }

        /// <summary>
        /// Factory method used to create new user objects
        /// </summary>
        /// <param name="email">The email of the user</param>
        /// <returns>A <code>BlackBerryUser</code> object</returns>
        public static BlackBerryUser NewUser(string email)
        {
            Regex exp = new Regex (@"^(([^<>()[\]\\.,;:\s@\""]+(\.[^<>()[\]\\.,;:\s@\""]+)*)|(\"".+\""))@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\])|(([a-zA-Z\-0-9]+\.)+[a-zA-Z]{2,}))$");

            // The lookup and the insert share one lock, so two threads calling with the same email
            // get the same instance.
            lock (emailList)
            {
                if (emailList.ContainsKey(email.ToUpper(CultureInfo.InvariantCulture)))
                {
                    return emailList[email.ToUpper(CultureInfo.InvariantCulture)];
                }

                BlackBerryUser user = new BlackBerryUser(email);
                if (user != null)
                {
                    // Trimming applies only to the regex test; the stored Email and the key keep
                    // the original spacing.
                    string emailTrimmed = email.Trim();
                    if (exp.IsMatch(emailTrimmed))
                    {
                        user.IllegalEmail = false;
                    }
                    else
                    {
                        // An address that fails the regex is still created and registered. It is
                        // only flagged and logged.
                        user.IllegalEmail = true;
                        Log.Warning("\"{0}\" is an invalid email address", email);
                    }
                    // Registering before returning makes later calls for the same address reuse
                    // this object and all of its validation state.
                    emailList.Add(email.ToUpper(CultureInfo.InvariantCulture), user);
                }
                else
                {
                    Log.Error("Failed to create user for email = \"{0}\"", email);
                }

                return user;
            }
        }

        /// <summary>
        /// Empties the registry, so the next NewUser for an address builds a fresh instance.
        /// Instances already handed out are left unchanged.
        /// </summary>
        public static void ClearUserCollection()
        {
            emailList.Clear();
        }

        /// <summary>
        /// Converts a user into an XML string
        /// </summary>
        /// <returns>An XML-based string of the user</returns>
        public string XmlSerialize()
        {
            // The whole user element is written into this builder and returned as one string
            // fragment.
            StringBuilder stringBuilder = new StringBuilder();

            XmlWriterSettings settings = new XmlWriterSettings();
            // No declaration is written, so the result is a bare fragment that can sit inside a
            // larger document.
            settings.OmitXmlDeclaration = true;
            XmlWriter xmlWriter = XmlWriter.Create(stringBuilder, settings);

            // Attributes written next belong to this root user element. XmlDeserialize reads them
            // back before moving into the children.
            xmlWriter.WriteStartElement("user");

            // Common data
            xmlWriter.WriteAttributeString("email", Email);
            xmlWriter.WriteAttributeString("destServer", DestServiceName);

            // A null group is written as an empty attribute, so groupName, ITPolicyName and
            // SwConfigName are always present. XmlDeserialize then restores them as empty strings,
            // not null.
            if (DestGroup != null)
            {
                xmlWriter.WriteAttributeString("groupName", DestGroup);
            }
            else
            {
                xmlWriter.WriteAttributeString("groupName", string.Empty);
            }

            if (DestITPolicy != null)
            {
                xmlWriter.WriteAttributeString("ITPolicyName", DestITPolicy);
            }
            else
            {
                xmlWriter.WriteAttributeString("ITPolicyName", string.Empty);
            }

            if (DestSWConfig != null)
            {
                xmlWriter.WriteAttributeString("SwConfigName", DestSWConfig);
            }
            else
            {
                xmlWriter.WriteAttributeString("SwConfigName", string.Empty);
            }

            // PbxGatewayName and ClassOfServiceName are left out when empty. XmlDeserialize then
            // gets null from GetAttribute for them.
            if (!string.IsNullOrEmpty(DestPbxGateway))
            {
                xmlWriter.WriteAttributeString("PbxGatewayName", DestPbxGateway);
            }

            if (!string.IsNullOrEmpty(DestClassOfService))
            {
                xmlWriter.WriteAttributeString("ClassOfServiceName", DestClassOfService);
            }

            // Migration-specific data
            xmlWriter.WriteStartElement("migration");
            // Only the preview values are wrapped in their own element. The execute values follow
            // it directly inside migration, and XmlDeserialize reads them in exactly this order.
            xmlWriter.WriteStartElement("preview");
            xmlWriter.WriteElementString("state", previewState.ToString());
            // The timestamp uses the invariant culture so the matching Convert.ToDateTime in
            // XmlDeserialize parses it regardless of machine locale.
            xmlWriter.WriteElementString("stateDateTime", previewStateTime.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("stateReason", previewStateDetails);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteElementString("state", executeState.ToString());
            xmlWriter.WriteElementString("stateDateTime", executeStateTime.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("stateReason", executeStateDetails);
            // Written as lowercase "true" or "false". Convert.ToBoolean accepts either case when
            // read back.
            xmlWriter.WriteElementString("complete", Complete.ToString(CultureInfo.InvariantCulture).ToLower(CultureInfo.InvariantCulture));
            xmlWriter.WriteEndElement();

            // The order displayName, deviceVersion, pin, serverDN must match the positional reads
            // in the commonData case of XmlDeserialize.
            xmlWriter.WriteStartElement("commonData");
            xmlWriter.WriteElementString("displayName", DisplayName);
            // A null version is written as an empty element. XmlDeserialize skips empty versions,
            // so null survives the round trip.
            if (DeviceVersion != null)
            {
                xmlWriter.WriteElementString("deviceVersion", DeviceVersion.ToString());
            }
            else
            {
                xmlWriter.WriteElementString("deviceVersion", string.Empty);
            }
            xmlWriter.WriteElementString("pin", Pin);
            xmlWriter.WriteElementString("serverDN", ServerDN);
            xmlWriter.WriteEndElement();

            
            // User data
            xmlWriter.WriteStartElement("sourceDomain");
            // Id comes before DeviceUserId in both domain blocks, and the reader depends on that
            // order.
            xmlWriter.WriteElementString("Id", SrcUserConfigId.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("DeviceUserId", SrcDeviceUserId.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("serverName", SrcServiceName);
            if (SrcServerVersion != null)
            {
                xmlWriter.WriteElementString("serverVersion", SrcServerVersion.ToString());
            }
            else
            {
                xmlWriter.WriteElementString("serverVersion", string.Empty);
            }
            xmlWriter.WriteEndElement();
            // The destination block carries the same four fields as the source block. The reader
            // keeps only the two ids.
            xmlWriter.WriteStartElement("destinationDomain");
            xmlWriter.WriteElementString("Id", DestUserConfigId.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("DeviceUserId", DestDeviceUserId.ToString(CultureInfo.InvariantCulture)); 
            xmlWriter.WriteElementString("serverName", DestServiceName);
            if (DestServerVersion != null)
            {
                xmlWriter.WriteElementString("serverVersion", DestServerVersion.ToString());
            }
            else
            {
                xmlWriter.WriteElementString("serverVersion", string.Empty);
            }
            xmlWriter.WriteEndElement();

            // Job-specific data
            if (job != null)
            {
                // The job's own XML is inserted unescaped and unchecked as a child of user, after
                // destinationDomain.
                xmlWriter.WriteRaw(job.XmlSerialize());
            }

            xmlWriter.WriteEndElement();
            // Closing flushes pending output into the builder; ToString before this could return
            // incomplete XML.
            xmlWriter.Close();

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Expects the reader positioned on the start of a user element. It reads the attributes,
        /// then walks the children by name until the reader reaches the user end tag or input ends.
        /// </summary>
        public void XmlDeserialize(XmlReader xmlReader)
        {
            // Common data
            DisplayName = xmlReader.GetAttribute("displayName");
            
            // GetAttribute returns null for any attribute that is absent. The displayName
            // attribute above is then replaced if a commonData child is present.
            DestServiceName = xmlReader.GetAttribute("destServer");
            DestGroup = xmlReader.GetAttribute("groupName");
            DestITPolicy = xmlReader.GetAttribute("ITPolicyName");
            DestSWConfig = xmlReader.GetAttribute("SwConfigName");
            DestPbxGateway = xmlReader.GetAttribute("PbxGatewayName");
            DestClassOfService = xmlReader.GetAttribute("ClassOfServiceName");

            // A self-closing user element has no children. Reading further would step past it into
            // whatever follows.
            if (xmlReader.IsEmptyElement)
            {
                return;
            }

            // Moves to the first child node, or to the user end tag for an element with no
            // children.
            xmlReader.Read();
            // The end tag also has the name "user", so this loop stops once every child has been
            // consumed.
            while (xmlReader.Name != "user")
            {
                switch (xmlReader.Name)
                {
                    case "migration":
                        {
                            // ReadElementString without a name reads whatever element is current.
                            // These reads are positional and throw if the element order differs
                            // from what XmlSerialize writes.
                            xmlReader.ReadStartElement("migration");
                            xmlReader.ReadStartElement("preview");
                            // Enum.Parse throws for a state name that BlackBerryUserStatus does
                            // not define.
                            previewState = (BlackBerryUserStatus)Enum.Parse(typeof(BlackBerryUserStatus), xmlReader.ReadElementString());
                            previewStateTime = Convert.ToDateTime(xmlReader.ReadElementString(), CultureInfo.InvariantCulture);
                            previewStateDetails = xmlReader.ReadElementString();
                            xmlReader.ReadEndElement();
                            executeState = (BlackBerryUserStatus)Enum.Parse(typeof(BlackBerryUserStatus), xmlReader.ReadElementString());
                            executeStateTime = Convert.ToDateTime(xmlReader.ReadElementString(), CultureInfo.InvariantCulture);
                            executeStateDetails = xmlReader.ReadElementString();
                            // Complete is restored from the lowercase text written by
                            // XmlSerialize.
                            Complete = Convert.ToBoolean(xmlReader.ReadElementString(), CultureInfo.InvariantCulture);
                            xmlReader.ReadEndElement();
                            // Each case finishes with the reader already past its element, so it
                            // skips the Read at the bottom of the loop.
                            continue;
                        }

                    case "commonData":
                        {
                            xmlReader.ReadStartElement("commonData");

                            DisplayName = xmlReader.ReadElementString();
                            // An empty version leaves DeviceVersion at its current value instead
                            // of clearing it.
                            string deviceVersion = xmlReader.ReadElementString();
                            if (!string.IsNullOrEmpty(deviceVersion))
                            {
                                DeviceVersion = new Version(deviceVersion);
                            }
                            Pin = xmlReader.ReadElementString();
                            ServerDN = xmlReader.ReadElementString();
                            xmlReader.ReadEndElement();
                            continue;
                        }

                    case "sourceDomain":
                        {
                            // User data
                            xmlReader.ReadStartElement("sourceDomain");
                            // Convert.ToInt32 throws FormatException on an empty or non-numeric
                            // Id.
                            SrcUserConfigId = Convert.ToInt32(xmlReader.ReadElementString(), CultureInfo.InvariantCulture);
                            SrcDeviceUserId = Convert.ToInt32(xmlReader.ReadElementString(), CultureInfo.InvariantCulture);
                            SrcServiceName = xmlReader.ReadElementString();
                            // As with the device version, an empty text leaves SrcServerVersion
                            // unchanged.
                            string serverVersion = xmlReader.ReadElementString();
                            if (!string.IsNullOrEmpty(serverVersion))
                            {
                                SrcServerVersion = new Version(serverVersion);
                            }

                            xmlReader.ReadEndElement();

                            continue;
                        }

                    case "destinationDomain":
                        {
                            xmlReader.ReadStartElement("destinationDomain");
                            DestUserConfigId = Convert.ToInt32(xmlReader.ReadElementString(), CultureInfo.InvariantCulture);
                            DestDeviceUserId = Convert.ToInt32(xmlReader.ReadElementString(), CultureInfo.InvariantCulture);
                            // The destination serverName and serverVersion are read only to move
                            // past them. DestServiceName comes from the destServer attribute
                            // instead.
                            xmlReader.ReadElementString();
                            xmlReader.ReadElementString();
                            xmlReader.ReadEndElement();
                            continue;
                        }

                    // Job-specific data
                    case "jobInfo":
                        {
                            // Skip moves past the whole jobInfo subtree, so the Job is not rebuilt
                            // from XML here.
                            xmlReader.Skip();
                            continue;
                        }

                    // Whitespace, text and unknown elements fall through to the Read below, which
                    // steps one node forward.
                    default:
                        {
                            break;
                        }
                }

                // Read returns false at end of input, which ends the loop even if the user end tag
                // was never seen.
                if (!xmlReader.Read())
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Validates whether an email is valid for migration based on the state submitted for validation
        /// </summary>
        /// <param name="state">State of the validation on the email</param>
        /// <returns>Whether the email is valid</returns>
        private bool ValidateFromAttributes(ValidationState state)
        {
            // Both tables are cleared at the start of each tier. The return value therefore
            // reflects only this tier plus whatever ValidateNotesUser adds after it.
            validationResults.Clear();
            validationMsgs.Clear();

            // Returns true only when no entry holds the tier's own state. The warning tier never
            // adds Invalid, so a single warning makes it return false, and the error tier is
            // decided only by Invalid entries.
            if (state == ValidationState.Warnings)
            {
                if(PolicyCanBeApplied)
                {
                    validationResults.Add("PolicyCanBeApplied", ValidationState.Valid);
                }
                else
                {
                    validationResults.Add("PolicyCanBeApplied", ValidationState.Warnings);
                    validationMsgs.Add("PolicyCanBeApplied", "ITPolicy may not apply successfully to device");
                }

                if(DeviceCanSlowSync)
                {
                    validationResults.Add("DeviceCanSlowSync", ValidationState.Valid);
                }
                else
                {
                    validationResults.Add("DeviceCanSlowSync", ValidationState.Warnings);
                    validationMsgs.Add("DeviceCanSlowSync", "SlowSync cannot be triggered for this device version");
                }

                // The PIN must be exactly eight characters. "12AB34CD" passes, while "12AB34C" or
                // a null PIN gives "Invalid PIN".
                if(Pin != null && Pin.Length == 8)
                {
                    validationResults.Add("Pin", ValidationState.Valid);
                }
                else
                {
                    validationResults.Add("Pin", ValidationState.Warnings);
                    validationMsgs.Add("Pin", "Invalid PIN");
                }

                // Three status codes count as healthy; any other value only warns.
                if(
                    SrcUserStatus == ((int)UserConfigStatus.Running) ||
                    SrcUserStatus == ((int)UserConfigStatus.Completed) ||
                    SrcUserStatus == ((int)UserConfigStatus.RestoreMessagingData)
                )
                {
                    validationResults.Add("SrcUserStatus", ValidationState.Valid);
                }
                else
                {
                    validationResults.Add("SrcUserStatus", ValidationState.Warnings);
                    validationMsgs.Add("SrcUserStatus", "User status is not \"Running\"");
                }

                if(SrcITPolicyStatus == (int)ITAdminCmdStatus.Idle)
                {
                    validationResults.Add("SrcITPolicyStatus", ValidationState.Valid);
                }
                else
                {
                    validationResults.Add("SrcITPolicyStatus", ValidationState.Warnings);
                    validationMsgs.Add("SrcITPolicyStatus", "Last ITPolicy command failed or pending");
                }

                if (!string.IsNullOrEmpty(SrcRoutingInfo))
                {
                    validationResults.Add("SrcRoutingInfo", ValidationState.Valid);
                }
                else
                {
                    validationResults.Add("SrcRoutingInfo", ValidationState.Warnings);
                    validationMsgs.Add("SrcRoutingInfo", "SrcRoutingInfo is null or empty");
                }

                if (!string.IsNullOrEmpty(DestRoutingInfo))
                {
                    validationResults.Add("DestRountingInfo", ValidationState.Valid);
                }
                else
                {
                    validationResults.Add("DestRountingInfo", ValidationState.Warnings);
                    validationMsgs.Add("DestRountingInfo", "DestRountingInfo is null or empty");
                }

                // An empty policy name and the literal "Default" are both skipped, so no id is
                // needed for them.
                if (!string.IsNullOrEmpty(DestITPolicy) && DestITPolicy != "Default")
                {
                    if (DestITPolicyId > 0)
                    {
                        validationResults.Add("DestITPolicyId", ValidationState.Valid);
                    }
                    else
                    {
                        validationResults.Add("DestITPolicyId", ValidationState.Warnings);
                        validationMsgs.Add("DestITPolicyId", "Target ITPolicy '"+DestITPolicy+"' does not exist");
                    }
                }

                if (!string.IsNullOrEmpty(DestSWConfig))
                {
                    if (DestSWConfigId > 0)
                    {
                        validationResults.Add("DestSWConfigId", ValidationState.Valid);
                    }
                    else
                    {
                        validationResults.Add("DestSWConfigId", ValidationState.Warnings);
                        validationMsgs.Add("DestSWConfigId", "Target SWConfig '"+DestSWConfig+"'does not exist");
                    }
                }

                if (!string.IsNullOrEmpty(DestGroup))
                {
                    if (DestGroupId > 0)
                    {
                        validationResults.Add("DestGroupId", ValidationState.Valid);
                    }
                    else
                    {
                        validationResults.Add("DestGroupId", ValidationState.Warnings);
                        validationMsgs.Add("DestGroupId", "Target Group '"+DestGroup+"' does not exist");
                    }
                }

                if (!string.IsNullOrEmpty(DestPbxGateway) )
                {
                    if (DestPbxGatewayId > 0)
                    {
                        validationResults.Add("DestPBXGatewayId", ValidationState.Valid);
                    }
                    else
                    {
                        validationResults.Add("DestPBXGatewayId", ValidationState.Warnings);
                        validationMsgs.Add("DestPBXGatewayId", "Target PBX Gateway '"+DestPbxGateway+"' does not exist");
                    }
                }

                // The class of service id is checked only when a class of service name was given.
                if (!string.IsNullOrEmpty(DestClassOfService) && !string.IsNullOrEmpty(DestClassOfService))
                {
                    if (DestClassOfServiceId > 0)
                    {
                        validationResults.Add("DestClassOfServiceId", ValidationState.Valid);
                    }
                    else
                    {
                        validationResults.Add("DestClassOfServiceId", ValidationState.Warnings);
                        validationMsgs.Add("DestClassOfServiceId", "Target Class of Service '"+DestClassOfService+"' does not exist");
                    }
                }

                // The BAS checks run only when the destination has BAS installed and the user
                // carries a group, IT policy or software configuration assignment. BasState is a
                // static value on UserValidationHandler, so the result is the same for every user
                // in a run.
                if (DestinationDatabase.Instance.HasBasInstalled)
                {
                    if (!string.IsNullOrEmpty(DestITPolicy) ||
                        !string.IsNullOrEmpty(DestSWConfig) ||
                        !string.IsNullOrEmpty(DestGroup))
                    {
                        if (UserValidationHandler.BasState == BasValidationState.Success)
                        {
                            validationResults.Add("basConfig", ValidationState.Valid);
                        }
                        else if (UserValidationHandler.BasState == BasValidationState.BuaNotInstalled)
                        {
                            validationResults.Add("basConfig", ValidationState.Warnings);
                            validationMsgs.Add("basConfig", "BAS assignments unavailable - BUA tool not installed");
                        }
                        else if (UserValidationHandler.BasState == BasValidationState.CallFailed)
                        {
                            validationResults.Add("basConfig", ValidationState.Warnings);
                            // Schema versions from 5.0.0 up to, but not including, 5.0.1 get a
                            // longer message that asks for the credentials and the BUA domain to
                            // be checked.
                            if (DestinationDatabase.Instance.SchemaVersion >= Constants.Version500 && DestinationDatabase.Instance.SchemaVersion < Constants.Version501)
                            {
                                validationMsgs.Add("basConfig", "BAS assignments unavailable - BAS test call failed, check credentials and that BUA is configured for the correct domain");
                            }
                            else
                            {
                                validationMsgs.Add("basConfig", "BAS assignments unavailable - BAS test call failed");
                            }
                        }
                        else if (UserValidationHandler.BasState == BasValidationState.MissingCredentials)
                        {
                            validationResults.Add("basConfig", ValidationState.Warnings);
                            validationMsgs.Add("basConfig", "BAS assignments unavailable - Username or password not provided");
                        }
                        else if (UserValidationHandler.BasState == BasValidationState.BasNotRunning)
                        {
                            validationResults.Add("basConfig", ValidationState.Warnings);
                            validationMsgs.Add("basConfig", "BAS assignments unavailable - BAS is not running on the destination");
                        }
                        else if (UserValidationHandler.BasState == BasValidationState.BasUrlNotFound)
                        {
                            validationResults.Add("basConfig", ValidationState.Warnings);
                            validationMsgs.Add("basConfig", "BAS assignments unavailable - BAS URL could not be retrieved");
                        }
                        else if (UserValidationHandler.BasState == BasValidationState.Unauthorized)
                        {
                            validationResults.Add("basConfig", ValidationState.Warnings);
                            validationMsgs.Add("basConfig", "BAS assignments unavailable - Unauthorized BAS user, check credentials");
                        }
                        else if (UserValidationHandler.BasState == BasValidationState.OperationTimedOut)
                        {
                            validationResults.Add("basConfig", ValidationState.Warnings);
                            validationMsgs.Add("basConfig", "BAS assignments unavailable - Operation timed out, check network and/or IE proxy settings");
                        }
                        else if (UserValidationHandler.BasState == BasValidationState.SuccessWithWarning)
                        {
                            // A slow test assignment still counts only as a warning, not as
                            // success.
                            validationResults.Add("basConfig", ValidationState.Warnings);
                            validationMsgs.Add("basConfig", "Test BAS assignment took longer than threshold");
                        }
                        else
                        {
                            // Any BasState not matched above falls here as an unknown error.
                            validationResults.Add("basConfig", ValidationState.Warnings);
                            validationMsgs.Add("basConfig", "BAS assignments unavailable - Unknown error");
                        }
                    }
                }

                // Warns only when the device version is above 4.3.1 and address book sync is off.
                // A null device version does not compare as greater, so it is reported Valid.
                if (deviceVersion > Constants.Version431 && !addressBookSyncEnabled)
                {
                    validationResults.Add("abookSync", ValidationState.Warnings);
                    validationMsgs.Add("abookSync", "Disabled address book sync may cause duplicate contact lists");
                }
                else
                {
                    validationResults.Add("abookSync", ValidationState.Valid);
                }

                if (PropertiesModel.Instance["allowMixedMode"] != null 
                    && PropertiesModel.Instance["allowMixedMode"] == "true" )
                {
                    if (!InvalidDestMixedMode)
                    {
                        validationResults.Add("InvalidDestMixedMode", ValidationState.Valid);
                    }
                    else
                    {
                        validationResults.Add("InvalidDestMixedMode", ValidationState.Warnings);
                        validationMsgs.Add("InvalidDestMixedMode", "Destination contains servers older than 5.0");
                    }
                }

                // Unpublished synced public folders only warn, with the risk of lost or duplicated
                // contacts.
                if (!PublicFoldersPublished)
                {
                    validationResults.Add("PublicFoldersPublished", ValidationState.Warnings);
                    validationMsgs.Add("PublicFoldersPublished", "Synced public folders not published in destination domain - may result in lost or duplicated contacts");
                }
                else
                {
                    validationResults.Add("PublicFoldersPublished", ValidationState.Valid);
                }

                // Warns when the destination server reports no capabilities, meaning no activated
                // users.
                if (!DestNoServerCaps)
                {
                    validationResults.Add("DestNoServerCaps", ValidationState.Valid);
                }
                else
                {
                    validationResults.Add("DestNoServerCaps", ValidationState.Warnings);
                    validationMsgs.Add("DestNoServerCaps", "No users have been activated on destination server - user may loose some device functionality");
                }

                //Warn user if they have pending items in the work queue
                if (MailStoreType == MailStoreType.GroupWise && PendingWorkQueueItems > 0)
                {
                    // Only GroupWise users are checked for work queue items; with 3 pending items
                    // the message reads "User has 3 pending items...". Every other store type is
                    // reported Valid here.
                    validationResults.Add("PendingWorkQueueItems", ValidationState.Warnings);
                    validationMsgs.Add("PendingWorkQueueItems", string.Format("User has {0} pending items in the work queue which will be lost if migrated", PendingWorkQueueItems));
                }
                else
                {
                    validationResults.Add("PendingWorkQueueItems", ValidationState.Valid);
                }

                // Any positive destination BAS user id warns that the existing administrator
                // account will be BlackBerry-enabled if the warning is ignored.
                if (DestBasUserId > 0)
                {
                    validationResults.Add("DestBasUserId", ValidationState.Warnings);
                    validationMsgs.Add("DestBasUserId", String.Format(CultureInfo.InvariantCulture, "Administrator with same name or email already exists with UserId={0} - account will be BlackBerry enabled if ignored", DestBasUserId));
                }
                else
                {
                    validationResults.Add("DestBasUserId", ValidationState.Valid);
                }
            }
            else if (state == ValidationState.Invalid)
            {
                // In the error tier every check adds either Valid or Invalid. An Invalid entry
                // makes this call return false and Validate report the user Invalid.
                if (!NestedTriggersDisabled)
                {
                    validationResults.Add("NestedTriggers", ValidationState.Valid);
                }
                else
                {
                    validationResults.Add("NestedTriggers", ValidationState.Invalid);
                    validationMsgs.Add("NestedTriggers", "Nested Triggers disabled on destination");
                }

                if (!string.IsNullOrEmpty(Email))
                {
                    validationResults.Add("Email", ValidationState.Valid);
                }
                else
                {
                    validationResults.Add("Email", ValidationState.Invalid);
                    validationMsgs.Add("Email", "Email address is null or empty");
                }

                // Both load flags must be true. They show that the source and destination queries
                // finished for this user.
                if (DestDataLoaded)
                {
                    validationResults.Add("DestDataLoaded", ValidationState.Valid);
                }
                else
                {
                    validationResults.Add("DestDataLoaded", ValidationState.Invalid);
                    validationMsgs.Add("DestDataLoaded", "Destination data has not been loaded");
                }

                if (SrcDataLoaded)
                {
                    validationResults.Add("SrcDataLoaded", ValidationState.Valid);
                }
                else
                {
                    validationResults.Add("SrcDataLoaded", ValidationState.Invalid);
                    validationMsgs.Add("SrcDataLoaded", "Source data has not been loaded");
                }

                if (UserIsInSource)
                {
                    validationResults.Add("UserIsInSource", ValidationState.Valid);
                }
                else
                {
                    validationResults.Add("UserIsInSource", ValidationState.Invalid);
                    validationMsgs.Add("UserIsInSource", "User does not exist on source");
                }

                if (UserIsNotInDestination)
                {
                    validationResults.Add("UserIsNotInDestination", ValidationState.Valid);
                }
                else
                {
                    validationResults.Add("UserIsNotInDestination", ValidationState.Invalid);
                    validationMsgs.Add("UserIsNotInDestination", "User already exists on destination");
                }

                // A false flag means the source user id cannot be kept on the destination, and
                // that blocks migration.
                if (DestUserConfigIdIsAvailable)
                {
                    validationResults.Add("DestUserConfigIdIsAvailable", ValidationState.Valid);
                }
                else
                {
                    validationResults.Add("DestUserConfigIdIsAvailable", ValidationState.Invalid);
                    validationMsgs.Add("DestUserConfigIdIsAvailable", "The UserId cannot be preserved");
                }

                // The upper bound holds for any int, so in effect this requires a positive source
                // id.
                if (SrcUserConfigId > 0 && SrcUserConfigId <= Int32.MaxValue)
                {
                    validationResults.Add("SrcUserConfigId", ValidationState.Valid);
                }
                else
                {
                    validationResults.Add("SrcUserConfigId", ValidationState.Invalid);
                    validationMsgs.Add("SrcUserConfigId", "SrcUserConfigId is invalid");
                }

                if (!string.IsNullOrEmpty(MailboxDN))
                {
                    validationResults.Add("MailboxDN", ValidationState.Valid);
                }
                else
                {
                    validationResults.Add("MailboxDN", ValidationState.Invalid);
                    validationMsgs.Add("MailboxDN", "MailboxDN is null or empty");
                }

                if (!string.IsNullOrEmpty(ServerDN))
                {
                    validationResults.Add("ServerDN", ValidationState.Valid);
                }
                else
                {
                    validationResults.Add("ServerDN", ValidationState.Invalid);
                    validationMsgs.Add("ServerDN", "ServerDN is null or empty");
                }

                if (DestServerConfigId > 0 && DestServerConfigId <= Int32.MaxValue)
                {
                    validationResults.Add("DestServerConfigId", ValidationState.Valid);
                }
                else
                {
                    validationResults.Add("DestServerConfigId", ValidationState.Invalid);
                    validationMsgs.Add("DestServerConfigId", "DestServerConfigId is invalid");
                }

                // Only Exchange, Notes and GroupWise are accepted, for both the source store and
                // the destination store.
                if (MailStoreType == MailStoreType.Exchange ||
                    MailStoreType == MailStoreType.Notes ||
                    MailStoreType == MailStoreType.GroupWise)
                {
                    validationResults.Add("MailStoreType", ValidationState.Valid);
                }
                else
                {
                    validationResults.Add("MailStoreType", ValidationState.Invalid);
                    validationMsgs.Add("MailStoreType", "MailStoreType is invalid");
                }

                if (DestMailStoreType == MailStoreType.Exchange ||
                    DestMailStoreType == MailStoreType.Notes ||
                    DestMailStoreType == MailStoreType.GroupWise)
                {
                    validationResults.Add("DestMailStoreType", ValidationState.Valid);
                }
                else
                {
                    validationResults.Add("DestMailStoreType", ValidationState.Invalid);
                    validationMsgs.Add("DestMailStoreType", "DestMailStoreType is invalid");
                }

                if (DeviceType >= 0 && DeviceType <= Int32.MaxValue)
                {
                    validationResults.Add("DeviceType", ValidationState.Valid);
                }
                else
                {
                    validationResults.Add("DeviceType", ValidationState.Invalid);
                    validationMsgs.Add("DeviceType", "DeviceType is invalid");
                }

                // Source and destination must use the same store type; a Notes-to-Exchange move is
                // rejected here.
                if (MailStoreType == DestMailStoreType)
                {
                    validationResults.Add("MailStoreTypeNotMatched", ValidationState.Valid);
                }
                else
                {
                    validationResults.Add("MailStoreTypeNotMatched", ValidationState.Invalid);
                    validationMsgs.Add("MailStoreTypeNotMatched", "The mail store type does not match between the source and destination");
                }

                // Passes when the destination supports Both, when the user's current algorithm is
                // Both, or when the two match exactly. A current algorithm the destination does
                // not list fails.
                if (DestSupportedEncryption == EncryptionAlgorithm.Both 
                    || CurrentEncryptionAlgorithm == EncryptionAlgorithm.Both
                    || CurrentEncryptionAlgorithm == DestSupportedEncryption)
                {
                    validationResults.Add("DestSupportedEncryption", ValidationState.Valid);
                }
                else
                {
                    validationResults.Add("DestSupportedEncryption", ValidationState.Invalid);
                    validationMsgs.Add("DestSupportedEncryption", "Destination server does not support current encryption scheme");
                }

                if (PropertiesModel.Instance["allowMixedMode"] == null
                    || PropertiesModel.Instance["allowMixedMode"] != "true")
                {
                    if (!InvalidDestMixedMode)
                    {
                        validationResults.Add("InvalidDestMixedMode", ValidationState.Valid);
                    }
                    else
                    {
                        validationResults.Add("InvalidDestMixedMode", ValidationState.Invalid);
                        validationMsgs.Add("InvalidDestMixedMode", "Destination contains servers older than 5.0");
                    }
                }

                // Set when the source holds more than one user config record for this email.
                if (!duplicateUserConfigRecords)
                {
                    validationResults.Add("DuplicateUserConfigRecords", ValidationState.Valid);
                }
                else
                {
                    validationResults.Add("DuplicateUserConfigRecords", ValidationState.Invalid);
                    validationMsgs.Add("DuplicateUserConfigRecords", "Multiple records exist in source with the same email address");
                }

                // A mismatch between the source and destination SRP ids is an error.
                if (!bulkSrpIdMismatch)
                {
                    validationResults.Add("SrpIdDoesNotMatch", ValidationState.Valid);
                }
                else
                {
                    validationResults.Add("BulkSrpIdDoesNotMatch", ValidationState.Invalid);
                    validationMsgs.Add("BulkSrpIdDoesNotMatch", "User's source and destination SRP Id do not match.");
                }

                // Set when this tool cannot handle the source-to-destination version path.
                if(!versionIncompatibility)
                {
                    validationResults.Add("IncompatibleVersion", ValidationState.Valid);
                }
                else
                {
                    validationResults.Add("IncompatibleVersion", ValidationState.Invalid);
                    validationMsgs.Add("IncompatibleVersion", "Enterprise Transporter Version does not support migration path.");
                }

                // Zero or a negative id passes. Any positive id marks an externally managed user
                // that cannot be moved.
                if (srcExternalDataSourceId <= 0)
                {
                    validationResults.Add("EOIUser", ValidationState.Valid);
                }
                else
                {
                    validationResults.Add("EOIUser", ValidationState.Invalid);
                    validationMsgs.Add("EOIUser", "Unable to move externally managed user.");
                }

            }

            // if one of the test above fails the state will be different
            return !validationResults.ContainsValue(state);
        }

        /// <summary>
        /// Determines whether an email is valid via validation steps
        /// References: BlackBerryUser.validationResults, BlackBerryUser.validationMsgs, BlackBerryUser.ValidationState and BlackBerryUser.State
        /// </summary>
        /// <param name="notesUser">Is it a Notes user?</param>
        /// <param name="notesObj">notes COM object</param>
        /// <returns>The state of validation</returns>
        public ValidationState Validate(bool notesUser, Notes notesObj)
        {
            // Starts as Invalid and is replaced only once both tiers have run.
            ValidationState state = ValidationState.Invalid;
            bool noErrors = false;
            bool noWarnings = false;
            // Both flags start true, so a non-Notes user is judged by the common checks alone.
            bool commonTestsResult = true;
            bool notesTestsResult = true;

            // The braces are doubled so the log prints the email inside literal braces.
            Log.Info("{{{0}}} Validating user data", Email);

            // Warnings
            commonTestsResult = ValidateFromAttributes(ValidationState.Warnings);
            // The Notes checks add to the tables the common call just filled. They must follow it,
            // because ValidateFromAttributes clears the tables.
            if (notesUser)
            {
                notesTestsResult = ValidateNotesUser(ValidationState.Warnings, notesObj);
            }

            // Warnings statements
            if (!commonTestsResult || !notesTestsResult)
            {
                // Only entries with a message are listed; Valid entries never add a message, so
                // only the warnings are printed.
                foreach (KeyValuePair<string, string> kvp in validationMsgs)
                {
                    Log.ConsoleWarning("{{{0}}} WARNING: {1}, {2}", Email, kvp.Key, kvp.Value);
                    // Each message is added with a "; " separator, for example "Invalid PIN; ".
                    // StateDetails routes to the preview or execute slot, and nothing here clears
                    // it, so calling Validate again adds to the old text.
                    StateDetails = StateDetails + String.Format(CultureInfo.InvariantCulture, "{0}; ", kvp.Value);
                }
            }
            else
            {
                noWarnings = true;
            }

            // Errors
            notesTestsResult = true;
            // This call clears the warning-tier tables. After Validate returns, validationResults
            // and validationMsgs hold only error-tier entries.
            commonTestsResult = ValidateFromAttributes(ValidationState.Invalid);
            if (notesUser)
            {
                // The Notes error checks read the caches and BBSD states that the Notes helper
                // methods filled earlier.
                notesTestsResult = ValidateNotesUser(ValidationState.Invalid, notesObj);
            }

            // Errors statements
            if (!commonTestsResult || !notesTestsResult)
            {
                foreach (KeyValuePair<string, string> kvp in validationMsgs)
                {
                    Log.ConsoleError("{{{0}}} ERROR: {1}, {2}", Email, kvp.Key, kvp.Value);
                    // Error messages go into the same details string after any warning messages
                    // from the first tier.
                    StateDetails = StateDetails + String.Format(CultureInfo.InvariantCulture, "{0}; ", kvp.Value);
                }
            }
            else
            {
                noErrors = true;
            }

            // Success?
            if (noErrors)
            {
                // For example, a PIN of seven characters with every error check passing gives
                // noErrors true and noWarnings false, so the user ends as Warnings.
                if(noWarnings)
                {
                    state = ValidationState.Valid;
                    Log.ConsoleInfo("{{{0}}} *** User appears valid for migration ***", Email);
                }
                else
                {
                    state = ValidationState.Warnings;
                    Log.ConsoleWarning("{{{0}}} *** User has data warnings and can only be migrated with the ignore warnings option ***", Email);
                }
            }
            else
            {
                // Any error makes the user Invalid, whatever the warning result was.
                state = ValidationState.Invalid;
                Log.ConsoleError("{{{0}}} *** User has invalid data and will not be migrated ***", Email);
            }

            // Stored through the protected setter so callers can read the result later without
            // running the checks again.
            ValidationState = state;

            return state;
        }

        /// <summary>
        /// Determines whether notes specific email is valid via validation steps
        /// </summary>
        /// <param name="state">State of the validation on the email</param>
        /// <param name="notes">notes COM object</param>
        /// <returns>The state of validation of the notes specific email</returns>
        public bool ValidateNotesUser(ValidationState state, Notes notes)
        {
            // Adds to the tables without clearing them, so it must run right after
            // ValidateFromAttributes for the same tier. Adding a key that is already present would
            // throw ArgumentException. The return value covers the combined table.
            if (state == ValidationState.Warnings)
            {
                // With no Notes object the warning tier returns false without adding an entry, and
                // Validate then counts the user as having warnings.
                if (notes == null)
                {
                    return false;
                }

                // Check for Mark for Deletion
                if (bbsdMarkedDelete
                    && canDeleteProfilesDocs.ContainsKey(destServiceName)
                    && canDeleteProfilesDocs[destServiceName])
                {
                    // A BBSD marked for deletion that the Notes user may unmark only warns. The
                    // case where the user cannot unmark it is an error in the other tier.
                    validationResults.Add("BBSDMarkedForDeletion", ValidationState.Warnings);
                    validationMsgs.Add("BBSDMarkedForDeletion", "BBSD marked for deletion on destination and user is authorized to remove the mark");
                }
                else
                {
                    validationResults.Add("BBSDMarkedForDeletion", ValidationState.Valid);
                }

                // The two skip options add only a warning when set and no entry at all when not
                // set.
                if (notes.SkipDominoBbsdReplication)
                {
                    validationResults.Add("NotesReplicationSkip", ValidationState.Warnings);
                    validationMsgs.Add("NotesReplicationSkip", "Notes BBSD replication chosen to be skipped");
                }

                if (notes.SkipDominoBbsdValidation)
                {
                    validationResults.Add("NotesValidationSkip", ValidationState.Warnings);
                    validationMsgs.Add("NotesValidationSkip", "Notes validation chosen to be skipped");
                }

                // Warns when the destination server is older than 4.1.7, the device is newer than
                // 4.5.0 and address book sync is on.
                if (DestServerVersion < Constants.Version417 &&
                    DeviceVersion > Constants.Version450 &&
                    addressBookSyncEnabled)
                {
                    validationResults.Add("DuplicateContacts", ValidationState.Warnings);
                    validationMsgs.Add("DuplicateContacts", "Address book data may be duplicated");
                }
                else
                {
                    validationResults.Add("DuplicateContacts", ValidationState.Valid);
                }
            }
            else if (state == ValidationState.Invalid)
            {
                if (notes == null)
                {
                    // The error tier records a missing Notes object as Invalid and runs no other
                    // Notes check.
                    validationResults.Add("NotesObjectNotCreated", ValidationState.Invalid);
                    validationMsgs.Add("NotesObjectionNotCreated", "Notes objection not created.");
                }
                else if (string.IsNullOrEmpty(MailStoreDisplayName))
                {
                    // An empty BBSD name stops the rest of the Notes error checks.
                    validationResults.Add("MailStoreDisplayName", ValidationState.Invalid);
                    validationMsgs.Add("MailStoreDisplayName", "BBSD name does not exist in DB");
                }
                else
                {
                    // These tests may be skipped depending on the mode of execution
                    if (notes.SkipDominoBbsdReplication)
                    {
                        // When replication is skipped, the source server and the source BBSD are
                        // counted valid without looking at the caches.
                        validationResults.Add("SourceNotesState", ValidationState.Valid);
                        validationResults.Add("SourceUserBBSD", ValidationState.Valid);
                    }
                    else
                    {
                        // The source result comes only from the static caches, so
                        // CheckNotesOnServer must already have run for srcServiceName.
                        if (serversPassed.Contains(srcServiceName))
                        {
                            validationResults.Add("SourceNotesState", ValidationState.Valid);
                            // With validation skipped, no SourceUserBBSD entry is added; only the
                            // server check counts.
                            if (!notes.SkipDominoBbsdValidation)
                            {
                                // SrcBbsdState comes from CheckStateDatabase. If that never ran it
                                // is still Unknown and falls to the final branch.
                                if (SrcBbsdState == NotesState.Valid)
                                {
                                    validationResults.Add("SourceUserBBSD", ValidationState.Valid);
                                }
                                else if (SrcBbsdState == NotesState.NoPermissionToReplicate)
                                {
                                    validationResults.Add("SourceUserBBSD", ValidationState.Invalid);
                                    validationMsgs.Add("SourceUserBBSD", "Not authorized to replicate source BBSD");
                                }
                                else if (SrcBbsdState == NotesState.SessionError)
                                {
                                    validationResults.Add("SourceUserBBSD", ValidationState.Invalid);
                                    validationMsgs.Add("SourceUserBBSD", "Notes session error on source");
                                }
                                else if (SrcBbsdState == NotesState.NoPermission)
                                {
                                    validationResults.Add("SourceUserBBSD", ValidationState.Invalid);
                                    validationMsgs.Add("SourceUserBBSD", "Not authorized to open source BBSD");
                                }
                                else
                                {
                                    validationResults.Add("SourceUserBBSD", ValidationState.Invalid);
                                    validationMsgs.Add("SourceUserBBSD", "Unable to verify Source BBSD");
                                }
                            }
                        }
                        else if (!serversFailed.ContainsKey(srcServiceName))
                        {
                            // A source server in neither cache was never checked, and it is
                            // reported with the generic failure message.
                            validationResults.Add("SourceNotesState", ValidationState.Invalid);
                            validationMsgs.Add("SourceNotesState", "Notes validation failed on source");
                        }
                        else if (serversFailed[srcServiceName] == NotesState.SessionError)
                        {
                            validationResults.Add("SourceNotesState", ValidationState.Invalid);
                            validationMsgs.Add("SourceNotesState", "Notes session error on source");
                        }
                        else if (serversFailed[srcServiceName] == NotesState.NoPermission)
                        {
                            validationResults.Add("SourceNotesState", ValidationState.Invalid);
                            validationMsgs.Add("SourceNotesState", "Not authorized to open Notes database on source");
                        }
                        else if (serversFailed[srcServiceName] == NotesState.ConnectionError)
                        {
                            validationResults.Add("SourceNotesState", ValidationState.Invalid);
                            validationMsgs.Add("SourceNotesState", "Unable to open Notes database on source");
                        }
                        else
                        {
                            validationResults.Add("SourceNotesState", ValidationState.Invalid);
                            validationMsgs.Add("SourceNotesState", "Notes validation failed on source");
                        }
                    }

                    // These tests may be skipped depending on the mode of execution
                    if (notes.SkipDominoBbsdValidation && notes.SkipDominoBbsdReplication)
                    {
                        // The destination checks are bypassed only when both validation and
                        // replication are skipped.
                        validationResults.Add("DestinationNotesState", ValidationState.Valid);
                        validationResults.Add("DestinationUserBBSD", ValidationState.Valid);
                    }
                    else
                    {
                        // The destination server can be "passed" but still have no permission to replicate
                        // to it so we include that into details of why replication failed.
                        if (serversPassed.Contains(destServiceName) || (serversFailed.ContainsKey(DestServiceName) && serversFailed[destServiceName] == NotesState.NoPermissionToReplicate))
                        {
                            // A server that opened but lacked replica permission is an error. The
                            // BBSD and deletion-mark checks below still run for it.
                            if (serversFailed.ContainsKey(destServiceName) && serversFailed[destServiceName] == NotesState.NoPermissionToReplicate)
                            {
                                validationResults.Add("DestinationNotesState", ValidationState.Invalid);
                                validationMsgs.Add("DestinationNotesState", "Not authorized to create replica on destination");
                            }

                            // The destination BBSD state is checked only when replication is
                            // skipped but validation is not, since the BBSD must then already
                            // exist on the destination.
                            if (notes.SkipDominoBbsdReplication && !notes.SkipDominoBbsdValidation)
                            {
                                // we need to verify that we can't even see the BBSD on the destination even though we are prepopulating
                                if (DestBbsdState == NotesState.Valid)
                                {
                                    validationResults.Add("DestinationUserBBSD", ValidationState.Valid);
                                }
                                else if (DestBbsdState == NotesState.SessionError)
                                {
                                    validationResults.Add("DestinatonUserBBSD", ValidationState.Invalid);
                                    validationMsgs.Add("DestinatonUserBBSD", "Notes session error on destination");
                                }
                                else if (DestBbsdState == NotesState.NoPermission)
                                {
                                    validationResults.Add("DestinatonUserBBSD", ValidationState.Invalid);
                                    validationMsgs.Add("DestinatonUserBBSD", "Not authorized to open destination BBSD");
                                }
                                else
                                {
                                    validationResults.Add("DestinationUserBBSD", ValidationState.Invalid);
                                    validationMsgs.Add("DestinationUserBBSD", "Unable to verify destination BBSD");
                                }
                            }

                            // Check for Mark for Deletion
                            if (!bbsdMarkedDelete)
                            {
                                // An unmarked BBSD is Valid. A marked one is Invalid only when the
                                // Notes user cannot delete profile documents on that server;
                                // otherwise the warning tier has already reported it.
                                validationResults.Add("BBSDMarkedForDeletion", ValidationState.Valid);
                            }
                            else if (!canDeleteProfilesDocs.ContainsKey(destServiceName) || !canDeleteProfilesDocs[destServiceName])
                            {
                                validationResults.Add("BBSDMarkedForDeletion", ValidationState.Invalid);
                                validationMsgs.Add("BBSDMarkedForDeletion", "BBSD marked for deletion on destination. User not authorized to remove the mark");
                            }
                        }
                        else if (!serversFailed.ContainsKey(DestServiceName))
                        {
                            // A destination server in neither cache was never checked by
                            // CheckNotesOnServer.
                            validationResults.Add("DestinationNotesState", ValidationState.Invalid);
                            validationMsgs.Add("DestinationNotesState", "Notes validation failed on destination");
                        }
                        else if (serversFailed[destServiceName] == NotesState.SessionError)
                        {
                            validationResults.Add("DestinationNotesState", ValidationState.Invalid);
                            validationMsgs.Add("DestinationNotesState", "Notes session error on destination");
                        }
                        else if (serversFailed[destServiceName] == NotesState.NoPermission)
                        {
                            validationResults.Add("DestinationNotesState", ValidationState.Invalid);
                            validationMsgs.Add("DestinationNotesState", "Not authorized to open Notes database on destination");
                        }
                        else if (serversFailed[destServiceName] == NotesState.ConnectionError)
                        {
                            validationResults.Add("DestinationNotesState", ValidationState.Invalid);
                            validationMsgs.Add("DestinationNotesState", "Unable to open Notes database on destination");
                        }
                        else
                        {
                            validationResults.Add("DestinationNotesState", ValidationState.Invalid);
                            validationMsgs.Add("DestinationNotesState", "Notes validation failed on destination");
                        }
                    }

                    // The duplicate check runs whenever a Notes object and a BBSD name exist,
                    // whatever the skip options are.
                    if (!duplDestBbsd)
                    {
                        validationResults.Add("DuplicateUserBBSDExists", ValidationState.Valid);
                    }
                    else
                    {
                        validationResults.Add("DuplicateUserBBSDExists", ValidationState.Invalid);
                        validationMsgs.Add("DuplicateUserBBSDExists", "Duplicate BBSD exists on destination");
                    }
                }
            }

            // if one of the test above fails the state will be different
            return !validationResults.ContainsValue(state);
        }

        /// <summary>
        /// Checks whether a BBSD is present on a server
        /// </summary>
        /// <param name="notes">notes COM object</param>
        /// <param name="server">Name of the server</param>
        /// <param name="destination">True for destination, False for source</param>
        /// <returns>The state of that BBSD</returns>
        public NotesState CheckNotesOnServer(Notes notes, string server, bool destination)
        {
            // Probes a server once by opening the BlackBerry profiles database, and records the
            // outcome in the static caches for reuse by other users and by ValidateNotesUser.
            NotesState state = NotesState.Unknown;
            
            // BlackberryProfiles.nsf file to look for path
            string bbProfilesPath = @"BES\blackberryprofiles.nsf";

            // A cached result is returned before the session is touched, so each server is probed
            // only once until ClearValidationResults runs.
            lock (validationLocker)
            {
                if (serversPassed.Contains(server))
                {
                    return NotesState.Valid;
                }
                else if (serversFailed.ContainsKey(server))
                {
                    // A destination that opened without replica permission comes back here as
                    // NoPermissionToReplicate on later calls.
                    return serversFailed[server];
                }
            }

            // With no Notes session, the server is recorded as a session error and no database is
            // opened.
            if (notes.Session == null)
            {
                if (!destination)
                {
                    Log.ConsoleError("Notes session could not be created on the source: {0}.", server);
                }
                if (destination)
                {
                    Log.ConsoleError("Notes session could not be created on the destination: {0}.", server);
                }
                state = NotesState.SessionError;
                lock (validationLocker)
                {
                    if (!serversFailed.ContainsKey(server))
                    {
                        serversFailed.Add(server, state);
                    }
                }
                return state;
            }

            Log.Info("Verifying Notes connectivity on {0}", server);
            NotesDatabase dbBbp = null;
            // The returned state decides the outcome. On success dbBbp holds the opened database
            // for the permission checks below.
            state = notes.OpenDatabase(ref dbBbp, server, bbProfilesPath, "GLOBAL", false);

            if (state == NotesState.Valid)
            {
                Log.Info("BlackBerryProfiles DB successfully opened on {0}", server);
                // For a source server, opening the profiles database is enough to pass.
                if (!destination)
                {
                    lock (validationLocker)
                    {
                        if (!serversPassed.Contains(server))
                        {
                            serversPassed.Add(server);
                        }
                        return state;
                    }
                }
                else
                {
                    // we need to check destination permissions here instead of previous point because we
                    // could have validated a BBSD produced by a destination admin without permission
                    if (!notes.CheckCreateReplicaPermission(dbBbp))
                    {
                        // The destination needs replica rights. Without them the server goes into
                        // serversFailed even though the database opened.
                        Log.ConsoleError("Notes user:{0} does not have permission to create a replica on destination:{1}",
                            notes.Session.UserName, server);
                        state = NotesState.NoPermissionToReplicate;
                        lock (validationLocker)
                        {
                            if (!serversFailed.ContainsKey(server))
                            {
                                serversFailed.Add(server, state);
                            }
                        }
                    }
                    else
                    {
                        lock (validationLocker)
                        {
                            if (!serversPassed.Contains(server))
                            {
                                serversPassed.Add(server);
                            }
                        }
                    }

                    // Delete permission is tested once per destination server, whether or not it
                    // has replica rights. The result controls how a BBSD marked for deletion is
                    // graded.
                    if (!canDeleteProfilesDocs.ContainsKey(server))
                    {
                        if (!notes.CheckDeleteDocsPermission(dbBbp))
                        {
                            Log.Info("{0} cannot delete documents in BlackBerryProfiles.nsf on {1}", notes.Session.UserName, server);
                            lock (validationLocker)
                            {
                                // Checked again inside the lock because another call may have
                                // added the server after the unlocked test above.
                                if (!canDeleteProfilesDocs.ContainsKey(server))
                                {
                                    canDeleteProfilesDocs.Add(server, false);
                                }
                            }
                        }
                        else
                        {
                            lock (validationLocker)
                            {
                                if (!canDeleteProfilesDocs.ContainsKey(server))
                                {
                                    canDeleteProfilesDocs.Add(server, true);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Whatever failure state OpenDatabase returned is cached, so later users on this
                // server get the same reason without a new attempt.
                Log.ConsoleError("Notes Error: Unable to open BlackBerryprofiles.nsf on {0}", server);
                lock (validationLocker)
                {
                    if (!serversFailed.ContainsKey(server))
                    {
                        serversFailed.Add(server, state);
                    }
                }
            }

            // A destination returns Valid or NoPermissionToReplicate here, and a failed open
            // returns the state OpenDatabase gave.
            return state;
        }

        /// <summary>
        /// Verifies that a Blackberry State Database (BBSD) exists for this user on the given server and is valid
        /// If the server is the destination server then it will also check for replication rights
        /// </summary>
        /// <param name="notes">The notes object containing an open notes session</param>
        /// <param name="serviceName">The destination server name as a distinguished name</param>
        /// <param name="destination">Whether or not this is the server</param>
        /// <returns>State of the BBSD if found. Otherwise the state is left as Unknown and returned</returns>
        public NotesState CheckStateDatabase(Notes notes, string serviceName, bool destination)
        {
            // Opens this user's BBSD on the named server and stores the outcome in SrcBbsdState or
            // DestBbsdState for the Notes error tier.
            if (!destination)
            {
                Log.Info("{{{0}}} Performing Source BBSD verification on {1}", Email, SrcServiceName);
            }
            else
            {
                Log.Info("{{{0}}} Performing Destination BBSD verification on {1}", Email, DestServiceName);
            }

            // Requires MailStoreDisplayName to be non-null and at least ten characters long, or
            // this throws. The shortened name is used only in the log line.
            string bbsdString = MailStoreDisplayName.Substring(10);
            NotesDatabase user = null;
            // The database is opened by the BBSD name, with the user's email passed in as well.
            NotesState state = notes.OpenDatabase(ref user, serviceName, MailStoreDisplayName, Email, true);

            if (state == NotesState.Valid)
            {
                // The size in bytes is turned into megabytes. 5,242,880 bytes gives 5 and logs
                // "5.00MB".
                decimal sizeInMB = (decimal)user.Size / 1024 / 1024;
                // N2 with the invariant culture adds group separators and two decimals;
                // 1,610,612,736 bytes logs "1,536.00MB".
                string sizeInMBStr = sizeInMB.ToString("N2", CultureInfo.InvariantCulture) + "MB";
                Log.Info("{{{0}}} BBSD:{1} [Size: {2}] found on {3}.", Email, bbsdString, sizeInMBStr, serviceName);

                // Only the source BBSD needs replicate permission. An opened source without it
                // becomes NoPermissionToReplicate.
                if(!destination && !notes.CheckReplicatePermission(user))
                {
                    state = NotesState.NoPermissionToReplicate;
                }
            }

            // A failed open also stores its state, so an earlier Valid is overwritten.
            if (destination)
            {
                DestBbsdState = state;
            }
            else
            {
                SrcBbsdState = state;
            }

            return state;
        }

        /// <summary>
        /// Sets bbsdMarkedDelete for the destination BBSD. It depends on CheckNotesOnServer having
        /// already run for DestServiceName.
        /// </summary>
        public void CheckBbsdMarkedForDeletion(Notes notes)
        {
            // Cleared first, so a server that is skipped below leaves the flag false and does not
            // keep a mark from an earlier call.
            bbsdMarkedDelete = false;

            // A destination in neither cache was never probed, and its problem has already been
            // logged, so nothing is asked.
            if (!serversPassed.Contains(DestServiceName) 
                && !serversFailed.ContainsKey(DestServiceName))
            {
                // server issue state was already updated and logged in CheckNotesOnServer method.
                return;
            }

            // The mark is checked when the server passed, or when it failed only for lack of
            // replica permission, since the database still opened in that case.
            if (!serversFailed.ContainsKey(DestServiceName) 
                || serversFailed[DestServiceName] == NotesState.NoPermissionToReplicate)
            {
                NotesState state = notes.CheckBbsdMarkedForDeletion(this, DestServiceName, false);
                if (state == NotesState.DBMarkedForDeletion)
                {
                    bbsdMarkedDelete = true;
                }
            }
        }

        /// <summary>
        /// Convenience method to clear the destination validation cache
        /// </summary>
        public static void ClearValidationResults()
        {
            // Clears all three static server caches, so the next CheckNotesOnServer call probes
            // each server again.
            serversPassed.Clear();
            serversFailed.Clear();
            canDeleteProfilesDocs.Clear();
        }

        /// <summary>
        /// Written by Validate at the end of both tiers. Before any Validate call it holds the
        /// enum's default value.
        /// </summary>
        public ValidationState ValidationState
        {
            get
            {
                return validationState;
            }

            protected set
            {
                validationState = value;
            }
        }

        /// <summary>
        /// True makes the error tier fail with "Nested Triggers disabled on destination".
        /// </summary>
        public bool NestedTriggersDisabled
        {
            get
            {
                return nestedTriggersDisabled;
            }

            set
            {
                nestedTriggersDisabled = value;
            }
        }

        /// <summary>
        /// Private setter: only NewUser sets this, from the regex result.
        /// </summary>
        public bool IllegalEmail
        {
            get
            {
                return illegalEmail;
            }

            private set
            {
                illegalEmail = value;
            }
        }

        /// <summary>
        /// Must be true for the error tier to pass.
        /// </summary>
        public bool DestDataLoaded
        {
            get
            {
                return destDataLoaded;
            }

            set
            {
                destDataLoaded = value;
            }
        }

        /// <summary>
        /// Must be true for the error tier to pass.
        /// </summary>
        public bool SrcDataLoaded
        {
            get
            {
                return srcDataLoaded;
            }

            set
            {
                srcDataLoaded = value;
            }
        }

        /// <summary>
        /// False makes the error tier fail because the user does not exist on the source.
        /// </summary>
        public bool UserIsInSource
        {
            get
            {
                return userIsInSource;
            }

            set
            {
                userIsInSource = value;
            }
        }

        /// <summary>
        /// False makes the error tier fail because the user already exists on the destination.
        /// </summary>
        public bool UserIsNotInDestination
        {
            get
            {
                return userIsNotInDestination;
            }

            set
            {
                userIsNotInDestination = value;
            }
        }

        /// <summary>
        /// False means the source user id cannot be kept, which the error tier treats as Invalid.
        /// </summary>
        public bool DestUserConfigIdIsAvailable
        {
            get
            {
                return destUserConfigIdIsAvailable;
            }

            set
            {
                destUserConfigIdIsAvailable = value;
            }
        }

        /// <summary>
        /// Not read by any check in this class.
        /// </summary>
        public bool DestUserBbsdExists
        {
            get
            {
                return destUserBbsdExists;
            }

            set
            {
                destUserBbsdExists = value;
            }
        }

        /// <summary>
        /// Starts true. False adds a warning that the IT policy may not apply to the device.
        /// </summary>
        public bool PolicyCanBeApplied
        {
            get
            {
                return policyCanBeApplied;
            }
            set
            {
                policyCanBeApplied = value;
            }
        }

        /// <summary>
        /// Starts true. False adds a warning that a slow sync cannot be triggered for this device
        /// version.
        /// </summary>
        public bool DeviceCanSlowSync
        {
            get
            {
                return deviceCanSlowSync;
            }

            set
            {
                deviceCanSlowSync = value;
            }
        }

        /// <summary>
        /// Graded as a warning or an error depending on the allowMixedMode property.
        /// </summary>
        public bool InvalidDestMixedMode
        {
            get
            {
                return invalidDestMixedMode;
            }

            set
            {
                invalidDestMixedMode = value;
            }
        }

        /// <summary>
        /// Private setter: the email is fixed by the constructor and keeps the form given to
        /// NewUser.
        /// </summary>
        public string Email
        {
            get
            {
                return email;
            }

            private set
            {
                email = value;
            }
        }

        /// <summary>
        /// The warning tier expects exactly eight characters.
        /// </summary>
        public string Pin
        {
            get
            {
                return pin;
            }

            set
            {
                pin = value;
            }
        }

        /// <summary>
        /// Must be positive for the error tier, and round-trips as the sourceDomain Id element.
        /// </summary>
        public int SrcUserConfigId
        {
            get
            {
                return srcUserConfigId;
            }

            set
            {
                srcUserConfigId = value;
            }
        }

        public int SrcAgentId
        {
            get
            {
                return srcAgentId;
            }

            set
            {
                srcAgentId = value;
            }
        }

        public int SrcRedirectionState
        {
            get
            {
                return srcRedirectionState;
            }

            set
            {
                srcRedirectionState = value;
            }
        }

        /// <summary>
        /// A positive value marks the user as externally managed and invalid for migration.
        /// </summary>
        public int SrcExternalDataSourceId
        {
            get
            {
                return srcExternalDataSourceId;
            }

            set
            {
                srcExternalDataSourceId = value;
            }
        }

        /// <summary>
        /// Null or empty adds a warning.
        /// </summary>
        public string SrcRoutingInfo
        {
            get
            {
                return srcRoutingInfo;
            }

            set
            {
                srcRoutingInfo = value;
            }
        }

        public string DestRoutingInfo
        {
            get
            {
                return destRoutingInfo;
            }

            set
            {
                destRoutingInfo = value;
            }
        }

        /// <summary>
        /// Also the key used for the destination in the static Notes caches.
        /// </summary>
        public string DestServiceName
        {
            get { return destServiceName; }
            set { destServiceName = value; }
        }

        public string DestMachineName
        {
            get { return destMachineName; }
            set { destMachineName = value; }
        }

        /// <summary>
        /// An empty name skips the group id check and does not count toward HasAssignments.
        /// </summary>
        public string DestGroup
        {
            get { return destGroup; }
            set { destGroup = value; }
        }

        /// <summary>
        /// An empty name or "Default" skips the IT policy id check.
        /// </summary>
        public string DestITPolicy
        {
            get { return destITPolicy; }
            set { destITPolicy = value; }
        }

        public string DestSWConfig
        {
            get { return destSWConfig; }
            set { destSWConfig = value; }
        }

        public string DestPbxGateway
        {
            get {return destPbxGateway;}
            set {destPbxGateway = value;}
        }

        public string DestClassOfService
        {
            get { return destClassOfService; }
            set { destClassOfService = value; }
        }

        /// <summary>
        /// Round-trips as the destinationDomain Id element.
        /// </summary>
        public int DestUserConfigId
        {
            get
            {
                return destUserConfigId;
            }

            set
            {
                destUserConfigId = value;
            }
        }

        /// <summary>
        /// Written to commonData. When that element is present, it replaces the displayName
        /// attribute on read.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return displayName;
            }

            set
            {
                displayName = value;
            }
        }

        /// <summary>
        /// Used as the key for the source in the static Notes caches.
        /// </summary>
        public string SrcServiceName
        {
            get
            {
                return srcServiceName;
            }

            set
            {
                srcServiceName = value;
            }
        }

        public int SrcServerConfigId
        {
            get
            {
                return srcServerConfigId;
            }

            set
            {
                srcServerConfigId = value;
            }
        }

        /// <summary>
        /// Must be non-empty in the error tier. It is not serialized.
        /// </summary>
        public string MailboxDN
        {
            get
            {
                return mailboxDN;
            }

            set
            {
                mailboxDN = value;
            }
        }

        /// <summary>
        /// Must be non-empty in the error tier, and round-trips in commonData.
        /// </summary>
        public string ServerDN
        {
            get
            {
                return serverDN;
            }

            set
            {
                serverDN = value;
            }
        }

        /// <summary>
        /// Must be positive for the error tier.
        /// </summary>
        public int DestServerConfigId
        {
            get
            {
                return destServerConfigId;
            }

            set
            {
                destServerConfigId = value;
            }
        }

        /// <summary>
        /// Checked only when DestITPolicy is set to something other than "Default".
        /// </summary>
        public int DestITPolicyId
        {
            get
            {
                return destITPolicyId;
            }

            set
            {
                destITPolicyId = value;
            }
        }

        /// <summary>
        /// Internal setter: only code in this assembly resolves group names to ids.
        /// </summary>
        public int DestGroupId
        {
            get
            {
                return destGroupId;
            }

            internal set
            {
                destGroupId = value;
            }
        }

        public int DestSWConfigId
        {
            get
            {
                return destSWConfigId;
            }

            internal set
            {
                destSWConfigId = value;
            }
        }

        public int DestPbxGatewayId
        {
            get
            {
                return destPbxGatewayId;
            }

            internal set
            {
                destPbxGatewayId = value;
            }
        }

        public int DestClassOfServiceId
        {
            get
            {
                return destClassOfServiceId;
            }

            internal set
            {
                destClassOfServiceId = value;
            }
        }

        /// <summary>
        /// Reads and writes the source store type even though the name says nothing about the
        /// source. The error tier requires it to equal DestMailStoreType.
        /// </summary>
        public MailStoreType MailStoreType
        {
            get
            {
                return srcMailStoreType;
            }
            set
            {
                srcMailStoreType = value;
            }
        }

        public MailStoreType DestMailStoreType
        {
            get
            {
                return destMailStoreType;
            }
            set
            {
                destMailStoreType = value;
            }
        }

        /// <summary>
        /// Must hold the BBSD name with at least ten characters before CheckStateDatabase is
        /// called.
        /// </summary>
        public string MailStoreDisplayName
        {
            get
            {
                return mailStoreDisplayName;
            }
            set
            {
                mailStoreDisplayName = value;
            }
        }

        /// <summary>
        /// Compared against UserConfigStatus values cast to int.
        /// </summary>
        public int SrcUserStatus
        {
            get
            {
                return srcUserStatus;
            }
            set
            {
                srcUserStatus = value;
            }
        }

        /// <summary>
        /// Compared against ITAdminCmdStatus.Idle cast to int.
        /// </summary>
        public int SrcITPolicyStatus
        {
            get
            {
                return srcITPolicyStatus;
            }
            set
            {
                srcITPolicyStatus = value;
            }
        }

        public int DeviceType
        {
            get
            {
                return deviceType;
            }
            set
            {
                deviceType = value;
            }
        }

        /// <summary>
        /// Round-trips through commonData, where an empty string means no version.
        /// </summary>
        public Version DeviceVersion
        {
            get
            {
                return deviceVersion;
            }
            set
            {
                deviceVersion = value;
            }
        }

        public Version DestServerVersion 
        {
            get
            {
                return destServerVersion;
            }

            set
            {
                destServerVersion = value;
            }
        }

        public Version SrcServerVersion
        {
            get
            {
                return srcServerVersion;
            }
            set
            {
                srcServerVersion = value;
            }
        }

        /// <summary>
        /// A positive value raises a warning that an administrator account with this identity
        /// already exists.
        /// </summary>
        public int DestBasUserId
        {
            get
            {
                return destBasUserId;
            }
            set
            {
                destBasUserId = value;
            }
        }

        public int SrcDeviceUserId
        {
            get { return srcDeviceUserId; }
            set { srcDeviceUserId = value; }
        }

        public int DestDeviceUserId
        {
            get { return destDeviceUserId; }
            set { destDeviceUserId = value; }
        }

        public int SrcBasUserId
        {
            get { return srcBasUserId; }
            set { srcBasUserId = value; }
        }

        /// <summary>
        /// Not read by any logic in this class.
        /// </summary>
        public DataSet SrcPimSyncData
        {
            get
            {
                return srcPimSyncData;
            }

            set
            {
                srcPimSyncData = value;
            }
        }

        public DataTable SrcUserConfigData
        {
            get
            {
                return srcUserConfigData;
            }

            set
            {
                srcUserConfigData = value;
            }
        }

        /// <summary>
        /// The getter reads the execute slot when the user is complete or the run is in execute
        /// mode. The setter picks its slot only by executeMode and stamps that slot's time.
        /// </summary>
        public BlackBerryUserStatus State
        {
            get
            {
                // For example, with Complete true and executeMode false, the getter returns
                // executeState while the setter would still write previewState.
                return (Complete || executeMode ? executeState : previewState);
            }

            set
            {
                if (executeMode)
                {
                    executeState = value;
                    // Local time is stored, and XmlSerialize writes it without any zone.
                    executeStateTime = DateTime.Now;
                }
                else
                {
                    previewState = value;
                    previewStateTime = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Uses the same slot rules as State. Validate appends its messages through this property.
        /// </summary>
        public string StateDetails
        {
            get
            {
                return (Complete || executeMode ? executeStateDetails : previewStateDetails);
            }

            set
            {
                if (executeMode)
                {
                    executeStateDetails = value;
                }
                else
                {
                    previewStateDetails = value;
                }
            }
        }

        /// <summary>
        /// Setting this true makes State and StateDetails read the execute slots even outside
        /// execute mode.
        /// </summary>
        public bool Complete
        {
            get
            {
                return complete;
            }
            set
            {
                complete = value;
            }
        }

        /// <summary>
        /// When set, its XML is embedded in XmlSerialize output. XmlDeserialize skips that data and
        /// never sets this.
        /// </summary>
        public Job Job
        {
            get
            {
                return job;
            }
            set
            {
                job = value;
            }
        }

        /// <summary>
        /// Determines if user has BlackBerry administration assignments to be migrated
        /// </summary>
        public bool HasAssignments
        {
            // PBX gateway and class of service names do not count; this is the same set that
            // triggers the BAS check in the warning tier.
            get
            {
                return ( !string.IsNullOrEmpty(DestITPolicy) || !string.IsNullOrEmpty(DestSWConfig) || !string.IsNullOrEmpty(DestGroup) );
            }
        }

        /// <summary>
        /// Read by the address book warning and by the duplicate contacts warning for Notes users.
        /// </summary>
        public bool AddressBookSyncEnabled 
        {
            get
            {
                return addressBookSyncEnabled;
            }

            set
            {
                addressBookSyncEnabled = value;
            }
        }

        /// <summary>
        /// Set by CheckStateDatabase for the source and read by the Notes error tier.
        /// </summary>
        public NotesState SrcBbsdState
        {
            get { return srcBbsdState; }
            set { srcBbsdState = value; }
        }

        /// <summary>
        /// Set by CheckStateDatabase for the destination. It is read only when replication is
        /// skipped but validation is not.
        /// </summary>
        public NotesState DestBbsdState
        {
            get { return destBbsdState; }
            set { destBbsdState = value; }
        }

        public bool DuplicateUserBbsdExists
        {
            get
            {
                return duplDestBbsd;
            }
            set
            {
                duplDestBbsd = value;
            }
        }

        /// <summary>
        /// CheckBbsdMarkedForDeletion overwrites this whenever it runs.
        /// </summary>
        public bool BbsdMarkedDelete
        {
            get
            {
                return bbsdMarkedDelete;
            }

            set
            {
                bbsdMarkedDelete = value;
            }
        }

        /// <summary>
        /// Compared with CurrentEncryptionAlgorithm in the error tier.
        /// </summary>
        public EncryptionAlgorithm DestSupportedEncryption
        {
            get
            {
                return destSupportedEncryption;
            }

            set
            {
                destSupportedEncryption = value;
            }
        }

        public EncryptionAlgorithm CurrentEncryptionAlgorithm
        {
            get
            {
                return currentEncryptionAlgorithm;
            }
            set
            {
                currentEncryptionAlgorithm = value;
            }
        }

        /// <summary>
        /// Detects if a user has multiple records
        /// </summary>
        internal bool DuplicateUserConfigRecords
        {
            // Set from the source query. True makes the error tier fail because of duplicate
            // records.
            get
            {
                return duplicateUserConfigRecords;
            }

            set
            {
                duplicateUserConfigRecords = value;
            }
        }

        /// <summary>
        /// Static, so switching it moves every user's State and StateDetails between the preview
        /// and execute slots at once.
        /// </summary>
        public static bool ExecuteMode
        {
            get
            {
                return executeMode;
            }
            set
            {
                executeMode = value;
            }
        }

        public static Collection<string> ServersPassed
        {
            get
            {
                // Wraps the static list in a Collection instead of copying it, so later additions
                // to the cache show through this view.
                return new Collection<string>(serversPassed);
            }
        }

        public static Dictionary<string, NotesState> ServersFailed
        {
            // Returns the live static dictionary; changes made through it alter the cached failure
            // reasons.
            get { return serversFailed; }
        }

        public static Dictionary<string, bool> CanDeleteProfilesDocs
        {
            get
            {
                // Returns the live static dictionary of delete permissions for destination
                // servers.
                return canDeleteProfilesDocs;
            }
        }

        public bool Skipped
        {
            get { return skipped; }
            set { skipped = value; }
        }

        /// <summary>
        /// False adds a warning about possible lost or duplicated contacts.
        /// </summary>
        public bool PublicFoldersPublished
        {
            get { return publicFoldersPublished; }
            set { publicFoldersPublished = value; }
        }

        /// <summary>
        /// True adds a warning that the user may lose some device functions.
        /// </summary>
        public bool DestNoServerCaps
        {
            get{ return destNoServerCaps; }
            set{ destNoServerCaps = value; }
        }

        /// <summary>
        /// True makes the error tier fail on the SRP id mismatch.
        /// </summary>
        public bool BulkSrpIdMismatch
        {
            get { return bulkSrpIdMismatch; }
            set { bulkSrpIdMismatch = value; }
        }

        /// <summary>
        /// True makes the error tier fail because the migration path is not supported.
        /// </summary>
        public bool VersionIncompatibility
        {
            get { return versionIncompatibility; }
            set { versionIncompatibility = value;}
        }

        /// <summary>
        /// Warned about only for GroupWise users, where pending items would be lost.
        /// </summary>
        public int PendingWorkQueueItems
        {
            get { return pendingWorkQueueItems; }
            set { pendingWorkQueueItems = value; }
        }
    }
}
