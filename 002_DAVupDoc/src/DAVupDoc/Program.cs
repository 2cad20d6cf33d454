using System;
using System.IO;
using System.Windows.Forms;

namespace DAVupDoc
{
	/// <summary>
	/// DAVupDoc's start. With no arguments: the licence check, then the main window. With
	/// "&lt;template.tpl&gt; &lt;datafile&gt; batch|cim": the same licence rule, then a batch run
	/// without a window.
	/// </summary>
	public class Program
	{
		[STAThread]
		public static int Main(string[] args)
		{
			ActiveLockFrm lockForm = new ActiveLockFrm();
			if (args.Length == 0)
			{
				if (!lockForm.axActiveLock1.RegisteredUser)
				{
					lockForm.ShowDialog();
				}
				if (!Licensed(lockForm))
				{
					return 1;
				}
				Application.Run(new frmMain(false, ""));
				return 0;
			}
			if (args.Length != 3)
			{
				Console.WriteLine("Usage: DAVupDoc <template.tpl> <datafile> batch|cim");
				return 1;
			}
			if (!Licensed(lockForm))
			{
				Console.WriteLine("Your evaluation period has ended. Please register.");
				return 1;
			}
			return RunBatch(args[0], args[1], args[2]);
		}

		/// <summary>
		/// The program runs while the user is registered or evaluation days remain, counted as
		/// ActiveLockFrm counts them.
		/// </summary>
		public static bool Licensed(ActiveLockFrm lockForm)
		{
			return lockForm.axActiveLock1.RegisteredUser || 15 - lockForm.axActiveLock1.UsedDays > 0;
		}

		private static int RunBatch(string templateFile, string dataFile, string batchType)
		{
			frmMain f = new frmMain(true, batchType);
			f.txtTemplateFile.Text = Path.GetFullPath(templateFile);
			f.txtDataFile.Text = Path.GetFullPath(dataFile);
			f.txtLoadPath.Text = Path.GetDirectoryName(f.txtDataFile.Text);
			if (batchType.Equals("batch"))
			{
				f.chkLoad.Checked = true;
				f.ValidateData2();
				if (!f.errorsFound)
				{
					f.GenerateData2();
				}
			}
			else if (batchType.Equals("cim"))
			{
				f.chkUseContentIntake.Checked = true;
				f.ValidateData2();
				f.loadCIMConfiguration(f.txtTemplateFile.Text);
				f.GenerateCIM();
			}
			return (f.bProcessComplete && !f.errorsFound) ? 0 : 1;
		}
	}
}
