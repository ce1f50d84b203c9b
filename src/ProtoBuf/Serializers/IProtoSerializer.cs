/*
 * Serializer contract with paired forms: Write and Read act on objects directly, while EmitWrite
 * and EmitRead take a CompilerContext and a Local.
 */
using System;
using ProtoBuf;
using ProtoBuf.Compiler;

namespace ProtoBuf.Serializers
{
	internal interface IProtoSerializer
	{
		Type ExpectedType { get; }

		void EmitWrite(CompilerContext ctx, Local valueFrom);

		void EmitRead(CompilerContext ctx, Local entity);

		object Read(object value, ProtoReader source);

		void Write(object value, ProtoWriter dest);

		bool RequiresOldValue { get; }

		bool ReturnsValue { get; }
	}
}
