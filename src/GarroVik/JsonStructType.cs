/*
 * The kind of JSON container, numbered from 0, so None is the serializable default.
 */
using System;
using System.Runtime.CompilerServices;

namespace GarroVik
{
    [Serializable]
    public enum JsonStructType
    {
        None,
        Array,
        Object
    }
}
