/*
 * Holds SQL Server instance details and Office product details as plain string properties, with no
 * behavior beyond construction. Both constructors set every property to an empty string, so a new
 * instance never exposes null, and a field that was never filled reads as empty rather than as
 * placeholder text.
 */
using System;

namespace SystemInfoViewer.Models
{
    /// <summary>
    /// Thông tin về một phiên bản SQL Server (hoặc instance).
    /// </summary>
    public class SqlServerInstance
    {
        public string InstanceName { get; set; }
        public string Edition { get; set; }
        public string Version { get; set; }
        public string PatchLevel { get; set; }
        public string ProductCode { get; set; }
        public string ProductKey { get; set; }

        public SqlServerInstance()
        {
            InstanceName = "";
            Edition = "";
            Version = "";
            PatchLevel = "";
            ProductCode = "";
            ProductKey = "";
        }
    }

    /// <summary>
    /// Thông tin sản phẩm Office.
    /// </summary>
    public class OfficeKeyInfo
    {
        public string ProductName { get; set; }
        public string ProductId { get; set; }
        public string ProductKey { get; set; }

        public OfficeKeyInfo()
        {
            ProductName = "";
            ProductId = "";
            ProductKey = "";
        }
    }
}
