/*
 * A read-only JSON boolean that can be compared for equality with other JSON booleans and with
 * plain bool values.
 */
namespace GarroVik
{
    public interface IJsonBoolean : IJsonType, System.IEquatable<IJsonBoolean>, System.IEquatable<bool>
    {
        bool Value { get; }
    }
}
