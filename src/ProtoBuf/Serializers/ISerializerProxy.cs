/*
 * Lets a type expose the IProtoSerializer it forwards to through one property.
 */
namespace ProtoBuf.Serializers
{
	internal interface ISerializerProxy
	{
		IProtoSerializer Serializer { get; }
	}
}
