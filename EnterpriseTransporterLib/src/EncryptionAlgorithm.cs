/*
 * Cipher choices; Both is 3, the sum of the TripleDes and Aes values.
 */
namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    public enum EncryptionAlgorithm
    {
        Unknown = 0,
        TripleDes = 1,
        Aes = 2,
        Both = 3
    }
}
