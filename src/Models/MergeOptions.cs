namespace PDF_Split_and_Merge.Models
{
    /// <summary>
    /// How the selected files are merged: into a new PDF or onto an existing one, optionally by
    /// page ranges, and optionally split again by size (SplitSizeUnit "MB" or "GB").
    /// </summary>
    public class MergeOptions
    {
        public bool CreateNewPdf { get; set; }
        public string ExistingPdfPath { get; set; }
        public bool IsMergeByPageRange { get; set; }
        public string MergePageRange { get; set; }
        public bool IsMergeBySize { get; set; }
        public int SplitSize { get; set; }
        public string SplitSizeUnit { get; set; }
    }
}
