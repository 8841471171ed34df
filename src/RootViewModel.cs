/*
 * Acts as the root view model of the setup window: the constructor creates the installation,
 * progress and update child view models, builds the language list from settings and picks a
 * starting culture, and commands expose closing and cancelling. It reads and writes the shared
 * SetupBoot.Model and SetupBoot.View, so the model must exist before construction while the view
 * may still be null. A culture change stores its LCID on the model, sets the view language and
 * re-announces every public property so translated bindings refresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Management;
using System.Collections.ObjectModel;
using System.Globalization;
using SetupBootstrapper.Properties;

namespace SetupBootstrapper
{
  public class RootViewModel : PropertyNotifyBase
    {
        private ICommand cancelCommand;
        private ICommand closeCommand;
        private bool canceled;
        private InstallationState state;
        CultureInfo selectedCulture;
        public bool FatalError = false;
        /// <summary>
        /// Index in AvailableLanguages of the starting language; stays -1 when neither a matching
        /// language nor neutral English is listed.
        /// </summary>
        public int _indexMatch = 0;

        /// <summary>
        /// Holds CultureInfo entries sorted by SortLanguages, preceded by a CustomCultureInfoObject
        /// placeholder when the settings list contains "regional".
        /// </summary>
        public ObservableCollection<Object> AvailableLanguages { get; private set; }
        public string UninstallProductCode;

        /// <summary>
        /// Orders non-CultureInfo items first, then neutral English, then the rest by English name;
        /// e.g. fr, en, de sorts to English, French, German. Only the neutral culture's EnglishName
        /// is exactly "English", so en-US sorts alphabetically.
        /// </summary>
        private int SortLanguages(Object s1, Object s2)
        {
            var cult1 = s1 as CultureInfo;
            var cult2 = s2 as CultureInfo;

            if (cult1 == null && cult2 == null)
                return 0;
            else if (cult1 == null)
                return -1;
            else if (cult2 == null)
                return 1;
            else
                if (cult1.EnglishName == cult2.EnglishName) return 0;
                if (cult1.EnglishName == "English") return -1;
                if (cult2.EnglishName == "English") return 1;

                return cult1.EnglishName.CompareTo(cult2.EnglishName);
        }

        public RootViewModel()
        {
            canceled = false;
            AquireError = false;

            this.InstallationViewModel = new InstallationViewModel(this);
            this.ProgressViewModel = new ProgressViewModel(this);
            this.UpdateViewModel = new UpdateViewModel(this);

            selectedCulture = System.Globalization.CultureInfo.InstalledUICulture;

            FatalError = false;
            _indexMatch = 0;

            // The model keeps the language as an LCID string, the form SetCulture writes; the
            // value "en" keeps the OS UI culture, anything else is parsed as an LCID, e.g. "1031"
            // gives de-DE.
            string lcidFromPreviousRun = SetupBoot.Model.InstallLanguage;
            if (lcidFromPreviousRun != "en")
                selectedCulture = new System.Globalization.CultureInfo(int.Parse(lcidFromPreviousRun));

            // The setting is a semicolon-separated list of culture names; the token "regional"
            // only requests the placeholder, and names the CultureInfo constructor rejects are
            // dropped by the empty catch.
            List<string> languages = new List<string>(Settings.Default.languages.Split(';'));
            List<Object> availableLanguagesSorted = new List<Object>();
            bool useRegionalSettings = false;

            for (int i = 0; i < languages.Count; i++)
            {
                if (languages[i].Equals("regional"))
                {
                    useRegionalSettings = true;
                }
                else
                {
                    try
                    {
                         CultureInfo cult = new CultureInfo(languages[i]);
                         availableLanguagesSorted.Add(cult);
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
           
            availableLanguagesSorted.Sort(new Comparison<Object>(SortLanguages));

            if (useRegionalSettings)
            {
                CustomCultureInfoObject co = new CustomCultureInfoObject();
                co.NativeName = "Use regional settings";
                availableLanguagesSorted.Insert(0, co);
            }

            AvailableLanguages = new ObservableCollection<Object>(availableLanguagesSorted);

            // Matches the first entry in sorted order with the selected culture's exact IETF tag
            // or the same primary language subtag; e.g. a selected de-AT matches a listed de or
            // de-DE. The placeholder is not a CultureInfo and never matches.
            _indexMatch = availableLanguagesSorted.FindIndex((Object cult) =>
            {
                if (cult is CultureInfo)
                {
                    var info = cult as CultureInfo;
                    if (info.IetfLanguageTag != selectedCulture.IetfLanguageTag)
                    {
                        if ((info.IetfLanguageTag.Contains("-") && info.IetfLanguageTag.Split('-')[0] == selectedCulture.IetfLanguageTag.Split('-')[0])
                        || ((!info.IetfLanguageTag.Contains("-") && info.IetfLanguageTag == selectedCulture.IetfLanguageTag.Split('-')[0])))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
                return false;
            });

            // The list and the collection share order, so the index is valid for both; the matched
            // entry replaces the selected culture, turning de-AT into de-DE in the example above.
            if (_indexMatch > -1)
            {
                //for regional settings language
                if (AvailableLanguages[_indexMatch] is CustomCultureInfoObject)
                {
                    selectedCulture = new System.Globalization.CultureInfo((AvailableLanguages[_indexMatch] as CustomCultureInfoObject).NativeName);
                }
                else
                    selectedCulture = AvailableLanguages[_indexMatch] as CultureInfo;
            }

            // With no match the index falls back to English's position in AvailableLanguages.
            if (_indexMatch < 0)
            {
                // selectedCulture keeps the OS or stored culture here; IndexOf finds the entry
                // because CultureInfo overrides Equals to compare cultures by value.
                _indexMatch = availableLanguagesSorted.IndexOf(new CultureInfo("en"));
            }
                
            SetCulture(selectedCulture.Name);
        }

        public InstallationViewModel InstallationViewModel { get; private set; }
        public ProgressViewModel ProgressViewModel { get; private set; }
        public UpdateViewModel UpdateViewModel { get; private set; }
        public IntPtr ViewWindowHandle { get; set; }

        /// <summary>
        /// The setter ignores writes; the value changes only through SetCulture and its
        /// notifications. Before the view exists it reads
        /// InstallationViewModel.RegionalSettingsLanguage, which needs InstallationViewModel
        /// already assigned.
        /// </summary>
        public string Translate
        {
            get
            {
                if (SetupBoot.View != null)
                    return SetupBoot.View.Language.IetfLanguageTag;
                else
                    //for XAML at loading
                    return System.Windows.Markup.XmlLanguage.GetLanguage(InstallationViewModel.RegionalSettingsLanguage).IetfLanguageTag;
            }
            set
            { }
        }

        public ICommand CloseCommand
        {
            get
            {
                if (closeCommand == null)
                {
                    closeCommand = new RelayCommand(param =>
                  {
                      Close();
                  });
                }
                return closeCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    // Enabled only while State is Applying. The modal answer sets Canceled to true
                    // on Yes and back to false on No, and locking the instance keeps it from
                    // overlapping SetCulture.
                    cancelCommand = new RelayCommand(param =>
                        {
                            lock (this)
                            {
                                this.Canceled = MessageBoxResult.Yes == MessageBox.Show(SetupBoot.View, GetStringTranslation("CancelConf"), String.Format(GetStringTranslation("Title"), Settings.Default.app), MessageBoxButton.YesNo, MessageBoxImage.Stop); // modal      
                            }
                        }, param => this.State == InstallationState.Applying);
                }
                return cancelCommand;
            }
        }

        public bool CancelEnabled
        {
            get
            {
                // True only while applying, because it reads the cancel command's CanExecute.
                return this.CancelCommand.CanExecute(this);
            }
        }

        /// <summary>
        /// Gets or sets whether the user cancelled the install
        /// </summary>
        public bool Canceled
        {
            get
            {
                return this.canceled;
            }
            set
            {
                if (this.canceled != value)
                {
                    this.canceled = value;
                    this.OnPropertyChanged("Canceled");
                }
            }
        }

        /// <summary>
        /// Disables the main grid first so no further input reaches the window while closing. After
        /// optional log sending exactly one of three paths runs: an upgrade with
        /// noStartingMainExeAfterUpgrade closes the view, a completed install with close arguments
        /// configured launches the main executable, and anything else closes the view; the
        /// single-instance mutex is released afterwards.
        /// </summary>
        public void Close()
        {
            SetupBoot.View.MainGrid.IsEnabled = false;

            // SendDebugLogs is a string, so only the exact text "True" enables sending.
            if (InstallationViewModel.ShowSupportEmail == true && InstallationViewModel.SendDebugLogs == "True")
            {
                SetupBoot.View.SendLogFiles(InstallationViewModel);
            }

            SetupBoot.Model.Engine.Log(LogLevel.Verbose, String.Format("noStartingMainExeAfterUpgrade='{0}', InstallationViewModel.Upgrade = {1}", Settings.Default.noStartingMainExeAfterUpgrade, InstallationViewModel.Upgrade));

            // Checked before the launch branch, so with the setting on an applied upgrade install
            // never starts the executable.
            if (Settings.Default.noStartingMainExeAfterUpgrade && InstallationViewModel.Upgrade
                && State == InstallationState.Applied && SetupBoot.Model.PlannedAction == LaunchAction.Install)
            {
                SetupBoot.Model.Engine.Log(LogLevel.Verbose, "Not starting exe at upgrade");
                SetupBoot.View.Close();
            }
            else if (Settings.Default.startMainExeOnCloseArguments != "" && State == InstallationState.Applied && SetupBoot.Model.PlannedAction == LaunchAction.Install)
            {
                SetupBoot.Model.Engine.Log(LogLevel.Verbose, string.Format("startMainExeOnCloseArguments='{0}' instalationState='{1}' plannedAction='{2}'", Settings.Default.startMainExeOnCloseArguments,
                State == InstallationState.Failed ? "failed" : "not failed", SetupBoot.Model.PlannedAction.ToString()));

                    // With both registry settings present the executable's location comes from the
                    // registry, otherwise from the install directory plus mainExeName. Arguments
                    // join with a space, e.g. "-a" and "/first" give "-a /first".
                    if (!String.IsNullOrEmpty(Settings.Default.mainExePathRegKey) && !String.IsNullOrEmpty(Settings.Default.mainExePathRegValue))
                    {
                        SetupBoot.LaunchUrlAndAppAndExit("", Settings.Default.mainExePathRegKey, Settings.Default.mainExePathRegValue,
                            Settings.Default.mainExeName, Settings.Default.mainExeArguments + " " + Settings.Default.startMainExeOnCloseArguments, Settings.Default.mainExeAdminMode);
                    }
                    else
                    {
                        SetupBoot.LaunchUrlAndAppAndExit("", System.IO.Path.Combine(SetupBoot.Model.InstallDirectory, Settings.Default.mainExeName),
                            Settings.Default.mainExeArguments + " " + Settings.Default.startMainExeOnCloseArguments, Settings.Default.mainExeAdminMode);
                    }
            }
            else
            {
                SetupBoot.Model.Engine.Log(LogLevel.Verbose, string.Format("startMainExeOnCloseArguments='{0}' instalationState='{1}' plannedAction='{2}'", Settings.Default.startMainExeOnCloseArguments,
                State == InstallationState.Failed ? "failed" : "not failed", SetupBoot.Model.PlannedAction.ToString()));

                SetupBoot.View.Close();
            }

            SetupBoot.SingleClient.releaseMutex();
        }

        public InstallationState State
        {
            get
            {
                return this.state;
            }
            set
            {
                if (this.state != value)
                {
                    this.state = value;
                    this.OnPropertyChanged("State");
                    // CancelEnabled derives from State, so it is re-announced with it.
                    this.OnPropertyChanged("CancelEnabled");
                }
            }
        }

        public string Error
        {
            get;
            set;
        }

        public InstallationState PreApplyState
        {
            get;
            set;
        }

        /// <summary>
        /// Reflects over the runtime type's public instance properties, so public fields such as
        /// FatalError are not announced; Translate is included, letting bindings that depend on it
        /// re-evaluate.
        /// </summary>
        public void NotifyAllPropertiesChanged()
        {
            foreach (PropertyInfo prop in this.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
            {
                this.OnPropertyChanged(prop.Name);
            }
        }

        /// <summary>
        /// id is an IETF tag such as "de-DE"; its LCID is stored on the model as a string, the form
        /// the constructor parses. Only failures while updating the view or raising notifications
        /// are caught and logged.
        /// </summary>
        public void SetCulture(string id)
        {
            lock (this)
            {
                SetupBoot.Model.InstallLanguage = CultureInfo.GetCultureInfoByIetfLanguageTag(id).LCID.ToString();

                try
                {
                    if (SetupBoot.View != null)
                    {
                        //for XAML at loading
                       SetupBoot.View.Language = System.Windows.Markup.XmlLanguage.GetLanguage(id);
                    }
                        

                    NotifyAllPropertiesChanged();
                }
                catch (Exception e)
                {
                    SetupBoot.Model.Engine.Log(LogLevel.Verbose, e.Message);
                }
            }
        }

        /// <summary>
        /// Looks up by the model's InstallLanguageTag rather than selectedCulture, with
        /// TranslateString's fallbacks.
        /// </summary>
        public String GetStringTranslation(String id)
        {
            return SetupBootstrapper.Translate.TranslateString(SetupBoot.Model.InstallLanguageTag, id);
        }

        public bool AquireError
        { get; set; }

    }
}
