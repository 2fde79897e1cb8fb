/*
 * Immutable usage counts for SolutionValidation; Empty, all zero, is used when no summary is
 * given.
 */
namespace Velnoza.QuickLoop.Licensing
{
    /// <summary>
    /// What a solution uses of a licence.
    /// </summary>
    public class SolutionSummary
    {
        public static SolutionSummary Empty { get; } = new SolutionSummary(0, 0, 0);

        /// <summary>
        /// Arguments run servers, tags, then projects.
        /// </summary>
        public SolutionSummary(int opcServers, int tags, int projects)
        {
            OpcServers = opcServers;
            Tags = tags;
            Projects = projects;
        }

        public int OpcServers { get; }

        public int Tags { get; }

        public int Projects { get; }
    }
}
