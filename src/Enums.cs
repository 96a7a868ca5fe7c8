/*
 * Defines the numbered states for trial status, activation reason, export outcome and per-item
 * progress. Each starts at zero with explicit values.
 */
namespace FlpExtractor
{
    internal enum TrialState
    {
        NotStarted = 0,
        Active = 1,
        Expired = 2,
        Tampered = 3,
    }

    internal enum ActivationReason
    {
        First = 0,
        Expired = 1,
        Upgrade = 2,
    }

    internal enum ExportResult
    {
        Written = 0,
        SkippedForeign = 1,
        NothingToWrite = 2,
    }

    internal enum ItemStatus
    {
        Loading = 0,
        Ready = 1,
        Working = 2,
        Exported = 3,
        Skipped = 4,
        Error = 5,
    }
}
