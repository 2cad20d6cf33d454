// Stand-in for the ActiveLock licensing ActiveX control (Axactivelock1884.AxActiveLock), which
// can't be had here. It has only the members ActiveLockFrm uses. It knows no liberation key, so
// RegisteredUser is always false; the evaluation days are counted from the first day the program
// asked for them on this machine, recorded in the user's application data.
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace Axactivelock1884
{
    public class AxActiveLock : Control, ISupportInitialize
    {
        private string liberationKey = "";

        public AxHost.State OcxState { get; set; }

        /// <summary>
        /// A code computed from this machine and the product, for the user to quote when asking
        /// for a key.
        /// </summary>
        public string SoftwareCode
        {
            get
            {
                byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Application.ProductName));
                StringBuilder code = new StringBuilder();
                for (int i = 0; i < 8; i++)
                {
                    if (i > 0 && i % 2 == 0)
                    {
                        code.Append('-');
                    }
                    code.Append(hash[i].ToString("X2"));
                }
                return code.ToString();
            }
        }

        /// <summary>
        /// Whole days since the program first asked on this machine; that day is recorded the
        /// first time.
        /// </summary>
        public int UsedDays
        {
            get
            {
                string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "ActiveLock", Application.ProductName + ".firstrun");
                if (!File.Exists(file))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllText(file, DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                }
                DateTime first = DateTime.ParseExact(File.ReadAllText(file).Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                return (int)(DateTime.Today - first).TotalDays;
            }
        }

        public string LiberationKey
        {
            get { return liberationKey; }
            set { liberationKey = value; }
        }

        /// <summary>
        /// The stand-in can verify no key: no user is registered.
        /// </summary>
        public bool RegisteredUser
        {
            get { return false; }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
