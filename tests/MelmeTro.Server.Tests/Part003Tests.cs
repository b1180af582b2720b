using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Common.CommandTrees;
using System.Data.Common.CommandTrees.ExpressionBuilder;
using System.Data.Metadata.Edm;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using App.Data.Sql;
using Xunit;

namespace MelmeTro.Server.Tests
{
    /// <summary>
    /// Command trees over a store model of one table, turned into SQL by SqlGenerator and run by SQLite.
    /// </summary>
    public class Part003Tests : IDisposable
    {
        private readonly MetadataWorkspace workspace;
        private readonly EntitySet people;
        private readonly SQLiteConnection connection = new SQLiteConnection("Data Source=:memory:");

        public Part003Tests()
        {
            workspace = StoreModel("people", new[] { "id", "name" }, out people);
            connection.Open();
            Run("CREATE TABLE people (id INTEGER, name TEXT)", null);
            Run("INSERT INTO people (id, name) VALUES (1, 'Ann'), (2, 'Bob')", null);
        }

        /// <summary>The store metadata of one table, whose first column is its Int32 key and the others strings.</summary>
        internal static MetadataWorkspace StoreModel(string table, string[] columns, out EntitySet people)
        {
            MetadataWorkspace workspace = new MetadataWorkspace();
            // Entity Framework loads this metadata from a store schema; Mono's System.Data.Entity holds no schema
            // definitions to read one with, so the test makes the store metadata of one table as the loader would.
            EdmMember[] members = columns.Select((c, i) => (EdmMember)Tree<EdmProperty>(c, TypeUsage.CreateDefaultTypeUsage(PrimitiveType.GetEdmPrimitiveType(i == 0 ? PrimitiveTypeKind.Int32 : PrimitiveTypeKind.String)))).ToArray();
            EntityType person = Tree<EntityType>("row", "Store", DataSpace.SSpace, new[] { columns[0] }, members);
            people = Tree<EntitySet>(table, "main", table, null, person);
            EntityContainer container = Tree<EntityContainer>("StoreContainer", DataSpace.SSpace);
            typeof(EntityContainer).GetMethod("AddEntitySetBase", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(container, new object[] { people });
            typeof(GlobalItem).GetMethod("SetReadOnly", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(container, null);
            EdmItemCollection model = new EdmItemCollection(new System.Xml.XmlReader[0]);
            StoreItemCollection store = Tree<StoreItemCollection>(SQLiteFactory.Instance, typeof(EdmItemCollection).Assembly.GetType("System.Data.Metadata.Edm.EdmProviderManifest").GetProperty("Instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null), "SQLite");
            workspace.RegisterItemCollection(model);
            workspace.RegisterItemCollection(store);
            // Trees over the store need a mapping beside it; the generator reads none of it.
            var mapping = (ItemCollection)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(EdmItemCollection).Assembly.GetType("System.Data.Mapping.StorageMappingItemCollection"));
            typeof(ItemCollection).GetField("_space", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(mapping, DataSpace.CSSpace);
            mapping.GetType().GetField("m_edmCollection", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(mapping, model);
            mapping.GetType().GetField("m_storeItemCollection", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(mapping, store);
            workspace.RegisterItemCollection(mapping);
            return workspace;
        }

        public void Dispose()
        {
            connection.Dispose();
        }

        private object Run(string sql, Dictionary<string, object> parameters)
        {
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                if (parameters != null)
                    foreach (KeyValuePair<string, object> parameter in parameters)
                        command.Parameters.AddWithValue("@" + parameter.Key, parameter.Value);
                return command.ExecuteScalar();
            }
        }

        // Entity Framework makes its command trees and metadata itself (their constructors are internal): the test makes them the same way.
        internal static T Tree<T>(params object[] arguments)
        {
            return (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, arguments, null);
        }

        private static string Generate(DbCommandTree tree)
        {
            CommandType commandType;
            string sql = SqlGenerator.GenerateCommand(tree, new List<Parameter>(), out commandType);
            Assert.Equal(CommandType.Text, commandType);
            return sql;
        }

        [Fact]
        public void QueryTreeGivesASelectThatSqliteRuns()
        {
            DbExpressionBinding binding = people.Scan().BindAs("p");
            DbExpression filter = binding.Filter(binding.Variable.Property("id").Equal(DbExpression.FromInt32(2)));
            DbExpressionBinding filtered = filter.BindAs("f");
            DbExpression projection = filtered.Project(DbExpressionBuilder.NewRow(new[] { new KeyValuePair<string, DbExpression>("n", filtered.Variable.Property("name")) }));
            string sql = Generate(Tree<DbQueryCommandTree>(workspace, DataSpace.SSpace, projection, false));
            Assert.Equal("SELECT [name] AS [n] FROM [people] WHERE ([id] = 2)", sql);
            Assert.Equal("Bob", Run(sql, null));
        }

        [Fact]
        public void NestedProjectionsKeepTheSourceColumnUnderTheOuterName()
        {
            DbExpressionBinding binding = people.Scan().BindAs("p");
            DbExpressionBinding sorted = binding.Sort(new[] { binding.Variable.Property("name").ToSortClauseDescending() }).BindAs("s");
            DbExpressionBinding inner = sorted.Project(DbExpressionBuilder.NewRow(new[] { new KeyValuePair<string, DbExpression>("n", sorted.Variable.Property("name")), new KeyValuePair<string, DbExpression>("C1", DbExpression.FromInt32(7)) })).BindAs("i");
            DbExpression outer = inner.Project(DbExpressionBuilder.NewRow(new[] { new KeyValuePair<string, DbExpression>("m", inner.Variable.Property("n")), new KeyValuePair<string, DbExpression>("C1", inner.Variable.Property("C1")) }));
            string sql = Generate(Tree<DbQueryCommandTree>(workspace, DataSpace.SSpace, outer.Limit(DbExpression.FromInt32(1)), false));
            Assert.Equal("SELECT [name] AS [m], 7 AS [C1] FROM [people] ORDER BY [name] DESC LIMIT 1", sql);
            Assert.Equal("Bob", Run(sql, null));
        }

        [Fact]
        public void InsertTreeGivesAnInsertWithParametersThatSqliteRuns()
        {
            DbExpressionBinding target = people.Scan().BindAs("target");
            TypeUsage text = people.ElementType.Properties["name"].TypeUsage;
            var setClauses = new List<DbModificationClause>
            {
                Tree<DbSetClause>(target.Variable.Property("id"), DbExpression.FromInt32(3)),
                Tree<DbSetClause>(target.Variable.Property("name"), text.Parameter("name")),
            };
            string sql = Generate(Tree<DbInsertCommandTree>(workspace, DataSpace.SSpace, target, setClauses.AsReadOnly(), null));
            Assert.Equal("INSERT INTO [people] ([id], [name]) VALUES (3, @name)", sql);
            Run(sql, new Dictionary<string, object> { { "name", "Cid" } });
            Assert.Equal("Cid", Run("SELECT name FROM people WHERE id = 3", null));
        }

        [Fact]
        public void UpdateAndDeleteTreesGiveStatementsWhosePredicateSqliteApplies()
        {
            DbExpressionBinding target = people.Scan().BindAs("target");
            DbExpression isBob = target.Variable.Property("id").Equal(DbExpression.FromInt32(2));
            var setClauses = new List<DbModificationClause> { Tree<DbSetClause>(target.Variable.Property("name"), DbExpression.FromString("Bea")) };
            string update = Generate(Tree<DbUpdateCommandTree>(workspace, DataSpace.SSpace, target, isBob, setClauses.AsReadOnly(), null));
            Run(update, null);
            Assert.Equal("Bea", Run("SELECT name FROM people WHERE id = 2", null));
            string delete = Generate(Tree<DbDeleteCommandTree>(workspace, DataSpace.SSpace, target, isBob));
            Run(delete, null);
            Assert.Equal(1L, Run("SELECT COUNT(*) FROM people", null));
        }
    }
}
