namespace PDF_Split_and_Merge.Models
{
    /// <summary>
    /// How every selected file is split; each split type reads only its own field.
    /// </summary>
    public class SplitOptions
    {
        public SplitType SplitType { get; set; }
        public int PageNumber { get; set; }
        public string MultiplePages { get; set; }
        public string PageRange { get; set; }
        public string MultipleRanges { get; set; }
        public int SizeMB { get; set; }
    }
}
