namespace GarroVik
{
    /// <summary>
    /// The "etype" of a pushed message body. The receiving side reads 0 as plain, 1 as encrypted
    /// with the shared key (AirHelper) and 2 as encrypted with the device's public key
    /// (AirEncryption), which is what each member sends.
    /// </summary>
    public enum HtEncryptionType
    {
        Normal = 0,
        Encryption = 1,
        ECDH = 2
    }
}
