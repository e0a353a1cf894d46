using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using SystemInfoViewer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SystemInfoViewer.Tests
{
    /// <summary>
    /// The tests' own machine: a temporary registry (Mono reads MONO_REGISTRY_PATH once per
    /// process) and WMI data file, loaded from the sample machine in stubs/ and changed only here.
    /// </summary>
    internal static class TestMachine
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "siv-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string WmiFile = Path.Combine(Root, "wmi.xml");
        private static readonly string Stubs = FindStubs();

        static TestMachine()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Root);
            Environment.SetEnvironmentVariable("WMI_DATA", WmiFile);
        }

        public static void LoadSample()
        {
            Clear();
            CopyDirectory(Path.Combine(Stubs, "registry", "LocalMachine"), Path.Combine(Root, "LocalMachine"));
            File.Copy(Path.Combine(Stubs, "wmi.xml"), WmiFile, true);
        }

        public static void Clear()
        {
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
            File.Delete(WmiFile);
        }

        public static void ReplaceInWmi(string oldText, string newText)
        {
            File.WriteAllText(WmiFile, File.ReadAllText(WmiFile).Replace(oldText, newText));
        }

        /// <summary>Shows the form as Program creates it and waits for its scan to finish.</summary>
        public static AppsForm ShowForm()
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            AppsForm form = new AppsForm();
            form.Show();
            WaitForScan(form);
            return form;
        }

        public static void WaitForScan(AppsForm form)
        {
            Button refresh = Field<Button>(form, "btnRefresh");
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!refresh.Enabled && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(refresh.Enabled, "scan did not finish");
        }

        public static T Field<T>(AppsForm form, string name)
        {
            return (T)typeof(AppsForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        /// <summary>Each grid row as its cells joined by " | ".</summary>
        public static string[] Rows(AppsForm form)
        {
            DataGridView grid = Field<DataGridView>(form, "grid");
            string[] rows = new string[grid.Rows.Count];
            for (int i = 0; i < rows.Length; i++)
            {
                string[] cells = new string[grid.Columns.Count];
                for (int c = 0; c < cells.Length; c++)
                {
                    cells[c] = Convert.ToString(grid.Rows[i].Cells[c].Value);
                }
                rows[i] = string.Join(" | ", cells);
            }
            return rows;
        }

        private static string FindStubs()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "wmi.xml")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "stubs");
        }

        private static void CopyDirectory(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            }
            foreach (string sub in Directory.GetDirectories(from))
            {
                CopyDirectory(sub, Path.Combine(to, Path.GetFileName(sub)));
            }
        }
    }
}
