using System;
using System.Collections.Generic;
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

        public class Holder
        {
            public Sample[] Items;
        }

        public class Sizes
        {
            public nint Index;
            public nfloat Width;
        }

        [Fact]
        public void AnObjectWithNoMatchingKeysGivesTheDefault()
        {
            Assert.Null(MyJson.DeserializeFromJsonString<Sample>("{\"other\":1}"));
            Sample given = new Sample { Name = "kept" };
            Assert.Same(given, MyJson.DeserializeFromJsonString<Sample>("{}", given));
            Assert.Null(MyJson.DeserializeFromObject<Sample>(JsonParser.ParseJson("{\"other\":1}")));
        }

        [Fact]
        public void AnArrayOfObjectsFillsAnArrayOfClasses()
        {
            string text = "{\"Items\":[{\"Name\":\"a\",\"Count\":1},{\"Name\":\"b\",\"Count\":2}]}";

            Holder holder = MyJson.DeserializeFromJsonString<Holder>(text);
            Assert.Equal(2, holder.Items.Length);
            Assert.Equal("b", holder.Items[1].Name);
            Assert.Equal(2, holder.Items[1].Count);

            holder = MyJson.DeserializeFromObject<Holder>(JsonParser.ParseJson(text));
            Assert.Equal(2, holder.Items.Length);
            Assert.Equal("a", holder.Items[0].Name);
        }

        [Fact]
        public void NumbersFillNativeSizedMembers()
        {
            Sizes sizes = MyJson.DeserializeFromObject<Sizes>(JsonParser.ParseJson("{\"Index\":5000000000,\"Width\":2}"));
            Assert.Equal(5000000000L, (long)sizes.Index);

            sizes = MyJson.DeserializeFromObject<Sizes>(new Dictionary<object, object> { { "Index", 3L }, { "Width", 2 } });
            Assert.Equal((nint)3, sizes.Index);
            Assert.Equal((nfloat)2, sizes.Width);
        }
    }
}
