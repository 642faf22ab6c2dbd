/*
 * xUnit tests for the engine that AppHost connects to and for the classes that query it.
 * HostFixture gives each test an AppHost on a new temp folder path, connects it and disposes it at
 * the end. Its Insert method turns name/value pairs into a written row. The tests cover store
 * writes, queries, updates, commit and rollback, the page client, native library load errors and
 * TransferRequest preparation. Parallel runs are turned off for the whole assembly because the
 * fixtures set the process-wide current directory.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A host on a fresh work folder with the engine stand-in connected.</summary>
public sealed class HostFixture : IDisposable
{
    internal readonly AppHost Host;
    /// <summary>
    /// NewFolder only composes a unique path; it does not create the folder.
    /// </summary>
    public readonly string Folder = JobTests.NewFolder();

    public HostFixture()
    {
        // Sets the process-wide current directory, which is one reason tests in this assembly run
        // one at a time.
        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        Host = new AppHost(Folder);
        Host.Connect();
    }

    internal void Insert(string table, params object[] nameValues)
    {
        ArgumentList row = new ArgumentList();
        // nameValues alternates column name and value; an odd count throws
        // IndexOutOfRangeException when the last value is read.
        for (int i = 0; i < nameValues.Length; i += 2)
        {
            object v = nameValues[i + 1];
            // Strings go through Condition.FromString, DateTime and bool keep their own kinds, and
            // every other value is tagged Int32, so a long or double is still written as Int32.
            Condition c = v is string ? Condition.FromString((string)v) : v is DateTime ? new Condition(BinaryStream.ValueKind.DateTime, v)
                : v is bool ? new Condition(BinaryStream.ValueKind.Boolean, v) : new Condition(BinaryStream.ValueKind.Int32, v);
            // Each pair becomes an Equal argument, and ExecuteWrite takes the whole list as one
            // row.
            row.AddArgument((string)nameValues[i], FilterKind.Equal, c);
        }
        Host.Store.ExecuteWrite(table, row);
    }

    public void Dispose() { Host.Dispose(); }
}

public class EngineTests
{
    [Fact]
    public void WriteThenQueryReturnsWhatWasStored()
    {
        using (var f = new HostFixture())
        {
            f.Insert("T", "Name", "alpha", "N", 1);
            f.Insert("T", "Name", "beta", "N", 2);
            f.Insert("T", "Name", "gamma", "N", 3);
            Assert.Equal(3, f.Host.Store.ExecuteCount("T"));
            var filter = DataAccess.QueryHelper.BuildFilter(new[] { "N>=2" });
            // Only N values 2 and 3 pass the filter, and sorting N descending puts gamma (3)
            // before beta (2).
            DataTable rows = DataAccess.QueryTable(f.Host.Store, "T", filter, null, new ParameterList { new ParamItem("N", SortDirection.Descending) }, 0, -1, true);
            Assert.Equal(new[] { "gamma", "beta" }, new[] { rows.Rows[0]["Name"], rows.Rows[1]["Name"] });
            Assert.True(f.Host.Store.ExecuteCheck("T", DataAccess.QueryHelper.BuildFilter(new[] { "Name='beta'" })));
            var update = DataAccess.QueryHelper.BuildFilter(new[] { "Name='beta'", "N=20" });
            // The list holds both the match condition and the new value; one row is expected to
            // change and to read back as 20.
            Assert.Equal(1, f.Host.Store.ExecuteUpdate("T", update));
            Assert.Equal(20, DataAccess.OpenCursor(f.Host.Store, "T", DataAccess.QueryHelper.BuildFilter(new[] { "Name='beta'" }), null, null, 0, -1).GetField("N").AsInt32());
            f.Host.Store.Commit();
            f.Insert("T", "Name", "delta", "N", 4);
            // The rollback drops only delta, which was written after the commit, so the count is
            // back to three.
            f.Host.Store.Rollback();
            Assert.Equal(3, f.Host.Store.ExecuteCount("T"));
            f.Host.Bridge.SendText("hello");
            Assert.Equal("hello", f.Host.Bridge.QueryText());
            f.Host.Store.SetCount(7);
            Assert.Equal(7, f.Host.Store.GetCount());
        }
    }

    [Fact]
    public void PageClientReadsThePagesTable()
    {
        using (var f = new HostFixture())
        {
            f.Insert("Pages", "Title", "one", "Path", "/a", "Author", "me", "Version", "2", "ReadOnly", true, "Description", "first");
            f.Insert("Pages", "Title", "two", "Path", "/b", "Author", "you", "Version", "3", "ReadOnly", false, "Description", "second");
            PageClient pages = f.Host.Bridge.QueryPayload();
            Assert.True(pages.HasPage("two"));
            Assert.Equal("second", pages.GetTextByName("two"));
            // Index 1 is the second inserted page, so the list is expected to keep insertion
            // order.
            Assert.Equal("/b", pages.GetPageList()[1].Value);
            PageInfo info = pages.GetPageInfo("one");
            Assert.Equal(new object[] { "one", "/a", "me", "2", true, "first" }, new object[] { info.title, info.path, info.author, info.version, info.isReadOnly, info.description });
            pages.Refresh();
            Assert.Equal((Page)1, pages.FetchCurrentPage());
            Assert.Equal(2, pages.GetPageSummary().count);
            // Handle 1 is expected to name the second page, "two".
            Assert.Equal("two", pages.GetTextByHandle((IntPtr)1));
        }
    }

    [Fact]
    public void LoadErrors()
    {
        var bridge = new NativeBridge();
        // A missing file gives FileNotFound, and the bridge then stays uninitialized, so the
        // following QueryText gives NotInitialized.
        Assert.Equal(ErrorCode.FileNotFound, Assert.Throws<NativeLoadException>(() => bridge.Initialize("/no/such/lib.so", "/tmp", NltHelper.Default)).Code);
        Assert.Equal(ErrorCode.NotInitialized, Assert.Throws<NativeLoadException>(() => bridge.QueryText()).Code);
        string notLibrary = Path.GetTempFileName();
        // GetTempFileName creates an empty file, which exists but is not a library, so loading
        // fails with LoadFailed.
        Assert.Equal(ErrorCode.LoadFailed, Assert.Throws<NativeLoadException>(() => bridge.Initialize(notLibrary, "/tmp", NltHelper.Default)).Code);
    }

    [Fact]
    public void TransferPreparation()
    {
        using (var f = new HostFixture())
        {
            var request = new TransferRequest(f.Host, ImportMode.First, false);
            // No lookup row exists yet, so preparation fails.
            Assert.False(request.PrepareSource());
            // Only a previous-year lookup is added, so success depends on the fallback year.
            f.Insert(DataAccess.LookupTable, "ID", 5, "Year", DateTime.Now.Year - 1);
            f.Insert(StringTable.wd(1285501861), "Name", "row");
            Assert.True(request.PrepareSource());
            Assert.Equal(1, request.GetResultTable().Rows.Count);
            // The import source leaves out rows flagged -1 and keeps its sort order.
            Action<string, int, int> source = (name, flag, order) => f.Insert(f.Host.GetSession().GetSourceTable(), StringTable.wd(1285512407), Guid.NewGuid().ToString(),
                StringTable.wd(1285512285), 1, StringTable.wd(1285512369), "x", StringTable.wd(1285512257), name, StringTable.wd(1285512250), flag, StringTable.wd(1285501467), order);
            // A (flag 0, order 2), B (flag -1) and C (flag 1, order 1) are inserted; B is dropped
            // and C sorts before A.
            source("A", 0, 2);
            source("B", -1, 1);
            source("C", 1, 1);
            var fromSource = new TransferRequest(f.Host, ImportMode.DataSource, false);
            Assert.True(fromSource.PrepareSource());
            Assert.Equal(new object[] { "C", "A" }, fromSource.GetResultTable().Rows.Cast<DataRow>().Select(r => r[StringTable.wd(1285512257)]).ToArray());
        }
    }
}
