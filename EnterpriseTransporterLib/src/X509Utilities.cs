using System;
using System.Net;
using System.Net.Security;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    /// <summary>
    /// Decides which remote certificates are accepted; host names are held upper-cased, so matching
    /// ignores case.
    /// </summary>
    public class X509Utilities
    {
        /// <summary>
        /// Used to hold a list of hosts that should have remote certificate verification disabled.
        /// </summary>
        private static readonly List<String> ExcludedHostsList = new List<string>();

        /// <summary>
        /// Used to hold a read only view of <see cref="ExcludedHostsList"/>.
        /// </summary>
        private static readonly ReadOnlyCollection<String> ReadOnlyExcludedHostsView = new ReadOnlyCollection<string>(ExcludedHostsList);

        /// <summary>
        /// This method ignores certificate errors, UntrustedRoot included, only for the
        /// hosts listed in the certValidationExcludedHosts setting, so that UMT
        /// will still run with a BAS that uses the default of self signed certs.
        /// </summary>
        /// <param name="sender">
        /// If sender is a 'WebRequest' then hostname of the remote certificate 
        /// is checked against the list of excluded hosts,  
        /// if the hostname exists in the list then certificate errors are ignored.
        /// Any other types of the 'Sender' are ignored and Remote Certificate Errors are processed properly.
        /// </param>
        public static bool ValidateCertIgnoreUntrustedRoot(object         sender,
                                                           X509Certificate certificate,                                                                                                        X509Chain    chain,
                                                           SslPolicyErrors policyErrors)
        {
            // An excluded host accepts any set of errors, name mismatch and missing certificate
            // included, not just chain errors.
            if (policyErrors == SslPolicyErrors.None || IsSenderExcludedHost(sender))
            {
                return true;   // no problems detected so
            }

            // might not actually fail on mismatched name or unavailable cert since
            // it still gets to this anyway and not sure what you're supposed to
            // do with them if available otherwise not sure what this would ever do
            bool   FailQuietly = false;

            // If there are errors in the certificate chain, look at each error to determine the cause.
            if ((policyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateNameMismatch)
            {
                // Setting FailQuietly makes the method return false; every failure is still
                // logged.
                FailQuietly = true;
                Log.Error("The remote certificate name does not match the host");
            }
            if ((policyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) == SslPolicyErrors.RemoteCertificateNotAvailable)
            {
                FailQuietly = true;
                Log.Error("The remote certificate is not available");
            }
            
            // certificate checks, UntrustedRoot might be in there?
            if ((policyErrors & SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.RemoteCertificateChainErrors)
            {
                bool failChecks = false;

                // chain is read only when the chain-errors flag is set, so a null chain must come
                // with that flag clear.
                foreach (X509ChainStatus status in chain.ChainStatus)
                {
                    X509ChainStatusFlags flag = status.Status;
                    // Each failing status logs its own line, so a chain with several problems logs
                    // several errors.
                    switch (flag)
                    {
                        case X509ChainStatusFlags.NoError:
                            break;
                        default:
                            failChecks = true;
                            Log.Error("The remote certificate chain has an error [{0} - {1}]", status.Status, status.StatusInformation);
                            break;
                    }
                }

                // Or-ing keeps an earlier name or availability failure; the chain result can never
                // clear it.
                FailQuietly |= failChecks;
            }

            // True only when none of the three checks found a failure.
            return !FailQuietly;
        }

        /// <summary>
        /// True only for a WebRequest whose host is in the excluded list; any other sender, null
        /// included, gets full validation.
        /// </summary>
        private static bool IsSenderExcludedHost(object sender)
        {
            bool excludeHost = false;

            if (sender is WebRequest)
            {
                WebRequest webRequest = sender as WebRequest;

                if (webRequest.RequestUri != null)
                {
                    // Upper-cased to match the entries stored by SetExcludedHosts. Host carries no
                    // port, so an entry with a port never matches.
                    string hostName = webRequest.RequestUri.Host.ToUpperInvariant();
                    
                    // If hostname is not null and Policy enforcement is disabled for sender hostname then
                    // Ignore certificate chain erros.
                    if (!string.IsNullOrEmpty(hostName) && ExcludedHostsList.Contains(hostName))
                    {
                        excludeHost = true;
                    }
                }
            }

            return excludeHost;
        }
        
        /// <summary>
        /// Sets excluded host names. 
        /// </summary>
        /// <param name="excludedHostsList">Comma or Semicolon separated list of excluded host names.</param>
        public static void SetExcludedHosts(string excludedHostsList)
        {
            // Clearing first makes each call replace the list; null or empty input leaves it
            // empty, so no host is excluded.
            ExcludedHostsList.Clear();
            // If the excluded host list has an entries then
            // Split them into an array and add them to excluded list for Policy enforcement.
            if (!string.IsNullOrEmpty(excludedHostsList))
            {
                // For example "other.example.com; bas.example.com" gives OTHER.EXAMPLE.COM and
                // BAS.EXAMPLE.COM once trimmed and upper-cased.
                string[] excludedHosts = excludedHostsList.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string excludedHost in excludedHosts)
                {
                    string newExcludedHost = excludedHost.Trim().ToUpperInvariant();
                    // Drops entries that were only spaces, which RemoveEmptyEntries keeps.
                    // Duplicates are kept.
                    if (!string.IsNullOrEmpty(newExcludedHost))
                    {
                        ExcludedHostsList.Add(newExcludedHost);
                    }                            
                }
            }
        }

        /// <summary>
        /// Gets a readonly view of excluded hosts.
        /// </summary>
        public static ReadOnlyCollection<String> ExcludedHosts
        {
            get
            {
                // The view wraps the same list, so it shows later SetExcludedHosts calls without
                // being rebuilt.
                return ReadOnlyExcludedHostsView;
            }
        }
    }
}
