using System;
using System.Collections.Generic;
using Microsoft.Win32;
using SystemInfoViewer.Models;

namespace SystemInfoViewer.Services
{
    /// <summary>
    /// Đọc danh sách chương trình đã cài và các instance SQL Server từ Registry.
    /// </summary>
    public class InstalledAppsService
    {
        private const string UninstallPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string SqlServerPath = @"SOFTWARE\Microsoft\Microsoft SQL Server";

        public List<InstalledApp> GetInstalledApps(bool includeSystemComponents)
        {
            List<InstalledApp> result = new List<InstalledApp>();
            // Both views and HKCU can list the same program, so name and version are kept once.
            HashSet<string> seen = new HashSet<string>();
            ReadUninstall(RegistryHive.LocalMachine, RegistryView.Registry64, includeSystemComponents, seen, result);
            ReadUninstall(RegistryHive.LocalMachine, RegistryView.Registry32, includeSystemComponents, seen, result);
            ReadUninstall(RegistryHive.CurrentUser, RegistryView.Default, includeSystemComponents, seen, result);
            return result;
        }

        public List<InstalledApp> GetOfficeProducts(List<InstalledApp> apps)
        {
            return Filter(apps, new string[] { "microsoft office", "microsoft 365" });
        }

        public List<InstalledApp> GetSqlServerProducts(List<InstalledApp> apps)
        {
            return Filter(apps, new string[] { "microsoft sql server" });
        }

        public List<InstalledApp> GetAutodeskProducts(List<InstalledApp> apps)
        {
            return Filter(apps, new string[] { "autodesk" });
        }

        public List<InstalledApp> GetAdobeProducts(List<InstalledApp> apps)
        {
            return Filter(apps, new string[] { "adobe" });
        }

        public List<InstalledApp> GetCorelProducts(List<InstalledApp> apps)
        {
            return Filter(apps, new string[] { "corel" });
        }

        public List<SqlServerInstance> GetSqlServerInstances()
        {
            List<SqlServerInstance> result = new List<SqlServerInstance>();
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey names = baseKey.OpenSubKey(SqlServerPath + @"\Instance Names\SQL"))
            {
                // Không cài SQL Server: danh sách rỗng
                if (names == null)
                {
                    return result;
                }
                foreach (string instanceName in names.GetValueNames())
                {
                    SqlServerInstance ins = new SqlServerInstance();
                    ins.InstanceName = instanceName;
                    string instanceId = Convert.ToString(names.GetValue(instanceName));
                    using (RegistryKey setup = baseKey.OpenSubKey(SqlServerPath + @"\" + instanceId + @"\Setup"))
                    {
                        if (setup != null)
                        {
                            ins.Edition = Convert.ToString(setup.GetValue("Edition"));
                            ins.Version = Convert.ToString(setup.GetValue("Version"));
                            ins.PatchLevel = Convert.ToString(setup.GetValue("PatchLevel"));
                            ins.ProductCode = Convert.ToString(setup.GetValue("ProductCode"));
                            ins.ProductKey = LicenseInfoService.DecodeProductKey(setup.GetValue("DigitalProductID") as byte[]);
                        }
                    }
                    result.Add(ins);
                }
            }
            return result;
        }

        private static void ReadUninstall(RegistryHive hive, RegistryView view, bool includeSystemComponents, HashSet<string> seen, List<InstalledApp> result)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
            using (RegistryKey uninstall = baseKey.OpenSubKey(UninstallPath))
            {
                if (uninstall == null)
                {
                    return;
                }
                foreach (string sub in uninstall.GetSubKeyNames())
                {
                    using (RegistryKey entry = uninstall.OpenSubKey(sub))
                    {
                        string name = entry == null ? null : entry.GetValue("DisplayName") as string;
                        if (string.IsNullOrEmpty(name))
                        {
                            continue;
                        }
                        object systemComponent = entry.GetValue("SystemComponent");
                        if (!includeSystemComponents && systemComponent is int && (int)systemComponent == 1)
                        {
                            continue;
                        }
                        InstalledApp app = new InstalledApp();
                        app.Name = name;
                        app.Version = Convert.ToString(entry.GetValue("DisplayVersion"));
                        app.Publisher = Convert.ToString(entry.GetValue("Publisher"));
                        if (seen.Add(app.Name + "|" + app.Version))
                        {
                            result.Add(app);
                        }
                    }
                }
            }
        }

        // Lọc theo tên hoặc nhà phát hành, không phân biệt hoa thường
        private static List<InstalledApp> Filter(List<InstalledApp> apps, string[] words)
        {
            List<InstalledApp> result = new List<InstalledApp>();
            foreach (InstalledApp app in apps)
            {
                string text = ((app.Name ?? "") + "|" + (app.Publisher ?? "")).ToLowerInvariant();
                foreach (string word in words)
                {
                    if (text.Contains(word))
                    {
                        result.Add(app);
                        break;
                    }
                }
            }
            return result;
        }
    }
}
