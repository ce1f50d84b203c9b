using GarroVik;
using quameVik.CoreFoundation;
using Xunit;

namespace GarroVik.Tests
{
    public class MyJsonTests
    {
        public class Sample
        {
            public string Name;
            public int Count;
        }

        [Fact]
        public void AnObjectWithNoMatchingKeysGivesTheDefault()
        {
            Assert.Null(MyJson.DeserializeFromJsonString<Sample>("{\"other\":1}"));
            Sample given = new Sample { Name = "kept" };
            Assert.Same(given, MyJson.DeserializeFromJsonString<Sample>("{}", given));
            Assert.Null(MyJson.DeserializeFromObject<Sample>(JsonParser.ParseJson("{\"other\":1}")));
        }
    }
}
