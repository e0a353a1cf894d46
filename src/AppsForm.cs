using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Windows.Forms;
using SystemInfoViewer.Helpers;
using SystemInfoViewer.Models;
using SystemInfoViewer.Services;

namespace SystemInfoViewer
{
    [DesignerCategory("Code")]
    public class AppsForm : Form
    {
        private Panel pnlHeader;
        private Label lblTitle;
        private Label lblSubtitle;
        private Button btnClose;
        private Button btnRefresh;

        private DataGridView grid;
        private Label lblStatus;
        private Label lblFooter;

        private BackgroundWorker _worker;

        private readonly InstalledAppsService _appsSvc = new InstalledAppsService();
        private readonly LicenseInfoService _licSvc = new LicenseInfoService();

        private List<LicenseRow> _rows;

        private static readonly Color ColorBackground = Color.FromArgb(238, 244, 251);
        private static readonly Color ColorCard = Color.White;
        private static readonly Color ColorBorderSoft = Color.FromArgb(230, 236, 244);
        private static readonly Color ColorTextDark = Color.FromArgb(31, 41, 55);
        private static readonly Color ColorTextMuted = Color.FromArgb(110, 121, 138);
        private static readonly Color AccentBlue = Color.FromArgb(33, 118, 219);
        private static readonly Color AccentGreen = Color.FromArgb(46, 167, 76);
        private static readonly Color AccentRed = Color.FromArgb(220, 53, 69);
        private static readonly Color AccentOrange = Color.FromArgb(245, 124, 0);
        private static readonly Color AccentGray = Color.FromArgb(120, 130, 145);

        public AppsForm()
        {
            // Layout stays suspended while all controls are built and is resumed once at the end.
            SuspendLayout();

            Text = "Bản quyền phần mềm";
            ClientSize = new Size(1100, 540);
            MinimumSize = new Size(960, 460);
            StartPosition = FormStartPosition.CenterParent;

            Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point);
            BackColor = ColorBackground;
            ForeColor = ColorTextDark;
            DoubleBuffered = true;

            FormBorderStyle = FormBorderStyle.Sizable;
            MaximizeBox = true;
            MinimizeBox = false;
            ShowInTaskbar = false;

            // Icon extraction from the executable can fail, and the form then keeps its default
            // icon.
            try
            {
                Icon icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
                if (icon != null)
                {
                    Icon = icon;
                }
            }
            catch (Exception)
            {
            }

            BuildUI();

            Load += new EventHandler(AppsForm_Load);

            ResumeLayout(false);
        }

        private void BuildUI()
        {
            pnlHeader = new Panel();
            pnlHeader.Dock = DockStyle.Top;
            pnlHeader.Height = 64;
            pnlHeader.BackColor = ColorCard;
            pnlHeader.Padding = new Padding(20, 10, 20, 10);
            pnlHeader.Paint += delegate(object s, PaintEventArgs e)
            {
                using (var pen = new Pen(ColorBorderSoft))
                {
                    // Draws a one-pixel bottom border at Height - 1, the last visible row of the
                    // panel.
                    e.Graphics.DrawLine(pen, 0, pnlHeader.Height - 1, pnlHeader.Width, pnlHeader.Height - 1);
                }
            };

            lblTitle = new Label();
            lblTitle.Text = "Bản quyền phần mềm";
            lblTitle.AutoSize = false;
            lblTitle.Font = new Font("Segoe UI Semibold", 13F, FontStyle.Bold);
            lblTitle.ForeColor = ColorTextDark;
            lblTitle.Location = new Point(20, 10);
            lblTitle.Size = new Size(400, 24);
            lblTitle.TextAlign = ContentAlignment.MiddleLeft;
            lblTitle.BackColor = Color.Transparent;

            lblSubtitle = new Label();
            lblSubtitle.Text = "Windows, Office, SQL Server, AutoCAD, Adobe, Corel";
            lblSubtitle.AutoSize = false;
            lblSubtitle.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            lblSubtitle.ForeColor = ColorTextMuted;
            lblSubtitle.Location = new Point(21, 36);
            lblSubtitle.Size = new Size(500, 18);
            lblSubtitle.TextAlign = ContentAlignment.MiddleLeft;
            lblSubtitle.BackColor = Color.Transparent;

            pnlHeader.Controls.Add(lblTitle);
            pnlHeader.Controls.Add(lblSubtitle);

            // --- Footer ---
            Panel pnlFooter = new Panel();
            pnlFooter.Dock = DockStyle.Bottom;
            pnlFooter.Height = 56;
            pnlFooter.BackColor = ColorBackground;
            pnlFooter.Padding = new Padding(20, 10, 20, 10);

            lblFooter = new Label();
            lblFooter.Text = "Key đầy đủ đọc từ Registry máy này (Windows/Office/SQL Server). AutoCAD/Adobe/Corel không có API đọc key — mở app gốc để check. Chuột phải vào dòng để copy.";
            lblFooter.AutoSize = false;
            lblFooter.Dock = DockStyle.Fill;
            lblFooter.Font = new Font("Segoe UI", 8.5F, FontStyle.Italic);
            lblFooter.ForeColor = ColorTextMuted;
            lblFooter.TextAlign = ContentAlignment.MiddleLeft;

            btnClose = CreateFlatButton("Đóng", AccentBlue, true);
            btnClose.Size = new Size(100, 32);
            btnClose.Dock = DockStyle.Right;
            btnClose.Click += new EventHandler(btnClose_Click);

            btnRefresh = CreateFlatButton("⟳  Tải lại", AccentBlue, false);
            btnRefresh.Size = new Size(110, 32);
            btnRefresh.Dock = DockStyle.Right;
            btnRefresh.Margin = new Padding(0, 0, 8, 0);
            btnRefresh.Click += new EventHandler(btnRefresh_Click);

            pnlFooter.Controls.Add(lblFooter);
            // btnClose is added after btnRefresh so it docks at the far right with Refresh to its
            // left.
            pnlFooter.Controls.Add(btnRefresh);
            pnlFooter.Controls.Add(btnClose);

            // --- Status ---
            lblStatus = new Label();
            lblStatus.Text = "Đang quét...";
            lblStatus.AutoSize = false;
            lblStatus.Dock = DockStyle.Top;
            lblStatus.Height = 24;
            lblStatus.Font = new Font("Segoe UI", 9.5F, FontStyle.Italic);
            lblStatus.ForeColor = AccentBlue;
            lblStatus.TextAlign = ContentAlignment.MiddleCenter;
            lblStatus.BackColor = ColorBackground;

            // --- Grid wrapper ---
            Panel content = new Panel();
            content.Dock = DockStyle.Fill;
            content.Padding = new Padding(14, 12, 14, 4);
            content.BackColor = ColorBackground;

            grid = BuildGrid();

            // Context menu for copy
            ContextMenuStrip menu = new ContextMenuStrip();
            ToolStripMenuItem copyKey = new ToolStripMenuItem("Sao chép Product Key");
            copyKey.Click += new EventHandler(CopyKey_Click);
            ToolStripMenuItem copyRow = new ToolStripMenuItem("Sao chép cả dòng");
            copyRow.Click += new EventHandler(CopyRow_Click);
            menu.Items.Add(copyKey);
            menu.Items.Add(copyRow);
            grid.ContextMenuStrip = menu;
            grid.CellMouseDown += new DataGridViewCellMouseEventHandler(Grid_CellMouseDown);

            content.Controls.Add(grid);

            // Docked controls are laid out in reverse order of adding, so the Fill panel goes
            // first and the header, status and footer added later claim their edges before it
            // fills the rest.
            Controls.Add(content);
            Controls.Add(lblStatus);
            Controls.Add(pnlFooter);
            Controls.Add(pnlHeader);
        }

        private DataGridView BuildGrid()
        {
            DataGridView grid = new DataGridView();
            grid.Dock = DockStyle.Fill;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.AllowUserToResizeRows = false;
            grid.ReadOnly = true;
            grid.RowHeadersVisible = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.MultiSelect = false;
            grid.BackgroundColor = ColorCard;
            grid.BorderStyle = BorderStyle.FixedSingle;
            grid.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
            grid.GridColor = ColorBorderSoft;
            grid.EnableHeadersVisualStyles = false;
            // Columns are defined by hand and filled with Rows.Add, so their order must match the
            // value order in RenderGrid.
            grid.AutoGenerateColumns = false;
            grid.ColumnHeadersHeight = 36;
            grid.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            // Row height is set on the template before any rows exist so every added row gets it.
            grid.RowTemplate.Height = 36;

            DataGridViewCellStyle headerStyle = new DataGridViewCellStyle();
            headerStyle.BackColor = Color.FromArgb(247, 249, 251);
            headerStyle.ForeColor = ColorTextMuted;
            headerStyle.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            headerStyle.Padding = new Padding(8, 0, 8, 0);
            headerStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            headerStyle.SelectionBackColor = Color.FromArgb(247, 249, 251);
            headerStyle.SelectionForeColor = ColorTextMuted;
            grid.ColumnHeadersDefaultCellStyle = headerStyle;

            DataGridViewCellStyle cellStyle = new DataGridViewCellStyle();
            cellStyle.BackColor = Color.White;
            cellStyle.ForeColor = ColorTextDark;
            cellStyle.SelectionBackColor = Color.FromArgb(227, 242, 253);
            cellStyle.SelectionForeColor = ColorTextDark;
            cellStyle.Padding = new Padding(8, 0, 8, 0);
            cellStyle.Font = new Font("Segoe UI", 9.5F, FontStyle.Regular);
            cellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            grid.DefaultCellStyle = cellStyle;

            DataGridViewCellStyle altStyle = new DataGridViewCellStyle();
            altStyle.BackColor = Color.FromArgb(250, 251, 253);
            altStyle.ForeColor = ColorTextDark;
            altStyle.SelectionBackColor = Color.FromArgb(227, 242, 253);
            altStyle.SelectionForeColor = ColorTextDark;
            altStyle.Padding = new Padding(8, 0, 8, 0);
            altStyle.Font = new Font("Segoe UI", 9.5F, FontStyle.Regular);
            altStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            grid.AlternatingRowsDefaultCellStyle = altStyle;

            DataGridViewTextBoxColumn colCat = new DataGridViewTextBoxColumn();
            colCat.HeaderText = "Loại";
            colCat.Name = "Category";
            colCat.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            colCat.Width = 110;
            colCat.DefaultCellStyle = new DataGridViewCellStyle();
            colCat.DefaultCellStyle.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            colCat.DefaultCellStyle.Padding = new Padding(8, 0, 8, 0);
            colCat.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;

            DataGridViewTextBoxColumn colName = new DataGridViewTextBoxColumn();
            colName.HeaderText = "Tên ứng dụng";
            colName.Name = "Name";
            colName.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            colName.FillWeight = 38F;

            DataGridViewTextBoxColumn colVer = new DataGridViewTextBoxColumn();
            colVer.HeaderText = "Phiên bản";
            colVer.Name = "Version";
            colVer.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            colVer.Width = 110;

            DataGridViewTextBoxColumn colKey = new DataGridViewTextBoxColumn();
            colKey.HeaderText = "Product Key";
            colKey.Name = "ProductKey";
            colKey.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            colKey.Width = 280;
            colKey.DefaultCellStyle = new DataGridViewCellStyle();
            colKey.DefaultCellStyle.Font = new Font("Consolas", 9.5F, FontStyle.Regular);
            colKey.DefaultCellStyle.ForeColor = ColorTextDark;
            colKey.DefaultCellStyle.Padding = new Padding(8, 0, 8, 0);
            colKey.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;

            DataGridViewTextBoxColumn colKeyType = new DataGridViewTextBoxColumn();
            colKeyType.HeaderText = "Loại key";
            colKeyType.Name = "KeyType";
            colKeyType.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            colKeyType.Width = 130;

            DataGridViewTextBoxColumn colStatus = new DataGridViewTextBoxColumn();
            colStatus.HeaderText = "Trạng thái";
            colStatus.Name = "Status";
            colStatus.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            colStatus.Width = 200;
            colStatus.DefaultCellStyle = new DataGridViewCellStyle();
            colStatus.DefaultCellStyle.Font = new Font("Segoe UI Semibold", 9.5F, FontStyle.Bold);
            colStatus.DefaultCellStyle.Padding = new Padding(8, 0, 8, 0);
            colStatus.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;

            grid.Columns.AddRange(new DataGridViewColumn[] { colCat, colName, colVer, colKey, colKeyType, colStatus });

            grid.CellFormatting += new DataGridViewCellFormattingEventHandler(Grid_CellFormatting);

            return grid;
        }

        private void Grid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Formatting reads the source row from the grid row's Tag, set in RenderGrid, so the
            // colours follow each row when a column header sorts the grid; an index outside _rows
            // leaves the default style.
            if (_rows == null || e.RowIndex < 0 || e.RowIndex >= _rows.Count)
            {
                return;
            }

            LicenseRow row = grid.Rows[e.RowIndex].Tag as LicenseRow;
            if (row == null)
            {
                return;
            }

            // Index 5 is the Status column and index 0 is Category, matching the AddRange order in
            // BuildGrid; reordering the columns there silently moves this colouring.
            if (e.ColumnIndex == 5) // Status
            {
                // Only the State enum picks the colour, not the status text, so rows with the same
                // text can still be coloured differently.
                switch (row.State)
                {
                    case ActivationState.Activated:
                        e.CellStyle.ForeColor = AccentGreen;
                        break;
                    case ActivationState.NotActivated:
                        e.CellStyle.ForeColor = AccentRed;
                        break;
                    case ActivationState.InstalledOnly:
                        e.CellStyle.ForeColor = AccentOrange;
                        break;
                    default:
                        e.CellStyle.ForeColor = AccentGray;
                        break;
                }
            }
            else if (e.ColumnIndex == 0) // category
            {
                e.CellStyle.ForeColor = GetCategoryColor(row.Category);
            }
        }

        /// <summary>
        /// Right-click selects the clicked row before the context menu opens, so the copy items act
        /// on that row rather than the previous selection; header clicks have RowIndex -1 and are
        /// ignored.
        /// </summary>
        private void Grid_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
            {
                return;
            }
            if (e.RowIndex < 0)
            {
                return;
            }
            grid.ClearSelection();
            grid.Rows[e.RowIndex].Selected = true;
            // Setting CurrentCell keeps keyboard focus on the same row as the selection.
            grid.CurrentCell = grid.Rows[e.RowIndex].Cells[0];
        }

        private void CopyKey_Click(object sender, EventArgs e)
        {
            try
            {
                if (grid.SelectedRows.Count == 0)
                {
                    return;
                }

                object key = grid.SelectedRows[0].Cells["ProductKey"].Value;
                string text = key == null ? "" : key.ToString();
                // The dash is the placeholder RenderGrid writes for a missing key, so nothing is
                // copied for those rows; a masked partial key is still copied as shown.
                if (string.IsNullOrEmpty(text) || text == "—")
                {
                    return;
                }
                // Clipboard access can throw when another process holds it, and the catch keeps
                // the menu from crashing the dialog.
                Clipboard.SetText(text);
            }
            catch (Exception)
            {
            }
        }

        private void CopyRow_Click(object sender, EventArgs e)
        {
            try
            {
                if (grid.SelectedRows.Count == 0)
                {
                    return;
                }

                DataGridViewRow row = grid.SelectedRows[0];
                StringBuilder sb = new StringBuilder();
                // Cells are joined with tabs in column order, so a pasted row lands in separate
                // spreadsheet columns.
                for (int i = 0; i < row.Cells.Count; i++)
                {
                    if (i > 0)
                    {
                        sb.Append("\t");
                    }
                    object val = row.Cells[i].Value;
                    sb.Append(val == null ? "" : val.ToString());
                }
                Clipboard.SetText(sb.ToString());
            }
            catch (Exception)
            {
            }
        }

        private Color GetCategoryColor(string category)
        {
            // Null is treated as an empty category and matched case-insensitively; any unknown
            // category falls back to the normal text colour.
            switch ((category ?? "").ToLowerInvariant())
            {
                case "windows": return AccentBlue;
                case "office": return AccentOrange;
                case "sql server": return Color.FromArgb(2, 119, 189);
                case "autocad": return AccentRed;
                case "adobe": return Color.FromArgb(124, 77, 196);
                case "corel": return Color.FromArgb(56, 142, 60);
                default: return ColorTextDark;
            }
        }

        private Button CreateFlatButton(string text, Color back, bool filled)
        {
            Button btn = new Button();
            btn.Text = text;
            btn.Font = new Font("Segoe UI Semibold", 9.5F, FontStyle.Bold);
            btn.FlatStyle = FlatStyle.Flat;
            if (filled)
            {
                btn.BackColor = back;
                btn.ForeColor = Color.White;
                btn.FlatAppearance.BorderSize = 0;
            }
            else
            {
                btn.BackColor = Color.White;
                btn.ForeColor = back;
                btn.FlatAppearance.BorderColor = back;
                btn.FlatAppearance.BorderSize = 1;
            }
            btn.Cursor = Cursors.Hand;
            // Filled buttons lighten their own colour on hover, outlined ones use a fixed pale
            // background.
            btn.FlatAppearance.MouseOverBackColor = filled
                ? ControlPaint.Light(back, 0.15F)
                : Color.FromArgb(245, 248, 252);
            ApplyRounded(btn, 10);
            return btn;
        }

        /// <summary>
        /// The region must be recomputed on every resize, otherwise a docked or resized control
        /// keeps the clipping shape of its first size.
        /// </summary>
        private void ApplyRounded(Control c, int radius)
        {
            EventHandler apply = new EventHandler(delegate(object s, EventArgs e)
            {
                Control ctl = (Control)s;
                // A zero-sized control cannot form a rounded path, so the region is left as it was
                // until a real size arrives.
                if (ctl.Width <= 0 || ctl.Height <= 0)
                {
                    return;
                }
                using (GraphicsPath path = UIDrawing.RoundedRect(new Rectangle(0, 0, ctl.Width, ctl.Height), radius))
                {
                    ctl.Region = new Region(path);
                }
                ctl.Invalidate();
            });

            c.Resize += apply;
            // Applies once immediately when the size is already known, since Resize may not fire
            // again before first paint.
            if (c.Width > 0 && c.Height > 0)
            {
                using (GraphicsPath path = UIDrawing.RoundedRect(new Rectangle(0, 0, c.Width, c.Height), radius))
                {
                    c.Region = new Region(path);
                }
            }
        }

        // --- Event handlers ---
        private void AppsForm_Load(object sender, EventArgs e)
        {
            StartLoad();
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            StartLoad();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        // --- Loading ---
        private void StartLoad()
        {
            // Ignores a second start while a scan is running, so Load and Refresh can never run
            // two workers writing to _rows.
            if (_worker != null && _worker.IsBusy)
            {
                return;
            }

            btnRefresh.Enabled = false;
            lblStatus.Text = "Đang quét...";
            lblStatus.Visible = true;

            // A fresh worker per scan; the old one is only dropped after it reports completion.
            _worker = new BackgroundWorker();
            _worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_Done);
            _worker.RunWorkerAsync();
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs off the UI thread, so this path must not touch any control; results reach the
            // grid only through e.Result.
            e.Result = BuildLicenseRows();
        }

        /// <summary>
        /// Reading e.Result rethrows when DoWork failed, so a scan exception lands in the catch
        /// below and its message is shown in the status label.
        /// </summary>
        private void Worker_Done(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                List<LicenseRow> rows = e.Result as List<LicenseRow>;
                // _rows is assigned before RenderGrid because the formatting handler reads it
                // while rows are being added.
                _rows = rows;
                RenderGrid();

                if (rows != null && rows.Count > 0)
                {
                    lblStatus.Visible = false;
                }
                else
                {
                    lblStatus.Text = "Không tìm thấy phần mềm nào trong danh sách.";
                }
            }
            catch (Exception ex)
            {
                lblStatus.Text = "Lỗi: " + ex.Message;
            }
            finally
            {
                // Re-enabled in finally so a failed render never leaves Refresh disabled for good.
                btnRefresh.Enabled = true;
            }
        }

        private void RenderGrid()
        {
            // Rows are rebuilt from _rows in order; placeholders "—" replace empty fields here, so
            // the model keeps empty strings while the grid shows a dash.
            grid.Rows.Clear();
            if (_rows == null)
            {
                return;
            }

            for (int i = 0; i < _rows.Count; i++)
            {
                LicenseRow row = _rows[i];
                // A null entry is skipped; each grid row keeps its own source row in Tag, so
                // Grid_CellFormatting never depends on the grid and _rows sharing an index.
                if (row == null)
                {
                    continue;
                }

                int index = grid.Rows.Add(
                    row.Category,
                    string.IsNullOrEmpty(row.Name) ? "—" : row.Name,
                    string.IsNullOrEmpty(row.Version) ? "—" : row.Version,
                    string.IsNullOrEmpty(row.ProductKey) ? "—" : row.ProductKey,
                    string.IsNullOrEmpty(row.KeyType) ? "—" : row.KeyType,
                    string.IsNullOrEmpty(row.Status) ? "—" : row.Status
                );
                grid.Rows[index].Tag = row;
            }
        }

        /// <summary>
        /// Each product family has its own try block, so a failure in one family drops only its
        /// rows and the others are still listed in the fixed order Windows, Office, SQL Server,
        /// Autodesk, Adobe, Corel.
        /// </summary>
        private List<LicenseRow> BuildLicenseRows()
        {
            List<LicenseRow> result = new List<LicenseRow>();

            List<InstalledApp> allApps = null;
            // On failure an empty list is used so the per-vendor filters below always get a
            // non-null input.
            try { allApps = _appsSvc.GetInstalledApps(false); }
            catch (Exception) { allApps = new List<InstalledApp>(); }

            // --- Windows ---
            try
            {
                LicenseStatusInfo win = _licSvc.GetWindowsLicense();
                LicenseRow winRow = BuildRowFromLicense("Windows", win);

                // The full key read from the registry replaces the masked partial key from
                // BuildRowFromLicense whenever it is present.
                string registryKey = _licSvc.GetWindowsInstalledKey();
                if (!string.IsNullOrEmpty(registryKey))
                {
                    winRow.ProductKey = registryKey;
                }

                result.Add(winRow);

                string bios = _licSvc.GetOemKeyFromBios();
                // The BIOS key gets its own row only when it differs from the registry key, so an
                // identical key is never listed twice.
                if (!string.IsNullOrEmpty(bios) && bios != registryKey)
                {
                    LicenseRow biosRow = new LicenseRow();
                    biosRow.Category = "Windows";
                    biosRow.Name = "Windows (OEM Key trong BIOS)";
                    biosRow.Version = "";
                    biosRow.ProductKey = bios;
                    biosRow.KeyType = "OEM (MSDM)";
                    biosRow.Status = "Key gốc của máy";
                    // Marked Activated unconditionally; this row shows that a key exists in
                    // firmware, not a queried activation result.
                    biosRow.State = ActivationState.Activated;
                    result.Add(biosRow);
                }
            }
            catch (Exception) { }

            // --- Office ---
            try
            {
                List<OfficeKeyInfo> keys = _licSvc.GetOfficeInstalledKeys();
                List<LicenseStatusInfo> licenses = _licSvc.GetOfficeLicenses();

                // Three tiers: keys with matched status first, then status entries alone with
                // masked keys, and finally just the installed product names when neither source
                // returned anything.
                if (keys != null && keys.Count > 0)
                {
                    for (int i = 0; i < keys.Count; i++)
                    {
                        OfficeKeyInfo k = keys[i];
                        LicenseRow row = new LicenseRow();
                        row.Category = "Office";
                        row.Name = k.ProductName;
                        row.Version = "";
                        row.ProductKey = k.ProductKey;

                        // The match is fuzzy and may fall back to an unrelated license, so several
                        // key rows can share one status entry.
                        LicenseStatusInfo match = MatchOfficeLicense(licenses, k.ProductName);
                        if (match != null)
                        {
                            row.KeyType = string.IsNullOrEmpty(match.ProductKeyChannel) ? "—" : match.ProductKeyChannel;
                            row.Status = match.StatusText;
                            if (match.IsActivated)
                            {
                                row.State = ActivationState.Activated;
                            }
                            else if (match.RawStatus == 0)
                            {
                                row.State = ActivationState.NotActivated;
                            }
                            else
                            {
                                row.State = ActivationState.Unknown;
                            }
                        }
                        else
                        {
                            row.KeyType = "—";
                            row.Status = "Đã cài (chưa rõ kích hoạt)";
                            row.State = ActivationState.InstalledOnly;
                        }
                        result.Add(row);
                    }
                }
                else if (licenses != null && licenses.Count > 0)
                {
                    // Fallback: dùng license list + partial key
                    for (int i = 0; i < licenses.Count; i++)
                    {
                        result.Add(BuildRowFromLicense("Office", licenses[i]));
                    }
                }
                else
                {
                    // Không có key lẫn license: liệt kê sản phẩm đã cài
                    List<InstalledApp> office = _appsSvc.GetOfficeProducts(allApps);
                    for (int i = 0; i < office.Count; i++)
                    {
                        result.Add(BuildRowFromInstalled("Office", office[i], "Không lấy được key", ActivationState.InstalledOnly, null));
                    }
                }
            }
            catch (Exception) { }

            // --- SQL Server ---
            try
            {
                List<SqlServerInstance> instances = _appsSvc.GetSqlServerInstances();
                for (int i = 0; i < instances.Count; i++)
                {
                    result.Add(BuildRowFromSqlInstance(instances[i]));
                }

                // Installed-program entries are used only when no instance was found, so an
                // instance is never listed twice.
                if (instances.Count == 0)
                {
                    List<InstalledApp> sqlProducts = _appsSvc.GetSqlServerProducts(allApps);
                    for (int i = 0; i < sqlProducts.Count; i++)
                    {
                        result.Add(BuildRowFromInstalled("SQL Server", sqlProducts[i], "—", ActivationState.InstalledOnly, null));
                    }
                }
            }
            catch (Exception) { }

            // --- Autodesk ---
            try
            {
                List<InstalledApp> autodesk = _appsSvc.GetAutodeskProducts(allApps);
                for (int i = 0; i < autodesk.Count; i++)
                {
                    // These families get no key lookup; every row is InstalledOnly with a note
                    // pointing to the vendor tool.
                    result.Add(BuildRowFromInstalled("AutoCAD", autodesk[i], "Subscription / Standalone", ActivationState.InstalledOnly, "Check trong Autodesk License Manager"));
                }
            }
            catch (Exception) { }

            // --- Adobe ---
            try
            {
                List<InstalledApp> adobe = _appsSvc.GetAdobeProducts(allApps);
                for (int i = 0; i < adobe.Count; i++)
                {
                    result.Add(BuildRowFromInstalled("Adobe", adobe[i], "Creative Cloud", ActivationState.InstalledOnly, "Check trong Adobe Creative Cloud"));
                }
            }
            catch (Exception) { }

            // --- Corel ---
            try
            {
                List<InstalledApp> corel = _appsSvc.GetCorelProducts(allApps);
                for (int i = 0; i < corel.Count; i++)
                {
                    result.Add(BuildRowFromInstalled("Corel", corel[i], "Subscription / Perpetual", ActivationState.InstalledOnly, "Check trong app (Help → About)"));
                }
            }
            catch (Exception) { }

            return result;
        }

        /// <summary>
        /// Turns a status record into a row; the name falls back to the category and the key is
        /// shown masked because only its last part is available.
        /// </summary>
        private LicenseRow BuildRowFromLicense(string category, LicenseStatusInfo lic)
        {
            LicenseRow row = new LicenseRow();
            row.Category = category;
            row.Name = string.IsNullOrEmpty(lic.ProductName) ? category : lic.ProductName;
            row.Version = "";
            if (!string.IsNullOrEmpty(lic.PartialProductKey))
            {
                // For example a PartialProductKey of "ABCDE" is shown as
                // "XXXXX-XXXXX-XXXXX-XXXXX-ABCDE".
                row.ProductKey = "XXXXX-XXXXX-XXXXX-XXXXX-" + lic.PartialProductKey;
            }
            else
            {
                row.ProductKey = "—";
            }
            row.KeyType = string.IsNullOrEmpty(lic.ProductKeyChannel) ? "—" : lic.ProductKeyChannel;
            row.Status = lic.StatusText;
            if (lic.IsActivated)
            {
                row.State = ActivationState.Activated;
            }
            else if (lic.RawStatus == 0)
            {
                row.State = ActivationState.NotActivated;
            }
            else
            {
                row.State = ActivationState.Unknown;
            }
            return row;
        }

        private LicenseRow BuildRowFromInstalled(string category, InstalledApp app, string keyType, ActivationState state, string statusNote)
        {
            LicenseRow row = new LicenseRow();
            row.Category = category;
            row.Name = string.IsNullOrEmpty(app.Name) ? "—" : app.Name;
            // A null version becomes an empty string here, which RenderGrid then shows as a dash.
            row.Version = app.Version ?? "";
            row.ProductKey = "—";
            row.KeyType = string.IsNullOrEmpty(keyType) ? "—" : keyType;
            row.State = state;
            row.Status = string.IsNullOrEmpty(statusNote) ? "Đã cài (chưa rõ license)" : statusNote;
            return row;
        }

        // Tìm license tương ứng theo tên sản phẩm
        private LicenseStatusInfo MatchOfficeLicense(List<LicenseStatusInfo> licenses, string productName)
        {
            // Returns null for a null list or empty name, which the caller shows as installed with
            // unknown activation.
            if (licenses == null || string.IsNullOrEmpty(productName))
            {
                return null;
            }

            string lower = productName.ToLowerInvariant();
            for (int i = 0; i < licenses.Count; i++)
            {
                LicenseStatusInfo lic = licenses[i];
                if (lic == null || string.IsNullOrEmpty(lic.ProductName))
                {
                    continue;
                }
                string ln = lic.ProductName.ToLowerInvariant();
                // Containment is tested both ways, so a short license name such as a family name
                // matches a longer product name and vice versa; the first hit in list order wins.
                if (lower.Contains(ln) || ln.Contains(lower))
                {
                    return lic;
                }
            }

            // Fallback: trả license đã kích hoạt đầu tiên, nếu không có thì license đầu tiên
            for (int i = 0; i < licenses.Count; i++)
            {
                if (licenses[i] != null && licenses[i].IsActivated)
                {
                    return licenses[i];
                }
            }

            // The first entry may itself be null, which the caller treats the same as no match.
            return licenses.Count > 0 ? licenses[0] : null;
        }

        private LicenseRow BuildRowFromSqlInstance(SqlServerInstance ins)
        {
            LicenseRow row = new LicenseRow();
            row.Category = "SQL Server";
            row.Name = "Microsoft SQL Server (" + ins.InstanceName + ")";
            // PatchLevel is preferred over Version because it is the more specific build number
            // when present.
            row.Version = string.IsNullOrEmpty(ins.PatchLevel) ? ins.Version : ins.PatchLevel;
            row.ProductKey = string.IsNullOrEmpty(ins.ProductKey) ? "—" : ins.ProductKey;

            // Checks run in this order and use substrings, so an edition text containing both
            // "express" and a paid word is classed as Express.
            string edition = (ins.Edition ?? "").ToLowerInvariant();
            if (edition.Contains("express"))
            {
                row.KeyType = "Express (miễn phí)";
                row.Status = "Hợp lệ";
                row.State = ActivationState.Activated;
            }
            else if (edition.Contains("developer"))
            {
                row.KeyType = "Developer (miễn phí)";
                row.Status = "Hợp lệ";
                row.State = ActivationState.Activated;
            }
            else if (edition.Contains("standard") || edition.Contains("enterprise") || edition.Contains("web") || edition.Contains("business"))
            {
                // Paid editions keep the original edition text and stay InstalledOnly, since the
                // key alone does not prove licensing.
                row.KeyType = ins.Edition + " (cần license)";
                row.Status = "Cần kiểm tra trong SSMS";
                row.State = ActivationState.InstalledOnly;
            }
            else
            {
                row.KeyType = string.IsNullOrEmpty(ins.Edition) ? "—" : ins.Edition;
                row.Status = "Đã cài";
                row.State = ActivationState.InstalledOnly;
            }
            return row;
        }
    }
}
