/*
 * Wraps a Domino COM session so that a user's BBSD database can be replicated to a destination
 * server, updated from its source, deleted, or checked against a deletion list, and checks the
 * Notes permissions these steps need. The static InitNotesSession uses ChangeId to point notes.ini
 * at a replacement ID file just long enough to initialize a session, then writes the previous ID
 * path back. CreateNotesSession stores that session on the instance. The state-database operations
 * check the stored session first, open their databases through OpenDatabase, and log most failures
 * and report them as a NotesState value. The notes.ini directory and install path are static, so
 * all instances share them, and no session is created until the directory is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Management.Instrumentation;
using System.Text;
using System.Text.RegularExpressions;



using System.Runtime.InteropServices;
using System.Globalization;
using Microsoft.Win32;
using System.Diagnostics;
namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    public class Notes
    {

        /// <summary>
        /// The session that the instance operations use. It is null when creation failed or no
        /// notes.ini directory was set, and while it is null the state-database operations return
        /// SessionError.
        /// </summary>
        private Domino.NotesSession session;
        /// <summary>
        /// Shared by all instances. ChangeId does nothing and returns null while this is null or
        /// empty, even though the files it edits are built from notesIniPath.
        /// </summary>
        private static string notesInstallPath;
        /// <summary>
        /// Directory of notes.ini, shared by all instances. ChangeId appends file names to it
        /// directly, so it needs a trailing separator: "C:\data\" gives "C:\data\notes.ini".
        /// CreateNotesSession leaves the session null while this is null.
        /// </summary>
        private static string notesIniPath;
        /// <summary>
        /// Parsed from properties in the constructor. It stays false when the property is absent or
        /// cannot be parsed.
        /// </summary>
        private bool skipDominoBbsdValidation;
        private bool skipDominoBbsdReplication;

        /// <summary>
        /// Constructor
        /// </summary>
        public Notes()
        {
            //Check if user is going to skip the BBSD validation.
            try
            {
                // Convert.ToBoolean accepts only "true" or "false", ignoring case and surrounding
                // white space. Any other text throws FormatException, which is logged below while
                // the field keeps its default of false.
                if (PropertiesModel.Instance.Contains("skipDominoBBSDValidation"))
                {
                    skipDominoBbsdValidation = Convert.ToBoolean(PropertiesModel.Instance["skipDominoBBSDValidation"],
                                                                      CultureInfo.InvariantCulture);
                }
            }
            catch (FormatException)
            {
                Log.Error("{0} is invalid for 'skipDominoBBSDValidation' value.", PropertiesModel.Instance["skipDominoBBSDValidation"]);
            }

            // This is a separate try block, so a bad validation value does not stop the
            // replication flag from being read.
            try
            {
                if (PropertiesModel.Instance.Contains("skipDominoBBSDReplication"))
                {
                    skipDominoBbsdReplication = Convert.ToBoolean(PropertiesModel.Instance["skipDominoBBSDReplication"],
                                                                      CultureInfo.InvariantCulture);
                }
            }
            catch (FormatException)
            {
                Log.Error("{0} is invalid for 'skipDominoBBSDReplication' value.", PropertiesModel.Instance["skipDominoBBSDReplication"]);
            }
        }

        /// <summary>
        /// creates a Notes session if Notes is running
        /// and BBRouter ID is stored in notes.ini.
        /// It sets the session property to notes session.
        /// If there is a problem, it sets the session to null.
        /// </summary>
        public virtual void CreateNotesSession()
        {

            // Check if notes is running
            if (PropertiesModel.Instance["console"] == "true")
            {
                // This compares the raw property strings, not the parsed fields, and the
                // comparison is case-sensitive. In console mode CheckForNotes therefore runs
                // unless both properties are exactly "true"; a value such as "True" counts as not
                // skipped here.
                if ((PropertiesModel.Instance["skipDominoBBSDValidation"] == null ||
                    PropertiesModel.Instance["skipDominoBBSDValidation"] != "true") ||
                    (PropertiesModel.Instance["skipDominoBBSDReplication"] == null ||
                    PropertiesModel.Instance["skipDominoBBSDReplication"] != "true"))
                {

                    UmtController.CheckForNotes();
                }
            }

            // Without a notes.ini directory no session is attempted and the field is cleared, so
            // any earlier session on this instance is dropped.
            if (notesIniPath != null)
            {
                session = InitNotesSession();
            }
            else
            {
                session = null;
            }
            
        }

        /// <summary>
        /// Initializes the Notes Session.
        /// </summary>
        /// <returns>Notes Session</returns>
        public static Domino.NotesSession InitNotesSession()
        {
            // For a failed ID swap or a failed session this returns null rather than throwing. It
            // throws DominoException only when a console run has no password.
            Domino.NotesSession session = null;
            bool replacementID = false;
            // Any non-empty dominoId turns on the ID swap, and that value is written into
            // notes.ini as the key file path.
            if (!String.IsNullOrEmpty(PropertiesModel.Instance["dominoId"]))
            {
                replacementID = true;
            }

            string domPw = PropertiesModel.Instance["dominoPassword"];
            // Only console runs insist on a password. Otherwise a null password is passed to
            // Initialize as it is.
            if (PropertiesModel.Instance["console"] == "true" && domPw == null)
            {
                Log.ConsoleError("Notes Error: Password has not been provided!");
                throw new DominoException("Domino password has not been provided!");
            }

            string oldIdPath = "";

            // Replace bbrouter id with the provided replacement id in notes.ini
            if (replacementID)
            {
                // ChangeId returns the ID path that notes.ini held before the swap, and the
                // finally block writes it back. A null or empty result means the swap could not be
                // done, so the method returns before the try block and the restore in finally
                // never runs.
                oldIdPath = ChangeId(PropertiesModel.Instance["dominoId"]);

                if (String.IsNullOrEmpty(oldIdPath))
                {
                    return null;
                }
            }
            // The ID swap brackets this block: it is done before Initialize and undone in finally,
            // whether initialization succeeds or fails.
            try
            {
                // If a user replacement id is provided, this will use it.
                session = new Domino.NotesSession();
                session.Initialize(domPw);
                Log.Info("Notes session initialized with the user:{0}", session.UserName);
            }
            
            // Handle the exception here
            catch (ExternalException e)
            {
                // Failures are told apart only by substrings of the COM error message. A message
                // matching none of them gets the generic console line plus a detailed log entry.
                // Every branch leaves the session null.
                if (e.Message.Contains("The prompt for password was aborted by user"))
                {
                    Log.ConsoleError("Notes Error: Password has not been provided!");
                }
                else if (e.Message.Contains("Wrong Password"))
                {
                    Log.ConsoleError("Notes Error: The password entered is incorrect.");
                }
                else if (e.Message.Contains("Could not open the ID file"))
                {
                    // Adds the configured dominoId so the console shows which ID file was tried.
                    Log.ConsoleError("Notes Error: {0}. {1}",  e.Message, PropertiesModel.Instance["dominoId"]);
                }
                else
                {
                    Log.ConsoleOnly("Notes Error: Problem occured while creating Notes Session.");
                    Log.Error("Notes Error: Exception thrown while creating Notes Session. Message:{0}", e.Message);
                }

                session = null;
            }
            catch (Exception e)
            {
                Log.ConsoleOnly("Notes Error: Problem occured while creating Notes Session.");
                Log.Error("Notes Error: Exception thrown while creating Notes Session. Message:{0}", e.ToString());
                session = null;
            }
            finally
            {
                // Writes the old path back. ChangeId rewrites the file only when the value
                // differs, so if the replacement equalled the original path, neither call touches
                // notes.ini.
                if (replacementID)
                {
                    ChangeId(oldIdPath);
                }
            }

            return session;
        }

        /// <summary>
        /// Opens the Notes database on the specified server.
        /// </summary>
        /// <param name="database">Domino database to be opened</param>
        /// <param name="serverName">Name of the server that the database to be db opened</param>
        /// <param name="dbName">Notes Database name</param>
        /// <param name="userEmail">BlackBerry user email</param>
        /// <param name="chopName">indicates whether to chop off the first 10 characters of the name for logging purposes</param>
        /// <returns>Valid if database is good to go. Another state, otherwise.</returns>
        public virtual NotesState OpenDatabase(ref Domino.NotesDatabase database, string serverName, string dbName, string userEmail, bool chopName)
        {
            // db is only used in log messages. The lookup below always uses the full dbName.
            string db;

            // Session termniated
            if (session == null)
            {
                // Returns before touching the ref database, so the caller's variable keeps
                // whatever it held.
                Log.ConsoleError("{{{0}}} Notes Error: Notes Session has terminated.", userEmail);
                return NotesState.SessionError;
            }

            if (chopName)
            {
                // Drops the first 10 characters for display, so a 13-character name keeps only its
                // last 3. A name shorter than 10 characters throws ArgumentOutOfRangeException
                // here, outside the try block, and the exception reaches the caller.
                db = dbName.Substring(10);
            }
            else
            {
                db = dbName;
            }

            try
            {
                
                // The third argument is false, so no database is created here. A missing database
                // arrives as null, which is handled after the catches.
                database = session.GetDatabase(serverName, dbName, false);
            }
            catch (COMException ex)
            {
                // Only this COM error code together with this message text counts as a permission
                // failure. Any other COM error is reported as ConnectionError.
                if (ex.ErrorCode == -2147217444 && ex.Message.Contains("cannot open database"))
                {
                    // chopName also sets the log style: with it the user email prefixes the
                    // message, without it the message carries no user.
                    if (chopName)
                    {
                        Log.ConsoleError("{{{0}}} Notes Error: User is not authorized to open {1} on {2}",
                            userEmail, dbName, serverName);
                    }
                    else
                    {
                        Log.ConsoleError("Notes Error: User is not authorized to open {0} on {1}",
                            dbName, serverName);
                    }
                    return NotesState.NoPermission;
                }
                else
                {
                    if (chopName)
                    {
                        Log.ConsoleOnly("{{{0}}} Notes Error: Unable to connect to {1}.", userEmail, serverName);
                        Log.Error("{{{0}}} Notes Error: Exception thrown while connecting to {1}. Message:{2}",
                                userEmail, serverName, ex.ToString());
                    }
                    else
                    {
                        Log.ConsoleOnly("Notes Error: Unable to connect to {0}.", serverName);
                        Log.Error("Notes Error: Exception thrown while connecting to {0}. Message:{1}",
                                serverName, ex.ToString());
                    }
                    return NotesState.ConnectionError;
                }
            }
            catch (Exception e)
            {
                if (chopName)
                {
                    Log.ConsoleOnly("{{{0}}} Notes Error: Unable to connect to {1}", userEmail, serverName);
                    Log.Error("{{{0}}} Notes Error: Exception thrown while connecting to {1}. Message:{2}",
                            userEmail, serverName, e.ToString());
                }
                else
                {
                    Log.ConsoleOnly("Notes Error: Unable to connect to {0}", serverName);
                    Log.Error("Notes Error: Exception thrown while connecting to {0}. Message:{1}",
                            serverName, e.ToString());
                }
                return NotesState.ConnectionError;
            }


            // A null database without an exception gives DBDoesNotExist. CreateReplica and
            // DeleteDestinationStateDatabase treat that like any other non-Valid result.
            if (database == null)
            {
                if (chopName)
                {
                    Log.Info("{{{0}}} {1} does not exist on {2}.", userEmail, db, serverName);
                }
                else
                {
                    Log.Info("Domino is not running or {0} does not exist on {1}.", db, serverName);
                }

                
                return NotesState.DBDoesNotExist;
            }
            
            // Only on this path does the caller's ref database hold an opened handle.
            return NotesState.Valid;
        }

        /// <summary>
        /// Creates a replica of a database on another server.
        /// If a replica with the same name on the destination cannot be opened, it is removed and the creation is retried once.
        /// </summary>
        /// <param name="user">BlackBerry user</param>
        /// <returns>Valid if the replica was created and replicated. Another state, otherwise.</returns>
        public NotesState CreateReplica(BlackBerryUser user)
        {
            Domino.NotesDatabase replicaDB = null;
            Domino.NotesDatabase database = null;
            // doCreate stays Unknown only while every step has succeeded. The replication step
            // below runs only in that case, so any catch branch that sets another state skips it.
            NotesState doCreate = NotesState.Unknown;
            // Runs before the session check, so a MailStoreDisplayName shorter than 10 characters
            // throws here.
            string db = user.MailStoreDisplayName.Substring(10);


            // Session terminated
            if (session == null)
            {
                Log.ConsoleError("{{{0}}} Notes Error: Notes Session has terminated.", user.Email);
                return NotesState.SessionError;
            }

            // Check if it is valid first
            if (OpenDatabase(ref database, user.SrcServiceName, user.MailStoreDisplayName, user.Email, true) != NotesState.Valid)
            {
                database = null;
                return NotesState.Invalid;
            }
            
            // Then, create the replica on destination
            try
            {

                // The replica keeps the same file name on the destination server as on the source.
                replicaDB = database.CreateReplica(user.DestServiceName, user.MailStoreDisplayName);
            }
            catch (COMException ex)
            {
                // Failures are classified only by the text of the COM message.
                if (ex.Message.Contains("Remote system no longer responding"))
                {
                    Log.ConsoleError("{{{0}}} Notes Error: Destination {1} is not responding.", user.Email, user.DestServiceName);
                    doCreate = NotesState.ConnectionError;
                }

                // If existing BBSD with the same name, but different replica ID, you cannot replicate
                // If corrupted, you cannot delete and create at the same time
                // Thus, delete first, then try to create again.
                else if (ex.Message.Contains("This database cannot be opened"))
                {
                    Log.Info("{{{0}}} Notes Error: Replica {1} can not be opened. Removing from {2} to retry.",
                            user.Email, db, user.DestServiceName);

                    // Delete and try to create it again just one time.
                    if (DeleteDestinationStateDatabase(user) == NotesState.Valid)
                    {
                        // The retry happens once. DeleteDestinationStateDatabase opens and removes
                        // the destination copy, and only a Valid result leads to this second
                        // CreateReplica. If it succeeds, doCreate stays Unknown, so the new
                        // replica still goes through the size log and replication below.
                        try
                        {
                            replicaDB = database.CreateReplica(user.DestServiceName, user.MailStoreDisplayName);
                        }
                        catch (Exception e)
                        {
                            Log.ConsoleError("{{{0}}} Notes Error: Unable to create replica {1} on {2}.",
                                    user.Email, db, user.DestServiceName);
                            Log.Error("{{{0}}} Message: {1}.", user.Email, e.ToString());
                            doCreate = NotesState.Invalid;
                        }
                    }
                    else
                    {
                        Log.ConsoleError("{{{0}}} Notes Error: Unable to remove corrupt replica {1} on {2}",
                            user.Email, db, user.DestServiceName);


                        // A delete that is refused, fails, or finds no destination database ends
                        // here, because only Valid counts as success.
                        doCreate = NotesState.Invalid;
                    }
                    
                }
                // Not authorized
                else if (ex.Message.Contains("You are not authorized to perform that operation"))
                {
                    Log.ConsoleError("{{{0}}} Notes Error: User is not authorized to create database on {1}",
                            user.Email, user.DestServiceName);
                    // Two different messages both map to NoPermission: this one for creating a
                    // database on the destination, the next for replicating the source.
                    doCreate = NotesState.NoPermission;
                }
                else if (ex.Message.Contains("You are not authorized to replicate"))
                {
                    Log.ConsoleError("{{{0}}} Notes Error: User is not authorized to replicate {1}",
                        user.Email, db);
                    doCreate = NotesState.NoPermission;
                }
                else
                {
                    Log.ConsoleError("{{{0}}} Notes Error: Unable to create replica {1} on {2}.",
                            user.Email, db, user.DestServiceName);
                    Log.Error("{{{0}}} Notes Error:{1}", user.Email, ex.ToString());
                    doCreate = NotesState.Invalid;
                }
            }
            catch (Exception e)
            {
                Log.ConsoleError("{{{0}}} Error: Unalbe to create replica {1} on {2}.",
                        user.Email, db, user.DestServiceName);
                Log.Error("{{{0}}} Error: Exception thrown while creating replica on {1}. Message:{2}",
                        user.Email, user.DestServiceName, e.ToString());
                doCreate = NotesState.Invalid;
            }

            if(doCreate == NotesState.Unknown)
            {
                try
                {
                    // Size is in bytes and is divided by 1024 twice to give megabytes with two
                    // decimals, so 5242880 bytes gives "5.00MB".
                    string size = (Convert.ToDecimal(replicaDB.Size) / 1024 / 1024).ToString("N2", CultureInfo.InvariantCulture) + "MB";
                    Log.Debug("{{{0}}} Replica created with Title:{1}, ReplicaID:{2}, Size:{3}",
                            user.Email, replicaDB.Title, replicaDB.ReplicaID, size);

                    // Replicates the new destination copy with the source server. Only a true
                    // result counts as success.
                    if (replicaDB.Replicate(user.SrcServiceName))
                    {
                        Log.Info("{{{0}}} BBSD:{1} was replicated successfully to Destination:{2}.",
                                user.Email, db, user.DestServiceName);
                        doCreate = NotesState.Valid;
                    }
                    else
                    {
                        Log.ConsoleError("{{{0}}} Notes Error: BBSD:{1} could NOT be replicated to Destination:{2}.",
                                user.Email, db, user.DestServiceName);
                        doCreate = NotesState.Invalid;
                    }
                }
                catch (COMException ex)
                {
                    Log.ConsoleError("{{{0}}} Notes Error: Unable to replicate BBSD:{1} to Destination:{2}",
                            user.Email, db, user.DestServiceName);
                    Log.Error("{{{0}}} Notes Error: Exception thrown while replicating BBSD:{1}",
                            user.Email, ex.ToString());
                    doCreate = NotesState.Invalid;
                }
                catch (Exception e)
                {
                    Log.ConsoleError("{{{0}}} Error: Unable to replicate BBSD:{1} to Destination:{2}",
                            user.Email, db, user.DestServiceName);
                    Log.Error("{{{0}}} Error: Exception thrown while replicating BBSD:{1}. Message: {2}",
                            user.Email, db, e.ToString());
                    doCreate = NotesState.Invalid;
                }
            }

            // Clean up
            database = null;
            // Clearing the locals only drops this method's references. Nothing on the servers is
            // removed.
            replicaDB = null;

            return doCreate;

        }

        /// <summary>
        /// Deletes the BBSD on the destination.
        /// </summary>
        /// <param name="user">BlackBerry user</param>
        public virtual NotesState DeleteDestinationStateDatabase(BlackBerryUser user)
        {
            // The 10-character cut is for log messages only. It runs before the session check, so
            // a short name throws here.
            string db = user.MailStoreDisplayName.Substring(10);
            Domino.NotesDatabase destinationDB = null;
            NotesState delResult = NotesState.Unknown;

            // Session termniated
            if (session == null)
            {
                Log.ConsoleError("{{{0}}} Notes Error: Notes Session has terminated.", user.Email);
                return NotesState.SessionError;
            }

            try
            {
                // Check if destination replica exists. If it exists, then delete it.
                if (OpenDatabase(ref destinationDB, user.DestServiceName, user.MailStoreDisplayName, user.Email, true) != NotesState.Valid)
                { 
                    // Not Valid also covers a missing database, so deleting a database that does
                    // not exist returns Invalid, not Valid.
                    delResult = NotesState.Invalid;
                }
                else
                {
                    Log.Info("{{{0}}} Deleting the user's state database {1} in {2}",
                        user.Email, user.MailStoreDisplayName, user.DestServiceName);

                    // Removes the database from the destination server. Authorization failures
                    // arrive as COM exceptions and are matched below by message text.
                    destinationDB.Remove();
                    delResult = NotesState.Valid;
                }
            }
            catch (COMException ex)
            {
                // Any message containing this phrase, from either the open or the remove, is
                // reported as NoPermission.
                if (ex.Message.Contains("You are not authorized"))
                {
                    Log.ConsoleError("{{{0}}} Notes Error: User is not authorized to delete BBSD:{1} on Destination:{2}",
                            user.Email, db, user.DestServiceName);
                    delResult = NotesState.NoPermission;
                }
                else
                {
                    Log.ConsoleError("{{{0}}} Notes Error: Unable to delete BBSD:{1} on Destination: {2}.",
                            user.Email, db, user.DestServiceName);
                    Log.Error("{{{0}}} Notes Error: Exception thrown while deleting BBSD:{1}. Message:{2}",
                            user.Email, db, ex.ToString());
                    delResult = NotesState.Invalid;
                }
            }
            catch (Exception e)
            {
                Log.ConsoleError("{{{0}}} Error: Unable to delete BBSD:{1}.", user.Email, db);
                Log.Error("{{{0}}} Error: Exception thrown while deleting BBSD:{1}. Message:{2}",
                        user.Email, db, e.ToString());
                delResult = NotesState.Invalid;
            }

            // Clean up
            destinationDB = null;
            
            return delResult;
        }

        /// <summary>
        /// Updates the BBSD on another server.
        /// </summary>
        /// <param name="user">BlackBerry user information on where BBSD location.</param>
        public NotesState UpdateDestinationStateDatabase(BlackBerryUser user)
        {
            Domino.NotesDatabase sourceDB = null;
            Domino.NotesDatabase destinationDB = null;
            NotesState updateResult = NotesState.Unknown;
            // Same 10-character display cut as the other BBSD operations, done before the session
            // check.
            string db = user.MailStoreDisplayName.Substring(10);


            // Logged before the session check, so the attempt appears in the log even when the
            // method returns SessionError.
            Log.Info("{{{0}}} Updating {1} from Source:{2} to Destination:{3}.", 
                user.Email, db, user.SrcServiceName, user.DestServiceName);

            // Session termniated
            if (session == null)
            {
                Log.ConsoleError("{{{0}}} Notes Error: Notes Session has terminated.", user.Email);
                return NotesState.SessionError;
            }

            // Check if both source and destination are valid, then replicate.
            try
            {
                // The destination is opened first. Because || stops at the first true operand, the
                // source is opened only when the destination opened as Valid. Both must already
                // exist, so this method only updates and never creates a replica; creating one is
                // CreateReplica's task.
                if (OpenDatabase(ref destinationDB, user.DestServiceName, user.MailStoreDisplayName, user.Email, true) != NotesState.Valid ||
                    OpenDatabase(ref sourceDB, user.SrcServiceName, user.MailStoreDisplayName, user.Email, true) != NotesState.Valid)
                {
                    // Also reached when either database is missing, so callers cannot tell a
                    // missing copy from a refused one by this result.
                    Log.Debug("Source or destination BBDB could not be created");
                    updateResult = NotesState.Invalid;
                }
                else if (destinationDB.Replicate(user.SrcServiceName))
                {
                    Log.Info("{{{0}}} BBSD:{1} was updated successfully.", user.Email, db);
                    updateResult = NotesState.Valid;
                }
                else
                {
                    Log.ConsoleError("{{{0}}} Notes Error: BBSD:{1} could NOT be updated on Destination:{2}.", user.Email, db, user.DestServiceName);
                    updateResult = NotesState.Invalid;
                }
            }
            catch (COMException ex)
            {
                Log.ConsoleError("{{{0}}} Notes Error: Unable to update BBSD:{1} on Destination:{2}",
                        user.Email, db, user.DestServiceName);
                Log.Error("{{{0}}} Notes Error: Exception thrown updating BBSD:{1} on Destination:{2}. Message:{3}",
                        user.Email, db, user.DestServiceName, ex.ToString());
                updateResult = NotesState.Invalid;
            }
            catch (Exception e)
            {
                Log.ConsoleError("{{{0}}} Error: Unable to update BBSD:{1} on Destination:{2}",
                        user.Email, db, user.DestServiceName);
                Log.Error("{{{0}}} Error: Exception thrown updating BBSD:{1} on Destination:{2}. Message:{3}",
                        user.Email, db, user.DestServiceName, e.ToString());
                updateResult = NotesState.Invalid;
            }

            // Clean up
            sourceDB = null;
            destinationDB = null;

            return updateResult;
        }

        /// <summary>
        /// Checks if the BBSD is marked for deletion by checking
        /// the data in the BlackBerryProfiles database.
        /// If it is marked for deletion, removes it if the remove flag is set.
        /// </summary>
        /// <param name="user">BlackBerry user</param>
        /// <param name="serverName">Name of the server that 'BlackBerryProfiles' db is</param>
        /// <param name="remove">Remove the marked BBSD if true. Do not remove, otherwise.</param>
        /// <returns>DBMarkedForDeletion if file is marked for deletion and not removed. Another state, otherwise.</returns>
        public virtual NotesState CheckBbsdMarkedForDeletion(BlackBerryUser user, string serverName, bool remove)
        {
            Domino.NotesDatabase database;
            Domino.NotesDatabase bbroster;
            NotesState state;
            string db;
            string bbServer;

            // Session termniated
            if (session == null)
            {
                Log.ConsoleError("{{{0}}} Notes Error: Notes Session has terminated.", user.Email);
                return NotesState.SessionError;
            }

            // Unlike the other operations, this cut happens after the session check.
            db = user.MailStoreDisplayName.Substring(10);
            // The profiles database is found by this fixed relative path on serverName. It is
            // opened with "GLOBAL" in place of a user email and without the name cut.
            bbServer = "bes\\BlackBerryProfiles";
            bbroster = null;
            state = OpenDatabase(ref bbroster, serverName, bbServer, "GLOBAL", false);
            // A failed open returns OpenDatabase's own state unchanged, whether SessionError,
            // NoPermission, ConnectionError or DBDoesNotExist. When the open succeeds, state is
            // Valid and stays Valid if no matching document is found.
            if ((state != NotesState.Valid) || (bbroster == null))
            {
                bbroster = null;
                return state;
            }

            try
            {
                // Selects documents whose Form is StateDBsToDelete, with a null cutoff date and 0
                // as the document limit.
                Domino.NotesDocumentCollection stCollection = bbroster.Search(@"Form = ""StateDBsToDelete""", null, 0);
                // Documents in the collection are numbered from 1, so the loop runs from 1 to
                // Count inclusive.
                for (int i = 1; i <= stCollection.Count; i++)
                {
                    Domino.NotesDocument stdoc = stCollection.GetNthDocument(i);
                    Domino.NotesItem stItem = stdoc.GetFirstItem("del_StateDBName");
                    if (stItem != null)
                    {
                        // Only the first value of the item is compared. The comparison is exact
                        // and case-sensitive, against the full, uncut MailStoreDisplayName.
                        string statedbName = (string)((object[])stItem.Values)[0];
                        if (statedbName == user.MailStoreDisplayName)
                        {
                            Log.Info("{{{0}}} BBSD:{1} is marked for deletion on Destination:{2}",
                                user.Email, db, serverName);
                            state = NotesState.DBMarkedForDeletion;
                            // With remove false, the state stays DBMarkedForDeletion. With remove
                            // true, it becomes Valid only when the document is deleted
                            // permanently, and Invalid otherwise.
                            if (remove)
                            {
                                Log.Info("{{{0}}} Removing the mark for deletion for BBSD:{1} on Destination:{2}. Notes ID:{3}",
                                          user.Email, db, serverName, stdoc.NoteID);

                                if (stdoc.RemovePermanently(true))
                                {
                                    state = NotesState.Valid;
                                }
                                else
                                {
                                    Log.Error("{{{0}}} Removing the mark for deletion for BBSD:{1} on Destination:{2} failed.",
                                                user.Email, db, serverName);
                                    state = NotesState.Invalid;
                                }
                            }
                            // Stops at the first matching document, so any later duplicates are
                            // left in place.
                            break;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // An exception from the search, from reading items or from the deletion maps to
                // Invalid.
                Log.Error("{{{0}}} Notes Error: Exception thrown while checking the mark for deletion for BBSD:{1} on Destination:{2}.  Message:{3}",
                           user.Email, db, user.DestServiceName, e.ToString());
                state = NotesState.Invalid;
            }

            // Clean up
            bbroster = null;

            return state;
        }

        /// <summary>
        /// Replaces the ID file path in notes.ini
        /// </summary>
        ///<returns>old id path</returns>
        public static string ChangeId(string newIdPath)
        {
            // Returns the keyfilename value that notes.ini held before the call. It returns null
            // when the install path is unset, notes.ini is missing or read-only, no keyfilename
            // line exists, or an exception occurs.
            string oldIdPath = null, notesIniPathIn, notesIniPathOut, notesBackupPath;
            bool dataChanged = false;

            // The install path only gates the method here. The files it touches are all under
            // notesIniPath.
            if (string.IsNullOrEmpty(notesInstallPath))
            {
                return oldIdPath;
            }

            // Uses three names in the same folder: new content is written to notes.ini_new, that
            // file then replaces notes.ini, and the previous notes.ini is kept as
            // notes.ini_backup.
            notesIniPathIn = notesIniPath + "notes.ini_new";
            notesBackupPath = notesIniPath + "notes.ini_backup";
            notesIniPathOut = notesIniPath + "notes.ini";

            if (!File.Exists(notesIniPathOut))
            {
                Log.Error("Notes.ini file could not be found!");
                return null;
            }

            if ((File.GetAttributes(notesIniPathOut) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                Log.Error("Notes.ini is set to be read-only. Notes operation cannot be performed!");
                return null;
            }

            // Read all lines of the file.
            // Stores the new ID after replacing the original ID.
            StringBuilder lines = new StringBuilder();
            try
            {
                string[] strs = File.ReadAllLines(notesIniPathOut);
                foreach (var line in strs)
                {
                    // Matches lines that begin with keyfilename= in any case. Group 1 is
                    // everything after the equals sign, so "KeyFileName=C:\ids\old.id" gives
                    // "C:\ids\old.id".
                    Match m = Regex.Match(line, @"^keyfilename=(.*)", RegexOptions.IgnoreCase);
                    if (m.Success)
                    {
                        oldIdPath = m.Groups[1].ToString();
                        // If several lines match, oldIdPath ends up with the last one's value, and
                        // any line whose value differs sets dataChanged.
                        if (oldIdPath != newIdPath)
                        {
                            dataChanged = true;
                        }

                        // String.Replace swaps every occurrence of the old path in that line. With
                        // the new path "D:\new.id", the example line becomes
                        // "KeyFileName=D:\new.id" and keeps its original key casing.
                        string newLine = line.Replace(oldIdPath, newIdPath);
                        lines.Append(newLine + "\r\n");
                    }
                    else
                    {
                         // Every line is rebuilt with a CRLF ending, including one after the last
                         // line.
                         lines.Append(line + "\r\n");   
                    }
                }
                // When the path is already the requested one, the file is left untouched but the
                // old path is still returned, so InitNotesSession treats it as success.
                if (dataChanged)
                {
                    File.WriteAllText(notesIniPathIn, lines.ToString());
                    // File.Replace puts the new file in place of notes.ini and keeps the previous
                    // content under the backup name.
                    File.Replace(notesIniPathIn, notesIniPathOut, notesBackupPath);
                }
                    
            }
            catch (Exception e)
            {
                Log.Error("Error: Exception thrown while setting the notes id path. Message:{0}", e.ToString());
                // Any read or write failure returns null, which InitNotesSession treats as a
                // failed swap. A failure during its restore in finally is logged here, and the
                // return value is ignored there.
                oldIdPath = null;
            }

            return oldIdPath;
        }

        /// <summary>
        /// Check if the user has permission to create replica to the server
        /// </summary>
        /// <param name="database">source database</param>
        /// <returns>true if it has permission. false, otherwise.</returns>
        public virtual bool CheckCreateReplicaPermission(Domino.NotesDatabase database)
        {
            // The formula result is compared against 0, and this value stays 0 when no result is
            // read.
            double access_level = 0;
            object [] acl;
            bool hasPermission = false;

            Domino.NotesDocument doc = null;

            // A null database gives false without logging anything.
            if (database == null)
            {
                return hasPermission;
            }

            // Reads session.UserName, so a session must exist before this is called.
            Log.Info("Checking if the current user:{0} has permission to create a replica on {1}",
                 session.UserName, database.Server);

            try
            {
                doc = database.CreateDocument();
                // Evaluates @ServerAccess with the CREATEREPLICA privilege for the session user on
                // database.Server, in the context of a new, unsaved document from that database.
                // The server name is placed between single quotes in the formula text.
                acl = (object[])session.Evaluate(@"@ServerAccess( [CREATEREPLICA] ; @UserName ; '" + database.Server + @"') ", doc);
                

                if(acl != null)
                {
                    // The result comes back as an object array whose first element is a double.
                    // Any value above 0 grants permission, while a null result or an exception
                    // leaves false.
                    access_level = (double)acl[0];
                    if(access_level > 0)
                    {
                        Log.Info("The current Notes user has permission to create a replica on {0}", database.Server);
                        hasPermission = true;
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Error("Notes Error: Exception thrown while checking the Notes user's access level on {0}. Message:{1}",
                    database.Server, ex.ToString());
            }

            doc = null;

            return hasPermission;
        }

       /// <summary>
       /// Checks if the current user has permission to delete documents in the database
       /// </summary>
       /// <param name="database">target Notes db</param>
       /// <returns>true if it has permission to delete documents, false otherwise.</returns>
        public virtual bool CheckDeleteDocsPermission(Domino.NotesDatabase database)
        {
            Domino.ACCESS_PRIVILEGES priv;
            bool isAllowed = false;

            // A null database gives false without logging anything.
            if (database == null)
            {
                return isAllowed;
            }

            Log.Info("Checking {0}'s access privileges for {1} on {2}",
                     session.UserName, database.FileName, database.Server);

             try
             {
                // QueryAccessPrivileges returns bit flags. The delete-documents flag alone decides
                // the result, whatever the other flags are.
                priv = database.QueryAccessPrivileges(session.UserName);
                if ((priv & Domino.ACCESS_PRIVILEGES.DBACL_DELETE_DOCS) > 0)
                {
                    Log.Info("{0} can delete documents in {1} on destination:{2}",
                            session.UserName, database.FileName, database.Server);
                    isAllowed = true;
                    // Returns at once on success. Otherwise execution falls through to false.
                    return isAllowed;
                }
            }
            catch (Exception ex)
            {
                // Any exception counts as no permission.
                Log.Error("Notes Error: Exception thrown while checking the Notes user's permission to delete documents on {0}. Message:{1}",
                    database.FileName, ex.ToString());
            }

            return isAllowed;
        }

        /// <summary>
        /// Checks if the current user has permission to replicate the target database
        /// </summary>
        /// <param name="database">target Notes db</param>
        /// <returns>true if it has permission to replicate, false otherwise.</returns>
        public virtual bool CheckReplicatePermission(Domino.NotesDatabase database)
        {
            Domino.ACCESS_PRIVILEGES priv;
            bool isAllowed = false;

            if (database == null)
            {
                return isAllowed;
            }

            Log.Info("Checking if the current user:{0} has permission to replicate {1}",
                     session.UserName, database.FileName);

            try
            {
                // Same bit test as CheckDeleteDocsPermission, but on the
                // replicate-or-copy-documents flag.
                priv = database.QueryAccessPrivileges(session.UserName);
                if ((priv & Domino.ACCESS_PRIVILEGES.DBACL_REPLICATE_COPY_DOCS) > 0)
                {
                    Log.Info("User:{0} has permission to replicate {1}", 
                             session.UserName, database.FileName);
                    isAllowed = true;
                }
            }
            catch(Exception ex)
            {
                Log.Error("Notes Error: Exception thrown while checking the Notes user's permission to replicate {0}. Message:{1}",
                    database.FileName, ex.ToString());
            }
            return isAllowed;
        }

        /// <summary>
        /// Checks if the database can be deleted by the current Notes ID
        /// </summary>
        /// <param name="database">target Notes db</param>
        /// <returns>true if the current user is a manager of the database, false otherwise.</returns>
        public bool DBDeletePermission(Domino.IDatabase database)
        {
            // Takes the IDatabase interface rather than NotesDatabase, unlike the other permission
            // checks.
            bool isAllowed = false;
            Domino.ACLLEVEL access;

            if (database == null)
            {
                return isAllowed;
            }

            Log.Info("Checking if Notes User:{0} can delete the database:{1} on {2}", 
                session.UserName, database.FileName, database.Server);

            try
            {
                access = database.QueryAccess(session.UserName);
                // Only exactly Manager access counts. Any other access level returns false.
                if (access == Domino.ACLLEVEL.ACLLEVEL_MANAGER)
                {
                    Log.Info("Manager:{0} can delete {1} on {2}", 
                            session.UserName, database.FileName, database.Server);
                    isAllowed = true;
                }
            }
            catch(Exception ex)
            {
                // Any exception leaves false.
                Log.Error("Notes Error: Exception thrown while checking the Notes user's delete permission on {0}. Message:{1}",
                    database.FileName, ex.ToString());
            }

            return isAllowed;

        }

        /// <summary>
        /// Gets the session.
        /// </summary>
        /// <value>The session.</value>
        public Domino.NotesSession Session
        {
            // Setting this replaces the session that every instance operation uses. Setting null
            // makes the state-database operations return SessionError.
            get { return session; }
            set { session = value; }
        }

        /// <summary>
        /// Gets or sets the notes install path.
        /// </summary>
        /// <value>The notes install path.</value>
        public static string NotesInstallPath
        {
            // Static, so setting it changes ChangeId's gate for every caller.
            get { return notesInstallPath; }
            set { notesInstallPath = value; }
        }

        /// <summary>
        /// Gets or sets the notes ini path.
        /// </summary>
        /// <value>The notes ini path.</value>
        public static string NotesIniPath
        {
            // Must be set, with a trailing separator, before CreateNotesSession or ChangeId is
            // used.
            get { return notesIniPath; }
            set { notesIniPath = value; }
        }

        /// <summary>
        /// Gets or sets the skip domino BBSD validation.
        /// </summary>
        /// <value>The skip domino BBSD validation.</value>
        public virtual bool SkipDominoBbsdValidation
        {
            // Within this class, only the constructor and this property touch the field.
            // CreateNotesSession reads the raw property string instead.
            get { return skipDominoBbsdValidation; }
            set { skipDominoBbsdValidation = value; }
        }

        /// <summary>
        /// Gets or sets the skip domino BBSD replication.
        /// </summary>
        /// <value>The skip domino BBSD replication.</value>
        public virtual bool SkipDominoBbsdReplication
        {
            // Like the validation flag, this is set by the constructor. CreateNotesSession reads
            // the raw property string rather than this field.
            get { return skipDominoBbsdReplication; }
            set { skipDominoBbsdReplication = value; }
        }

    }
}
