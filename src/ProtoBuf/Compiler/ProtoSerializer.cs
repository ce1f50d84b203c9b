/*
 * Delegate shape for a serializer that writes an object to a ProtoWriter.
 */
using ProtoBuf;

namespace ProtoBuf.Compiler
{
	internal delegate void ProtoSerializer(object value, ProtoWriter dest);
}
