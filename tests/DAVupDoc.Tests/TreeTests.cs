/*
 * Tests for tree mode, where the main window loads the server's collections into a tree control
 * and, with Create Collections ticked, makes missing levels before it generates upload scripts.
 * Each test builds a LoadSet, ticks options, runs ValidateData and then GenerateData, and inspects
 * the fake repository folder through the Repository helpers: which collections exist and under
 * which path each file lies. Generation uses the node tags found during validation, so the two run
 * in that order. Fixture.ClosingDialogs closes any dialogs that open and returns the names of
 * those it closed.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DAVupDoc;
using DocuShareLib;
using Xunit;

public class TreeTests
{
    [Fact]
    public void TreeModeCreatesTheMissingCollectionsThenGenerateNavigatesByHandles()
    {
        var set = new LoadSet();
        var f = set.MainWindow();
        f.chkUseTree.Checked = true;
        f.chkCreateHierarchy.Checked = true;
        f.chkLoad.Checked = true;
        // Validation runs the hierarchy script and reloads the tree. errorsFound stays false when
        // every row's levels were found or made.
        f.ValidateData();
        Assert.False(f.errorsFound);

        // The reloaded tree holds the collections the hierarchy script made.
        var tree = Fixture.Field<DocuShareTree>(f, "dst");
        TreeNode finance = tree.ds_getNodeByNodeTitle("Finance", true);
        // Walking child titles from Finance through Archive to 2020 proves that the made levels
        // are nested rather than placed at the top level.
        Assert.Equal("2020", tree.ds_getChildNodeByNodeTitle(tree.ds_getChildNodeByNodeTitle(finance, "Archive", true), "2020", true).Text);
        tree.ds_SelectNode(finance.FirstNode);
        // A selected node yields a numeric id, and prefixing "Collection-" gives the repository
        // handle whose title must match the node.
        Assert.Equal("Archive", Repository.Props(set.Repository, "Collection-" + tree.ds_getSelectedNodeId())["title"]);
        tree.ds_DeselectNode();
        // Deselecting resets the id to -1.
        Assert.Equal(-1, tree.ds_getSelectedNodeId());
        // The scripts that held the login are gone.
        Assert.False(File.Exists(Path.Combine(Fixture.Field<string>(tree, "appDataPath"), "DocuShareTree.dsx")));
        Assert.False(File.Exists(Path.Combine(Fixture.Field<string>(f, "appDataPath"), "CreateHierarchy.dsx")));
        // A loader that lists nothing: the listing of this run is not shown again.
        var stale = new DocuShareTree();
        // This loader command prints nothing, so the new tree shows one error dialog. The earlier
        // run's listing must not be reused, so Finance stays unfound.
        Assert.Equal(new[] { "DocuShareTree Error!" }, Fixture.ClosingDialogs(() =>
            stale.ds_InitializeTree("c", set.Repository, "", "", "/bin/true", 1, Path.Combine(set.Dir, "tree.txt"), "loader", "secret")));
        Assert.Null(stale.ds_getNodeByNodeTitle("Finance", true));

        // Keeping temp files leaves the script for inspection. Its cd line uses the Finance node's
        // tag taken from the tree.
        f.chkDeleteTempFiles.Checked = false;
        f.GenerateData();
        string script = File.ReadAllText(Path.Combine(set.ScriptDir, "0_a.txt.dsx"));
        Assert.Contains("cd \"" + finance.Tag + "\"", script);
        string[] files = Repository.Objects(set.Repository, "File");
        // The two default rows each end in their third-level collection.
        Assert.Equal(new[] { "Finance/Archive/2020", "Sales/Archive/2021" }, files.Select(h => Repository.PathOf(set.Repository, h)).OrderBy(p => p));
    }

    [Fact]
    public void CreateCollectionsTakesARowWithAnEmptyFirstLevel()
    {
        var set = EmptyFirstLevelSet(false);
        // The server already holds a collection Sales.
        Directory.CreateDirectory(set.Repository);
        // Three collections are seeded as property files: a root, Sales under it, and a title
        // containing '=', which must come through whole in the tree.
        File.WriteAllText(Path.Combine(set.Repository, "Collection-1.properties"), "title=Collection-1\nparent=\n");
        File.WriteAllText(Path.Combine(set.Repository, "Collection-2.properties"), "title=Sales\nparent=Collection-1\n");
        File.WriteAllText(Path.Combine(set.Repository, "Collection-3.properties"), "title=R=D\nparent=Collection-1\n");
        var f = set.MainWindow();
        f.chkUseTree.Checked = true;
        f.chkCreateHierarchy.Checked = true;
        f.chkLoad.Checked = true;
        // No dialog opens, so e.txt's empty first level is accepted.
        Assert.Empty(Fixture.ClosingDialogs(f.ValidateData));
        Assert.False(f.errorsFound);
        Assert.NotNull(Fixture.Field<DocuShareTree>(f, "dst").ds_getNodeByNodeTitle("R=D", true));
        // Only 2024 is made, under the existing Sales, while e.txt's empty first level makes
        // nothing.
        string made = Repository.Objects(set.Repository, "Collection").Single(h => Repository.Props(set.Repository, h)["title"] == "2024");
        Assert.Equal("Sales", Repository.PathOf(set.Repository, made));

        f.GenerateData();
        string[] files = Repository.Objects(set.Repository, "File");
        // e.txt, with no levels, is uploaded at the root, which shows as an empty path, and f.txt
        // goes into Sales/2024.
        Assert.Equal(new[] { "", "Sales/2024" }, files.Select(h => Repository.PathOf(set.Repository, h)).OrderBy(p => p));
    }

    [Fact]
    public void SubcollectionsAreMadeByFirstLetterAndAnEmptyFirstLevelIsCheckedWithout()
    {
        var set = EmptyFirstLevelSet(true);
        var f = set.MainWindow();
        f.chkUseTree.Checked = true;
        f.chkCreateHierarchy.Checked = true;
        f.ValidateData();
        string made = Repository.Objects(set.Repository, "Collection").Single(h => Repository.Props(set.Repository, h)["title"] == "2024");
        // With subcollections on, a collection named by the level's first letter is inserted above
        // it, so Sales sits under S.
        Assert.Equal("S/Sales", Repository.PathOf(set.Repository, made));

        // Without Create Collections, e.txt's level 2 is not found and the Hierarchy Validator opens.
        f.chkCreateHierarchy.Checked = false;
        // Only the validator dialog opens.
        Assert.Equal(new[] { "HierarchyValidator" }, Fixture.ClosingDialogs(f.ValidateData));
    }

    /// <summary>e.txt with an empty level 1 and f.txt under Sales, filed by Dept and Year.</summary>
    private static LoadSet EmptyFirstLevelSet(bool subcollections)
    {
        // Clearing the third filing level leaves two levels per row. The documents are written
        // into the set's folder so the load can read them.
        var set = new LoadSet("e.txt,Echo note,Eve,,2023\r\nf.txt,Foxtrot list,Fay,Sales,2024\r\n", t =>
        {
            t.pFileBy2 = "Year";
            t.pFileBy3 = "";
            t.pSubcollections = subcollections;
        });
        File.WriteAllText(Path.Combine(set.Dir, "e.txt"), "echo");
        File.WriteAllText(Path.Combine(set.Dir, "f.txt"), "foxtrot");
        return set;
    }

    [Fact]
    public void HierarchyValidatorFixesALevelTheServerLacksAndSavesIt()
    {
        // The server first gets Finance/Archive/2020 from a load of a.txt alone.
        var set = new LoadSet("a.txt,Report,Ann,Finance,2020\r\n");
        // The first window validates and uploads a.txt alone, so the server holds only
        // Finance/Archive/2020 before b.txt is appended.
        var first = set.MainWindow();
        first.chkLoad.Checked = true;
        first.chkCreateHierarchy.Checked = true;
        first.ValidateData2();
        first.GenerateData2();
        File.AppendAllText(set.DataFile, "b.txt,Memo,Bob,Sales,2021\r\n");

        var f = set.MainWindow();
        f.chkUseTree.Checked = true;
        f.chkLoad.Checked = true;
        string[] failedCells = new string[2];
        EventHandler drive = null;
        // Application.Idle fires while the validator's modal loop runs, so this handler drives the
        // dialog from inside ValidateData. It removes itself at the first visible validator so
        // that it acts only once.
        drive = (s, e) =>
        {
            var hv = Application.OpenForms.OfType<frmHierarchyValidator>().FirstOrDefault();
            if (hv == null || !hv.Visible)
            {
                return;
            }
            Application.Idle -= drive;
            // The Activated handler is run by hand if it has not run yet, so the form's activation
            // work is done before any button is clicked.
            if (!Fixture.Field<bool>(hv, "bActivated"))
            {
                Fixture.Call(hv, "frmHierarchyValidator_Activated", hv, EventArgs.Empty);
            }
            var grid = Fixture.Field<DataGrid>(hv, "dataGrid1");
            var tree = Fixture.Field<DocuShareTree>(hv, "dst");
            // button1 moves the grid cursor to the next failing cell, recorded here as row:column.
            // Applying a selected node fills that cell, Apply with the 2020 node fixes the last
            // level, and Save Changes keeps the edits before the dialog closes.
            Fixture.Call(hv, "button1_Click", hv, EventArgs.Empty);
            failedCells[0] = grid.CurrentRowIndex + ":" + grid.CurrentCell.ColumnNumber;
            tree.ds_SelectNode(tree.ds_getNodeByNodeTitle("Finance", true));
            Fixture.Call(hv, "cmdApply_Click", hv, EventArgs.Empty);
            failedCells[1] = grid.CurrentRowIndex + ":" + grid.CurrentCell.ColumnNumber;
            tree.ds_SelectNode(tree.ds_getChildNodeByNodeTitle(tree.ds_getNodeByNodeTitle("Archive", true), "2020", true));
            Fixture.Call(hv, "cmdApply_Click", hv, EventArgs.Empty);
            Fixture.Call(hv, "cmdResize_Click", hv, EventArgs.Empty);
            Fixture.Call(hv, "cmdSaveChanges_Click", hv, EventArgs.Empty);
            hv.Close();
        };
        Application.Idle += drive;
        f.ValidateData();
        Application.Idle -= drive;

        // b.txt failed first at its level 1 (Sales), then, with Finance applied, at its level 3 (2021).
        Assert.Equal(new[] { "1:2", "1:4" }, failedCells);
        f.GenerateData();
        string[] files = Repository.Objects(set.Repository, "File");
        // There are three files: a.txt from the first run, plus a.txt and b.txt from this one, all
        // under one path.
        Assert.Equal(3, files.Length);
        Assert.All(files, h => Assert.Equal("Finance/Archive/2020", Repository.PathOf(set.Repository, h)));
    }
}
