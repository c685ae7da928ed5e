namespace Torrora.Enterprise.Lannezo.EnterpriseTransporter
{
    public enum EncryptionAlgorithm
    {
        Unknown = 0,
        TripleDes = 1,
        Aes = 2,
        Both = 3
    }
}
