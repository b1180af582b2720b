using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using MelmeTro.SqliteOps;
using Xunit;

namespace MelmeTro.Server.Tests
{
    /// <summary>
    /// The SqliteOps operations on a database file made for each test.
    /// </summary>
    public class Part010Tests : IDisposable
    {
        private readonly string database = Path.Combine(Path.GetTempPath(), "part010-" + Guid.NewGuid().ToString("N") + ".db");

        public Part010Tests()
        {
            Exec(new NonQuery(), "query", "CREATE TABLE people (id INTEGER, name TEXT)");
            Exec(new NonQuery(), "query", "INSERT INTO people (id, name) VALUES (1, 'Ann')");
            Exec(new NonQuery(), "query", "INSERT INTO people (id, name) VALUES (2, 'Bob')");
        }

        public void Dispose()
        {
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(database), Path.GetFileName(database) + "*"))
                File.Delete(file);
        }

        private OpContext Exec(RSBOperation operation, params string[] inputs)
        {
            OpContext ctx = new OpContext("database", database);
            for (int i = 0; i < inputs.Length; i += 2) ctx.Input.AppendAttr(inputs[i], inputs[i + 1]);
            operation.Exec(ctx);
            return ctx;
        }

        private List<string> Names(string drivertype)
        {
            List<string> names = new List<string>();
            foreach (OpItem item in Exec(new SelectRow(), "table", "people", "sort", "name", "drivertype", drivertype).Items)
                names.Add(item.GetAttr("name"));
            return names;
        }

        [Fact]
        public void QueryGivesTheRowsOfAParameterizedSelect()
        {
            OpContext ctx = Exec(new Query(), "query", "SELECT name FROM people WHERE id = @id", "paramname", "id", "paramvalue", "2", "returnrows", "AUTO");
            Assert.Single(ctx.Items);
            Assert.Equal("Bob", ctx.Items[0].GetAttr("name"));
        }

        [Fact]
        public void RowOperationsInsertUpdateSelectAndDelete()
        {
            Assert.Equal("1", Exec(new InsertRow(), "table", "people", "rec:id", "3", "rec:name", "Cy").Items[0].GetAttr("rowsinserted"));
            Exec(new UpdateRow(), "table", "people", "rec:id", "1", "new:name", "Amy");
            Assert.Equal(new[] { "Amy", "Bob", "Cy" }, Names("Native"));
            Assert.Equal("1", Exec(new DeleteRow(), "table", "people", "rec:name", "Bob").Items[0].GetAttr("rowsdeleted"));
            Assert.Equal(new[] { "Amy", "Cy" }, Names("Managed"));
        }

        [Fact]
        public void InsertFeedInsertsARowForEachItem()
        {
            OpContext ctx = new OpContext("database", database, "table", "people", "feed", "people.rsb", "rec:id", "pid", "rec:name", "who");
            ctx.Feed.Add(new OpItem("pid", "3", "who", "Cy"));
            ctx.Feed.Add(new OpItem("pid", "4", "who", "Di"));
            new InsertFeed().Exec(ctx);
            Assert.Equal("2", ctx.Items[0].GetAttr("rowsinserted"));
            Assert.Equal(new[] { "Ann", "Bob", "Cy", "Di" }, Names("Native"));
        }

        [Fact]
        public void ListsTheSchema()
        {
            Exec(new NonQuery(), "query", "CREATE VIEW named AS SELECT name FROM people");
            foreach (string drivertype in new[] { "Native", "Managed" })
            {
                Assert.Contains(Exec(new ListTables(), "drivertype", drivertype).Items, i => i.GetAttr("name") == "people");
                Assert.Contains(Exec(new ListViews(), "drivertype", drivertype).Items, i => i.GetAttr("name") == "named");
                Assert.Equal(new[] { "id", "name" }, Exec(new ListColumns(), "table", "people", "drivertype", drivertype).Items.ConvertAll(i => i.GetAttr("columnname")));
            }
        }

        [Fact]
        public void ABadStatementGivesItsError()
        {
            DbException e = Assert.ThrowsAny<DbException>(() => Exec(new Query(), "query", "SELEC name FROM people"));
            Assert.Contains("syntax error", e.Message);
        }

        [Fact]
        public void EnforcedParameterizedQueryRefusesLiterals()
        {
            RSBException e = Assert.ThrowsAny<RSBException>(() => Exec(new Query(), "query", "SELECT name FROM people WHERE id = 1", "enforceparameterizedquery", "true"));
            Assert.Contains("non-parameterized", e.Message);
            Assert.Single(Exec(new Query(), "query", "SELECT name FROM people WHERE id = @id", "paramname", "id", "paramvalue", "1", "enforceparameterizedquery", "true").Items);
        }
    }

    /// <summary>
    /// Hands an operation its inputs and gathers the items it pushes, as the engine does.
    /// </summary>
    internal class OpContext : RSBContext
    {
        public readonly OpItem Input;
        private OpItem output = new OpItem();
        public readonly List<OpItem> Items = new List<OpItem>();
        public readonly List<OpItem> Feed = new List<OpItem>();

        public OpContext(params string[] inputs) { Input = new OpItem(inputs); }

        public RSBItem GetInputItem() { return Input; }
        public RSBItem GetOutputItem() { return output; }
        public int GetInputCount(string attr) { return Input.GetAttrCount(attr); }
        public string GetInput(string attr) { return Input.GetAttr(attr); }
        public string GetInput(string attr, int index) { return Input.GetAttr(attr, index); }
        public void SetOutput(string attr, string value) { output.SetAttr(attr, value); }
        public RSBItem CreateItem() { return new OpItem(); }
        public void PushItem() { PushItem(null, null); }
        public void PushItem(string title, string description) { output.Title = title; Items.Add(output); output = new OpItem(); }
        public string MapPath(string path) { return path; }
        public object GetService(string name) { return null; }

        public RSBItem GetMetaItem() { throw new NotSupportedException(); }
        public void SetOutput(string attr, string value, int index) { throw new NotSupportedException(); }
        public void Clear(string prefix) { throw new NotSupportedException(); }
        public void Call(string feed) { throw new NotSupportedException(); }
        public void Call(string feed, RSBItem inputItem) { throw new NotSupportedException(); }
        public void Call(string feed, RSBItem inputItem, RSBCallback cb) { throw new NotSupportedException(); }
        public void Call(string feed, RSBItem inputItem, RSBCallback cb, RSBItem outputItem) { foreach (OpItem item in Feed) cb.FireItem(item); }
        public void Call(string feed, RSBItem inputItem, RSBCallback cb, RSBItem outputItem, RSBItem metaItem) { throw new NotSupportedException(); }
        public void CallAsync(string feed) { throw new NotSupportedException(); }
        public void CallAsync(string feed, RSBItem inputItem) { throw new NotSupportedException(); }
        public void CallAsync(string feed, RSBItem inputItem, RSBCallback cb) { throw new NotSupportedException(); }
        public void CallAsync(string feed, RSBItem inputItem, RSBCallback cb, RSBItem outputItem) { throw new NotSupportedException(); }
        public void CallAsync(string feed, RSBItem inputItem, RSBCallback cb, RSBItem outputItem, RSBItem metaItem) { throw new NotSupportedException(); }
        public RSBItem[] GetFeed(string url, RSBItem inputItem) { throw new NotSupportedException(); }
        public RSBItem[] GetFeed(string url, RSBItem inputItem, RSBItem metaItem) { throw new NotSupportedException(); }
        public void Call(RSBOperation feed) { throw new NotSupportedException(); }
        public void Call(RSBOperation feed, RSBItem inputItem) { throw new NotSupportedException(); }
        public void Call(RSBOperation feed, RSBItem inputItem, RSBCallback cb) { throw new NotSupportedException(); }
        public void Call(RSBOperation feed, RSBItem inputItem, RSBCallback cb, RSBItem outputItem) { throw new NotSupportedException(); }
        public RSBItem[] GetFeed(RSBOperation feed, RSBItem inputItem) { throw new NotSupportedException(); }
        public RSBItem[] GetFeed(RSBOperation feed, RSBItem inputItem, RSBItem metaItem) { throw new NotSupportedException(); }
        public object GetObject(string objName) { throw new NotSupportedException(); }
        public void SetObject(string objName, object objVal) { throw new NotSupportedException(); }
        public RSBIterator Iterate(RSBOperation feed, RSBItem inputItem) { throw new NotSupportedException(); }
        public RSBIterator Iterate(string feed, RSBItem inputItem) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// An item of named, possibly repeated attributes.
    /// </summary>
    internal class OpItem : RSBItem
    {
        private readonly List<string> names = new List<string>();
        private readonly Dictionary<string, List<string>> values = new Dictionary<string, List<string>>();
        public string Title;

        public OpItem(params string[] pairs) { for (int i = 0; i < pairs.Length; i += 2) AppendAttr(pairs[i], pairs[i + 1]); }

        public string GetAttr(string attr) { return GetAttr(attr, 0); }
        public string GetAttr(string attr, int index) { List<string> v; return values.TryGetValue(attr, out v) && index < v.Count ? v[index] : null; }
        public int GetAttrCount(string attr) { List<string> v; return values.TryGetValue(attr, out v) ? v.Count : 0; }
        public string[] ListAttrs() { return names.ToArray(); }
        public string[] ListAttrs(string prefix) { return names.FindAll(n => n.StartsWith(prefix.TrimEnd('*'))).ToArray(); }
        public void SetAttr(string name, string value) { if (!values.ContainsKey(name)) names.Add(name); values[name] = new List<string> { value }; }
        public void AppendAttr(string name, string value) { if (!values.ContainsKey(name)) { names.Add(name); values[name] = new List<string>(); } values[name].Add(value); }
        public void ClearAttrs(string prefix) { foreach (string n in ListAttrs(prefix)) { names.Remove(n); values.Remove(n); } }

        public string GetNamespace(string prefix) { throw new NotSupportedException(); }
        public void SetNamespace(string prefix, string ns) { throw new NotSupportedException(); }
        public void SetAttr(string name, string value, int index) { throw new NotSupportedException(); }
        public void SetAttr(int index, string value) { throw new NotSupportedException(); }
        public void SetAttr(int index, string value, int arrayIndex) { throw new NotSupportedException(); }
        public void CopyFrom(RSBItem item) { throw new NotSupportedException(); }
        public void UseVectorItem(bool type) { throw new NotSupportedException(); }
        public bool IsVectorItem() { return false; }
        public Hashtable GetKeyIndex() { throw new NotSupportedException(); }
        public void SetKeyIndex(Hashtable h) { throw new NotSupportedException(); }
        public ArrayList GetValues() { throw new NotSupportedException(); }
        public void SetValues(ArrayList v) { throw new NotSupportedException(); }
        public int GetAttrIndex(string attr) { return names.IndexOf(attr); }
        public void SetAttrValues(string name, ArrayList value) { throw new NotSupportedException(); }
        public string GetAttr(int index) { return GetAttr(names[index]); }
        public string GetAttr(int index, int arrayIndex) { return GetAttr(names[index], arrayIndex); }
        public int GetAttrCount(int index) { return GetAttrCount(names[index]); }
    }
}
