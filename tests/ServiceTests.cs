using System;
using System.Collections.Generic;
using System.IO;
using SystemInfoViewer.Models;
using SystemInfoViewer.Services;
using Xunit;

namespace SystemInfoViewer.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void InstalledAppsSkipSystemComponentsUnlessAskedAndListEachProgramOnce()
        {
            TestMachine.LoadSample();
            InstalledAppsService service = new InstalledAppsService();
            List<string> names = Names(service.GetInstalledApps(false));
            Assert.Equal(6, names.Count);
            Assert.DoesNotContain("Microsoft Office 64-bit Components 2021", names);
            names = Names(service.GetInstalledApps(true));
            Assert.Equal(7, names.Count);
            Assert.Contains("Microsoft Office 64-bit Components 2021", names);
        }

        [Fact]
        public void FamilyFiltersTakeTheirProgramsAndNoOthers()
        {
            TestMachine.LoadSample();
            InstalledAppsService service = new InstalledAppsService();
            List<InstalledApp> apps = service.GetInstalledApps(true);
            Assert.Equal(new string[] { "Microsoft Office 64-bit Components 2021", "Microsoft Office LTSC Professional Plus 2021 - vi-vn" }, Names(service.GetOfficeProducts(apps)));
            Assert.Equal(new string[] { "Microsoft SQL Server 2019 (64-bit)" }, Names(service.GetSqlServerProducts(apps)));
            Assert.Equal(new string[] { "AutoCAD 2024 - English" }, Names(service.GetAutodeskProducts(apps)));
            Assert.Equal(new string[] { "Adobe Acrobat (64-bit)" }, Names(service.GetAdobeProducts(apps)));
            Assert.Equal(new string[] { "CorelDRAW Graphics Suite 2023" }, Names(service.GetCorelProducts(apps)));
        }

        [Fact]
        public void SqlServerInstanceIsReadFromItsSetupKey()
        {
            TestMachine.LoadSample();
            List<SqlServerInstance> instances = new InstalledAppsService().GetSqlServerInstances();
            Assert.Equal(2, instances.Count);
            SqlServerInstance standard = instances[1];
            Assert.Equal("MSSQLSERVER", standard.InstanceName);
            Assert.Equal("Standard Edition (64-bit)", standard.Edition);
            Assert.Equal("15.0.2000.5", standard.Version);
            Assert.Equal("", standard.PatchLevel);
            Assert.Equal("{B5B4B2F9-9D54-4F3F-8D5C-8E7C2B3C4D5E}", standard.ProductCode);
            Assert.Equal("FJ82H-XT6CR-J8D7P-XQJJ2-GPDD4", standard.ProductKey);
            Assert.Equal("15.0.4153.1", instances[0].PatchLevel);
            Assert.Equal("", instances[0].ProductKey);
        }

        [Theory]
        [InlineData("EF0C10000000343DC5394EBD6E2F09", "W269N-WFGWX-YVC9B-4J6C9-T83GX")] // Windows 8 format
        [InlineData("C3AABFA65BBA18B8878E89D24ED800", "FJ82H-XT6CR-J8D7P-XQJJ2-GPDD4")] // older format
        public void DecoderReadsTheKeyAtOffset52(string keyBytes, string expected)
        {
            byte[] digitalProductId = new byte[164];
            for (int i = 0; i < 15; i++)
            {
                digitalProductId[52 + i] = Convert.ToByte(keyBytes.Substring(i * 2, 2), 16);
            }
            Assert.Equal(expected, LicenseInfoService.DecodeProductKey(digitalProductId));
        }

        [Fact]
        public void LicenceStatusFollowsLicenseStatus()
        {
            TestMachine.Clear();
            File.WriteAllText(TestMachine.WmiFile,
                "<wmi>" + Office("Licensed", "1") + Office("Unlicensed", "0") + Office("Notification", "5") + Office("Odd", "9") +
                "<SoftwareLicensingProduct Name='NoKey' ApplicationID='0ff1ce15-a989-479d-af46-f275c6370663' LicenseStatus='1' /></wmi>");
            List<LicenseStatusInfo> licenses = new LicenseInfoService().GetOfficeLicenses();
            Assert.Equal(4, licenses.Count);
            AssertStatus(licenses[0], "Đã kích hoạt", true, 1);
            AssertStatus(licenses[1], "Chưa kích hoạt", false, 0);
            AssertStatus(licenses[2], "Thông báo (chưa kích hoạt)", false, 5);
            AssertStatus(licenses[3], "Không xác định", false, 9);
        }

        private static string Office(string name, string status)
        {
            return "<SoftwareLicensingProduct Name='" + name + "' ApplicationID='0ff1ce15-a989-479d-af46-f275c6370663' PartialProductKey='6F7TH' LicenseStatus='" + status + "' />";
        }

        private static void AssertStatus(LicenseStatusInfo info, string text, bool activated, int raw)
        {
            Assert.Equal(text, info.StatusText);
            Assert.Equal(activated, info.IsActivated);
            Assert.Equal(raw, info.RawStatus);
        }

        private static List<string> Names(List<InstalledApp> apps)
        {
            List<string> names = new List<string>();
            foreach (InstalledApp app in apps)
            {
                names.Add(app.Name);
            }
            names.Sort(StringComparer.Ordinal);
            return names;
        }
    }
}
