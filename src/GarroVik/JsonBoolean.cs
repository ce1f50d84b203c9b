namespace GarroVik
{
    /// <summary>
    /// The JSON true and false. There are two instances, True and False.
    /// </summary>
    public sealed class JsonBoolean : IJsonBoolean
    {
        public static readonly JsonBoolean True = new JsonBoolean(true);

        public static readonly JsonBoolean False = new JsonBoolean(false);

        private readonly bool _value;

        private JsonBoolean(bool value)
        {
            _value = value;
        }

        public bool Value
        {
            get { return _value; }
        }

        public JsonTypeCode JsonTypeCode
        {
            get { return JsonTypeCode.Boolean; }
        }

        public void Write(IJsonWriter writer)
        {
            writer.WriteValue(ToString());
        }

        public bool Equals(IJsonBoolean other)
        {
            return other != null && other.Value == _value;
        }

        public bool Equals(bool other)
        {
            return other == _value;
        }

        public override bool Equals(object obj)
        {
            return obj is IJsonBoolean ? Equals((IJsonBoolean)obj) : (obj is bool && Equals((bool)obj));
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        public override string ToString()
        {
            return _value ? "true" : "false";
        }
    }
}
