/*
 * Split kinds for SplitOptions.SplitType; ViewPageViewModel starts with EachPage.
 */
namespace PDF_Split_and_Merge.Models
{
    public enum SplitType
    {
        Page,
        EachPage,
        MultiplePages,
        PageRange,
        MultipleRanges,
        Size,
        OnePage,
        OddPages,
        EvenPages
    }
}
