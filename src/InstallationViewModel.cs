using System;
using System.Globalization;
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace SetupBootstrapper
{
    /// <summary>
    /// Follows Burn's detect, plan and apply and moves the root's State along with them.
    /// </summary>
    public class InstallationViewModel : PropertyNotifyBase
    {
        private RootViewModel root;
        private ICommand installCommand;
        private bool showSupportEmail;

        public InstallationViewModel(RootViewModel root)
        {
            this.root = root;
            this.SendDebugLogs = "False";

            var bootstrapper = SetupBoot.Model.Bootstrapper;
            bootstrapper.DetectRelatedBundle += this.DetectedRelatedBundle;
            bootstrapper.DetectComplete += this.DetectComplete;
            bootstrapper.PlanComplete += this.PlanComplete;
            bootstrapper.ApplyBegin += (sender, e) => this.SetState(InstallationState.Applying);
            bootstrapper.ApplyComplete += (sender, e) => this.SetState(e.Status >= 0 ? InstallationState.Applied : InstallationState.Failed);
        }

        public string RegionalSettingsLanguage
        {
            get { return CultureInfo.CurrentCulture.IetfLanguageTag; }
        }

        /// <summary>
        /// True when this bundle replaces an installed one (a major upgrade).
        /// </summary>
        public bool Upgrade { get; private set; }

        /// <summary>
        /// True once the install failed, to show where to get help.
        /// </summary>
        public bool ShowSupportEmail
        {
            get
            {
                return this.showSupportEmail;
            }
            private set
            {
                this.showSupportEmail = value;
                this.OnPropertyChanged("ShowSupportEmail");
            }
        }

        /// <summary>
        /// "True" or "False", from the view's check box; RootViewModel.Close sends the logs on
        /// "True".
        /// </summary>
        public string SendDebugLogs { get; set; }

        public ICommand InstallCommand
        {
            get
            {
                if (this.installCommand == null)
                {
                    this.installCommand = new RelayCommand(param => SetupBoot.Model.Plan(LaunchAction.Install), param => this.root.State == InstallationState.Waiting);
                }
                return this.installCommand;
            }
        }

        private void DetectedRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            if (e.Operation == RelatedOperation.MajorUpgrade)
            {
                this.Upgrade = true;
            }
        }

        /// <summary>
        /// Uninstalling from Programs and Features starts the bundle with the uninstall action,
        /// which is planned right away.
        /// </summary>
        private void DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            this.SetState(InstallationState.Waiting);
            if (SetupBoot.Model.Bootstrapper.Command.Action == LaunchAction.Uninstall)
            {
                SetupBoot.Model.Plan(LaunchAction.Uninstall);
            }
        }

        private void PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            if (e.Status >= 0)
            {
                SetupBoot.Model.Engine.Apply(this.root.ViewWindowHandle);
            }
            else
            {
                this.SetState(InstallationState.Failed);
            }
        }

        /// <summary>
        /// Engine events come on Burn's thread, so the state is set on the window's dispatcher.
        /// </summary>
        private void SetState(InstallationState state)
        {
            SetupBoot.View.Dispatcher.Invoke(new Action(() =>
            {
                this.root.State = state;
                if (state == InstallationState.Failed)
                {
                    this.ShowSupportEmail = true;
                }
                CommandManager.InvalidateRequerySuggested();
            }));
        }
    }
}
