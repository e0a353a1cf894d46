using System;
using System.Windows.Forms;

namespace SystemInfoViewer
{
    internal static class Program
    {
        /// <summary>
        /// Điểm khởi động: mở cửa sổ Bản quyền phần mềm.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new AppsForm());
        }
    }
}
