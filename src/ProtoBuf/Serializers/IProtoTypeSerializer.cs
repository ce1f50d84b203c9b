/*
 * Adds type-level hooks to IProtoSerializer for creating instances and running callbacks keyed by
 * TypeModel.CallbackType, each in a direct form and in an Emit form that takes a CompilerContext.
 */
using ProtoBuf;
using ProtoBuf.Compiler;
using ProtoBuf.Meta;

namespace ProtoBuf.Serializers
{
	internal interface IProtoTypeSerializer : IProtoSerializer
	{
		void Callback(object value, TypeModel.CallbackType callbackType, SerializationContext context);

		bool CanCreateInstance();

		object CreateInstance(ProtoReader source);

		void EmitCallback(CompilerContext ctx, Local valueFrom, TypeModel.CallbackType callbackType);

		void EmitCreateInstance(CompilerContext ctx);

		bool HasCallbacks(TypeModel.CallbackType callbackType);
	}
}
