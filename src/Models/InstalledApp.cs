namespace SystemInfoViewer.Models
{
    /// <summary>
    /// Một chương trình đã cài, đọc từ khóa Uninstall trong Registry.
    /// </summary>
    public class InstalledApp
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Publisher { get; set; }

        public InstalledApp()
        {
            Name = "";
            Version = "";
            Publisher = "";
        }
    }
}
