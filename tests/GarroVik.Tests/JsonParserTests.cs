using GarroVik;
using Xunit;

namespace GarroVik.Tests
{
    public class JsonParserTests
    {
        [Fact]
        public void NestedObjectsAndArraysAreReadAndWrittenBackInOrder()
        {
            string text = " { \"name\" : \"dev\", \"info\": {\"ports\": [8080, 443, {\"tls\": true}], \"empty\": {}, \"none\": []},"
                + " \"ok\": false, \"gone\": null }\r\n";

            JsonObject json = JsonParser.ParseString(text);

            Assert.NotNull(json);
            Assert.Equal(new[] { "name", "info", "ok", "gone" }, json.Keys);
            Assert.Equal("dev", ((JsonString)json["name"]).Value);
            JsonObject info = (JsonObject)json["info"];
            JsonArray ports = (JsonArray)info["ports"];
            Assert.Equal(3, ports.Count);
            Assert.Equal(8080, ((JsonNumber)ports[0]).ValueInt);
            Assert.Same(JsonBoolean.True, ((JsonObject)ports[2])["tls"]);
            Assert.Same(JsonBoolean.False, json["ok"]);
            Assert.Same(JsonNull.Null, json["gone"]);
            Assert.Equal(JsonTypeCode.Object, info["empty"].JsonTypeCode);
            Assert.Null(json["missing"]);

            Assert.Equal("{\"name\":\"dev\",\"info\":{\"ports\":[8080,443,{\"tls\":true}],\"empty\":{},\"none\":[]},\"ok\":false,\"gone\":null}",
                JsonParser.SaveString(json));
        }

        [Fact]
        public void NumbersKeepTheirValue()
        {
            JsonArray numbers = (JsonArray)JsonParser.ParseJson("[0, -7, 9007199254740993, 1.5, -0.25, 2e3, 1E-2, 123456789012345678901234567890]");

            Assert.Equal(0.0, ((JsonNumber)numbers[0]).Value);
            Assert.Equal(-7, ((JsonNumber)numbers[1]).ValueInt);
            Assert.Equal(1.5, ((JsonNumber)numbers[3]).Value);
            Assert.Equal(-0.25, ((JsonNumber)numbers[4]).Value);
            Assert.Equal(2000.0, ((JsonNumber)numbers[5]).Value);
            Assert.Equal(0.01, ((JsonNumber)numbers[6]).Value);
            Assert.Equal(1.2345678901234568E+29, ((JsonNumber)numbers[7]).Value);
            // A long beyond double precision is written back digit for digit.
            Assert.Equal("[0,-7,9007199254740993,1.5,-0.25,2000,0.01,1.2345678901234568E+29]", JsonParser.SaveString(numbers));
            // Beyond double's range a number reads as infinity rather than failing the whole text.
            Assert.Equal(double.NegativeInfinity, ((JsonNumber)((JsonObject)JsonParser.ParseJson("{\"x\":-1e400}"))["x"]).Value);
        }

        [Fact]
        public void StringEscapesAreDecodedAndWrittenBack()
        {
            JsonObject json = JsonParser.ParseString("{\"s\":\"q\\\" b\\\\ s\\/ \\b\\f\\n\\r\\t \\u00e9\\u4e2d \\ud83d\\ude00\"}");

            string value = ((JsonString)json["s"]).Value;
            Assert.Equal("q\" b\\ s/ \b\f\n\r\t \u00e9\u4e2d \U0001F600", value);
            Assert.Equal("{\"s\":\"q\\\" b\\\\ s/ \\b\\f\\n\\r\\t \u00e9\u4e2d \U0001F600\"}", JsonParser.SaveString(json));
            Assert.Equal(value, ((JsonString)JsonParser.ParseString(JsonParser.SaveString(json))["s"]).Value);
        }

        [Fact]
        public void ValuesBuiltInCodeAreWrittenAsJson()
        {
            JsonArray list = new JsonArray();
            list.Add("a\u0001");
            list.Add(new JsonNumber(3));
            list.Add(JsonBoolean.True);
            JsonObject json = new JsonObject
            {
                { "text", "line1\nline2" },
                { "count", 42 },
                { "time", 1700000000123L },
                { "ratio", 0.5 },
                { "on", true },
                { "nothing", (string)null },
                { "list", list }
            };
            json["count"] = new JsonNumber(43);

            Assert.Equal("{\"text\":\"line1\\nline2\",\"count\":43,\"time\":1700000000123,\"ratio\":0.5,\"on\":true,\"nothing\":null,\"list\":[\"a\\u0001\",3,true]}",
                json.ToString());
        }

        [Fact]
        public void FormattedTextParsesToTheSameJson()
        {
            string text = "{\"a\":[1,{\"b\":\"x y\"}],\"c\":{}}";

            string formatted = JsonParser.FormatJson(text);

            Assert.Contains("\n", formatted);
            Assert.Equal(text, JsonParser.SaveString(JsonParser.ParseJson(formatted)));
            Assert.Equal(formatted, JsonParser.SaveStringAsFormat(JsonParser.ParseJson(text)));
            Assert.Equal("not json", JsonParser.FormatJson("not json"));
        }

        [Theory]
        [InlineData("")]
        [InlineData("{")]
        [InlineData("{\"a\":1,}")]
        [InlineData("[1 2]")]
        [InlineData("[1,]")]
        [InlineData("{\"a\" 1}")]
        [InlineData("{a:1}")]
        [InlineData("{\"a\":tru}")]
        [InlineData("\"open")]
        [InlineData("\"bad \\x escape\"")]
        [InlineData("\"bad \\u12\"")]
        [InlineData("01")]
        [InlineData("1.")]
        [InlineData("-")]
        [InlineData("{\"a\":1} trailing")]
        public void MalformedTextGivesNull(string text)
        {
            Assert.Null(JsonParser.ParseJson(text));
            Assert.Null(JsonParser.ParseString(text));
        }

        [Fact]
        public void ParseStringWantsAnObject()
        {
            Assert.Null(JsonParser.ParseString(null));
            Assert.Null(JsonParser.ParseString("[1]"));
            Assert.Equal(JsonTypeCode.Array, JsonParser.ParseJson("[1]").JsonTypeCode);
            Assert.Equal("x", JsonParser.ParseJson("\"x\"").ToString());
        }
    }
}
