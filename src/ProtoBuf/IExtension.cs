using System.IO;

namespace ProtoBuf
{
    /// <summary>
    /// Provides the ability to store/load additional data for a protocol-buffer serializable object,
    /// and all its sub-objects.
    /// </summary>
    /// <remarks>Can be implemented by deriving from Extensible.</remarks>
    public interface IExtension
    {
        /// <summary>
        /// Requests a stream into which any additional data can be saved.
        /// </summary>
        Stream BeginAppend();
        /// <summary>
        /// Closes a stream obtained via BeginAppend().
        /// </summary>
        void EndAppend(Stream stream, bool commit);

        /// <summary>
        /// Requests a stream from which any additional data can be obtained.
        /// </summary>
        Stream BeginQuery();
        /// <summary>
        /// Closes a stream obtained via BeginQuery().
        /// </summary>
        void EndQuery(Stream stream);
        /// <summary>
        /// Returns the length of the additional data
        /// </summary>
        int GetLength();
    }
}
