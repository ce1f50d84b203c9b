/*
 * A JSON number held as a double that can be compared with doubles and other JSON numbers, and
 * formatted.
 */
using System;

namespace GarroVik
{
    public interface IJsonNumber : IJsonType, IComparable<IJsonNumber>, IEquatable<IJsonNumber>, IComparable<double>, IEquatable<double>, IFormattable
    {
        double Value { get; }
    }
}
