namespace PDF_Split_and_Merge.Models
{
    /// <summary>
    /// One row of the processing page: a written file, or a source that failed.
    /// </summary>
    public class ProcessedFileInfo
    {
        public string FileName { get; set; }
        public string Size { get; set; }
        public string Status { get; set; }
    }
}
