/*
 * An event message with the outcome of a license check: validity, demo mode, the solution summary
 * and its validation. It also holds a callback that the receiver runs through ManageLicense.
 */
namespace Velnoza.QuickLoop.UI.Events
{
    using System;
    using Velnoza.QuickLoop.Licensing;

    internal class LicenseValidated
    {
        private Action manageLicense;

        public LicenseValidated(bool isValid, bool isDemo, SolutionSummary summary, SolutionValidation solutionValidation, Action manageLicense)
        {
            this.IsLicenseValid = isValid;
            this.IsDemoModeActive = isDemo;
            this.SolutionSummary = summary;
            this.SolutionValidation = solutionValidation;

            this.manageLicense = manageLicense;
        }

        public bool IsLicenseValid
        {
            get;
            private set;
        }

        public bool IsDemoModeActive
        {
            get;
            private set;
        }

        public SolutionValidation SolutionValidation
        {
            get;
            private set;
        }

        public SolutionSummary SolutionSummary
        {
            get;
            private set;
        }

        /// <summary>
        /// The engine may run with a valid license, or in demo mode when the solution is valid.
        /// Because of short-circuiting, SolutionValidation is read only when the license is invalid
        /// and demo mode is on.
        /// </summary>
        public bool CanRunEngine => this.IsLicenseValid || (this.IsDemoModeActive && this.SolutionValidation.IsSolutionValid);

        public void ManageLicense()
        {
            this.manageLicense();
        }
    }
}
