using System.Windows.Forms;
using Microsoft.Win32;
using SystemInfoViewer;
using Xunit;

namespace SystemInfoViewer.Tests
{
    public class AppsFormTests
    {
        private const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        private const string SqlServer = @"SOFTWARE\Microsoft\Microsoft SQL Server\";

        [Fact]
        public void StartListsTheSampleMachineInFamilyOrder()
        {
            TestMachine.LoadSample();
            using (AppsForm form = TestMachine.ShowForm())
            {
                Assert.Equal(new string[]
                {
                    "Windows | Windows(R), Professional edition | — | W269N-WFGWX-YVC9B-4J6C9-T83GX | Volume:GVLK | Đã kích hoạt",
                    "Windows | Windows (OEM Key trong BIOS) | — | TX9XD-98N7V-6WMQ6-BX7FG-H8Q99 | OEM (MSDM) | Key gốc của máy",
                    "Office | Microsoft Office LTSC Professional Plus 2021 | — | FXYTK-NJJ8C-GB6DW-3DYQT-6F7TH | Volume:GVLK | Thông báo (chưa kích hoạt)",
                    "SQL Server | Microsoft SQL Server (SQLEXPRESS) | 15.0.4153.1 | — | Express (miễn phí) | Hợp lệ",
                    "SQL Server | Microsoft SQL Server (MSSQLSERVER) | 15.0.2000.5 | FJ82H-XT6CR-J8D7P-XQJJ2-GPDD4 | Standard Edition (64-bit) (cần license) | Cần kiểm tra trong SSMS",
                    "AutoCAD | AutoCAD 2024 - English | 24.3.61.0 | — | Subscription / Standalone | Check trong Autodesk License Manager",
                    "Adobe | Adobe Acrobat (64-bit) | 23.008.20470 | — | Creative Cloud | Check trong Adobe Creative Cloud",
                    "Corel | CorelDRAW Graphics Suite 2023 | 24.5.0.686 | — | Subscription / Perpetual | Check trong app (Help → About)",
                }, TestMachine.Rows(form));
                Assert.False(TestMachine.Field<Label>(form, "lblStatus").Visible);

                // A header click sorts the rows; the colours must follow them (row 0 is then Adobe).
                DataGridView grid = TestMachine.Field<DataGridView>(form, "grid");
                grid.Sort(grid.Columns["Category"], System.ComponentModel.ListSortDirection.Ascending);
                Assert.Equal(System.Drawing.Color.FromArgb(124, 77, 196), FormattedColor(form, 0, 0));
                Assert.Equal(System.Drawing.Color.FromArgb(245, 124, 0), FormattedColor(form, 5, 0));
            }
        }

        [Fact]
        public void StartWithNothingFoundSaysSo()
        {
            TestMachine.Clear();
            System.IO.File.WriteAllText(TestMachine.WmiFile, "not xml");
            using (AppsForm form = TestMachine.ShowForm())
            {
                Label status = TestMachine.Field<Label>(form, "lblStatus");
                Assert.Empty(TestMachine.Rows(form));
                Assert.True(status.Visible);
                Assert.Equal("Không tìm thấy phần mềm nào trong danh sách.", status.Text);
            }
        }

        [Fact]
        public void RefreshRescansAfterTheDataChanged()
        {
            TestMachine.LoadSample();
            using (AppsForm form = TestMachine.ShowForm())
            {
                Registry.LocalMachine.DeleteSubKeyTree(Uninstall + "_{A1B2C3D4-0000-4A5B-9C8D-0E1F2A3B4C5D}");
                Button refresh = TestMachine.Field<Button>(form, "btnRefresh");
                refresh.PerformClick();
                Assert.False(refresh.Enabled);
                TestMachine.WaitForScan(form);
                string[] rows = TestMachine.Rows(form);
                Assert.Equal(7, rows.Length);
                Assert.StartsWith("Adobe |", rows[6]);
            }
        }

        [Fact]
        public void CopyProductKeyCopiesTheRowKeyAndNothingForADash()
        {
            TestMachine.LoadSample();
            using (AppsForm form = TestMachine.ShowForm())
            {
                RightClickAndChoose(form, 1, 0);
                Assert.Equal("TX9XD-98N7V-6WMQ6-BX7FG-H8Q99", Clipboard.GetText());
                RightClickAndChoose(form, 5, 0);
                Assert.Equal("TX9XD-98N7V-6WMQ6-BX7FG-H8Q99", Clipboard.GetText());
            }
        }

        [Fact]
        public void CopyRowCopiesTheTabJoinedCells()
        {
            TestMachine.LoadSample();
            using (AppsForm form = TestMachine.ShowForm())
            {
                RightClickAndChoose(form, 4, 1);
                Assert.Equal("SQL Server\tMicrosoft SQL Server (MSSQLSERVER)\t15.0.2000.5\tFJ82H-XT6CR-J8D7P-XQJJ2-GPDD4\tStandard Edition (64-bit) (cần license)\tCần kiểm tra trong SSMS", Clipboard.GetText());
            }
        }

        [Fact]
        public void CloseClosesTheWindow()
        {
            TestMachine.LoadSample();
            AppsForm form = TestMachine.ShowForm();
            TestMachine.Field<Button>(form, "btnClose").PerformClick();
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void WindowsRowMasksTheKeyWithoutRegistryKeyAndSkipsABiosKeyEqualToIt()
        {
            TestMachine.LoadSample();
            TestMachine.ReplaceInWmi("TX9XD-98N7V-6WMQ6-BX7FG-H8Q99", "W269N-WFGWX-YVC9B-4J6C9-T83GX");
            using (AppsForm form = TestMachine.ShowForm())
            {
                Assert.StartsWith("Office |", TestMachine.Rows(form)[1]);

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", true))
                {
                    key.DeleteValue("DigitalProductId");
                }
                Rescan(form);
                string[] rows = TestMachine.Rows(form);
                Assert.Equal("Windows | Windows(R), Professional edition | — | XXXXX-XXXXX-XXXXX-XXXXX-T83GX | Volume:GVLK | Đã kích hoạt", rows[0]);
                Assert.Equal("Windows | Windows (OEM Key trong BIOS) | — | W269N-WFGWX-YVC9B-4J6C9-T83GX | OEM (MSDM) | Key gốc của máy", rows[1]);
            }
        }

        [Fact]
        public void OfficeFallsBackToLicencesThenToInstalledPrograms()
        {
            TestMachine.LoadSample();
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Office");
            using (AppsForm form = TestMachine.ShowForm())
            {
                Assert.Equal("Office | Office 21, Office21ProPlus2021VL_KMS_Client_AE edition | — | XXXXX-XXXXX-XXXXX-XXXXX-6F7TH | Volume:GVLK | Thông báo (chưa kích hoạt)", TestMachine.Rows(form)[2]);

                TestMachine.ReplaceInWmi("0ff1ce15-a989-479d-af46-f275c6370663", "00000000-0000-0000-0000-000000000000");
                Rescan(form);
                Assert.Equal("Office | Microsoft Office LTSC Professional Plus 2021 - vi-vn | 16.0.14332.20615 | — | Không lấy được key | Đã cài (chưa rõ license)", TestMachine.Rows(form)[2]);
            }
        }

        [Fact]
        public void SqlServerRowsClassEditionsAndFallBackToInstalledPrograms()
        {
            TestMachine.LoadSample();
            SetEdition("MSSQL15.SQLEXPRESS", "Developer Edition (64-bit)");
            SetEdition("MSSQL15.MSSQLSERVER", "Evaluation Edition (64-bit)");
            using (AppsForm form = TestMachine.ShowForm())
            {
                string[] rows = TestMachine.Rows(form);
                Assert.Equal("SQL Server | Microsoft SQL Server (SQLEXPRESS) | 15.0.4153.1 | — | Developer (miễn phí) | Hợp lệ", rows[3]);
                Assert.Equal("SQL Server | Microsoft SQL Server (MSSQLSERVER) | 15.0.2000.5 | FJ82H-XT6CR-J8D7P-XQJJ2-GPDD4 | Evaluation Edition (64-bit) | Đã cài", rows[4]);

                Registry.LocalMachine.DeleteSubKeyTree(SqlServer + "Instance Names");
                Rescan(form);
                rows = TestMachine.Rows(form);
                Assert.Equal("SQL Server | Microsoft SQL Server 2019 (64-bit) | 15.0.2000.5 | — | — | Đã cài (chưa rõ license)", rows[3]);
                Assert.StartsWith("AutoCAD |", rows[4]);
            }
        }

        private static void SetEdition(string instanceId, string edition)
        {
            using (RegistryKey setup = Registry.LocalMachine.OpenSubKey(SqlServer + instanceId + @"\Setup", true))
            {
                setup.SetValue("Edition", edition);
            }
        }

        private static void Rescan(AppsForm form)
        {
            TestMachine.Field<Button>(form, "btnRefresh").PerformClick();
            TestMachine.WaitForScan(form);
        }

        // The colour that the form's CellFormatting gives a cell.
        private static System.Drawing.Color FormattedColor(AppsForm form, int columnIndex, int rowIndex)
        {
            DataGridViewCellFormattingEventArgs e = new DataGridViewCellFormattingEventArgs(columnIndex, rowIndex, null, typeof(string), new DataGridViewCellStyle());
            typeof(AppsForm).GetMethod("Grid_CellFormatting", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(form, new object[] { TestMachine.Field<DataGridView>(form, "grid"), e });
            return e.CellStyle.ForeColor;
        }

        // Right-clicks a row as the grid reports it, then clicks the context menu item.
        private static void RightClickAndChoose(AppsForm form, int rowIndex, int itemIndex)
        {
            DataGridView grid = TestMachine.Field<DataGridView>(form, "grid");
            MouseEventArgs mouse = new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0);
            typeof(AppsForm).GetMethod("Grid_CellMouseDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(form, new object[] { grid, new DataGridViewCellMouseEventArgs(0, rowIndex, 5, 5, mouse) });
            grid.ContextMenuStrip.Items[itemIndex].PerformClick();
        }
    }
}
