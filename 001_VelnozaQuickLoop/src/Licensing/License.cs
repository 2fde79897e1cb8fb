/*
 * Holds the limits a licence grants and the error its check produced; the private constructor
 * leaves Demo and Refused as the only ways to build one. Several properties return fixed values
 * rather than stored ones.
 */
using System;
using System.Reflection;

namespace Velnoza.QuickLoop.Licensing
{
    public class LicenseError
    {
        /// <summary>
        /// Demo uses ErrorNumber 0; Refused passes on the number the validator gave.
        /// </summary>
        public LicenseError(int errorNumber, string text)
        {
            ErrorNumber = errorNumber;
            this.text = text;
        }

        private readonly string text;

        public int ErrorNumber { get; }

        public override string ToString()
        {
            return text;
        }
    }

    /// <summary>
    /// The terms QuickLoop runs under.
    /// </summary>
    public class License
    {
        private License(string licenseId, int maxAllowedOpcServers, int maxAllowedProjects, int maxAllowedTags, TimeSpan maxAllowedRuntime, LicenseError lastError)
        {
            LicenseID = licenseId;
            MaxAllowedOpcServers = maxAllowedOpcServers;
            MaxAllowedProjects = maxAllowedProjects;
            MaxAllowedTags = maxAllowedTags;
            MaxAllowedRuntime = maxAllowedRuntime;
            LastError = lastError;
        }

        /// <summary>
        /// Without a licence file: one OPC server, one project and two tags, for 24 hours of
        /// engine runtime.
        /// </summary>
        public static License Demo()
        {
            // SolutionValidation allows a count equal to its limit, so two tags pass and a third
            // fails.
            return new License("Demo", 1, 1, 2, TimeSpan.FromHours(24), new LicenseError(0, "No licence file is installed: demo mode."));
        }

        /// <summary>
        /// A licence file that was refused allows nothing.
        /// </summary>
        public static License Refused(int errorNumber, string errorText)
        {
            // With every limit zero, any solution that uses a server, project or tag fails; only
            // an empty one passes.
            return new License("", 0, 0, 0, TimeSpan.Zero, new LicenseError(errorNumber, errorText));
        }

        public LicenseError LastError { get; }

        public string LicenseID { get; }

        /// <summary>
        /// The machine name serves as the installation id.
        /// </summary>
        public string InstallationID => Environment.MachineName;

        public string InstallationName => null;

        /// <summary>
        /// The executing assembly's own major version.
        /// </summary>
        public int RequiredMajorProductVersion => Assembly.GetExecutingAssembly().GetName().Version.Major;

        public RuntimeMode RuntimeMode => RuntimeMode.Limited;

        public TimeSpan MaxAllowedRuntime { get; }

        public bool HasExpirationDate => false;

        public DateTime EffectiveEndDate => DateTime.MaxValue;

        public int MaxAllowedOpcServers { get; }

        public int MaxAllowedProjects { get; }

        public int MaxAllowedTags { get; }
    }
}
