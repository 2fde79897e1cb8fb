/*
 * Compares the three counts once, in the constructor, and keeps the results, so a change of
 * licence or solution needs a new instance; IsSolutionValid requires all three to fit.
 */
namespace Velnoza.QuickLoop.Licensing
{
    /// <summary>
    /// A solution's usage held against a licence's limits, each shown as "count / max".
    /// </summary>
    public class SolutionValidation
    {
        public SolutionValidation(SolutionSummary summary, License license)
        {
            License = license;
            // Each check is count <= limit, so a count equal to the limit is valid.
            IsOpcServerUsageValid = summary.OpcServers <= license.MaxAllowedOpcServers;
            IsProjectUsageValid = summary.Projects <= license.MaxAllowedProjects;
            IsTagUsageValid = summary.Tags <= license.MaxAllowedTags;
            // One server against the demo's one gives "1 / 1".
            OpcServerUsageDisplayText = $"{summary.OpcServers} / {license.MaxAllowedOpcServers}";
            ProjectUsageDisplayText = $"{summary.Projects} / {license.MaxAllowedProjects}";
            TagUsageDisplayText = $"{summary.Tags} / {license.MaxAllowedTags}";
        }

        public License License { get; }

        public bool IsOpcServerUsageValid { get; }

        public bool IsProjectUsageValid { get; }

        public bool IsTagUsageValid { get; }

        public bool IsSolutionValid => IsOpcServerUsageValid && IsProjectUsageValid && IsTagUsageValid;

        public string OpcServerUsageDisplayText { get; }

        public string ProjectUsageDisplayText { get; }

        public string TagUsageDisplayText { get; }
    }
}
