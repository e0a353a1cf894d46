/*
 * Gathers operating system and hardware facts into four plain holders: operating system and
 * session, processor, memory, and firmware with mainboard. None of them computes anything; each
 * constructor only sets defaults. Most text properties default to the placeholder "Không xác
 * định", so a value left unset still displays as that placeholder. Memory sizes, slot counts and
 * the used percentage start at zero instead.
 */
namespace SystemInfoViewer.Models
{
    public class WindowsInfo
    {
        public string OsName { get; set; }
        public string OsVersion { get; set; }
        public string BuildVersion { get; set; }
        public string Architecture { get; set; }
        public string MachineName { get; set; }
        public string UserName { get; set; }
        public string WindowsDirectory { get; set; }
        public string LastBootTime { get; set; }

        public WindowsInfo()
        {
            OsName = "Không xác định";
            OsVersion = "Không xác định";
            BuildVersion = "Không xác định";
            Architecture = "Không xác định";
            MachineName = "Không xác định";
            UserName = "Không xác định";
            WindowsDirectory = "Không xác định";
            LastBootTime = "Không xác định";
        }
    }

    /// <summary>
    /// Core counts and clock speed are strings, not numbers, so a missing reading keeps the same
    /// placeholder text as the other fields.
    /// </summary>
    public class CpuInfo
    {
        public string Name { get; set; }
        public string Manufacturer { get; set; }
        public string PhysicalCores { get; set; }
        public string LogicalProcessors { get; set; }
        public string CurrentClockSpeedMhz { get; set; }
        public string Architecture { get; set; }

        public CpuInfo()
        {
            Name = "Không xác định";
            Manufacturer = "Không xác định";
            PhysicalCores = "Không xác định";
            LogicalProcessors = "Không xác định";
            CurrentClockSpeedMhz = "Không xác định";
            Architecture = "Không xác định";
        }
    }

    public class RamInfo
    {
        /// <summary>
        /// The byte totals, used percentage and slot counts are each set separately; nothing here
        /// keeps UsedBytes plus FreeBytes equal to TotalBytes or derives UsedPercent from them.
        /// </summary>
        public ulong TotalBytes { get; set; }
        public ulong UsedBytes { get; set; }
        public ulong FreeBytes { get; set; }
        public double UsedPercent { get; set; }
        public string ModuleType { get; set; }
        public string Speed { get; set; }
        public int SlotsUsed { get; set; }
        public int SlotsTotal { get; set; }
        public string Manufacturer { get; set; }

        public RamInfo()
        {
            TotalBytes = 0;
            UsedBytes = 0;
            FreeBytes = 0;
            UsedPercent = 0;
            ModuleType = "Không xác định";
            Speed = "Không xác định";
            SlotsUsed = 0;
            SlotsTotal = 0;
            // Unlike the other text fields of this class, Manufacturer starts empty rather than as
            // the placeholder.
            Manufacturer = "";
        }
    }

    public class BiosMainboardInfo
    {
        public string BiosManufacturer { get; set; }
        public string BiosVersion { get; set; }
        public string BiosSerial { get; set; }
        public string BiosReleaseDate { get; set; }
        public string BoardManufacturer { get; set; }
        public string BoardModel { get; set; }
        public string BoardSerial { get; set; }
        public string Chipset { get; set; }

        public BiosMainboardInfo()
        {
            BiosManufacturer = "Không xác định";
            BiosVersion = "Không xác định";
            BiosSerial = "Không xác định";
            BiosReleaseDate = "Không xác định";
            BoardManufacturer = "Không xác định";
            BoardModel = "Không xác định";
            BoardSerial = "Không xác định";
            // Chipset also starts empty rather than as the placeholder, as Manufacturer does in
            // RamInfo.
            Chipset = "";
        }
    }
}
