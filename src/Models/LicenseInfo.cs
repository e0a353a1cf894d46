using System;

namespace SystemInfoViewer.Models
{
    /// <summary>
    /// Trạng thái kích hoạt của một sản phẩm.
    /// </summary>
    public enum ActivationState
    {
        Activated,      // Đã kích hoạt
        NotActivated,   // Chưa kích hoạt
        /// <summary>
        /// Kept apart from NotActivated: the product is present but no license data was found for
        /// it.
        /// </summary>
        InstalledOnly,  // Đã cài nhưng không có dữ liệu license
        Unknown         // Không xác định
    }

    /// <summary>
    /// Thông tin trạng thái License.
    /// </summary>
    public class LicenseStatusInfo
    {
        public string ProductName { get; set; }
        public string StatusText { get; set; }
        /// <summary>
        /// Starts false and is set separately from StatusText and RawStatus; nothing here keeps the
        /// three in agreement.
        /// </summary>
        public bool IsActivated { get; set; }
        public string PartialProductKey { get; set; }
        public string ProductKeyChannel { get; set; }
        /// <summary>
        /// Mã trạng thái thô (-1 nếu chưa có)
        /// </summary>
        public int RawStatus { get; set; }

        public LicenseStatusInfo()
        {
            ProductName = "";
            StatusText = "Không xác định";
            IsActivated = false;
            PartialProductKey = "";
            ProductKeyChannel = "";
            RawStatus = -1;
        }
    }

    /// <summary>
    /// Dòng License tổng hợp cho một sản phẩm.
    /// </summary>
    public class LicenseRow
    {
        /// <summary>Nhóm sản phẩm</summary>
        public string Category { get; set; }
        /// <summary>Tên sản phẩm</summary>
        public string Name { get; set; }
        /// <summary>Phiên bản SKU</summary>
        public string Version { get; set; }
        /// <summary>Product Key hoặc "—" nếu không lấy được</summary>
        public string ProductKey { get; set; }
        /// <summary>Loại Key hoặc "—"</summary>
        public string KeyType { get; set; }
        /// <summary>Trạng thái text</summary>
        public string Status { get; set; }
        /// <summary>Trạng thái enum</summary>
        public ActivationState State { get; set; }

        /// <summary>
        /// ProductKey and KeyType start as a dash while Status starts as unknown, so a missing key
        /// and a missing status show differently.
        /// </summary>
        public LicenseRow()
        {
            Category = "";
            Name = "";
            Version = "";
            ProductKey = "—";
            KeyType = "—";
            Status = "Không xác định";
            // Starts as Unknown to match the unknown Status text.
            State = ActivationState.Unknown;
        }
    }
}
