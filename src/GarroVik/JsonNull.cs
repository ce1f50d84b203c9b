namespace GarroVik
{
    /// <summary>
    /// The JSON null. There is one instance, Null, so callers may compare with it by reference.
    /// </summary>
    public sealed class JsonNull : IJsonType
    {
        public static readonly JsonNull Null = new JsonNull();

        private JsonNull()
        {
        }

        public JsonTypeCode JsonTypeCode
        {
            get { return JsonTypeCode.Null; }
        }

        public void Write(IJsonWriter writer)
        {
            writer.WriteValue("null");
        }

        public override string ToString()
        {
            return "null";
        }
    }
}
