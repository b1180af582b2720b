using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MelmeTro.FeedFormatters;
using MelmeTro.Formatters;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part020Tests
    {
        // The engine calls a value formatter through RSBFormatter with the attribute's values.
        private static string Run(RSBFormatter formatter, string value, params string[] param)
        {
            return formatter.Format(new[] { value }, param);
        }

        [Fact]
        public void DateFormattersAddReadAndCompareTheRightParts()
        {
            Assert.Equal("2024-02-01", Run(new dateadd(), "2024-01-31 10:00:00", "day", "1", "yyyy-MM-dd"));
            Assert.Equal("2024-01-31 11", Run(new dateadd(), "2024-01-31 10:00:00", "hour", "1", "yyyy-MM-dd HH"));
            Assert.Equal("2024-02-29", Run(new dateadd(), "2024-01-29", "MONTH", "1", "yyyy-MM-dd"));
            Assert.Equal("3", Run(new month(), "2024-03-15 10:20:00"));
            Assert.Equal("2024", Run(new year(), "2024-03-15"));
            Assert.Equal("4", Run(new weekday(), "2024-03-15"));
            Assert.Equal("36", Run(new datediff(), "2024-01-02 12:00:00", "hour", "2024-01-01 00:00:00"));
            Assert.Equal("true", Run(new isleap(), "2024"));
            Assert.Equal("false", Run(new isleap(), "2023"));
        }

        [Fact]
        public void NumberFormattersFallBackToTheirDefaultsOnText()
        {
            Assert.Equal("2.5", Run(new abs(), "-2.5"));
            Assert.Equal("6", Run(new AddBase(), "5", "x"));
            Assert.Equal("6", Run(new AddBase(), "5"));
            Assert.Equal("4", new arraymedian().Format(new[] { "9", "1", "5", "3" }, new string[0]));
            Assert.Equal("2", new arrayaverage().Format(new[] { "2", "4", "x" }, new string[0]));
            Assert.Equal("true", Run(new isgreater(), "10", "9"));
        }

        // An empty first argument keeps the editor's default id, so the editor finds its textarea.
        [Fact]
        public void RichTextEditorKeepsItsDefaultIdForAnEmptyFirstArgument()
        {
            string html = new yuirte().Format(new[] { "" }, new[] { "", "advanced" });
            Assert.Contains("<textarea id='editor' name='editor'", html);
            Assert.Contains("new YAHOO.widget.Editor('editor'", html);
        }

        // The button's label and link go into quoted script text and its id into an attribute.
        [Fact]
        public void ButtonEscapesItsLabelLinkAndId()
        {
            string html = new yuibutton().Format(new[] { "" }, new[] { "b'1", "Tom's <b>", "", "a.rst?x='1'" });
            Assert.Contains("label: 'Tom\\u0027s \\u003cb\\u003e',", html);
            Assert.Contains("href: 'a.rst?x=\\u00271\\u0027',", html);
            Assert.Contains("<div id='b&#39;1Holder'>", html);
        }

        [Fact]
        public void StringFormattersEscapeForTheirTargets()
        {
            Assert.Equal("say \"\"hi\"\" now", Run(new csvescape(), "say \"hi\"\nnow"));
            Assert.Equal("\"a\\\"b\"", Run(new jsonescape(), "a\"b"));
            Assert.Equal("a&lt;b&gt;", Run(new htmlencode(), "a<b>"));
            Assert.Equal("x&nbsp;y", Run(new htmlencode(), "x y", "true"));
            Assert.Equal("b", Run(new lsplit(), "a,b,c", ",", "2"));
            Assert.Equal("c", Run(new lsplit(), "a,b,c", ",", "-1"));
            Assert.Equal("yes", Run(new ifmatches(), "report-7.csv", "rep*-<0-9>.?sv", "yes", "no"));
            Assert.Equal("no", Run(new ifmatches(), "report.txt", "*.csv", "yes", "no"));
            Assert.Equal("true", Run(new ischild(), "/tmp/a/b.txt", "/tmp/a"));
            Assert.Equal("false", Run(new ischild(), "/tmp/ab.txt", "/tmp/a/"));
        }

        // A sibling whose name starts with the folder's name is not its child.
        [Fact]
        public void IsChildDoesNotTakeASiblingWithALongerNameForAChild()
        {
            Assert.Equal("false", Run(new ischild(), "/tmp/ab.txt", "/tmp/a"));
            Assert.Equal("true", Run(new ischild(), "/tmp/a/b.txt", "/tmp/a"));
        }

        [Fact]
        public void ValueFormattersTakeLowercaseHexAnEmptyArrayAndTheTextsOwnCase()
        {
            Assert.Equal("255", Run(new toradix(), "ff", "10", "16"));
            Assert.Equal("0", new arraymedian().Format(new string[0], new string[0]));
            Assert.Equal("Hello <span style='background-color:#FFFF00'>World</span>", Run(new highlightword(), "Hello World", "world"));
        }

        // A Z or a negative offset at the end is read by the input format's zone specifier.
        [Fact]
        public void DateDiffReadsZuluAndNegativeOffsetTimesInTheGivenFormat()
        {
            Assert.Equal("36", Run(new datediff(), "2024-01-02T12:00:00Z", "hour", "2024-01-01T00:00:00Z", "yyyy-MM-ddTHH:mm:ssK"));
            Assert.Equal("36", Run(new datediff(), "2024-01-02T12:00:00-05:00", "hour", "2024-01-01T00:00:00-05:00", "yyyy-MM-ddTHH:mm:sszzz"));
        }

        [Fact]
        public void WrongArgumentsAreReportedAsRSBExceptionNamingTheFormatter()
        {
            RSBException e = Assert.Throws<RSBException>(() => Run(new dateadd(), "2024-01-31", "fortnight", "1"));
            Assert.Contains("Wrong interval", e.Message);
            e = Assert.Throws<RSBException>(() => new abs().Format(new[] { "1", "2" }, new string[0]));
            Assert.Contains("single valued", e.Message);
            e = Assert.Throws<RSBException>(() => new abs().Format(new string[] { null }, new string[0]));
            Assert.Contains("does not exist", e.Message);
            Assert.Throws<RSBException>(() => Run(new lsplit(), "a,b", ","));
        }

        // A script of value formatters run by the engine as the console runs a script, its output as JSON.
        private static string RunScript(params string[] lines)
        {
            string dir = Path.Combine(Path.GetTempPath(), "part020-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                string script = Path.Combine(dir, "fmt.rsb");
                File.WriteAllLines(script, lines);
                Hashtable inputs = new Hashtable();
                inputs["@format"] = new List<string> { "json" };
                return Part013Tests.RunThroughEngine(script, inputs);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ScriptFormatsDatesNumbersAndStringsThroughTheEngine()
        {
            string json = RunScript(
                "<rsb:set attr=\"x.d\" value=\"2024-01-31 10:00:00\"/>",
                "<rsb:set attr=\"x.n\" value=\"-1234.5678\"/>",
                "<rsb:set attr=\"x.s\" value=\"hello world\"/>",
                "<rsb:set attr=\"out.day\" value=\"[x.d | dateadd('day', 1, 'yyyy-MM-dd')]\"/>",
                "<rsb:set attr=\"out.hours\" value=\"[x.d | datediff('hour', '2024-01-30 10:00:00')]\"/>",
                "<rsb:set attr=\"out.abs\" value=\"[x.n | abs | mathround(2)]\"/>",
                "<rsb:set attr=\"out.size\" value=\"[x.n | abs | readablesize]\"/>",
                "<rsb:set attr=\"out.text\" value=\"[x.s | replace('world', 'there') | capitalizeall]\"/>",
                "<rsb:push item=\"out\"/>");
            Assert.Equal("{\"items\":[{\"abs\":\"1234.57\",\"day\":\"2024-02-01\",\"hours\":\"24\",\"size\":\"1.21 KB\",\"text\":\"Hello There\"}]}", json);

            json = RunScript("<rsb:set attr=\"x.d\" value=\"2024-01-31\"/>", "<rsb:set attr=\"out.bad\" value=\"[x.d | dateadd('fortnight', 1)]\"/>", "<rsb:push item=\"out\"/>");
            Assert.StartsWith("{\"items\":[{\"rsb:ecode\":\"rsb:format\",", json);
            Assert.Contains("The error was:\\nWrong interval specified.", json);
            Assert.DoesNotContain("\"bad\"", json);
        }

        [Fact]
        public void ScriptFindsTheDocumentedDivideSqrtAndDayFormatters()
        {
            string json = RunScript(
                "<rsb:set attr=\"x.n\" value=\"10\"/>",
                "<rsb:set attr=\"x.d\" value=\"2024-03-15\"/>",
                "<rsb:set attr=\"out.div\" value=\"[x.n | div(4)]\"/>",
                "<rsb:set attr=\"out.divide\" value=\"[x.n | divide]\"/>",
                "<rsb:set attr=\"out.sqrt\" value=\"[x.n | multiply(6.4) | sqrt]\"/>",
                "<rsb:set attr=\"out.dow\" value=\"[x.d | dayofweek]\"/>",
                "<rsb:set attr=\"out.doy\" value=\"[x.d | dayofyear('yyyy-MM-dd')]\"/>",
                "<rsb:push item=\"out\"/>");
            Assert.Equal("{\"items\":[{\"div\":\"2.5\",\"divide\":\"5\",\"dow\":\"Friday\",\"doy\":\"75\",\"sqrt\":\"8\"}]}", json);

            json = RunScript("<rsb:set attr=\"x.n\" value=\"10\"/>", "<rsb:set attr=\"out.bad\" value=\"[x.n | div(0)]\"/>", "<rsb:push item=\"out\"/>");
            Assert.StartsWith("{\"items\":[{\"rsb:ecode\":\"rsb:format\",", json);
            Assert.Contains("The error was:\\nCannot divide by zero.", json);
        }

        // The console's @format through the engine: over its own table, a writer of the engine
        // (json, csv) or, for other names, a feed formatter of this part by name.
        private static string Greet(string format)
        {
            Hashtable inputs = new Hashtable();
            inputs["name"] = new List<string> { "Ann", "B,o\"b" };
            inputs["@format"] = new List<string> { format };
            return Part013Tests.RunThroughEngine("testGreet", inputs);
        }

        [Fact]
        public void FormatOptionShapesTheConsoleOutput()
        {
            Assert.Equal("{\"items\":[{\"text\":\"Hello, Ann!\"},\n{\"text\":\"Hello, B,o\\\"b!\"}]}", Greet("json"));
            Assert.Equal("text\r\n\"Hello, Ann!\"\r\n\"Hello, B,o\"\"b!\"", Greet("csv"));
            Assert.Equal("['Hello, Ann!'],['Hello, B,o\\\"b!']", Greet("extjson"));
            Assert.Contains("<rsb:emessage>Feed formatter bogus could not be found. Using rss to report error.</rsb:emessage>", Greet("bogus"));
        }

        // An item as the engine hands it to a feed formatter: its ItemWrapper over a ChannelInfo.
        private static RSBItem Item(params string[] pairs)
        {
            RSBItem item = new QuadeRix.ItemWrapper(new QuadeRix.ChannelInfo(), true);
            for (int i = 0; i < pairs.Length; i += 2) item.AppendAttr(pairs[i], pairs[i + 1]);
            return item;
        }

        [Fact]
        public void CsvFeedFormatterWritesAHeaderThenOneQuotedLinePerItem()
        {
            GalveMexFormatter csv = new csv();
            string output = csv.FeedStart(Item(), new string[0])
                + csv.FormatItem(Item("name", "a.txt", "size", "12", "_hidden", "x"))
                + csv.FormatItem(Item("name", "b\r\n.txt", "size", "3"))
                + csv.FeedEnd();
            Assert.Equal("\"name\",\"size\"\r\n\"a.txt\",\"12\"\r\n\"b.txt\",\"3\"\r\n", output);
        }

        // A quote in a value is doubled, so the field does not end early.
        [Fact]
        public void CsvFeedFormatterDoublesAQuoteInAValue()
        {
            GalveMexFormatter csv = new csv();
            string output = csv.FeedStart(Item(), new string[0])
                + csv.FormatItem(Item("name", "say \"hi\""))
                + csv.FeedEnd();
            Assert.Equal("\"name\"\r\n\"say \"\"hi\"\"\"\r\n", output);
        }

        [Fact]
        public void JsonFeedFormatterWritesOneObjectPerItemWithNumericAttributesUnquoted()
        {
            GalveMexFormatter json = new tojsonitemlist();
            string output = json.FeedStart(Item("attrs", "name size", "numeric", "size"), new string[0])
                + json.FormatItem(Item("name", "a", "size", "12"))
                + json.FormatItem(Item("name", "b\"", "size", "3"))
                + json.FeedEnd();
            Assert.Equal("[{\"name\":\"a\",\"size\":12},{\"name\":\"b\\\"\",\"size\":3}]", output.Replace("\n", "").Replace("\t", ""));
        }

        // Title and link are escaped text in the item's XML.
        [Fact]
        public void MediaRssFeedFormatterEscapesTitleAndLink()
        {
            string output = new mrss().FormatItem(Item("rss:title", "a<b>&c", "rss:link", "http://x/?a=1&b=2"));
            Assert.Contains("<title>a&lt;b&gt;&amp;c</title>", output);
            Assert.Contains("<link>http://x/?a=1&amp;b=2</link>", output);
        }

        // The documented default true creates the dataset, so the map gets the items.
        [Fact]
        public void MapFeedFormatterCreatesTheDatasetWhenAskedTo()
        {
            GalveMexFormatter map = new vemap();
            string output = map.FeedStart(Item("CreateJsonDataSet", "true"), new string[0])
                + map.FormatItem(Item("geo:lat", "1", "geo:long", "2"))
                + map.FeedEnd();
            Assert.Contains("var VE_Data =", output);
            Assert.Contains("geo:lat", output);
        }

        // Labels are optional: attributes alone make the columns.
        [Fact]
        public void TableFeedFormatterTakesAttributesWithoutLabels()
        {
            GalveMexFormatter table = new yuitable();
            string output = table.FeedStart(Item("YUITableAttrs", "Name"), new string[0])
                + table.FormatItem(Item("Name", "a"))
                + table.FeedEnd();
            Assert.Contains("{key:\"name\",sortable:true}", output);
        }

        // An RSS date with a zone abbreviation is read as that zone's time.
        [Fact]
        public void CalendarFeedFormatterReadsARssDateWithAZoneAbbreviation()
        {
            GalveMexFormatter ical = new ICalendarFormatter();
            string output = ical.FeedStart(Item("rss:title", "Team"), new string[0])
                + ical.FormatItem(Item("rss:title", "Review", "rss:pubDate", "Wed, 31 Jan 2024 10:30:00 PST"))
                + ical.FeedEnd();
            Assert.Contains("DTSTART;VALUE=DATE:20240131T183000\r\n", output);
        }

        [Fact]
        public void CalendarFeedFormatterWritesOneEventPerItemFoldingLongLines()
        {
            GalveMexFormatter ical = new ICalendarFormatter();
            string output = ical.FeedStart(Item("rss:title", "Team"), new string[0])
                + ical.FormatItem(Item("rss:title", "Review", "rss:pubDate", "2024-01-31 10:30:00", "rss:description", new string('d', 80)))
                + ical.FeedEnd();
            Assert.StartsWith("BEGIN:VCALENDAR\r\n", output);
            Assert.Contains("X-WR-CALNAME:Team\r\n", output);
            Assert.Contains("DTSTART;VALUE=DATE:20240131T103000\r\nDTEND;VALUE=DATE:20240201T103000\r\n", output);
            Assert.Contains("DESCRIPTION:" + new string('d', 63) + "\r\n " + new string('d', 17) + "\r\n", output);
        }
    }
}
