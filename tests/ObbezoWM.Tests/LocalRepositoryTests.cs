/*
 * Runs the local repository against a real SQLite file and checks its round trips. xUnit builds a
 * new class instance for each test, so each test gets its own temporary database file through
 * FileDb. Dispose then resets the async connection pool before deleting that file. The tests cover
 * four areas: inserting, updating and deleting a login; creating or updating a setting by key;
 * filtering and clearing barcodes; and reading child rows only when asked.
 */
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.Models.SQLite;
using Obbezo.WM.SQLite;
using SQLite;
using Xunit;

namespace ObbezoWM.Tests;

/// <summary>
/// The local repository on a real SQLite file: the stored login, settings and the barcode table.
/// </summary>
public class LocalRepositoryTests : IDisposable
{
    class FileDb : ISQLite
    {
        /// <summary>
        /// A new GUID in the file name keeps separate test instances from sharing a database file.
        /// </summary>
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"wm-{Guid.NewGuid():N}.db3");
        /// <summary>
        /// Create lets the first connection make the file, and SharedCache lets connections to the
        /// same file share one cache.
        /// </summary>
        const SQLiteOpenFlags Flags = SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache;
        /// <summary>
        /// The third argument makes sqlite-net store DateTime values as ticks; the sync connection
        /// below uses the same path, flags and setting, so both see the same data.
        /// </summary>
        public SQLiteAsyncConnection GetAsyncConnection() => new SQLiteAsyncConnection(Path, Flags, true);
        public SQLiteConnection GetConnection() => new SQLiteConnection(Path, Flags, true);
    }

    readonly FileDb db = new FileDb();
    readonly WHM_SQLLiteRepository repo;

    public LocalRepositoryTests() => repo = new WHM_SQLLiteRepository(db);

    public void Dispose()
    {
        // The pool keeps async connections open on the file, so resetting it comes before
        // File.Delete releases the file.
        SQLiteAsyncConnection.ResetPool();
        File.Delete(db.Path);
    }

    [Fact]
    public async Task Login_row_is_saved_found_updated_and_deleted()
    {
        var login = new UserLogin { Username = "anna", CompanyID = 1, WebAPIURL = "http://127.0.0.1:5080/api/" };
        await repo.Insert(login, true);
        // Insert is expected to write the generated key back into the object; the update and
        // delete below find the row through this ID.
        Assert.True(login.ID > 0);

        login.WarehouseName = "Main";
        await repo.Update(login, true);
        var stored = await repo.SingleOrDefault<UserLogin>(c => c.Username == "anna" && c.CompanyID == 1);
        Assert.Equal(login.ID, stored.ID);
        Assert.Equal("Main", stored.WarehouseName);

        // DeleteByID returns the number of rows removed, so 1 means only the login row matched its
        // ID.
        Assert.Equal(1, await repo.DeleteByID(stored));
        Assert.Null(await repo.SingleOrDefault<UserLogin>(c => c.ID == login.ID));
    }

    [Fact]
    public async Task Setting_is_created_once_then_changed_in_place()
    {
        // The first call finds no row for the key, so its action must set Key as well as Value;
        // the second call finds that row and only changes Value.
        await repo.CreateUpdateRecord<Setting>(c => c.Key == "LastBTDevice", s => { s.Key = "LastBTDevice"; s.Value = "A"; });
        await repo.CreateUpdateRecord<Setting>(c => c.Key == "LastBTDevice", s => s.Value = "B");

        // A count of 1 shows that the second call updated the row rather than inserting another.
        Assert.Equal(1, await repo.QueryCount<Setting>(c => c.Key == "LastBTDevice"));
        Assert.Equal("B", repo.SingleOrDefaultSync<Setting>(c => c.Key == "LastBTDevice").Value);
        // A key with no row gives null rather than an exception.
        Assert.Null(await repo.SingleOrDefault<Setting>(c => c.Key == "Missing"));
    }

    [Fact]
    public async Task Barcodes_are_filtered_and_cleared()
    {
        await repo.InsertAll(new[]
        {
            new Barcode { Value = "BIN-A1", DisplayName = "A1", Type = BarcodeType.Location },
            new Barcode { Value = "ITEM-1", DisplayName = "Item 1", Type = BarcodeType.StockItem }
        });

        var bins = await repo.QueryList<Barcode>(c => c.Type == BarcodeType.Location);
        Assert.Equal("A1", Assert.Single(bins).DisplayName);
        // QueryList with no filter returns every row, so both barcodes are counted.
        Assert.Equal(2, (await repo.QueryList<Barcode>()).Count);

        await repo.ClearTable<Barcode>();
        Assert.Equal(0, await repo.QueryCount<Barcode>());
    }

    [Fact]
    public async Task Children_are_written_and_read_with_their_parent()
    {
        // The child values are passed inside the parent and are expected to be written with it.
        await repo.Insert(new SOPAnalysisCode { AnalysisCodeID = 7, AnalysisCode = "REGION", SOPAnalysisCodeValues = new() { new SOPAnalysisCodeValue { ListValue = "North" }, new SOPAnalysisCodeValue { ListValue = "South" } } });

        // The extra true asks for the children to be loaded; a plain QueryList, checked below,
        // leaves the list null.
        var code = await repo.SingleOrDefault<SOPAnalysisCode>(c => c.AnalysisCodeID == 7, true);
        // OrderBy removes any dependence on the order in which the child rows come back.
        Assert.Equal(new[] { "North", "South" }, code.SOPAnalysisCodeValues.Select(v => v.ListValue).OrderBy(v => v));
        Assert.Null((await repo.QueryList<SOPAnalysisCode>()).Single().SOPAnalysisCodeValues);
    }
}
