/*
 * A JSON string value that can be compared for equality and order with raw strings and other JSON
 * strings.
 */
using System;

namespace GarroVik
{
    public interface IJsonString : IJsonType, IEquatable<IJsonString>, IEquatable<string>, IComparable<IJsonString>, IComparable<string>
    {
        string Value { get; }
    }
}
