/*
 * Pins the behaviour of the Common utility helpers through their public calls. These cover charset
 * lookup from content types, HTML escaping, XML round trips of QmDictionary and reflection-based
 * property dumps and copies. They also cover stream copying with and without restoring the source
 * position, default values per type and decimal rounding. Each test builds its own inputs, so the
 * tests share no state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using dormetro.tds.Common;
using dormetro.tds.Common.Util;
using Xunit;

namespace dormetro.tds.Tests
{
    public class UtilTests
    {
        [Fact]
        public void EncodingsComeFromTheContentTypeCharsetOrTheDefault()
        {
            // The charset name is matched regardless of case, and a trailing semicolon is
            // tolerated. With no charset, or a null content type, the result falls back to
            // Encoding.Default.
            Assert.Equal(Encoding.UTF8.WebName, EncodingHelper.GetEncodingFromContentType("text/xml; charset=utf-8").WebName);
            Assert.Equal("gb2312", EncodingHelper.GetEncodingFromContentType("text/html; Charset=GB2312;").WebName);
            Assert.Equal(Encoding.Default, EncodingHelper.GetEncodingFromContentType("text/plain"));
            Assert.Equal(Encoding.Default, EncodingHelper.GetEncodingFromContentType(null));
            Assert.Equal("big5", EncodingHelper.GetEncodingByStr("big5").WebName);
        }

        [Fact]
        public void HtmlEncodingRoundTrips()
        {
            // The ", &, < and > characters are all escaped, and ConvertTFromHtmlStr reverses the
            // conversion exactly.
            string html = EncodingHelper.ConvertToHtmlStr("<a href=\"x\">&</a>");
            Assert.Equal("&lt;a href=&quot;x&quot;&gt;&amp;&lt;/a&gt;", html);
            Assert.Equal("<a href=\"x\">&</a>", EncodingHelper.ConvertTFromHtmlStr(html));
        }

#pragma warning disable 612, 618
        /// <summary>
        /// Warnings 612 and 618 report use of Obsolete members, which these QmDictionary calls
        /// would otherwise raise.
        /// </summary>
        [Fact]
        public void QmDictionarySerializesToXmlAndBackWithIndexAccess()
        {
            QmDictionary<string, int> dict = new QmDictionary<string, int>();
            dict.Add("一", 1);
            dict.Add("two", 2);
            XmlSerializer serializer = new XmlSerializer(typeof(QmDictionary<string, int>));
            StringWriter xml = new StringWriter();
            serializer.Serialize(xml, dict);
            // The serialized root element is named dictionary, whatever the key and value types
            // are.
            Assert.Contains("<dictionary>", xml.ToString());

            QmDictionary<string, int> back = (QmDictionary<string, int>)serializer.Deserialize(new StringReader(xml.ToString()));
            Assert.Equal(2, back.Length);
            Assert.Equal(1, back["一"]);
            // An integer index returns the entry at that position in insertion order. Index 2, one
            // past the last entry, yields a default pair with a null Key instead of throwing.
            Assert.Equal("two", back[1].Key);
            Assert.Null(back[2].Key);

            // An empty root element deserializes to an empty dictionary.
            QmDictionary<string, int> empty = (QmDictionary<string, int>)serializer.Deserialize(new StringReader("<dictionary />"));
            Assert.Empty(empty);
        }
#pragma warning restore 612, 618

        public class Source
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        /// <summary>
        /// NAME differs from Source.Name only in case, and Other has no source property, so the two
        /// copy modes give different results.
        /// </summary>
        public class Target
        {
            public string NAME { get; set; }
            public int Count { get; set; }
            public string Other { get; set; }
        }

        [Fact]
        public void ReflectionDumpsAndMapsPropertiesByCase()
        {
            Source source = new Source { Name = "n", Count = 3 };
            // Each property is written as "name:value" on its own line, in declaration order. A
            // null object yields a single message line.
            Assert.Equal("Name:n" + Environment.NewLine + "Count:3" + Environment.NewLine, ReflectionHelper.GetAllPropertyInfo(source));
            Assert.Equal("对象不能为NULL" + Environment.NewLine, ReflectionHelper.GetAllPropertyInfo(null));
            // PropertyNameCase decides how map keys are cased. Without it, the declared names are
            // kept.
            Assert.True(ReflectionHelper.GetPropertyMap(typeof(Source), ReflectionHelper.PropertyNameCase.Upper).ContainsKey("COUNT"));
            Assert.True(ReflectionHelper.GetPropertyMap(typeof(Source), ReflectionHelper.PropertyNameCase.Lower).ContainsKey("name"));
            Assert.True(ReflectionHelper.GetPropertyMap(typeof(Source)).ContainsKey("Name"));
        }

        [Fact]
        public void TransObjectCopiesPropertiesByNameWithOrWithoutCase()
        {
            List<Source> sources = new List<Source> { new Source { Name = "n", Count = 3 } };
            // An exact-name copy skips Name→NAME, so NAME stays null while Count is copied.
            Target exact = ReflectionHelper.TransObject<Target, Source>(sources)[0];
            Assert.Null(exact.NAME);
            Assert.Equal(3, exact.Count);
            Target ignoreCase = ReflectionHelper.TransObject<Target, Source>(sources, true)[0];
            Assert.Equal("n", ignoreCase.NAME);
            Assert.Null(ignoreCase.Other);
        }

        public class Order
        {
            public string Name { get; set; }
            public int Count { get; set; }
            public string Item { get; set; }
            public string Other { get; set; }
        }

        /// <summary>
        /// Each member blocks a copy for a different reason: Name has a different type, Count has
        /// no setter and the indexer takes parameters. Only Other can receive a value.
        /// </summary>
        public class OrderView
        {
            public int Name { get; set; }
            public int Count { get { return 7; } }
            public string this[int index] { get { return null; } set { } }
            public string Other { get; set; }
        }

        [Fact]
        public void TransObjectSkipsReadOnlyDifferentlyTypedAndIndexedProperties()
        {
            // C# names the indexer property "Item", so Order.Item matches it by name and must
            // still be skipped.
            OrderView view = ReflectionHelper.TransObject<OrderView, Order>(new Order { Name = "n", Count = 3, Item = "i", Other = "o" });
            Assert.Equal("o", view.Other);
            Assert.Equal(0, view.Name);
            Assert.Equal(7, view.Count);
        }

        [Fact]
        public void StreamCopyResetsAndKeepsThePositionOrReadsOnFromIt()
        {
            // "abc文" encodes to 6 bytes, and the source starts at position 2.
            MemoryStream from = new MemoryStream(Encoding.UTF8.GetBytes("abc文"));
            from.Position = 2;
            MemoryStream to = new MemoryStream();
            // The default mode copies from the start and then puts the source back at position 2.
            // Any leading byte-order mark is trimmed before comparing.
            StreamHelper.Copy(from, to, Encoding.UTF8);
            Assert.Equal(2, from.Position);
            Assert.Equal("abc文", Encoding.UTF8.GetString(to.ToArray()).TrimStart('\uFEFF'));

            MemoryStream rest = new MemoryStream();
            // NoReset reads on from position 2, so only "c文" is copied.
            StreamHelper.Copy(from, rest, Encoding.UTF8, StreamHelper.StreamPositionState.NoReset);
            Assert.Equal("c文", Encoding.UTF8.GetString(rest.ToArray()).TrimStart('\uFEFF'));
        }

        [Fact]
        public void DefaultValuesByTypeName()
        {
            // A string yields empty rather than null, while an unhandled type such as Guid yields
            // null.
            Assert.Equal(string.Empty, GlobalClass.GetDefaultValue(typeof(string)));
            Assert.Equal((short)0, GlobalClass.GetDefaultValue(typeof(short)));
            Assert.Equal(0L, GlobalClass.GetDefaultValue(typeof(long)));
            Assert.Equal(0m, GlobalClass.GetDefaultValue(typeof(decimal)));
            Assert.Equal(new DateTime(), GlobalClass.GetDefaultValue(typeof(DateTime)));
            Assert.Equal(false, GlobalClass.GetDefaultValue(typeof(bool)));
            Assert.Null(GlobalClass.GetDefaultValue(typeof(Guid)));
        }

        [Fact]
        public void RoundTakesHalvesAwayFromZeroAboveZeroAndUpBelowIt()
        {
            // At a midpoint, positive values round away from zero (2.345→2.35) and negative values
            // round up (-2.345→-2.34). Values off the midpoint round to the nearest value as
            // usual, so -1.26 becomes -1.3.
            Assert.Equal(2.35m, GlobalClass.Round(2.345m, 2));
            Assert.Equal(2.34m, GlobalClass.Round(2.344m, 2));
            Assert.Equal(-2.34m, GlobalClass.Round(-2.345m, 2));
            Assert.Equal(-2.34m, GlobalClass.Round(-2.344m, 2));
            Assert.Equal(-1.3m, GlobalClass.Round(-1.26m, 1));
        }
    }
}
