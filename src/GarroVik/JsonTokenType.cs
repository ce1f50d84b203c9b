/*
 * Token kinds of a JSON stream, matching the begin, end, name and value calls of IJsonWriter.
 */
using System;
using System.Runtime.CompilerServices;

namespace GarroVik
{
    [Serializable]
    public enum JsonTokenType
    {
        None,
        BeginArray,
        EndArray,
        BeginObject,
        EndObject,
        Name,
        Value
    }
}
