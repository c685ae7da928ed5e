namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    using System;
    using System.Data;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Provides the logic for synchronizing a policy key pair from one domain to another.
    /// </summary>
    internal class GlobalSettingsSync
    {
        /// <summary>
        /// Holds the destination database instance
        /// </summary>
        private IDestinationDatabase destinationDB;

        /// <summary>
        /// Holds the source database instance
        /// </summary>
        private ISourceDatabase sourceDB;

        /// <summary>
        /// Initializes a new instance of the GlobalSettingsSync class.
        /// </summary>
        /// <param name="dstDB">The destination database</param>
        /// <param name="srcDB">The source database</param>
        public GlobalSettingsSync(IDestinationDatabase dstDB, ISourceDatabase srcDB)
        {
            this.destinationDB = dstDB;
            this.sourceDB = srcDB;
        }

        /// <summary>
        /// Converts a byte array to its hexadecimal string representation
        /// </summary>
        /// <param name="input">The bytes to convert</param>
        /// <returns>Hexadecimal string</returns>
        private static string ByteArrayToString(byte[] input)
        {
            StringBuilder sb = new StringBuilder(input.Length);

            for (int i = 0; i < input.Length; i++)
            {
                // X2 gives two uppercase hex digits per byte under the invariant culture, so the
                // same bytes always give the same text; 3 bytes give 6 characters.
                sb.Append(input[i].ToString("X2", System.Globalization.CultureInfo.InvariantCulture));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Computes a SHA1 hash of the input and returns it as a hexadecimal string
        /// </summary>
        /// <param name="input">The string to hash</param>
        /// <returns>Hexadecimal hash string</returns>
        private static string CreateSHA1Hash(string input)
        {
            SHA1 hashAlgorithm = SHA1.Create();

            // Callers here pass hex text, which ASCII encodes one byte per character without loss.
            byte[] data = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = hashAlgorithm.ComputeHash(data);
            hashAlgorithm.Dispose();

            StringBuilder sb = new StringBuilder();

            // SHA-1 yields 20 bytes, so the result is always 40 uppercase hex characters.
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2", System.Globalization.CultureInfo.InvariantCulture));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Synchronize all policy keys from source to destination
        /// </summary>
        /// <returns>True of success</returns>
        public bool SyncPolicyKeys()
        {
            bool retVal = false;
            int succeeded = 0;
            string originalName = string.Empty;

            // Step 1: Retrieve all current policy keys
            Log.Info("Synchronizing policy keys with destination domain");
            // Both tables are read once. Containers added by AddPolicyKeys later in this loop do
            // not appear in destinationKeys.
            DataTable destinationKeys = destinationDB.GetPolicyKeys(false);
            DataTable sourceKeys = sourceDB.GetPolicyKeys(false);

            Log.Info("Destination domain contains {0} records", destinationKeys.Rows.Count);
            Log.Info("Source domain contains {0} records", sourceKeys.Rows.Count);

            // Step 2: Walk through each source key
            foreach (DataRow sourceKeysRow in sourceKeys.Rows)
            {
                // Container and both policy key columns are cast directly, so a DBNull in any of
                // them throws and ends the whole sync.
                string sourceStoreCode = (string)sourceKeysRow["Container"];
                byte[] sourcePublicKey = (byte[])sourceKeysRow["PolicyPublicKey"];
                byte[] sourcePrivateKey = (byte[])sourceKeysRow["PolicyPrivateKey"];

                byte[] contentProtectionPubKey = null;
                byte[] contentProtectionPrivateKey = null;

                // Content protection keys are copied only when both schemas have the columns.
                // Otherwise, or when a column is null, null is passed to AddPolicyKeys.
                if (sourceDB.HasContentProtectionKeyColumns && destinationDB.HasContentProtectionKeyColumns)
                {
                    if (!sourceKeysRow.IsNull("ContentProtectionPublicKey"))
                    {
                        contentProtectionPubKey = (byte[])sourceKeysRow["ContentProtectionPublicKey"];
                    }

                    if (!sourceKeysRow.IsNull("ContentProtectionPrivateKey"))
                    {
                        contentProtectionPrivateKey = (byte[])sourceKeysRow["ContentProtectionPrivateKey"];
                    }
                }

                Log.Debug("Synchronizing source policy key set \"{0}\"", sourceStoreCode);

                // Achieve this by first searching for the pair by public key
                if (destinationDB.GetGlobalSettingsId(sourcePublicKey, sourcePrivateKey) > 0)
                {
                    // if a pair exists in the destination domain that matches the source pair, simply incrememnt success
                    succeeded++;
                    // An existing pair counts as success, so running the sync again on the same
                    // domains still reports success.
                    Log.Info("The policy key pair is already present in the destination domain and will not be added");
                    continue;
                }
                else
                {
                    // Step 3: Check to see if the Container already exists
                    DataRow[] rows = destinationKeys.Select("Container = '" + sourceStoreCode.Replace("'", "''") + "'");
                    int count = 1;

                    // The name "Site" is always replaced, even when the destination has no
                    // container of that name.
                    while (rows.Length > 0 || sourceStoreCode == "Site")
                    {
                        // make this condition available in the logs
                        originalName = sourceStoreCode;

                        // try the source platform with the checksum near the front of the container name
                        string sha1 = CreateSHA1Hash(ByteArrayToString(sourcePrivateKey) + ByteArrayToString(sourcePublicKey));
                        // The hash depends only on the key pair, so candidates differ only by the
                        // counter: Trans_1_ plus 40 hex characters, then Trans_2_ plus the same
                        // 40. The same pair always gets the same sequence of names.
                        sourceStoreCode = "Trans_" + count + "_" + sha1;

                        // Quotes are doubled so the name stays a single string literal in the
                        // DataTable filter expression.
                        rows = destinationKeys.Select("Container = '" + sourceStoreCode.Replace("'", "''") + "'");
                        count++;

                        // This should hopefully never get hit
                        Log.Debug("Container name \"{0}\" already in use. Using \"{1}\" as new Container", originalName, sourceStoreCode);
                        // At most ten candidates, Trans_1 to Trans_10, are tried. After the tenth,
                        // the loop leaves with that name whether or not it is free.
                        if (count > 10)
                        {
                            break;
                        }
                    }

                    // Step 4: Insert the new key set into the destination domain with a unique container name handle:
                    // store it as specified previously to avoid collisions if the key set is to be inserted again
                    if (destinationDB.AddPolicyKeys(sourceStoreCode, sourcePublicKey, sourcePrivateKey, contentProtectionPubKey, contentProtectionPrivateKey))
                    {
                        succeeded++;
                    }
                }
            }

            // Only rows that were already present or were added are counted, so any failed add
            // gives false. An empty source gives 0 == 0 and returns true.
            if (succeeded == sourceKeys.Rows.Count)
            {
                Log.Info("Policy key sync complteted successfully");
                retVal = true;
            }
            else
            {
                Log.Warning("Failed to sync all policy keys");
                retVal = false;
            }

            return retVal;
        }
    }
}
