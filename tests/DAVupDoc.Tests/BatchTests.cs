/*
 * Each test builds a data folder and template with LoadSet and opens a batch-mode main window on
 * it. ValidateData2 checks the data file's rows and stages the hierarchy in an Access database.
 * GenerateData2 then writes one .dsx script per row into the script folder and copies each
 * document there. The tests read back the staged database over ODBC, the generated scripts and the
 * data file's log, so every test unchecks temp-file deletion first.
 */
using System;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using Xunit;

public class BatchTests
{
    [Fact]
    public void GenerateWritesAScriptPerDocumentWithItsPropertiesAndLogsBadRows()
    {
        // Four rows: a full one, b.txt with only four columns, c.txt with six columns and no file
        // on disk, and d.txt in a subfolder. The settings add expiration after 2 years, deletion
        // after 3 years into delete_date, 4 versions and the custom object type Report.
        var set = new LoadSet(
            "a.txt,\"Report, annual\",\"Ann \"\"Q\"\" Lee\",Finance,2020\r\n" +
            "b.txt,Memo,Bob,Sales\r\n" +
            "c.txt,Note,Cy,Sales,2022,extra\r\n" +
            "sub/d.txt,Deep,Di,Sales,2023\r\n", t =>
        {
            t.pExpirationYears = "2";
            t.pDeletionYears = "3";
            t.pDeleteProperty = "delete_date";
            t.pCIM_MaxVersions = 4;
            t.pUseCustomObject = true;
            t.pCustomObject = "Report";
        });
        // Only d.txt is created, so c.txt stays the one missing document that the log must report.
        Directory.CreateDirectory(Path.Combine(set.Dir, "sub"));
        File.WriteAllText(Path.Combine(set.Dir, "sub", "d.txt"), "deep");
        var f = set.MainWindow();
        f.chkDeleteTempFiles.Checked = false;
        f.chkCreateHierarchy.Checked = true;
        f.ValidateData2();
        Assert.False(f.errorsFound);

        // The staged hierarchy: a column level, a quoted literal level and a second column level.
        string db = Fixture.Field<string>(f, "strDatabaseFile");
        // The database path sits in a private field of the form, so it is read by reflection.
        using (var con = new OdbcConnection("Driver={Microsoft Access Driver (*.mdb)};Dbq=" + db))
        {
            con.Open();
            var cmd = new OdbcCommand("select FileBy1, FileBy2, FileBy3 from Hierarchy where FileName='a.txt'", con);
            using (OdbcDataReader r = cmd.ExecuteReader())
            {
                Assert.True(r.Read());
                Assert.Equal(new[] { "Finance", "Archive", "2020" }, new[] { r.GetString(0), r.GetString(1), r.GetString(2) });
            }
        }

        f.GenerateData2();
        // Scripts are named by the row's index and the file's name: row 0 gives 0_a.txt.dsx, and
        // row 3 gives 3_d.txt.dsx.
        string script = File.ReadAllText(Path.Combine(set.ScriptDir, "0_a.txt.dsx"));
        Assert.Contains("setparam server " + set.Repository + Environment.NewLine, script);
        Assert.Contains("login \"loader\" \"secret\"", script);
        Assert.Contains("search \"title=Finance\" entity=Collection max_hits=1", script);
        Assert.Contains("mkdir \"Archive\"", script);
        Assert.Contains("lcd \"" + set.Dir + "\"", script);
        Assert.Contains("lcd \"" + set.ScriptDir + "\"", script);
        Assert.Contains("put \"a.txt\" \"type=Report\"", script);
        // Single also asserts that the script holds exactly one setprops line.
        string setprops = script.Split('\n').Single(l => l.StartsWith("setprops"));
        Assert.StartsWith("setprops \"Report-%DSHandle%\"", setprops);
        Assert.Contains("\"title=Report, annual\"", setprops);
        Assert.Contains("\"author=Ann \"\"Q\"\" Lee\"", setprops);
        // The expression {YEAR}-{Dept} turns into the current year, a dash and the row's Dept
        // value, here Finance.
        Assert.Contains("\"description=" + DateTime.Now.Year + "-Finance\"", setprops);
        // Only the year and the dash are checked: the current year plus the 2 and 3 years set
        // above.
        Assert.Contains("\"expiration_date=" + (DateTime.Now.Year + 2) + "-", setprops);
        Assert.Contains("\"delete_date=" + (DateTime.Now.Year + 3) + "-", setprops);
        Assert.Contains("\"max_versions=4\"", setprops);
        Assert.True(File.Exists(Path.Combine(set.ScriptDir, "1_b.txt.dsx")));
        // A document in a folder below the load path: its script and copy go by its file name.
        Assert.Contains("put \"d.txt\" \"type=Report\"", File.ReadAllText(Path.Combine(set.ScriptDir, "3_d.txt.dsx")));
        Assert.Equal("deep", File.ReadAllText(Path.Combine(set.ScriptDir, "d.txt")));

        string log = File.ReadAllText(Path.Combine(set.Dir, "logs", "data.csv.log"));
        Assert.Contains("Line 3: Expecting 5 columns but found 4 columns. Missing columns assumed to be null.", log);
        Assert.Contains("Line 4: Expecting 5 columns but found 6 columns. Extra columns ignored.", log);
        Assert.Contains("ERROR: File does not exist:\r\n    c.txt", log);
    }
    [Fact]
    public void ADateValueKeepsItsDayInEveryTimeZone()
    {
        // At any hour, one of the two zones lies on another day than UTC.
        foreach (string zone in new[] { "Etc/GMT-14", "Etc/GMT+12" })
        {
            // The Title column holds a date, and it must reach the script as 2021-3-5 whatever the
            // local zone is.
            var set = new LoadSet("a.txt,3/5/2021,Ann,Finance,2020\r\n");
            var f = set.MainWindow();
            f.chkDeleteTempFiles.Checked = false;
            // TZ is set and the zone cache cleared before the run, and both are restored in
            // finally so later tests use the default zone.
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
            try
            {
                f.ValidateData2();
                f.GenerateData2();
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", null);
                TimeZoneInfo.ClearCachedData();
            }
            Assert.Contains("\"title=2021-3-5T", File.ReadAllText(Path.Combine(set.ScriptDir, "0_a.txt.dsx")));
        }
    }
    [Fact]
    public void ADocumentFoundOnlyAtItsExpandedFileNameIsLoadedFromThere()
    {
        // The row names gone.txt, which does not exist, but the FileName field is mapped to the
        // expression {Author}, whose value in this row is b.txt.
        var set = new LoadSet("gone.txt,Memo,b.txt,Sales,2021\r\n", t =>
        {
            // Mapping row 0 is the FileName column, the first column of the header.
            t.getDataTable().Rows[0]["IsExpression"] = true;
            t.getDataTable().Rows[0]["ExpressionValue"] = "{Author}";
        });
        var f = set.MainWindow();
        f.chkDeleteTempFiles.Checked = false;
        f.ValidateData2();
        f.GenerateData2();
        Assert.True(f.bProcessComplete);
        Assert.Equal("second document", File.ReadAllText(Path.Combine(set.ScriptDir, "b.txt.txt")));
    }
}
