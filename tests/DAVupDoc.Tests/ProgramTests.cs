/*
 * Tests for the program's entry points and forms, driven through shared helpers: LoadSet builds a
 * template, a data file and working folders, and Fixture reaches private fields and handlers by
 * reflection. The licensing test rewrites the first-run record that the licensing form keeps under
 * application data, then checks that an expired evaluation makes a batch run return 1 before any
 * script folder exists. The template test saves changed settings, reopens the template in the
 * editor and compares properties and mapping rows. It then saves a value that is still being typed
 * and reads it back. The last tests check the About form, the shipped help file and the grid
 * program's columns.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DAVupDoc;
using Xunit;

public class ProgramTests
{
    [Fact]
    public void EvaluationDaysDecideWhetherABatchRunStarts()
    {
        var set = new LoadSet();
        var lockForm = new ActiveLockFrm();
        // This first check creates the first-run record, so Single below fails if the folder holds
        // no file or more than one.
        Assert.True(Program.Licensed(lockForm));
        // The licensing control recorded its first day in the user's application data.
        string firstRun = Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ActiveLock")).Single();
        try
        {
            // With the first run five days back, the load handler reports 10 days left, so the
            // evaluation spans fifteen days. The handler is called directly because the form is
            // never shown.
            File.WriteAllText(firstRun, DateTime.Today.AddDays(-5).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            Fixture.Call(lockForm, "ActiveLockFrm_Load", lockForm, EventArgs.Empty);
            Assert.Contains("has 10 days left", Fixture.Field<TextBox>(lockForm, "txtRemaining").Text);

            // Fifteen days back leaves nothing, so Licensed fails and Main returns 1 without
            // making the script folder.
            File.WriteAllText(firstRun, DateTime.Today.AddDays(-15).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            Assert.False(Program.Licensed(lockForm));
            Assert.Equal(1, Program.Main(new[] { set.Template, set.DataFile, "batch" }));
            Assert.False(Directory.Exists(set.ScriptDir));
        }
        finally
        {
            // Removing the record in finally lets a later test's Licensed call start a fresh
            // evaluation.
            File.Delete(firstRun);
        }
    }

    [Fact]
    public void TemplateSavedByTheEditorReadsBackWhole()
    {
        // A null data argument keeps the default rows, and the callback changes editor settings
        // before the template is written.
        var set = new LoadSet(null, t =>
        {
            t.pProxyServer = "proxy:8080";
            t.pDomain = "CORP";
            t.pSubcollections = true;
            t.pHierarchyRequired = false;
            t.pLoadDelay = "250";
            t.pCIM_PermissionType = "Inherit from Folder";
            t.pCIM_UseCSV = true;
        });
        // The password is stored in a form other than its plain text, yet the editor below reads
        // it back whole.
        Assert.DoesNotContain("secret", File.ReadAllText(set.Template));

        using (var t = new frmTemplate(set.Template))
        {
            Assert.Equal(set.Repository, t.pTargetServer);
            Assert.Equal("proxy:8080", t.pProxyServer);
            Assert.Equal("CORP", t.pDomain);
            Assert.Equal("secret", t.pPassword);
            // In the default template the second filing level is a quoted literal and the fourth
            // level is empty.
            Assert.Equal("\"Archive\"", t.pFileBy2);
            Assert.Equal("", t.pFileBy4);
            Assert.True(t.pSubcollections);
            Assert.False(t.pHierarchyRequired);
            Assert.Equal("250", t.pLoadDelay);
            Assert.Equal("0", t.pExpirationYears);
            Assert.Equal("Inherit from Folder", t.pCIM_PermissionType);
            Assert.True(t.pCIM_UseCSV);
            Assert.Equal(set.DataFile, t.pDataFile);
            Assert.Equal("FileName", t.FilenameProperty);
            Assert.Equal(0, t.FilenamePropertyIndex);
            // The map has one row per source field, with an include flag and an optional
            // expression. Row 4 builds description from the year and department tokens, and row 3
            // is left out.
            DataTable map = t.getDataTable();
            Assert.Equal(new[] { "Source_Field", "Document_Field", "Include", "IsExpression", "ExpressionValue" }, map.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new object[] { "Year", "description", true, true, "{YEAR}-{Dept}" }, map.Rows[4].ItemArray);
            Assert.Equal(false, map.Rows[3]["Include"]);

            // A number typed into a box and saved before the box is left.
            Fixture.Field<NumericUpDown>(t, "nudExpirationYears").Controls.OfType<TextBox>().Single().Text = "3";
            t.SaveTemplate(set.Template);
        }
        using (var t = new frmTemplate(set.Template))
        {
            Assert.Equal("3", t.pExpirationYears);
        }
    }

    [Fact]
    public void AboutShowsTheProductAndTheHelpFileShipsBesideIt()
    {
        using (var about = new frmAbout())
        {
            Assert.Equal("DAVupDoc", Fixture.Field<Label>(about, "lblProduct").Text);
            Assert.Equal("RalraVio, Inc.", Fixture.Field<Label>(about, "lblCompany").Text);
        }
        // Only the PDF header is checked, in the file beside the test host's startup path.
        Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(Application.StartupPath, "DAVupDoc.pdf")));
    }

    [Fact]
    public void TestDataGridShowsItsThreeColumns()
    {
        // The grid form lives in a separate executable loaded by reflection, and its grid is bound
        // to a DataTable.
        Assembly program = Assembly.LoadFrom(Path.Combine(Application.StartupPath, "TestDataGrid.exe"));
        using (var form = (Form)Activator.CreateInstance(program.GetType("DAVupDoc.TestDataGrid")))
        {
            var table = (DataTable)Fixture.Field<DataGrid>(form, "datagrid1").DataSource;
            Assert.Equal(new[] { "Control Name", "Control", "Description" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }
    }
}
