/*
 * Bindable UI state: each setter that raises PropertyChanged lets WPF bindings follow it. Setting
 * solutionLoaded also sets the vis and opacity values, and setting MachineName passes the name to
 * InstanceWindow and updates isNotLocalMachine. ActiveProject, MachineName, BlankSolution and
 * SavedSolution raise no notification of their own.
 */
using Velnoza.QuickLoop.Licensing;
using System.ComponentModel;

namespace Velnoza.QuickLoop.UI
{
    public class StateProperties : INotifyPropertyChanged
    {
        private bool _solutionLoaded = false;
        private string _activeProject = null;
        private bool _isNotLocalMachine = false;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; with none, the null-conditional
        /// call does nothing.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        public string ActiveProject
        {
            get { return _activeProject; }
            set { _activeProject = value; }
        }

        public string MachineName
        {
            get { return _machineName; }
            set
            {
                _machineName = value;
                InstanceWindow.MachineName = value;
                // Any non-empty name counts as a remote machine; null or "" means the local one.
                if (!string.IsNullOrEmpty(value))
                {
                    isNotLocalMachine = true;
                }
                else
                {
                    isNotLocalMachine = false;
                }
            }
        }
        /// <summary>
        /// Raises the change even when the value is the same, so each MachineName assignment
        /// notifies.
        /// </summary>
        public bool isNotLocalMachine
        {
            get
            {
                return _isNotLocalMachine;
            }
            set
            {
                _isNotLocalMachine = value;
                OnPropertyChanged(new PropertyChangedEventArgs("isNotLocalMachine"));
            }
        }
        public bool solutionLoaded
        {
            get { return _solutionLoaded; }
            set
            {
                _solutionLoaded = value;

                // Loaded gives "Visible" and 1.0, unloaded gives "Hidden" and 0.4. Opacity goes
                // through its setter and notifies itself, while _vis is written directly, so "vis"
                // is raised explicitly below.
                if (_solutionLoaded == true)
                {
                    _vis = "Visible";
                    opacity = 1.0;
                }
                else
                {
                    opacity = 0.4;
                    _vis = "Hidden";
                }

                OnPropertyChanged(new PropertyChangedEventArgs("vis"));
                OnPropertyChanged(new PropertyChangedEventArgs("solutionLoaded"));
            }
        }
        public string vis
        {
            get { return _vis; }
            set { _vis = value; OnPropertyChanged(new PropertyChangedEventArgs("vis")); }
        }

        public double opacity
        {
            get { return _opacity; }
            set { _opacity = value; OnPropertyChanged(new PropertyChangedEventArgs("opacity")); }
        }

        public bool tagBrowserLoaded
        {
            get { return _tagBrowserLoaded; }
            set { _tagBrowserLoaded = value; OnPropertyChanged(new PropertyChangedEventArgs("tagBrowserLoaded")); }
        }

        public bool opcBrowserLoaded
        {
            get { return _opcBrowserLoaded; }
            set { _opcBrowserLoaded = value; OnPropertyChanged(new PropertyChangedEventArgs("opcBrowserLoaded")); }
        }

        /// <summary>
        /// These two flags change without notifying, so bindings to them don't refresh on their
        /// own.
        /// </summary>
        public bool BlankSolution { get => blankSolution; set => blankSolution = value; }
        public bool SavedSolution { get => savedSolution; set => savedSolution = value; }
        public LicenseViewModel LicenseViewModel
        {
            get => licenseViewModel;
            set
            {
                licenseViewModel = value;
                OnPropertyChanged(new PropertyChangedEventArgs("LicenseViewModel"));
            }
        }
        public bool CanUnlockAllProjects
        {
            get => canUnlockAllProjects;
            set
            {
                canUnlockAllProjects = value;
                OnPropertyChanged(new PropertyChangedEventArgs("CanUnlockAllProjects"));
            }
        }

        public bool CanLockAllProjects
        {
            get => canLockAllProjects;
            set
            {
                canLockAllProjects = value;
                OnPropertyChanged(new PropertyChangedEventArgs("CanLockAllProjects"));
            }
        }

        public InstanceWindow SelectedProject
        {
            get => selectedProject;
            set
            {
                selectedProject = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SelectedProject"));
            }
        }

        /// <summary>
        /// Before solutionLoaded is first set, the state is hidden at 0.3 opacity, a blank unsaved
        /// solution, both browsers marked loaded and an empty machine name, so isNotLocalMachine
        /// starts false.
        /// </summary>
        private double _opacity = 0.3;
        private string _vis = "Hidden";
        private bool _tagBrowserLoaded = true;
        private bool _opcBrowserLoaded = true;
        private string _machineName = "";

        bool blankSolution = true;
        bool savedSolution = false;
        private LicenseViewModel licenseViewModel;
        private bool canUnlockAllProjects;
        private bool canLockAllProjects;
        private InstanceWindow selectedProject;
    }
}
