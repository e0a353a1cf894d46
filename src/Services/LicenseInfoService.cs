using System;
using System.Collections.Generic;
using System.Management;
using System.Text;
using Microsoft.Win32;
using SystemInfoViewer.Models;

namespace SystemInfoViewer.Services
{
    /// <summary>
    /// Đọc trạng thái kích hoạt Windows/Office qua WMI và Product Key từ Registry. Lỗi WMI hay
    /// Registry không bắt ở đây: AppsForm bắt riêng cho từng nhóm sản phẩm.
    /// </summary>
    public class LicenseInfoService
    {
        private const string WindowsApplicationId = "55c92734-d682-4d71-983e-d6ec3f16059f";
        private const string OfficeApplicationId = "0ff1ce15-a989-479d-af46-f275c6370663";
        private const string KeyChars = "BCDFGHJKMPQRTVWXY2346789";

        public LicenseStatusInfo GetWindowsLicense()
        {
            // Only the first product with a partial key is used; none leaves the defaults.
            List<LicenseStatusInfo> list = QueryLicenses(WindowsApplicationId);
            return list.Count > 0 ? list[0] : new LicenseStatusInfo();
        }

        public List<LicenseStatusInfo> GetOfficeLicenses()
        {
            return QueryLicenses(OfficeApplicationId);
        }

        public string GetWindowsInstalledKey()
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                if (key == null)
                {
                    return "";
                }
                return DecodeProductKey(key.GetValue("DigitalProductId") as byte[]);
            }
        }

        public List<OfficeKeyInfo> GetOfficeInstalledKeys()
        {
            List<OfficeKeyInfo> result = new List<OfficeKeyInfo>();
            // Both views can show the same registration key, so each version\id path is read once.
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            RegistryView[] views = new RegistryView[] { RegistryView.Registry64, RegistryView.Registry32 };
            foreach (RegistryView view in views)
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                using (RegistryKey office = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Office"))
                {
                    if (office == null)
                    {
                        continue;
                    }
                    foreach (string version in office.GetSubKeyNames())
                    {
                        using (RegistryKey registration = office.OpenSubKey(version + @"\Registration"))
                        {
                            if (registration == null)
                            {
                                continue;
                            }
                            foreach (string id in registration.GetSubKeyNames())
                            {
                                using (RegistryKey product = registration.OpenSubKey(id))
                                {
                                    byte[] digitalProductId = product == null ? null : product.GetValue("DigitalProductID") as byte[];
                                    if (digitalProductId == null || !seen.Add(version + @"\" + id))
                                    {
                                        continue;
                                    }
                                    OfficeKeyInfo info = new OfficeKeyInfo();
                                    info.ProductName = Convert.ToString(product.GetValue("ProductName"));
                                    info.ProductId = Convert.ToString(product.GetValue("ProductID"));
                                    info.ProductKey = DecodeProductKey(digitalProductId);
                                    result.Add(info);
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        public string GetOemKeyFromBios()
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT OA3xOriginalProductKey FROM SoftwareLicensingService"))
            using (ManagementObjectCollection items = searcher.Get())
            {
                foreach (ManagementBaseObject item in items)
                {
                    return Convert.ToString(item["OA3xOriginalProductKey"]);
                }
            }
            return "";
        }

        /// <summary>
        /// Giải mã Product Key từ DigitalProductId: 15 byte tại offset 52, cơ số 24. Dạng Windows 8
        /// trở đi (bit 3 của byte 66) dùng chữ số đầu làm vị trí chữ "N".
        /// </summary>
        public static string DecodeProductKey(byte[] digitalProductId)
        {
            if (digitalProductId == null || digitalProductId.Length < 67)
            {
                return "";
            }

            byte[] key = new byte[15];
            Array.Copy(digitalProductId, 52, key, 0, 15);
            bool isWin8 = ((key[14] >> 3) & 1) == 1;
            key[14] = (byte)(key[14] & 0xF7);

            StringBuilder chars = new StringBuilder();
            int last = 0;
            for (int i = 24; i >= 0; i--)
            {
                int current = 0;
                for (int j = 14; j >= 0; j--)
                {
                    current = current * 256 + key[j];
                    key[j] = (byte)(current / 24);
                    current = current % 24;
                }
                chars.Insert(0, KeyChars[current]);
                last = current;
            }

            string raw = chars.ToString();
            if (isWin8)
            {
                raw = raw.Substring(1, last) + "N" + raw.Substring(last + 1);
            }

            StringBuilder result = new StringBuilder();
            for (int i = 0; i < 25; i += 5)
            {
                if (i > 0)
                {
                    result.Append("-");
                }
                result.Append(raw.Substring(i, 5));
            }
            return result.ToString();
        }

        private List<LicenseStatusInfo> QueryLicenses(string applicationId)
        {
            List<LicenseStatusInfo> result = new List<LicenseStatusInfo>();
            string query = "SELECT Name, PartialProductKey, ProductKeyChannel, LicenseStatus FROM SoftwareLicensingProduct" +
                " WHERE ApplicationID = '" + applicationId + "' AND PartialProductKey IS NOT NULL";
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
            using (ManagementObjectCollection items = searcher.Get())
            {
                foreach (ManagementBaseObject item in items)
                {
                    LicenseStatusInfo info = new LicenseStatusInfo();
                    info.ProductName = Convert.ToString(item["Name"]);
                    info.PartialProductKey = Convert.ToString(item["PartialProductKey"]);
                    info.ProductKeyChannel = Convert.ToString(item["ProductKeyChannel"]);
                    // LicenseStatus is UInt32 on Windows and text from the stand-in; Convert reads both.
                    info.RawStatus = Convert.ToInt32(item["LicenseStatus"]);
                    info.IsActivated = info.RawStatus == 1;
                    info.StatusText = GetStatusText(info.RawStatus);
                    result.Add(info);
                }
            }
            return result;
        }

        private static string GetStatusText(int status)
        {
            switch (status)
            {
                case 0: return "Chưa kích hoạt";
                case 1: return "Đã kích hoạt";
                case 2: return "Thời gian gia hạn (OOB)";
                case 3: return "Hết hạn gia hạn (OOT)";
                case 4: return "Không chính hãng";
                case 5: return "Thông báo (chưa kích hoạt)";
                case 6: return "Gia hạn mở rộng";
                default: return "Không xác định";
            }
        }
    }
}
