namespace Diagnostic.Bundle
{
    /// <summary>
    /// What goes into the report: one section for each Include flag that is set.
    /// </summary>
    internal sealed class BundleRequest
    {
        public string OutputZipPath { get; set; }
        public string BuildId { get; set; }
        public bool IncludeEnvironment { get; set; }
        public bool IncludeLogs { get; set; }
        public bool IncludeTraces { get; set; }
        public bool IncludeCounters { get; set; }
        public bool IncludePerfetto { get; set; }
        public bool IncludeMiniDumps { get; set; }
        public bool IncludeLegacyExtras { get; set; }
        public bool IncludeRecentRecordings { get; set; }
        public string RecordingsDirectory { get; set; }
        public bool IncludeStackTraces { get; set; }
    }
}
