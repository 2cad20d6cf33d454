/*
 * Checks the readers of data files and the zip step. CSVToDataTableClass turns a CSV into rows and
 * a list of field names, and frmDBView shows the fields and rows of comma- and tab-separated
 * files. CFProcess packs a folder into a zip.
 */
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using CFDSIntakeLib;
using DAVupDoc;
using Xunit;

public class DataFileTests
{
    [Fact]
    public void CsvFieldsInQuotesKeepCommasAndDoubledQuotes()
    {
        string dir = Fixture.NewFolder();
        string csv = Path.Combine(dir, "data.csv");
        // The header has a quoted name with a comma, and the first row has a quoted comma, doubled
        // quotes and an empty last field.
        File.WriteAllText(csv, "Name,\"Note, long\",Note_x\r\n\"Smith, J\",\"say \"\"hi\"\"\",\r\nLee,plain,x\r\n");
        var convert = new CSVToDataTableClass();

        DataTable data = convert.Convert(csv, "MyTable", ",");
        Assert.Equal(new[] { "Name", "Note, long", "Note_x" }, data.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        Assert.Equal(2, data.Rows.Count);
        Assert.Equal(new object[] { "Smith, J", "say \"hi\"", "" }, data.Rows[0].ItemArray);
        Assert.Equal(new object[] { "Lee", "plain", "x" }, data.Rows[1].ItemArray);

        DataTable fields = convert.GetFieldNames(csv, "MyTable", ",");
        Assert.Equal(new[] { "Name", "Note, long", "Note_x" }, fields.Rows.Cast<DataRow>().Select(r => r["Field Name"]));

        // Fields come back joined by tabs, without their quotes and with doubled quotes made
        // single, so the empty last field leaves a trailing tab.
        Assert.Equal("Smith, J\tsay \"hi\"\t", convert.ProcessCSV_String("\"Smith, J\",\"say \"\"hi\"\"\","));
    }

    [Fact]
    public void DatabaseViewShowsFieldsAndRowsOfCsvAndTabFiles()
    {
        string dir = Fixture.NewFolder();
        string csv = Path.Combine(dir, "a.csv");
        // The CSV ends its lines with a bare newline, and its second row has one field more than
        // the header.
        File.WriteAllText(csv, "Id,\"Title, full\"\n1,\"One, two\"\n2,Two,extra\n");
        string txt = Path.Combine(dir, "b.txt");
        // In the tab file a comma is plain text, so "One, two" stays one field.
        File.WriteAllText(txt, "Id\tTitle\r\n1\tOne, two\r\n2\tTwo\textra\r\n");

        foreach (string file in new[] { csv, txt })
        {
            using (var view = new frmDBView(file))
            {
                var fields = (DataTable)Fixture.Field<DataGrid>(view, "gridFields").DataSource;
                var data = (DataTable)Fixture.Field<DataGrid>(view, "gridData").DataSource;
                Assert.Equal("Id", fields.Rows[0]["Field Name"]);
                Assert.Equal(file == csv ? "Title, full" : "Title", fields.Rows[1]["Field Name"]);
                Assert.Equal(new object[] { "1", "One, two" }, data.Rows[0].ItemArray);
                // A row longer than the header shows the header's columns; line ends end rows.
                Assert.Equal(new object[] { "2", "Two" }, data.Rows[1].ItemArray);
                Assert.Equal(2, data.Rows.Count);
            }
            // The viewer leaves the file free for writing.
            File.AppendAllText(file, "");
        }
    }

    [Fact]
    public void ZipHoldsTheFolderFilesWithRelativePathsButNotItself()
    {
        string dir = Fixture.NewFolder();
        File.WriteAllText(Path.Combine(dir, "a.xml"), "<a/>");
        Directory.CreateDirectory(Path.Combine(dir, "sub"));
        File.WriteAllText(Path.Combine(dir, "sub", "b.pdf"), "b");
        string zip = Path.Combine(dir, "out.zip.tmp");

        // The zip is written inside the folder it packs, and the assertion below shows that it is
        // not packed into itself.
        new CFProcess(dir, zip, "*.*", true);

        using (ZipArchive archive = ZipFile.OpenRead(zip))
        {
            // Entry names are relative to the folder and use forward slashes, as in sub/b.pdf.
            Assert.Equal(new[] { "a.xml", "sub/b.pdf" }, archive.Entries.Select(e => e.FullName).OrderBy(n => n));
        }
    }
}
