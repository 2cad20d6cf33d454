/*
 * End-to-end load tests against the fake repository folder. The upload test drives the main window
 * through ValidateData2 and GenerateData2. It then repeats the load through Main in batch mode to
 * show that collections made once are found and not made again. The intake test runs Main in cim
 * mode, which writes a zip of documents and an XML manifest into a content intake folder instead
 * of uploading. It checks the manifest's fields, the emptied script folder and the run log.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

public class UploadTests
{
    [Fact]
    public void UploadPutsEachDocumentIntoItsCollectionsAndASecondRunFindsThem()
    {
        var set = new LoadSet();
        var f = set.MainWindow();
        f.chkLoad.Checked = true;
        f.chkCreateHierarchy.Checked = true;
        f.ValidateData2();
        f.GenerateData2();
        // bProcessComplete is set once generation has finished.
        Assert.True(f.bProcessComplete);
        int collections = Repository.Objects(set.Repository, "Collection").Length;

        // The same load again, as batch mode runs it: the collections are found, not made again.
        Assert.Equal(0, DAVupDoc.Program.Main(new[] { set.Template, set.DataFile, "batch" }));

        Assert.Equal(collections, Repository.Objects(set.Repository, "Collection").Length);
        string[] files = Repository.Objects(set.Repository, "File");
        // There are four files: each of the two default rows, uploaded in both runs.
        Assert.Equal(4, files.Length);
        foreach (string handle in files)
        {
            var props = Repository.Props(set.Repository, handle);
            // Documents are told apart by content. The first keeps a comma in its title and quotes
            // in its author, and its description expression resolves to the current year, a dash
            // and the department.
            if (File.ReadAllText(Path.Combine(set.Repository, handle + ".content")) == "first document")
            {
                Assert.Equal("Finance/Archive/2020", Repository.PathOf(set.Repository, handle));
                Assert.Equal("Report, annual", props["title"]);
                Assert.Equal("Ann \"Q\" Lee", props["author"]);
                Assert.Equal(DateTime.Now.Year + "-Finance", props["description"]);
            }
            else
            {
                Assert.Equal("Sales/Archive/2021", Repository.PathOf(set.Repository, handle));
                Assert.Equal("Memo", props["title"]);
            }
        }
        // Delete Temp Files is ticked by default: the scripts and copies are gone.
        Assert.Empty(Directory.GetFiles(set.ScriptDir));
    }
}

public class ContentIntakeTests
{
    [Fact]
    public void BatchCimWritesTheManifestAndDocumentsIntoTheIntakeFolder()
    {
        string intake = null;
        var set = new LoadSet(null, t =>
        {
            // The intake folder sits beside the template's temp folder and is created before the
            // run.
            intake = Path.Combine(Path.GetDirectoryName(t.pTempDir), "intake");
            t.pCIM_ContentIntakeTargetDirectory = intake;
            t.pCIM_ProducerName = "Records Co";
            t.pCIM_PermissionType = "Custom";
            t.pCIM_CustomPermissionType = "GROUP";
            t.pCIM_MaxVersions = 3;
        });
        Directory.CreateDirectory(intake);

        Assert.Equal(0, DAVupDoc.Program.Main(new[] { set.Template, set.DataFile, "cim" }));

        // One zip named data_ plus a suffix holds the two documents and one XML manifest.
        string zip = Directory.GetFiles(intake, "data_*.zip").Single();
        using (ZipArchive archive = ZipFile.OpenRead(zip))
        {
            Assert.Equal(new[] { "a.txt", "b.txt" }, archive.Entries.Select(e => e.FullName).Where(n => n.EndsWith(".txt")).OrderBy(n => n));
            ZipArchiveEntry manifest = archive.Entries.Single(e => e.FullName.EndsWith(".xml"));
            string xml = new StreamReader(manifest.Open()).ReadToEnd();
            Assert.Contains("<CUSTOMER>Records Co</CUSTOMER>", xml);
            Assert.Contains("<FOLDER>Finance/Archive/2020</FOLDER>", xml);
            Assert.Contains("<title>Report, annual</title>", xml);
            Assert.Contains("<max_versions>3</max_versions>", xml);
            Assert.Contains("<SECURITY_SCHEMA>GROUP</SECURITY_SCHEMA>", xml);
            // Parsing proves that the manifest stays well-formed XML with the comma title and the
            // quoted author in it.
            System.Xml.Linq.XDocument.Parse(xml);
        }
        Assert.Empty(Directory.GetFiles(set.ScriptDir));
        // The log is named after the data file, sits in a logs folder and records the zip's full
        // path.
        Assert.Contains("Wrote " + zip, File.ReadAllText(Path.Combine(set.Dir, "logs", "data.csv.log")));
    }
}
