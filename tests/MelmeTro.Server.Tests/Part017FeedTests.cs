using System.Collections;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part017FeedTests
    {
        const string Fruit =
            "<rsb:set attr=\"id\" value=\"1\"/><rsb:set attr=\"name\" value=\"pear\"/><rsb:push/>" +
            "<rsb:set attr=\"id\" value=\"2\"/><rsb:set attr=\"name\" value=\"apple\"/><rsb:push/>" +
            "<rsb:set attr=\"id\" value=\"3\"/><rsb:set attr=\"name\" value=\"fig\"/><rsb:push/>";
        const string Colors =
            "<rsb:set attr=\"id\" value=\"2\"/><rsb:set attr=\"color\" value=\"red\"/><rsb:push/>" +
            "<rsb:set attr=\"id\" value=\"3\"/><rsb:set attr=\"color\" value=\"purple\"/><rsb:push/>";

        // Runs a feed operation through the engine on two scripts written to a temp folder; inputs
        // name them as {fruit} and {colors}.
        static string RunFeedOp(string operation, params string[] nameValues)
        {
            string dir = Path.Combine(Path.GetTempPath(), "part017feed-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "fruit.rsb"), Fruit);
                File.WriteAllText(Path.Combine(dir, "colors.rsb"), Colors);
                Hashtable inputs = new Hashtable();
                inputs["@format"] = new List<string> { "json" };
                for (int i = 0; i < nameValues.Length; i += 2)
                {
                    string value = nameValues[i + 1].Replace("{fruit}", Path.Combine(dir, "fruit.rsb")).Replace("{colors}", Path.Combine(dir, "colors.rsb"));
                    if (!inputs.ContainsKey(nameValues[i]))
                        inputs[nameValues[i]] = new List<string>();
                    ((List<string>)inputs[nameValues[i]]).Add(value);
                }
                return Part013Tests.RunThroughEngine(operation, inputs);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void FeedOperationsJoinSortFilterSearchAndRangeTheItemsOfScripts()
        {
            foreach (string parallel in new[] { "false", "true" })
            {
                string joined = RunFeedOp("feedJoin", "master", "{fruit}", "detail", "{colors}", "jointype", "Inner Join",
                    "master:attr", "id", "detail:attr", "id", "parallel", parallel);
                Assert.Contains("\"id\":\"2\",\"id_detail\":\"2\",\"name\":\"apple\"", joined);
                Assert.Contains("\"color\":\"purple\"", joined);
                Assert.DoesNotContain("pear", joined);
            }
            Assert.Equal("{\"items\":[{\"id\":\"1\",\"name\":\"pear\"},\n{\"id\":\"3\",\"name\":\"fig\"},\n{\"id\":\"2\",\"name\":\"apple\"}]}",
                RunFeedOp("feedSort", "feed", "{fruit}", "sort", "-name"));
            string filtered = RunFeedOp("feedFilter", "feed", "{fruit}", "query", "apple");
            Assert.Contains("\"name\":\"pear\"", filtered);
            Assert.Contains("\"name\":\"fig\"", filtered);
            Assert.DoesNotContain("apple", filtered);
            string found = RunFeedOp("feedSearch", "feed", "{fruit}", "query", "apple fig", "attrs", "name");
            Assert.Contains("\"feed:matchcount\":\"1\",\"id\":\"2\",\"name\":\"apple\"", found);
            Assert.DoesNotContain("pear", found);
            Assert.Equal("{\"items\":[{\"id\":\"2\",\"name\":\"apple\"},\n{\"id\":\"3\",\"name\":\"fig\"}]}",
                RunFeedOp("feedRange", "feed", "{fruit}", "first", "1", "last", "2"));
            string all = RunFeedOp("feedConcat", "feed", "{fruit}", "feed", "{colors}");
            Assert.Contains("\"name\":\"fig\"", all);
            Assert.Contains("\"color\":\"purple\"", all);
            string union = RunFeedOp("feedUnion", "feed", "{fruit}", "feed", "{colors}", "filter", "id");
            Assert.Contains("\"feed:count\":\"2\"", union);
            Assert.Contains("\"feed:count\":\"1\",\"feed:description\":\"\",\"feed:link\":\"\"", union);
        }

        [Fact]
        public void FeedJoinKeepsAMasterValueThatAnEarlierMasterLacked()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part017feed-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "m.rsb"), "<rsb:set attr=\"id\" value=\"1\"/><rsb:push/><rsb:set attr=\"id\" value=\"3\"/><rsb:set attr=\"name\" value=\"figs\"/><rsb:push/>");
                File.WriteAllText(Path.Combine(dir, "fruit.rsb"), Fruit);
                Hashtable inputs = new Hashtable();
                inputs["@format"] = new List<string> { "json" };
                inputs["master"] = new List<string> { Path.Combine(dir, "m.rsb") };
                inputs["detail"] = new List<string> { Path.Combine(dir, "fruit.rsb") };
                inputs["jointype"] = new List<string> { "Inner Join" };
                inputs["master:attr"] = new List<string> { "id" };
                inputs["detail:attr"] = new List<string> { "id" };
                string joined = Part013Tests.RunThroughEngine("feedJoin", inputs);
                Assert.Contains("\"id\":\"3\",\"id_detail\":\"3\",\"name\":\"figs\",\"name_detail\":\"fig\"", joined);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void FeedUnionKeepsApartTheItemsThatLackTheFilterAttribute()
        {
            string union = RunFeedOp("feedUnion", "feed", "{fruit}", "feed", "{colors}", "filter", "size");
            Assert.DoesNotContain("\"feed:count\":\"2\"", union);
            Assert.Equal(5, union.Split(new[] { "\"feed:count\":\"1\"" }, System.StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void FeedDiffKeepsTheItemsThatLackTheFilterAttribute()
        {
            string byId = RunFeedOp("feedDiff", "feed", "{fruit}", "base", "{colors}", "filter", "id");
            Assert.Contains("\"name\":\"pear\"", byId);
            Assert.DoesNotContain("apple", byId);
            string diff = RunFeedOp("feedDiff", "feed", "{fruit}", "base", "{colors}", "filter", "size");
            Assert.Contains("\"name\":\"pear\"", diff);
            Assert.Contains("\"name\":\"apple\"", diff);
            Assert.Contains("\"name\":\"fig\"", diff);
        }

        /// <summary>
        /// A feed operation on an RSS document, whose channel title joins the operation's own in the
        /// output's meta item, writes its items as JSON and CSV.
        /// </summary>
        [Fact]
        public void AFeedOperationOnAnRssDocumentWritesJsonAndCsv()
        {
            string file = Path.Combine(Path.GetTempPath(), "part017feed-" + Path.GetRandomFileName() + ".xml");
            File.WriteAllText(file, "<rss version='2.0'><channel><title>Shop</title><description>Prices</description><item><title>Fig</title></item><item><title>Pear</title></item></channel></rss>");
            try
            {
                Hashtable inputs = new Hashtable();
                inputs["feed"] = new List<string> { new System.Uri(file).AbsoluteUri };
                inputs["sort"] = new List<string> { "-rss:title" };
                foreach (string[] format in new[] { new[] { "json", "{\"items\":[{\"rss:title\":\"Pear\"},\n{\"rss:title\":\"Fig\"}]}" }, new[] { "csv", "rss:title\r\nPear\r\nFig" } })
                {
                    inputs["@format"] = new List<string> { format[0] };
                    Assert.Equal(format[1], Part013Tests.RunThroughEngine("feedSort", inputs).Trim());
                }
                inputs["@format"] = new List<string> { "atom" };
                Assert.Matches("(?s)<feed .*<title type=\"html\">feedSort</title>.*<entry>\\s*<title type=\"html\">Pear</title>.*<entry>\\s*<title type=\"html\">Fig</title>.*</feed>\\s*$", Part013Tests.RunThroughEngine("feedSort", inputs));
            }
            finally
            {
                File.Delete(file);
            }
        }

        // An RSS item written as Atom gets its pubDate as an RFC 3339 updated value and its
        // enclosure as a link with the enclosure's length.
        [Fact]
        public void AnRssItemWrittenAsAtomHasAnAtomDateAndItsEnclosureLength()
        {
            string file = Path.Combine(Path.GetTempPath(), "part017feed-" + Path.GetRandomFileName() + ".xml");
            File.WriteAllText(file, "<rss version='2.0'><channel><title>Shop</title><item><title>Fig</title><link>http://x.example/fig</link>" +
                "<pubDate>Tue, 10 Jun 2003 04:00:00 -0400</pubDate><enclosure url='http://x.example/a.mp3' length='1234' type='audio/mpeg'/></item></channel></rss>");
            try
            {
                Hashtable inputs = new Hashtable();
                inputs["feed"] = new List<string> { new System.Uri(file).AbsoluteUri };
                inputs["sort"] = new List<string> { "rss:title" };
                inputs["@format"] = new List<string> { "atom" };
                string atom = Part013Tests.RunThroughEngine("feedSort", inputs);
                Assert.Contains("<updated>2003-06-10T08:00:00Z</updated>", atom);
                Assert.Contains("<link href=\"http://x.example/a.mp3\"  rel=\"enclosure\"  length=\"1234\" />", atom);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ScriptLoopsOverARangeAndAListWithAConditionInside()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part017feed-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                string script = Path.Combine(dir, "loop.rsb");
                File.WriteAllText(script,
                    "<rsb:enum range=\"1..4\"><rsb:set attr=\"n\" value=\"[_value]\"/>" +
                    "<rsb:equals attr=\"n\" value=\"3\"><rsb:set attr=\"kind\" value=\"three\"/>" +
                    "<rsb:else><rsb:set attr=\"kind\" value=\"other\"/></rsb:else></rsb:equals>" +
                    "<rsb:check attr=\"n\"><rsb:push/></rsb:check></rsb:enum>" +
                    "<rsb:enum list=\"x,y\" separator=\",\"><rsb:set attr=\"n\" value=\"[_value]\"/>" +
                    "<rsb:set attr=\"kind\" value=\"list [_index]\"/><rsb:push/></rsb:enum>");
                Hashtable inputs = new Hashtable();
                inputs["@format"] = new List<string> { "json" };
                string json = Part013Tests.RunThroughEngine(script, inputs);
                Assert.Contains("\"kind\":\"other\",\"n\":\"2\"", json);
                Assert.Contains("\"kind\":\"three\",\"n\":\"3\"", json);
                Assert.Contains("\"kind\":\"other\",\"n\":\"4\"", json);
                Assert.Contains("\"kind\":\"list 2\",\"n\":\"y\"", json);
                Assert.Equal(6, json.Split(new[] { "\"kind\"" }, System.StringSplitOptions.None).Length - 1);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // In the mobile (@phone) output an item with an info URL gets one heading, the external link.
        [Fact]
        public void AMobileItemWithAnInfoUrlHasOneHeading()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part017feed-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                string script = Path.Combine(dir, "phone.rsb");
                File.WriteAllText(script, "<rsb:set attr=\"rss:title\" value=\"Pear\"/><rsb:set attr=\"rsb:infourl\" value=\"http://example.com/pear\"/><rsb:push/>");
                Hashtable inputs = new Hashtable();
                inputs["@format"] = new List<string> { "phone" };
                string html = Part013Tests.RunThroughEngine(script, inputs);
                Assert.Contains("<a href=\"http://example.com/pear\" rel=\"external\">Pear</a>", html);
                Assert.Equal(1, html.Split(new[] { "ui-li-heading" }, System.StringSplitOptions.None).Length - 1);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void EnumOverTheAboutItemListsOnlyTheNamesThatMatchThePattern()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part017feed-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                string script = Path.Combine(dir, "about.rsb");
                File.WriteAllText(script, "<rsb:enum attr=\"_about.app*\"><rsb:set attr=\"n\" value=\"[_attr]\"/><rsb:push/></rsb:enum>");
                Hashtable inputs = new Hashtable();
                inputs["@format"] = new List<string> { "json" };
                string json = Part013Tests.RunThroughEngine(script, inputs);
                Assert.Contains("\"n\":\"appbin\"", json);
                Assert.Contains("\"n\":\"approot\"", json);
                Assert.DoesNotContain("nodeid", json);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // The description of a script's rsb:info keeps its quote, ampersand and angle brackets in
        // the console's usage text.
        [Fact]
        public void AScriptsInfoDescriptionKeepsItsMarkupCharacters()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part017feed-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "info.rsb"), "<rsb:info title=\"T\" desc=\"it's &quot;b&quot; &amp; &lt;c&gt;\"></rsb:info>");
                string stdout, stderr;
                Part028Tests.RunConsole(dir, out stdout, out stderr, "info.rsb", "--help");
                Assert.Contains("Description          : it's \"b\" & <c>", stdout);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // The info of a script lists the xs:type of an input and an output and their other:
        // attributes, each on its own item only.
        [Fact]
        public void AScriptsInfoListsTheXsTypeAndOtherAttributesOfItsInputsAndOutputs()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part017feed-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "typed.rsb"), "<rsb:info title=\"typed\"><input name=\"count\" xs:type=\"int\" other:hint=\"a number\"/><output name=\"text\" xs:type=\"string\"/></rsb:info>");
                Hashtable inputs = new Hashtable();
                inputs["@format"] = new List<string> { "json" };
                inputs["name"] = new List<string> { Path.Combine(dir, "typed.rsb") };
                string json = Part013Tests.RunThroughEngine("rsbGetInfo", inputs);
                Assert.Contains("\"info:datatype\":\"int\"", json);
                Assert.Contains("\"info:datatype\":\"string\"", json);
                Assert.Contains("\"other:hint\":\"a number\"", json);
                Assert.DoesNotContain("\"info:type\":\"output\",\"other:hint\"", json);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // The spreadsheet of @xls shows an input's value escaped in its cell.
        [Fact]
        public void TheSpreadsheetOfAScriptEscapesAnInputsValue()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part017feed-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "greet.rsb"), "<rsb:info title=\"greet\"><input name=\"name\"/><output name=\"text\"/></rsb:info>");
                Hashtable inputs = new Hashtable();
                inputs["@xls"] = new List<string> { "" };
                inputs["name"] = new List<string> { "Tom & <Jerry>" };
                Assert.Contains("<Data ss:Type='String'>Tom &amp; &lt;Jerry&gt;</Data>", Part013Tests.RunThroughEngine(Path.Combine(dir, "greet.rsb"), inputs));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // An @odata entry's title, its key value, is escaped as its id and edit link are.
        [Fact]
        public void AnODataEntryEscapesItsKeyInItsTitle()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part017feed-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "keys.rsb"), "<rsb:info title=\"keys\"><attr name=\"id\" key=\"true\"/></rsb:info><rsb:set attr=\"id\" value=\"a &lt; b\"/><rsb:push/>");
                Hashtable inputs = new Hashtable();
                inputs["@odata"] = new List<string> { "" };
                Assert.Contains("<title>a &lt; b</title>", Part013Tests.RunThroughEngine(Path.Combine(dir, "keys.rsb"), inputs));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // A '#' before the query ends the path: the path and the fragment come back apart.
        [Fact]
        public void AFragmentBeforeTheQueryEndsThePath()
        {
            string[] parts = new string[2];
            QuadeRix.RsbUtilities.ParseQueryParameters("fruit.rsb#json?x=1", new QuadeRix.ChannelInfo(), parts);
            Assert.Equal("fruit.rsb", parts[0]);
            Assert.Equal("json", parts[1]);
        }

        // A formatter may name the library of the function it calls: [RSBFunctions.i18n(...)].
        [Fact]
        public void AFormatterCallsAFunctionOfTheLibraryItNames()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part017feed-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "f.rsb"), "<rsb:set attr=\"a\" value=\"[RSBFunctions.i18n('k', 'hello')]\"/><rsb:push/>");
                Hashtable inputs = new Hashtable();
                inputs["@format"] = new List<string> { "json" };
                inputs["feed"] = new List<string> { Path.Combine(dir, "f.rsb") };
                Assert.Contains("\"a\":\"hello\"", Part013Tests.RunThroughEngine("feedConcat", inputs));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // Quoted values of an IN list keep their quotes escaped; bracketed names stay names.
        [Fact]
        public void AnInListQuotesItsValuesAsTheStatementDoes()
        {
            Assert.Equal("SELECT * FROM [t] WHERE ([n] IN ('O''Brien',[a],2))",
                QuadeRix.SqlStatement.ParseText("SELECT * FROM t WHERE n IN ('O''Brien', [a], 2)").Render(QuadeRix.IdentifierQuoter.BracketQuoter));
        }

        // With EnforceParameterizedQuery, IS against a literal is refused before the connection
        // is opened, as = is.
        [Fact]
        public void EnforcedParameterizedQueryRefusesIsAgainstALiteral()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part017feed-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                using (RSBEngine engine = new RSBEngine(dir, Path.GetDirectoryName(typeof(Part017FeedTests).Assembly.Location)))
                {
                    Hashtable inputs = new Hashtable();
                    inputs["EnforceParameterizedQuery"] = new List<string> { "true" };
                    engine.SetInput(inputs);
                    RSBException e = Assert.ThrowsAny<RSBException>(() => new QuadeRix.BusDbConnector(8).ExecuteReader(engine.GetContext(), "SELECT name FROM people WHERE name IS 'Ann'"));
                    Assert.Contains("non-parameterized", e.Message);
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // An EDI element's repeat added after validation made the first repeat active again
        // becomes the active one, so the next value goes to it.
        [Fact]
        public void ARepeatAddedAfterTheFirstWasMadeActiveBecomesActive()
        {
            QuadeRix.RecordCursor field = new QuadeRix.RecordCursor();
            field.AddEmptyRepeat();
            field.SetRepeatIndex(0);
            field.AddEmptyRepeat();
            Assert.Equal(2, field.GetRepeatIndex());
        }

        /// <summary>
        /// Text after a processing instruction or a declaration is printed after it, not joined to
        /// the text before it.
        /// </summary>
        [Fact]
        public void ScriptPrintsTextAroundAProcessingInstructionAndADeclarationInOrder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part017pi-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "pi.rsb"), "A<?pi x?>B<!DOCTYPE y>C");
                Assert.Equal("A<?pi x?>B<!DOCTYPE y>C", Part013Tests.RunThroughEngine(Path.Combine(dir, "pi.rsb"), new Hashtable()));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// rsb:render: a render that fails before the template runs (an input item that does not
        /// exist) leaves the template free to render again, and an error thrown by the render's own
        /// rsb:catch is the one that reaches the caller.
        /// </summary>
        [Fact]
        public void RenderRunsATemplateAgainAfterAFailedRenderAndPassesOnItsCatchHandlersError()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part017render-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "t.rsb"), "HELLO");
                File.WriteAllText(Path.Combine(dir, "bad.rsb"), "<rsb:throw code=\"inner\" desc=\"x\"/>");
                File.WriteAllText(Path.Combine(dir, "main.rsb"),
                    "<rsb:try><rsb:render template=\"t.rsb\" input=\"nosuchitem\"/><rsb:catch code=\"*\"/></rsb:try><rsb:render template=\"t.rsb\"/>" +
                    "<rsb:try><rsb:render template=\"bad.rsb\"><rsb:catch code=\"*\"><rsb:throw code=\"mine\" desc=\"y\"/></rsb:catch></rsb:render>" +
                    "<rsb:catch code=\"mine\">CAUGHT-MINE</rsb:catch></rsb:try>");
                string output = Part013Tests.RunThroughEngine(Path.Combine(dir, "main.rsb"), new Hashtable());
                Assert.Contains("HELLO", output);
                Assert.Contains("CAUGHT-MINE", output);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void TheTestOperationSavesTheOutputWithoutAnExpectedFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part017test-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "page.rst"), "hello");
                Assert.Equal("OK", Engine.Call("rsbTest", "file", Path.Combine(dir, "page.rst"), "saveto", Path.Combine(dir, "saved.txt"))[0]["rsb:result"]);
                Assert.Equal("hello", File.ReadAllText(Path.Combine(dir, "saved.txt")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ACachedFeedKeepsACharacterThatStraddlesTwoReadChunks()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part017feed-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                string title = new string('\u20AC', 1000);
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes("<rss><channel><item><title>" + title + "</title></item></channel></rss>");
                Assert.Equal(0x80, bytes[2048] & 0xC0);
                string script = Path.Combine(dir, "cached.rsb");
                File.WriteAllText(script, "<rsb:cache file=\"euro.xml\" duration=\"10\"><rsb:set attr=\"title\" value=\"none\"/><rsb:push/></rsb:cache>");
                File.SetLastWriteTimeUtc(script, System.DateTime.UtcNow.AddMinutes(-5));
                File.WriteAllBytes(Path.Combine(dir, "euro.xml"), bytes);
                Hashtable inputs = new Hashtable();
                inputs["@format"] = new List<string> { "json" };
                Assert.Contains(title.Replace("\u20AC", "\\u20ac"), Part013Tests.RunThroughEngine(script, inputs));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ASqliteCacheGivesItsMetaAndEveryRow()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part017feed-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                string db = Path.Combine(dir, "cache.db");
                Engine.Call("sqliteNonQuery", "database", db, "query", "CREATE TABLE meta (title TEXT)");
                Engine.Call("sqliteNonQuery", "database", db, "query", "INSERT INTO meta VALUES ('cached')");
                Engine.Call("sqliteNonQuery", "database", db, "query", "CREATE TABLE data (name TEXT)");
                Engine.Call("sqliteNonQuery", "database", db, "query", "INSERT INTO data VALUES ('one'), ('two'), ('three')");
                Engine.Call("sqliteNonQuery", "database", db, "query", "CREATE TABLE namespace (type TEXT, prefix TEXT, xnamespace TEXT)");
                string script = Path.Combine(dir, "cached.rsb");
                File.WriteAllText(script, "<rsb:script xmlns:rsb=\"http://www.rssbus.com/ns/rsbscript/2\"><rsb:cache file=\"" + db + "\" duration=\"10\" format=\"sqlite\"/><rsb:set attr=\"name\" value=\"fresh\"/><rsb:push/></rsb:script>");
                File.SetLastWriteTimeUtc(script, System.DateTime.UtcNow.AddMinutes(-5));
                Hashtable inputs = new Hashtable();
                inputs["@format"] = new List<string> { "json" };
                string json = Part013Tests.RunThroughEngine(script, inputs);
                Assert.Contains("\"name\":\"one\"", json);
                Assert.Contains("\"name\":\"three\"", json);
                Assert.DoesNotContain("fresh", json);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void AFeedFileKeepsACharacterThatStraddlesTwoReadChunks()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part017feed-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                string title = new string('\u20AC', 1000);
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes("<rss><channel><item><title>" + title + "</title></item></channel></rss>");
                Assert.Equal(0x80, bytes[2048] & 0xC0);
                File.WriteAllBytes(Path.Combine(dir, "euro.xml"), bytes);
                Assert.Contains(title.Replace("\u20AC", "\\u20ac"), RunFeedOp("feedRange", "feed", "file://" + Path.Combine(dir, "euro.xml"), "first", "0", "last", "end"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // An rsb:call run again in a loop with a non-numeric page lists every item: the page window
        // of the run before does not stay on.
        [Fact]
        public void ACallRunAgainWithANonNumericPageIsNotPaged()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part017feed-" + Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(dir, "data"));
            try
            {
                File.WriteAllText(Path.Combine(dir, "data", "a.txt"), "1");
                File.WriteAllText(Path.Combine(dir, "data", "b.txt"), "2");
                File.WriteAllText(Path.Combine(dir, "page.rsb"),
                    "<rsb:set attr=\"in.path\" value=\"[_input.folder]\" />\n" +
                    "<rsb:enum list=\"2,all\" separator=\",\">\n" +
                    "  <rsb:call op=\"fileListDir\" in=\"in\" page=\"[_value]\">\n" +
                    "    <rsb:set attr=\"out.found\" value=\"[file:name]\" />\n" +
                    "    <rsb:push item=\"out\" />\n" +
                    "  </rsb:call>\n" +
                    "</rsb:enum>\n");
                string stdout, stderr;
                Assert.Equal(0, Part028Tests.RunConsole(dir, out stdout, out stderr, "page.rsb", "-folder", "data", "@json"));
                Assert.Contains("{\"found\":\"a.txt\"}", stdout);
                Assert.Contains("{\"found\":\"b.txt\"}", stdout);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // [x.*] formats an item as an HTML table; a single value is escaped like each of several.
        [Fact]
        public void AnItemFormattedAsATableEscapesItsValue()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part017feed-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "table.rsb"), "<rsb:set item=\"x\" attr=\"a\" value=\"1 &lt; 2\"/><rsb:set attr=\"t\" value=\"[x.*]\"/><rsb:push/>");
                Hashtable inputs = new Hashtable();
                inputs["@format"] = new List<string> { "json" };
                Assert.Contains("<td>1 &lt; 2<", Part013Tests.RunThroughEngine(Path.Combine(dir, "table.rsb"), inputs));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // [@feed] formats each item of a saved feed as an HTML table of its first values, escaped.
        [Fact]
        public void AFeedFormattedAsHtmlShowsItsValuesEscaped()
        {
            MelmeTro.RSBItem item = new QuadeRix.ItemWrapper(new QuadeRix.ChannelInfo(), true);
            item.AppendAttr("a", "a<b>&c");
            Assert.Contains("<td>a</td><td>a&lt;b&gt;&amp;c</td>", new QuadeRix.HtmlFeedFormatter().FormatItem(item));
        }

        // An include tag without a file includes nothing, as an empty file name does.
        [Fact]
        public void IncludeWithoutFileIncludesNothing()
        {
            string script = Path.Combine(Path.GetTempPath(), "part017inc-" + Path.GetRandomFileName() + ".rsb");
            File.WriteAllText(script, "A<rsb:include/><rsb:includec/>B");
            try { Assert.Contains("AB", Part013Tests.RunThroughEngine(script, new Hashtable())); }
            finally { File.Delete(script); }
        }

        // Lists grown with nulls (TruncateAt, TrimTo) write a null as an empty entry of their text.
        [Fact]
        public void AListHoldingNullsIsWrittenAsText()
        {
            QuadeRix.UntypedList list = new QuadeRix.UntypedList();
            list.Push("a");
            list.TruncateAt(2);
            Assert.Equal("[a, ]", list.ToString());
            QuadeRix.TypedList<string> typed = new QuadeRix.TypedList<string>();
            typed.TruncateAt(1);
            Assert.Equal("[]", typed.ToString());
            QuadeRix.ElementList elements = new QuadeRix.ElementList();
            elements.TrimTo(1);
            Assert.Equal("[]", elements.ToString());
        }

        // melmetro.exe, with no web host, looks for an include whose file starts with '~' but not
        // with "~/" under its root folder as written, and reports the missing file.
        [Fact]
        public void IncludeOfATildePathWithoutASlashReportsTheMissingFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part017inc-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "t.rsb"), "<rsb:include file=\"~\\x.rsb\"/>");
                string stdout, stderr;
                Part028Tests.RunConsole(dir, out stdout, out stderr, "t.rsb", "@json");
                Assert.Contains("x.rsb' does not exist", stdout);
            }
            finally { Directory.Delete(dir, true); }
        }

        // A namespace declaration is written as xmlns (the default one) or xmlns:prefix, as the
        // Atom feed and entry writers and the WebDAV request bodies put it.
        [Fact]
        public void ANamespaceDeclarationIsWrittenWithXmlns()
        {
            Assert.Equal("xmlns=\"DAV:\"", new QuadeRix.XmlAttribute("DAV:", "xmlns").ToString());
            Assert.Equal("xmlns:a=\"urn:x\"", new QuadeRix.XmlAttribute("urn:x", "a").ToString());
            Assert.Equal("xmlns:a=\"urn:x\"", new SmtpOpsu.NamespaceNode("urn:x", "a").ToString());
            QuadeRix.AtomEntry2 entry = new QuadeRix.AtomEntry2("t");
            QuadeRix.ElementList decls = new QuadeRix.ElementList();
            decls.Add(new QuadeRix.XmlAttribute("urn:x", "a"));
            entry.SetNamespaceDecls(decls);
            QuadeRix.ByteBuffer5 buffer = new QuadeRix.ByteBuffer5();
            entry.WriteEntry(buffer);
            Assert.Contains("<entry xmlns:a=\"urn:x\">", buffer.DecodeAll());
            QuadeRix.AtomFeed feed = new QuadeRix.AtomFeed(new object(), new object());
            feed.SetDocument(new QuadeRix.AtomFeed2());
            Assert.Contains("<feed xmlns=\"http://www.w3.org/2005/Atom\">", System.Text.Encoding.UTF8.GetString(feed.GetBytes()));
        }
    }
}
