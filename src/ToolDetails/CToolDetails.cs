namespace PstSplit.ToolDetails
{
    /// <summary>
    /// The tool's names and the identifiers under which it asks the licence service.
    /// </summary>
    public static class CToolDetails
    {
        public const string ToolName = "Solrevo PDF Split and Merge";
        public const string ToolTitle = "Solrevo PDF Split and Merge Tool";
        public const string ToolId = "PDF-SPLIT-MERGE";
        public const string ModuleId = "PDF-SPLIT-MERGE-FILES";
        public const string ModuleName = "PDF Files";
    }
}
