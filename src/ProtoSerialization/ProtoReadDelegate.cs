/*
 * Reader signature that takes an object and a ProtoReader and returns an object.
 */
using System;
using ProtoBuf;

namespace ProtoSerialization
{
    internal delegate Object ProtoReadDelegate(Object value, ProtoReader source);
}
