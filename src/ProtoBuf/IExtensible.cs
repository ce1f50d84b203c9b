namespace ProtoBuf
{
    /// <summary>
    /// Indicates that the implementing type has support for protocol-buffer
    /// extensions.
    /// </summary>
    /// <remarks>Can be implemented by deriving from Extensible.</remarks>
    public interface IExtensible
    {
        /// <summary>
        /// Retrieves the <see cref="ProtoBuf.IExtension"/> instance associated with this instance,
        /// optionally creating it if it does not already exist.
        /// </summary>
        /// <remarks>Unless you will be implementing your own extension support, it is unlikely that
        /// any caller will ever use the return value of this method.</remarks>
        IExtension GetExtensionObject(bool createIfMissing);
    }
}
