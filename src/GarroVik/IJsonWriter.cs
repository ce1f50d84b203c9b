/*
 * JSON output one token at a time: begin and end calls bracket arrays and objects, and every value
 * is passed as a string.
 */
namespace GarroVik
{
    public interface IJsonWriter
    {
        void WriteBeginArray();

        void WriteEndArray();

        void WriteBeginObject();

        void WriteEndObject();

        void WriteName(string value);

        void WriteValue(string value);
    }
}
