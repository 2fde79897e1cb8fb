// Stand-in for the licensing library that validates QuickLoop's licence files, which no registry
// here serves. It never accepts a file: every check is refused with an error number and text.
namespace LicenseFileLibrary
{
    public static class LicenseFileValidator
    {
        public const int ValidatorUnavailable = 9001;

        /// <summary>
        /// The library carries no evaluation key.
        /// </summary>
        public static bool IsUsingEvaluationKey => false;

        public static bool Validate(string licenseFilePath, out int errorNumber, out string errorText)
        {
            errorNumber = ValidatorUnavailable;
            errorText = $"The licence file '{licenseFilePath}' could not be validated: no licence validation library is available.";
            return false;
        }
    }
}
