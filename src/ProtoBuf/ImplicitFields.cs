namespace ProtoBuf
{
    /// <summary>
    /// Automatically assigned Ids require field assignment to be consistent and need to use sequential assignment
    /// </summary>
    public enum ImplicitFields
    {
        /// <summary>
        /// Opt-out approach; no fields are implicit.
        /// </summary>
        None = 0,
        /// <summary>
        /// All public properties and fields are serialized as Ids in sequence, as if they
        /// had been decorated with [DataMember]
        /// </summary>
        AllPublic = 1,
        /// <summary>
        /// All fields are serialized as Ids in sequence, as if they had been decorated
        /// with [DataMember]
        /// </summary>
        AllFields = 2
    }
}
