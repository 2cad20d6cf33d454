using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The forms share one database and the process's current directory: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal static class Fixture
{
    public static string NewFolder()
    {
        // A new GUID-named folder under davupdoc-tests in the temp path for each call, so tests
        // never share files, and nothing here deletes it.
        string dir = Path.Combine(Path.GetTempPath(), "davupdoc-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static T Field<T>(object owner, string name)
    {
        // Only instance fields of the runtime type are searched; a wrong name makes GetField
        // return null, and the call then fails with a NullReferenceException.
        return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
    }

    public static void Call(object owner, string name, params object[] args)
    {
        // Any exception thrown by the invoked method reaches the caller wrapped in a
        // TargetInvocationException.
        owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(owner, args);
    }

    /// <summary>Runs the code with each dialog or message box it shows closed at once; returns their captions.</summary>
    public static System.Collections.Generic.List<string> ClosingDialogs(Action run)
    {
        var captions = new System.Collections.Generic.List<string>();
        // Idle fires while a modal form's message loop waits, so each modal form open then is
        // recorded and closed, letting run continue.
        EventHandler close = (s, e) =>
        {
            // The forms are copied to an array first because closing one changes
            // Application.OpenForms during the loop.
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(b => b.Modal).ToArray())
            {
                captions.Add(box.Text);
                box.Close();
            }
        };
        Application.Idle += close;
        try
        {
            run();
        }
        finally
        {
            // Removed in finally so that a failing run does not leave the handler closing forms in
            // later tests.
            Application.Idle -= close;
        }
        return captions;
    }
}

/// <summary>A data folder with two documents, their data file and a template that loads them.</summary>
internal class LoadSet
{
    public readonly string Dir = Fixture.NewFolder();
    public string DataFile { get { return Path.Combine(Dir, "data.csv"); } }
    public string Template { get { return Path.Combine(Dir, "load.tpl"); } }
    public string Repository { get { return Path.Combine(Dir, "repo"); } }
    public string TempDir { get { return Path.Combine(Dir, "tmp"); } }
    public string ScriptDir { get { return Path.Combine(TempDir, "DAVupDocTemp"); } }

    public LoadSet(string rows = null, Action<DAVupDoc.frmTemplate> settings = null)
    {
        File.WriteAllText(Path.Combine(Dir, "a.txt"), "first document");
        File.WriteAllText(Path.Combine(Dir, "b.txt"), "second document");
        // The header is fixed; a rows argument replaces both default rows, not only appends to
        // them.
        File.WriteAllText(DataFile, "FileName,Title,Author,Dept,Year\r\n" + (rows ??
            "a.txt,\"Report, annual\",\"Ann \"\"Q\"\" Lee\",Finance,2020\r\n" +
            "b.txt,Memo,Bob,Sales,2021\r\n"));
        Directory.CreateDirectory(TempDir);
        using (var t = new DAVupDoc.frmTemplate())
        {
            t.pTargetServer = Repository;
            t.pUserName = "loader";
            t.pPassword = "secret";
            // The loader is the DsAxess.exe next to the test binaries.
            t.pLoaderPath = Path.Combine(System.Windows.Forms.Application.StartupPath, "DsAxess.exe");
            t.pMainCollection = "Collection-1";
            t.pMainCollectionId = "1";
            t.pDefaultCollectionId = "1";
            t.pTempDir = TempDir;
            t.pFileBy1 = "Dept";
            // The quotes make Archive a literal collection name rather than a column of the data
            // file.
            t.pFileBy2 = "\"Archive\"";
            t.pFileBy3 = "Year";
            // One mapping row per column in header order, so rows 1 to 4 are Title, Author, Dept
            // and Year: Dept is left out, and Year is mapped to description through the
            // expression.
            t.LoadFieldsFromDataFile(DataFile);
            System.Data.DataTable map = t.getDataTable();
            map.Rows[1]["Document_Field"] = "title";
            map.Rows[2]["Document_Field"] = "author";
            map.Rows[3]["Include"] = false;
            map.Rows[4]["Document_Field"] = "description";
            map.Rows[4]["IsExpression"] = true;
            map.Rows[4]["ExpressionValue"] = "{YEAR}-{Dept}";
            if (settings != null)
            {
                // The caller's changes come after the defaults and before saving, so they override
                // the defaults and are saved in the template.
                settings(t);
            }
            t.SaveTemplate(Template);
        }
    }

    /// <summary>A main window as batch mode makes it, with the two files chosen.</summary>
    public DAVupDoc.frmMain MainWindow(string type = "batch")
    {
        var f = new DAVupDoc.frmMain(true, type);
        // The template, data file and load path are filled in directly, without any file dialog.
        f.txtTemplateFile.Text = Template;
        f.txtDataFile.Text = DataFile;
        f.txtLoadPath.Text = Dir;
        return f;
    }
}

/// <summary>The loader stand-in's repository: one properties file per object.</summary>
internal static class Repository
{
    public static System.Collections.Generic.Dictionary<string, string> Props(string repo, string handle)
    {
        var props = new System.Collections.Generic.Dictionary<string, string>();
        foreach (string line in File.ReadAllLines(Path.Combine(repo, handle + ".properties")))
        {
            int eq = line.IndexOf('=');
            // Each line is split at its first '=', so a value may itself hold '='; a key that
            // appears twice keeps its last value.
            props[line.Substring(0, eq)] = line.Substring(eq + 1);
        }
        return props;
    }

    /// <summary>The handles of the objects of a type, e.g. "File".</summary>
    public static string[] Objects(string repo, string type)
    {
        // Handles are ordered as strings, so File-10 comes before File-2.
        return Directory.GetFiles(repo, type + "-*.properties").Select(p => Path.GetFileNameWithoutExtension(p)).OrderBy(h => h).ToArray();
    }

    /// <summary>The titles from the root down to the object's parent, e.g. "Finance/Archive/2020".</summary>
    public static string PathOf(string repo, string handle)
    {
        string path = "";
        // Parent links are followed up to Collection-1, and each title is put in front: File-5
        // under Collection-4 (2020), under Collection-3 (Archive), under Collection-2 (Finance)
        // gives Finance/Archive/2020, and an object right in Collection-1 gives "".
        for (string p = Props(repo, handle)["parent"]; p != "Collection-1"; p = Props(repo, p)["parent"])
        {
            path = "/" + Props(repo, p)["title"] + path;
        }
        return path.TrimStart('/');
    }
}
