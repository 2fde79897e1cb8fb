using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using LicenseFileLibrary;

namespace Velnoza.QuickLoop.Licensing
{
    public enum LicenseStatus
    {
        Invalid,
        Valid,
        Demo,
    }

    /// <summary>
    /// The licence in DataFolderPath\System\License.lic and how a solution fits it. With no file
    /// QuickLoop runs in demo mode; a file goes to the licence validation library.
    /// </summary>
    public class LicenseViewModel : INotifyPropertyChanged
    {
        private SolutionSummary lastSolutionSummary = SolutionSummary.Empty;

        public LicenseViewModel()
        {
            ReloadLicense(SolutionSummary.Empty);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public static string LicenseFilePath => GlobalContext.DataFolderPath + "\\System\\License.lic";

        public License License { get; private set; }

        public bool IsLicenseValid { get; private set; }

        public bool IsDemoModeActive { get; private set; }

        public SolutionValidation SolutionValidation { get; private set; }

        public bool IsUsingProtectionPlusEvaluationKey => LicenseFileValidator.IsUsingEvaluationKey;

        public LicenseStatus LicenseStatus => IsDemoModeActive ? LicenseStatus.Demo
            : IsLicenseValid && SolutionValidation.IsSolutionValid ? LicenseStatus.Valid : LicenseStatus.Invalid;

        public void ReloadLicense(SolutionSummary solutionSummary)
        {
            IsDemoModeActive = !File.Exists(LicenseFilePath);
            if (IsDemoModeActive)
            {
                License = License.Demo();
            }
            else
            {
                // The library's stand-in refuses every licence file.
                LicenseFileValidator.Validate(LicenseFilePath, out int errorNumber, out string errorText);
                License = License.Refused(errorNumber, errorText);
            }
            IsLicenseValid = false;
            ValidateLicense(solutionSummary);
        }

        /// <summary>
        /// Holds the solution against the licence already loaded.
        /// </summary>
        public void ValidateLicense(SolutionSummary solutionSummary)
        {
            lastSolutionSummary = solutionSummary ?? SolutionSummary.Empty;
            SolutionValidation = new SolutionValidation(lastSolutionSummary, License);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }

        /// <summary>
        /// Whether the engine may run the solution: with a valid licence, or in demo mode within
        /// the demo's limits.
        /// </summary>
        public bool CheckLicense(SolutionSummary solutionSummary, bool showMessage)
        {
            ReloadLicense(solutionSummary);
            bool canRun = IsLicenseValid || (IsDemoModeActive && SolutionValidation.IsSolutionValid);
            if (!canRun && showMessage)
            {
                MessageBox.Show(IsDemoModeActive
                    ? $"The solution exceeds the demo limits: OPC servers {SolutionValidation.OpcServerUsageDisplayText}, projects {SolutionValidation.ProjectUsageDisplayText}, tags {SolutionValidation.TagUsageDisplayText}."
                    : $"The licence is not valid ({License.LastError.ErrorNumber}): {License.LastError}", "QuickLoop licence");
            }
            return canRun;
        }

        /// <summary>
        /// Lets the user pick a licence file, installs it and shows what the check says of it.
        /// </summary>
        public void ManageLicense()
        {
            using (var dialog = new OpenFileDialog { Title = "Install QuickLoop licence", Filter = "Licence files (*.lic)|*.lic|All files (*.*)|*.*" })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                Directory.CreateDirectory(GlobalContext.DataFolderPath + "\\System");
                File.Copy(dialog.FileName, LicenseFilePath, true);
            }

            ReloadLicense(lastSolutionSummary);
            MessageBox.Show(IsLicenseValid ? "The licence is valid."
                : $"The licence is not valid ({License.LastError.ErrorNumber}): {License.LastError}", "QuickLoop licence");
        }
    }
}
