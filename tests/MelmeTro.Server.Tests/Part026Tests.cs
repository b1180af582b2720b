using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace MelmeTro.Server.Tests
{
    /// <summary>
    /// 026's XmlOps operations (MelmeTro.XmlOps Get, ListAttributes, ListChildren, XPath on
    /// XmlOpsu.RssXmlQuery over 017's ClientWrapper) run by name through the engine, as the console
    /// runs them, on a document file or XML text.
    /// </summary>
    public class Part026Tests : IDisposable
    {
        private const string Rss = "<?xml version=\"1.0\"?>\n<rss version=\"2.0\"><channel><title>News</title>"
            + "<item id=\"1\" lang=\"en\"><title>First</title><link>http://a/1</link></item>"
            + "<item id=\"2\"><title>Second</title><link>http://a/2</link></item></channel></rss>";

        private readonly string dir = Path.Combine(Path.GetTempPath(), "p026-" + Guid.NewGuid().ToString("N"));

        public Part026Tests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private sealed class Feed : RSBCallback
        {
            public List<Dictionary<string, string>> Items = new List<Dictionary<string, string>>();
            public RSBException Error;

            public void FireItem(RSBItem item)
            {
                Items.Add(item.ListAttrs().Distinct().ToDictionary(name => name, name => string.Join("|", Enumerable.Range(0, item.GetAttrCount(name)).Select(i => item.GetAttr(name, i)))));
            }
        }

        // inputs as the console hands them: a name with a list of values (a repeated -name)
        private Feed Call(string operation, params string[] inputs)
        {
            Hashtable args = new Hashtable();
            for (int i = 0; i < inputs.Length; i += 2)
            {
                if (!args.ContainsKey(inputs[i])) args[inputs[i]] = new List<string>();
                ((List<string>)args[inputs[i]]).Add(inputs[i + 1]);
            }
            Feed feed = new Feed();
            using (RSBEngine engine = new RSBEngine(dir, Path.GetDirectoryName(typeof(Part026Tests).Assembly.Location)))
            {
                engine.SetResponseCallBack(feed);
                engine.SetInput(args);
                try
                {
                    engine.Call(operation);
                }
                catch (RSBException e)
                {
                    feed.Error = e;
                }
            }
            return feed;
        }

        [Fact]
        public void GetReadsEachRepeatedItemOfADocumentFile()
        {
            string file = Path.Combine(dir, "feed.xml");
            File.WriteAllText(file, Rss);
            Feed all = Call("xmlGet", "document", file, "item", "/rss/channel/item");
            Assert.Null(all.Error);
            Assert.Equal(2, all.Items.Count);
            Assert.Equal("First", all.Items[0]["pxml:title"]);
            Assert.Equal("en", all.Items[0]["pxml:lang"]);
            Assert.Equal("http://a/2", all.Items[1]["pxml:link"]);
            Assert.Equal("/rss/channel[1]/item[2]", all.Items[1]["rss:title"]);

            Feed some = Call("xmlGet", "document", file, "item", "/rss/channel/item", "attr", "@id", "attr", "title", "attrname", "", "attrname", "name");
            Assert.Equal(new[] { "1", "2" }, some.Items.Select(item => item["pxml:id"]));
            Assert.Equal(new[] { "First", "Second" }, some.Items.Select(item => item["pxml:name"]));
            Assert.False(some.Items[0].ContainsKey("pxml:lang"));
        }

        [Fact]
        public void GetReadsNonAsciiTextOfAUtf8DocumentFile()
        {
            string file = Path.Combine(dir, "city.xml");
            File.WriteAllText(file, "<a><b>Z\u00fcrich</b></a>");
            Assert.Equal("Z\u00fcrich", Call("xmlGet", "document", file, "item", "/a").Items.Single()["pxml:b"]);
        }

        [Fact]
        public void ListAttributesAndListChildrenListWhatAnElementHolds()
        {
            Feed attributes = Call("xmlListAttributes", "text", Rss, "item", "/rss/channel/item");
            Assert.Equal("1", attributes.Items[0]["pxml:id"]);
            Assert.Equal("en", attributes.Items[0]["pxml:lang"]);
            Assert.Equal("2", attributes.Items[1]["pxml:id"]);
            Assert.Equal("en", Call("xmlListAttributes", "text", Rss, "item", "/rss/channel/item", "attr", "lang").Items.Single()["pxml:lang"]);

            Dictionary<string, string> children = Call("xmlListChildren", "text", "<a><b>1</b><b>2</b><c><d/></c></a>", "item", "/a").Items.Single();
            Assert.Equal("1|2", children["pxml:b"]);
            Assert.Equal(" <d/>", children["pxml:c"]);
        }

        [Fact]
        public void XPathDescribesTheElementsAndAttributesAPathSelects()
        {
            Feed elements = Call("xmlXPath", "text", Rss, "expression", "/rss/channel/item");
            Assert.Equal(2, elements.Items.Count);
            Assert.Equal("Element", elements.Items[1]["pxml:nodetype"]);
            Assert.Equal("Secondhttp://a/2", elements.Items[1]["pxml:value"]);
            Assert.Equal("<item id=\"2\"><title>Second</title><link>http://a/2</link></item>", elements.Items[1]["pxml:outerxml"]);

            Dictionary<string, string> attribute = Call("xmlXPath", "text", Rss, "expression", "/rss/channel/item[2]/@id").Items.Single();
            Assert.Equal("Attribute", attribute["pxml:nodetype"]);
            Assert.Equal("id=\"2\"", attribute["pxml:outerxml"]);
        }

        // a predicate is the parser's (017's XmlNode.SelectNodeCore), a top-level element is itself
        [Fact]
        public void XPathAndGetTakePredicatesAndTopLevelPaths()
        {
            string lib = "<library city=\"Bern\"><book id=\"b1\" lang=\"en\"><title>One</title></book><book id=\"b2\"><title>Two</title></book><book id=\"b3\" lang=\"en\"><title>Three</title></book></library>";
            Assert.Equal("Two", Call("xmlXPath", "text", lib, "expression", "/library/book[@id='b2']/title").Items.Single()["pxml:value"]);
            Assert.Equal("library", Call("xmlXPath", "text", lib, "expression", "/library").Items.Single()["pxml:name"]);
            Assert.Equal("Bern", Call("xmlXPath", "text", lib, "expression", "/library/@city").Items.Single()["pxml:value"]);
            Assert.Equal(new[] { "b1", "b3" }, Call("xmlGet", "text", lib, "item", "/library/book[@lang='en']").Items.Select(i => i["pxml:id"]).ToArray());
            Assert.Equal("One|Two|Three", Call("xmlGet", "text", lib, "item", "/library", "attr", "book/title").Items.Single()["pxml:book_title"]);
        }

        [Fact]
        public void MalformedOrMissingXmlGivesItsError()
        {
            Assert.Contains("Unbalanced element tag: channel", Call("xmlGet", "text", "<rss><channel><item>x</channel></rss>", "item", "/rss").Error.GetMessage());
            Assert.Contains("unbalanced elements", Call("xmlXPath", "text", "<a><b>1</b>", "expression", "/a").Error.GetMessage());
            Assert.Contains("no XML markup", Call("xmlListChildren", "text", "just text", "item", "/").Error.GetMessage());
            Assert.Contains("'document' or 'text'", Call("xmlListAttributes", "item", "/a").Error.GetMessage());
        }

        // A null entry of a list is written as an empty entry of its text.
        [Fact]
        public void AListHoldingANullIsWrittenAsText()
        {
            XmlOpsu.ObjectList2 list = new XmlOpsu.ObjectList2();
            list.AppendItem("a");
            list.AppendItem(null);
            Assert.Equal("[a, ]", list.ToString());
        }
    }
}
