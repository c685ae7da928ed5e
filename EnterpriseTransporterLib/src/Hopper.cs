using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    internal class Hopper
    {
        IManifestModel manifestModel;
        private Dictionary<string, Queue<BlackBerryUser>> userMap;
        private int maxMovesPerServer = 20;

        /// <summary>
        /// Initializes a new instance of the <see cref="Hopper" /> class.
        /// </summary>
        public Hopper()
        { 

        }
        
        /// <summary>
        /// Sets the manifest model.
        /// </summary>
        /// <param name="manifestModel">The manifest model.</param>
        public void SetManifest(IManifestModel manifestModel)
        {
            if(manifestModel == null)
            {
                throw new ArgumentNullException("manifestModel", "ManifestModel can not be Null.");
            }
            this.manifestModel = manifestModel;
        }
        
        /// <summary>
        /// Populates a list with users.
        /// </summary>
        public List<BlackBerryUser> GetPreLoadedUsers()
        {
            Log.Info("Hopper getting users from manifest");

            // SetManifest must be called first, because this reads manifestModel without a null
            // check.
            ReadOnlyCollection<BlackBerryUser> users = manifestModel.GetUsers(null);
            List<string> besNames = new List<string>(); 
            
            //populate a list of targeting BESes
            foreach (BlackBerryUser user in users)
            {
                if(!besNames.Contains(user.DestServiceName))
                {
                    besNames.Add(user.DestServiceName);
                }
            }
            
            //populate a data structure with key BES and queue of users
            userMap = new Dictionary<string,Queue<BlackBerryUser>>();
            foreach (String name in besNames)
            {
                userMap.Add(name, new Queue<BlackBerryUser>());
            }

            //Insert users into queues based on BES destination
            foreach (BlackBerryUser user in users)
            {
                // Each queue keeps manifest order, so Dequeue always hands out the earliest
                // remaining user for that server.
                userMap[user.DestServiceName].Enqueue(user);
            }

            //Remove users from each queue until reach request size
            List<BlackBerryUser> preloadedUsers = new List<BlackBerryUser>();
            
            foreach (KeyValuePair<string, Queue<BlackBerryUser>> queuesByServer in userMap)
            {
                // Each server gives at most maxMovesPerServer users; with a limit of 20, servers
                // holding 45 and 5 users give 20 + 5 = 25, leaving 25 queued.
                for (int userPerServerCount = 0; userPerServerCount < maxMovesPerServer; userPerServerCount++)
                {
                    try
                    {
                        preloadedUsers.Add(queuesByServer.Value.Dequeue());
                    }
                    catch (System.InvalidOperationException)
                    {
                        //Out of users so leave loop
                        break;
                    }
                }
            }

            return preloadedUsers;
        }
        
        /// <summary>
        /// Gets the next user, from a particular queue starting from the beginning of the entire queue.
        /// </summary>
        /// <param name="user">The user.</param>
        public BlackBerryUser GetNextUser(BlackBerryUser user)
        {
            Log.Info("Hopper getting next load balanced user from manifest");

            BlackBerryUser destUser = null;
            try
            {
                // The user's DestServiceName must be a key from the last preload. A null user, or
                // no preload yet, returns null.
                destUser = userMap[user.DestServiceName].Dequeue();
            }
            catch (InvalidOperationException)
            {
                //Out of users so return null
                destUser = null;
            }
            catch (NullReferenceException)
            {
                //Out of users so return null
                destUser = null;
            }
            return destUser;
        }
        
        /// <summary>
        /// Gets the total count of Queues.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        public int Count
        {
            get
            {
                // This counts users still waiting in all queues, not the number of queues.
                int numUsers = 0;

                if(userMap == null)
                { return numUsers; }

                if(userMap.Count > 0)
                {
                    foreach(String name in userMap.Keys)
                    {
                        numUsers += userMap[name].Count;
                    }
                }
                return numUsers;
            }
        }
        
        /// <summary>
        /// Gets or sets the maximum moves per server.
        /// </summary>
        /// <value>
        /// The maximum moves per server.
        /// </value>
        public int MaxMovesPerServer
        {
            get { return this.maxMovesPerServer; }
            // The value only takes effect at the next GetPreLoadedUsers call. Zero or less
            // preloads nobody.
            set { this.maxMovesPerServer = value; }
        }
    }
}
