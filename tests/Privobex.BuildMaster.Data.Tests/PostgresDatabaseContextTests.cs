using System.Data;
using Microsoft.Data.SqlClient.Server;
using Npgsql;
using Privobex.BuildMaster.Data;
using Privobex.Data;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>Creates the small procedures the tests call, once, on the server tests/run starts.</summary>
public sealed class TestDatabase
{
    public static string ConnectionString => Environment.GetEnvironmentVariable("BUILDMASTER_TEST_POSTGRES")
        ?? throw new InvalidOperationException("BUILDMASTER_TEST_POSTGRES is not set: run the tests with tests/run, which starts PostgreSQL.");

    public TestDatabase()
    {
        using var conn = new NpgsqlConnection(ConnectionString);
        conn.Open();
        using var cmd = new NpgsqlCommand("""
            DROP TABLE IF EXISTS "DataTest_Items", "RemoteRepositories", "RemoteRepositoryBranches";
            CREATE TABLE "DataTest_Items" ("Item_Id" serial PRIMARY KEY, "Item_Name" varchar(50) NOT NULL, "Active_Indicator" boolean NOT NULL, "Created_Date" timestamptz NOT NULL DEFAULT now());
            CREATE FUNCTION "DataTest_CreateOrUpdateItem"("Item_Name" varchar, "Active_Indicator" boolean, INOUT "Item_Id" integer) AS $$
            BEGIN
                IF "Item_Id" IS NULL THEN
                    INSERT INTO "DataTest_Items" ("Item_Name", "Active_Indicator") VALUES ($1, $2) RETURNING "DataTest_Items"."Item_Id" INTO "Item_Id";
                ELSE
                    UPDATE "DataTest_Items" I SET "Item_Name" = $1, "Active_Indicator" = $2 WHERE I."Item_Id" = $3;
                END IF;
            END $$ LANGUAGE plpgsql;
            CREATE FUNCTION "DataTest_GetItems"("Active_Indicator" boolean)
                RETURNS TABLE ("Item_Id" integer, "Item_Name" varchar, "Active_Indicator" boolean, "Created_Date" timestamptz) AS $$
                SELECT * FROM "DataTest_Items" I WHERE $1 IS NULL OR I."Active_Indicator" = $1 ORDER BY I."Item_Id"
            $$ LANGUAGE sql;
            CREATE FUNCTION "DataTest_SumEntries"("Entries_Table" jsonb, INOUT "Entry_Count" integer, INOUT "Value_Total" integer) AS $$
                SELECT count(*)::integer, sum((e->>'Entry_Value')::integer)::integer FROM jsonb_array_elements($1) e
            $$ LANGUAGE sql;
            CREATE PROCEDURE "DataTest_Fail"("Message_Text" varchar) AS $$
            BEGIN
                RAISE EXCEPTION '%', $1;
            END $$ LANGUAGE plpgsql;
            CREATE TABLE "RemoteRepositories" ("SecureResource_Id" integer PRIMARY KEY, "Repository_Url" varchar(200));
            CREATE TABLE "RemoteRepositoryBranches" ("SecureResource_Id" integer, "Branch_Name" varchar(200));
            INSERT INTO "RemoteRepositories" VALUES (7, 'http://127.0.0.1/a.git'), (8, 'http://127.0.0.1/b.git');
            INSERT INTO "RemoteRepositoryBranches" VALUES (7, 'main'), (7, 'dev'), (8, 'other');
            """, conn);
        cmd.ExecuteNonQuery();
    }
}

/// <summary>The product's Postgres context with the test server's connection string, its calls made reachable.</summary>
public sealed class TestContext(bool keepConnection = false) : PostgresDatabaseContext(keepConnection)
{
    protected override string GetConnectionString() => TestDatabase.ConnectionString;
    public void NonQuery(string name, params GenericDbParameter[] args) => this.ExecuteNonQuery(name, args);
    public T Scalar<T>(string name, int outputIndex, params GenericDbParameter[] args) => this.ExecuteScalar<T>(name, args, outputIndex);
    public Task<IList<T>> TableAsync<T>(string name, params GenericDbParameter[] args) => this.ExecuteTableAsync<T>(name, args);
    public IEnumerable<T> Table<T>(string name, params GenericDbParameter[] args) => this.EnumerateTable<T>(name, args);
    public IDbDataResult Run(string name, params GenericDbParameter[] args) => this.Execute(name, args, DatabaseCommandReturnType.TableSet);
}

public sealed class Item
{
    public int Item_Id { get; set; }
    public string Item_Name { get; set; }
    public YNIndicator Active_Indicator { get; set; }
    public DateTime Created_Date { get; set; }
}
public sealed class Entry(string name, int value) : ITableValuedInput
{
    private static readonly SqlMetaData[] Columns = [new("Entry_Name", SqlDbType.VarChar, 50), new("Entry_Value", SqlDbType.Int)];
    public SqlDataRecord ToSqlDataRecord()
    {
        var record = new SqlDataRecord(Columns);
        record.SetString(0, name);
        record.SetInt32(1, value);
        return record;
    }
}
public sealed class RemoteRepository
{
    public int SecureResource_Id { get; set; }
    public string Repository_Url { get; set; }
}
public sealed class RemoteRepositoryBranch
{
    public int SecureResource_Id { get; set; }
    public string Branch_Name { get; set; }
}

public sealed class PostgresDatabaseContextTests(TestDatabase db) : IClassFixture<TestDatabase>
{
    private static GenericDbParameter[] ItemArgs(string name, YNIndicator? active, int? id) =>
    [
        new("@Item_Name", DbType.AnsiString, 50, ParameterDirection.Input, name),
        new("@Active_Indicator", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, active),
        new("@Item_Id", DbType.Int32, -1, ParameterDirection.InputOutput, id)
    ];

    [Fact]
    public void InputAndOutputParameters()
    {
        using var ctx = new TestContext();
        var id = ctx.Scalar<int?>("DataTest_CreateOrUpdateItem", 2, ItemArgs("first", YNIndicator.Yes, null));
        Assert.NotNull(id);

        var args = ItemArgs("renamed", YNIndicator.No, id);
        Assert.Equal(id, ctx.Scalar<int?>("DataTest_CreateOrUpdateItem", 2, args));
        var row = Assert.Single(ctx.Table<Item>("DataTest_GetItems", new GenericDbParameter("@Active_Indicator", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, null)), i => i.Item_Id == id);
        Assert.Equal("renamed", row.Item_Name);
        Assert.Equal(YNIndicator.No, row.Active_Indicator);
    }

    [Fact]
    public async Task RowsMappedByColumnName()
    {
        using var ctx = new TestContext();
        var yes = ctx.Scalar<int?>("DataTest_CreateOrUpdateItem", 2, ItemArgs("active one", YNIndicator.Yes, null));
        var no = ctx.Scalar<int?>("DataTest_CreateOrUpdateItem", 2, ItemArgs("inactive one", YNIndicator.No, null));

        var rows = await ctx.TableAsync<Item>("DataTest_GetItems", new GenericDbParameter("@Active_Indicator", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, YNIndicator.Yes));

        var row = Assert.Single(rows, r => r.Item_Id == yes);
        Assert.Equal("active one", row.Item_Name);
        Assert.Equal(YNIndicator.Yes, row.Active_Indicator);
        Assert.True(DateTime.UtcNow - row.Created_Date.ToUniversalTime() < TimeSpan.FromMinutes(5));
        Assert.DoesNotContain(rows, r => r.Item_Id == no || r.Active_Indicator == YNIndicator.No);
    }

    [Fact]
    public void TableValuedArgument()
    {
        using var ctx = new TestContext();
        var args = new GenericDbParameter[]
        {
            new("@Entries_Table", new[] { new Entry("a", 2), new Entry("b\0", 5) }),
            new("@Entry_Count", DbType.Int32, -1, ParameterDirection.InputOutput, null),
            new("@Value_Total", DbType.Int32, -1, ParameterDirection.InputOutput, null)
        };

        Assert.Equal(2, ctx.Scalar<int?>("DataTest_SumEntries", 1, args));
        Assert.Equal(7, args[2].Value);
    }

    [Fact]
    public void SeveralResultSets()
    {
        using var ctx = new TestContext();
        var args = new[] { new GenericDbParameter("@SecureResource_Id", DbType.Int32, -1, ParameterDirection.Input, 7) };
        using var result = ctx.Run("RemoteRepositories_GetRemoteRepository", args);

        var repositories = DatabaseContext.ReadAndAdvance<RemoteRepository>(result);
        var branches = DatabaseContext.ReadAndAdvance<RemoteRepositoryBranch>(result);
        result.CopyOutputValues(args);

        Assert.Equal("http://127.0.0.1/a.git", Assert.Single(repositories).Repository_Url);
        Assert.Equal(["dev", "main"], branches.Select(b => b.Branch_Name).OrderBy(n => n));
    }

    [Fact]
    public void ServerErrorReachesCaller()
    {
        using var ctx = new TestContext();
        var ex = Assert.Throws<PostgresException>(() => ctx.NonQuery("DataTest_Fail", new GenericDbParameter("@Message_Text", DbType.AnsiString, 200, ParameterDirection.Input, "no such release")));
        Assert.Equal("no such release", ex.MessageText);
    }

    [Fact]
    public void RolledBackTransactionLeavesNothing()
    {
        using var ctx = new TestContext();
        ctx.BeginTransaction();
        var id = ctx.Scalar<int?>("DataTest_CreateOrUpdateItem", 2, ItemArgs("rolled back", YNIndicator.Yes, null));
        Assert.Contains(ctx.Table<Item>("DataTest_GetItems", new GenericDbParameter("@Active_Indicator", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, null)), i => i.Item_Id == id);
        ctx.RollbackTransaction();

        Assert.DoesNotContain(ctx.Table<Item>("DataTest_GetItems", new GenericDbParameter("@Active_Indicator", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, null)), i => i.Item_Id == id);
    }
}
