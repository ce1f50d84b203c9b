/*
 * The common contract for JSON values: each reports its JsonTypeCode and writes itself to an
 * IJsonWriter.
 */
namespace GarroVik
{
    public interface IJsonType
    {
        void Write(IJsonWriter writer);

        JsonTypeCode JsonTypeCode { get; }
    }
}
