/*
 * The value kind each IJsonType reports, numbered from 0, so String is the default.
 */
using System;

namespace GarroVik
{
    [Serializable]
    public enum JsonTypeCode
    {
        String,
        Number,
        Boolean,
        Null,
        Object,
        Array
    }
}
