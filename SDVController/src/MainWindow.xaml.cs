/*
 * Hosts the WPF window that runs SDV verification on one driver project, given on the command line
 * as project path, configuration and platform. The constructor checks the arguments and the
 * environment, reads install paths from the registry, detects the driver model through MSBuild,
 * and fills the rule, rule-set, scheduling and resource controls. Starting a run writes
 * default.sdv and the resource configuration. A worker thread then processes libraries and
 * launches a batch script under cmd.exe that calls msbuild's sdv target. Progress comes from the
 * tool's output lines and from file-system watchers on sdv\results, and shared static counters and
 * result lists feed the results pane through the Dispatcher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.StaticDriverVerifier.StaticDV;
using MsBuildEnvironment;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Windows.Documents;
using Microsoft.Win32;
using Microsoft.StaticDriverVerifier.StaticDV.ObjectModel;
using Microsoft.Build.Construction;
using Microsoft.Build.Execution;



namespace SDVController
{
    public partial class MainWindow : Window
    {
        #region private variables
        /// <summary>
        /// Set from the KitsRoot registry value in initializePaths. detectDriverType declares a
        /// local of the same name, so the value it receives there does not reach this field.
        /// </summary>
        private String wdkPath = String.Empty;
        /// <summary>
        /// Visual Studio shell folder read from the registry. It is joined directly to
        /// VC\vcvarsall.bat, so it must end in a path separator. Every cmd.exe launch runs that
        /// batch file with x86 before its script.
        /// </summary>
        private String visualStudioShellPath = String.Empty;
        /// <summary>
        /// The kit root plus tools\sdv\. It is the base for rule data (data\&lt;type&gt;), rule
        /// sets and bin\sdvdefect.exe.
        /// </summary>
        private String sdvPath = String.Empty;
        /// <summary>
        /// Folder holding the project file, set by parseArguments. The driver scripts, the sdv
        /// subfolder, default.sdv, sdv-default.xml and RulesManager.WorkingFolder are all built
        /// from it.
        /// </summary>
        private String driverBaseDir = String.Empty;
        /// <summary>
        /// Bare file name such as driver.vcxproj. It is joined to driverBaseDir for MSBuild objects
        /// and passed alone to msbuild, because the scripts first change into that folder.
        /// </summary>
        private String driverProjectName = String.Empty;
        private String driverSysName = String.Empty;
        /// <summary>
        /// Configuration and platform as typed on the command line. They are exported as
        /// CONFIGURATION_SDV and PLATFORM_SDV and spliced into the msbuild command lines.
        /// </summary>
        private String driverConfiguration = String.Empty;
        private String driverPlatform = String.Empty;

        /// <summary>
        /// Lower-cased, extension-free rule names last applied by updateRuleSelection.
        /// RuleSets_SelectionChanged copies it into customRules before the next selection
        /// overwrites it.
        /// </summary>
        private ArrayList lastSelectedRules;
        /// <summary>
        /// Rules applied when the custom entry is chosen. It is null until first needed, and is
        /// then read from the project's default.sdv.
        /// </summary>
        private ArrayList customRules;

        /// <summary>
        /// Shared start info, reassigned by executeSDV for the verification run and by
        /// defect_RequestNavigate for the defect viewer.
        /// </summary>
        private static ProcessStartInfo psi = null;
        /// <summary>
        /// The cmd.exe running the check script. It is set in executeSDV and cleared when the run
        /// ends or is stopped; CloseWindow and killSDV treat a non-null value as a live run.
        /// </summary>
        private static Process currentProc = null;
        /// <summary>
        /// Thread that waits for a scheduled time and then performs the run itself. Immediate runs
        /// start a thread that is not kept here.
        /// </summary>
        private static Thread sdvParentThread = null;

        /// <summary>
        /// Stages in increasing order. outputStringProcessor advances them from the tool's progress
        /// lines, and checkCompletion maps the last stage reached to a failure message.
        /// </summary>
        private enum VerificationStatus
        {
            Start = 1,
            Build = 2,
            Scan = 3,
            Compile = 4,
            Check = 5
        };  

        /// <summary>
        /// Held as int and compared against enum casts. button_startSDV_Click resets it to Start
        /// before each run.
        /// </summary>
        private static int verificationStatus = (int)VerificationStatus.Start;

        /// <summary>
        /// Progress counters shared with watcher-driven threads. setupResultProcessor fills the
        /// to-check totals, processFileBody raises the checked counts under lock(this), and
        /// resetResultsPane zeroes them all.
        /// </summary>
        private static int rulesToCheckCount = 0;
        private static int propertiesToCheckCount = 0;
        private static int rulesCheckedCount = 0;
        private static int propertiesCheckedCount = 0;
        private static int entryPointCount = 0;
        private static int linesOfCodeCount = 0;
        private static int errorCount = 0;
        /// <summary>
        /// Sum of Iterations over every result processed. It is displayed multiplied by
        /// entryPointCount.
        /// </summary>
        private static int totalTestsRun = 0;
        /// <summary>
        /// Set by killSDV so that checkCompletion shows no failure for a run the user stopped.
        /// resetResultsPane clears it for the next run.
        /// </summary>
        private static bool sdvWasKilled = false;
        /// <summary>
        /// Every standard output line not routed to the warning or error boxes, each with a newline
        /// added. checkCompletion searches it for the exit code and copies it to errorsTextBox on
        /// failure.
        /// </summary>
        private static String cumulativeOutput = String.Empty;
        /// <summary>
        /// Driver model name used as the folder under sdv\data. A supported KMDF project is stored
        /// as WDF, and Unknown marks a model that could not be detected.
        /// </summary>
        private static String detectedDriverType = String.Empty;
        /// <summary>
        /// Rows for the two results lists, sorted with RuleResult.compareResult. ruleResults holds
        /// rules that are not preconditions, and preconditionResults holds precondition rules.
        /// </summary>
        private static List<RuleResult> ruleResults = new List<RuleResult>();
        private static List<RuleResult> preconditionResults = new List<RuleResult>();
        private static List<RuleResult> preprocessedResults = new List<RuleResult>();
        /// <summary>
        /// The three watchers form a chain: the project folder is watched for sdv, sdv for results,
        /// and results for *.done files.
        /// </summary>
        private static FileSystemWatcher resultFileSystemWatcher = null;
        private static FileSystemWatcher sdvWatcher = null; // detect that sdv directory got created
        private static FileSystemWatcher sdvWatcher2 = null; // detect The results watcher is ready
        private static string[] platforms = new string[] { "x86", "x64" };
        /// <summary>
        /// True when the UI culture's short time pattern starts with H. It decides the hour list
        /// contents and whether AM/PM takes part in the time conversion.
        /// </summary>
        private static bool is24Hour = false;
        /// <summary>
        /// Rule names recorded by the previous run's check_sdv.xml. processPreviousResults fills it
        /// before the tool starts.
        /// </summary>
        private static Hashtable previousRulesTable = new Hashtable();

        /// <summary>
        /// Number of previous names that do not occur among the current run's rules. It is added to
        /// rulesToCheckCount when deciding that all rules have finished.
        /// </summary>
        private static int previousDifferentRuleCount = 0;
        /// <summary>
        /// Appended as the last RuleSets entry and matched case-insensitively by
        /// isCustomRuleSelected.
        /// </summary>
        private const string CustomRuleSelection = "Custom rule selection";

        // if sdv is running then button controls will be disabled.
        private static bool sdvRunning = false;
        #endregion

        #region private delegates
        /// <summary>
        /// Concrete delegate types for Dispatcher.BeginInvoke, which takes a Delegate plus
        /// arguments. The lambdas wrapped in them run on the UI thread.
        /// </summary>
        private delegate void _updateTextBlock(String text, TextBlock t);
        private delegate void _updateTextBox(String text, TextBox t);
        private delegate void _updateProgressBar(Boolean status);
        /// <summary>
        /// Used as the general no-argument callback for any queued UI work, not only for buttons.
        /// </summary>
        private delegate void _setButtons();
        private delegate void _setProgressBarAmount(int min, int max, int amount, ProgressBar pb);
        private delegate void _updateUI(Object o);
        #endregion

        #region private GUI Helper Functions

        // texblock
        private void setTextBlock(String _text, TextBlock _t)
        {
            // Queued rather than applied directly so that watcher and output threads can call it.
            // Updates apply later, in dispatch order.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new _updateTextBlock((text, t) =>
            {
                t.Text = text;
            }), _text, _t);
        }

        // textbox
        private void appendTextBox(String _text, TextBox _t)
        {
            // Appends the raw text. Callers add their own newline where they want one;
            // errorStringProcessor, for example, appends lines without one.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                    new _updateTextBox((text, t) =>
                                    {
                                        t.Text += text;
                                    }), _text, _t);
        }
        private void bringErrorTextBoxToFocus()
        {
            // Selects the first main tab and the fourth results sub-tab, then focuses
            // errorsTextBox so the failure output is in view.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new _setButtons(() =>
            {
                tabControl1.SelectedIndex = 0;
                resultsTab.SelectedIndex = 3;
                errorsTextBox.Focus();
                errorsTextBox.BringIntoView();
            }));
        }
        

        /// <summary>
        /// Called from worker threads at the end of a run. sdvRunning changes at once, while the
        /// control changes are queued to the UI thread.
        /// </summary>
        private void enableControlsForNotRunMode()
        {
            sdvRunning = false;
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new _setButtons(() =>
            {
                button_stopSdv.Visibility = Visibility.Hidden;
                button_startSdv.Visibility = Visibility.Visible;
                button_addLibrary.IsEnabled = true;
                button_removeLibrary.IsEnabled = true;
                button_clean.IsEnabled = true;
                button_selectAllRules.IsEnabled = true;
                button_clearRuleSelection.IsEnabled = true;
                resetConfigurationToDefaults.IsEnabled = true;


                RuleSets.IsEnabled = true;
                // Rule check boxes become editable again only for the custom selection. A named
                // rule set keeps them read-only.
                if (isCustomRuleSelected())
                {
                    foreach (ListBoxItem ruleItem in ruleSelectionList.Items)
                    {
                        CheckBox box = (CheckBox)ruleItem.Content;
                        box.IsEnabled = true;
                    }
                }
                librariesList.IsEnabled = true;

                // Scheduling returns to verify now with the date and time pickers disabled, the
                // same state the scheduled-start path leaves behind.
                verifyNow.IsEnabled = true;
                scheduleVerification.IsEnabled = true;
                verifyNow.IsChecked = true;
                scheduleVerification.IsChecked = false;
                date.IsEnabled = false;
                ampm.IsEnabled = false;
                hours.IsEnabled = false;
                minutes.IsEnabled = false;

                processorCountConfiguration.IsEnabled = true;
                timeout.IsEnabled = true;
                spaceout.IsEnabled = true;
                resetConfigurationToDefaults.IsEnabled = true;
            }));    
        }

        /// <summary>
        /// Sets controls directly, so it must run on the UI thread. button_startSDV_Click calls it
        /// before any worker thread starts.
        /// </summary>
        private void disableControlsForRunMode()
        {
            sdvRunning = true;
            button_stopSdv.Visibility = Visibility.Visible;
            button_startSdv.Visibility = Visibility.Hidden;
            button_addLibrary.IsEnabled = false;
            button_removeLibrary.IsEnabled = false;
            button_clean.IsEnabled = false;
            button_selectAllRules.IsEnabled = false;
            button_clearRuleSelection.IsEnabled = false;
            resetConfigurationToDefaults.IsEnabled = false;

            RuleSets.IsEnabled = false;

            // Every rule box is disabled whatever the selection mode. enableControlsForNotRunMode
            // later re-enables them only in custom mode.
            foreach (ListBoxItem ruleItem in ruleSelectionList.Items)
            {
                CheckBox box = (CheckBox)ruleItem.Content;
                box.IsEnabled = false;
            }
            librariesList.IsEnabled = false;
            
            verifyNow.IsEnabled = false;
            scheduleVerification.IsEnabled = false;
            date.IsEnabled = false;
            ampm.IsEnabled = false;
            hours.IsEnabled = false;
            minutes.IsEnabled = false;

            processorCountConfiguration.IsEnabled = false;
            timeout.IsEnabled = false;
            spaceout.IsEnabled = false;
            resetConfigurationToDefaults.IsEnabled = false;
        }

        private void updateProgressBar(Boolean status)
        {
            // true shows the status bar as an animated indeterminate bar; false stops the
            // animation and hides the bar.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new _updateProgressBar((current) =>
            {
                statusProgressBar.IsIndeterminate = current;

                if (!current)
                {
                    statusProgressBar.Visibility = Visibility.Hidden;
                }
                else
                {
                    statusProgressBar.Visibility = Visibility.Visible;
                }
            }), status);
        }

        /// <summary>
        /// Works in percent. Minimum comes from min, Maximum is fixed at 100, and Value is
        /// 100*amount/max with integer division, capped at 100. For example, 7 of 20 gives 35, 1 of
        /// 3 gives 33, and 25 of 20 gives 100. With max 0, amount is used as the percentage itself.
        /// </summary>
        private void setProgressBar(int _min, int _max, int _percent, ProgressBar _pb)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                    new _setProgressBarAmount((min, max, amount, pb) =>
                                    {
                                        pb.Minimum = min;
                                        pb.Maximum = 100;
                                        if (max != 0)
                                            pb.Value = Math.Min((100 * amount) / max, 100);
                                        else
                                            pb.Value = amount;
                                    }), _min, _max, _percent, _pb);
        }

        /// <summary>
        /// Looks the key up in the generated Resources class. A null key or missing resource data
        /// yields null instead of an exception, and callers cast the result to string.
        /// </summary>
        private static object GetResource(string key)
        {
            try
            {
                return SDVController.Resources.ResourceManager.GetObject(key);
            }
            catch (ArgumentNullException)
            {
                return null;
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }

        // values written into runsdvui.cmd must not leave their quotes or expand as variables
        private static String escapeForCmd(String value)
        {
            // Removes double quotes so a value cannot end the quotes it is placed in, and doubles
            // % because a batch file reads %% as one literal percent sign. For example, C:\a%b"c
            // becomes C:\a%%bc. Null is returned unchanged.
            if (value == null)
            {
                return value;
            }
            return value.Replace("\"", String.Empty).Replace("%", "%%");
        }

        #region handlers
        /// <summary>
        /// A live or scheduled run asks for confirmation first, and any answer other than OK
        /// cancels the close. Otherwise closing goes through quitWindow, which stops the tools and
        /// ends the process.
        /// </summary>
        private void CloseWindow(object sender, CancelEventArgs e)
        {
            if (currentProc != null || sdvParentThread != null)
            {
                MessageBoxResult result = MessageBox.Show((string)GetResource("closeWindow"), (string)GetResource("caption_sdv"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.OK:
                        break;
                    default:
                        e.Cancel = true;
                        return;
                }
                quitWindow(null, null);
            
            }
            else
                quitWindow(null, null);
        }

        /// <summary>
        /// Brings a hidden or minimized window back to normal size and to the front.
        /// </summary>
        protected void showWindow(object sender, EventArgs e)
        {
            this.Show();
            this.Activate();
            this.WindowState = System.Windows.WindowState.Normal;
        }

        protected void hideWindow(object sender, EventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// Stops SDV first so no tool outlives the window, then ends the process with
        /// Constants.ERROR_CODE even on a normal close.
        /// </summary>
        protected void quitWindow(object sender, EventArgs e)
        {
            killSDV();
            System.Windows.Application.Current.Shutdown();
            Environment.Exit(Constants.ERROR_CODE);
        }
        /// <summary>
        /// Forwards to the stop button handler, which still asks for confirmation. The cast
        /// requires e to be a RoutedEventArgs or null.
        /// </summary>
        protected void stopVerification(object sender, EventArgs e)
        {
            button_stopSDV_Click(sender, (RoutedEventArgs)e);
        }

        #endregion
        #endregion
        
        
        #region Main Class
        // shared by two functions
        private String getRegistryKey(String path, String key)
        {
            // A missing value gives null. A missing key or a non-string value throws and yields
            // String.Empty. Callers test both cases with IsNullOrEmpty.
            try
            {
                return (string)Registry.LocalMachine.OpenSubKey(path).GetValue(key);
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }

        private void initializePaths()
        {
            try
            {
                RegistryKey key = Registry.LocalMachine;
                // KitsRoot under Installed Roots is the kit root. With a root of X:\kit\, sdvPath
                // becomes X:\kit\tools\sdv\.
                RegistryKey wdkKey = key.OpenSubKey("SOFTWARE\\Microsoft\\Windows Kits\\Installed Roots");
                String value = (string)wdkKey.GetValue("KitsRoot");
                
                // try getting the key from the Wow6432
                if (String.IsNullOrEmpty(value))
                {
                    // The 32-bit view is tried only when the native value is empty. If the first
                    // key is missing altogether, GetValue on null throws, and the catch below ends
                    // the program.
                    wdkKey = key.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Windows Kits\\Installed Roots\\");
                    value = (string)wdkKey.GetValue("KitsRoot");

                    if (String.IsNullOrEmpty(value))
                    {
                        System.Windows.MessageBox.Show((string)GetResource("error_SdvVariableNotSet"), (string)GetResource("caption_sdv"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        System.Windows.Application.Current.Shutdown();
                        Environment.Exit(Constants.ERROR_CODE);
                    }
                }

                this.wdkPath = value;  
                this.sdvPath = Path.Combine(value, "tools\\sdv\\");
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show((string)GetResource("error_SdvVariableNotSet"), (string)GetResource("caption_sdv"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                System.Windows.Application.Current.Shutdown();
                Environment.Exit(Constants.ERROR_CODE);
            }

            // Visual Studio 11.0 is preferred over 10.0, each looked up in the native view first
            // and then under Wow6432Node. The first non-empty ShellFolder wins.
            visualStudioShellPath = getRegistryKey("SOFTWARE\\Microsoft\\VisualStudio\\11.0\\", "ShellFolder");
            if (String.IsNullOrEmpty(visualStudioShellPath))
            {
                visualStudioShellPath = getRegistryKey("SOFTWARE\\Wow6432Node\\Microsoft\\VisualStudio\\11.0\\", "ShellFolder");
            }
            if (String.IsNullOrEmpty(visualStudioShellPath))
            {
                visualStudioShellPath = getRegistryKey("SOFTWARE\\Microsoft\\VisualStudio\\10.0\\", "ShellFolder");
            }
            if (String.IsNullOrEmpty(visualStudioShellPath))
            {
                visualStudioShellPath = getRegistryKey("SOFTWARE\\Wow6432Node\\Microsoft\\VisualStudio\\10.0\\", "ShellFolder");
            }
            
            // Without a shell folder vcvarsall.bat cannot be located, so no script could run; the
            // program reports this and exits.
            if (String.IsNullOrEmpty(visualStudioShellPath))
            {
                System.Windows.MessageBox.Show((string)GetResource("error_vsNotFound"), (string)GetResource("caption_sdv"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                System.Windows.Application.Current.Shutdown();
                Environment.Exit(Constants.ERROR_CODE);
            }
        }

        // sdv DriverProject.vcxproj debug|win32
        // the arguments can also contain the '"' string.
        // driver project is / or \
        private void parseArguments()
        {
            try
            {
                // Element 0 is the executable, so elements 1 to 3 are project, configuration and
                // platform. A shorter array throws into the outer catch, although the constructor
                // checks the count first.
                String[] parameters = Environment.GetCommandLineArgs();
                String _projectpath = parameters[1].Trim();

                // A relative path is joined to the current directory. For example, drv\my.vcxproj
                // run from C:\src gives C:\src\drv\my.vcxproj, so driverBaseDir is C:\src\drv and
                // driverProjectName is my.vcxproj.
                if (!Path.IsPathRooted(parameters[1].Trim()))
                {
                    _projectpath = System.Environment.CurrentDirectory + "\\" + parameters[1].Trim();
                }

                driverBaseDir = Path.GetDirectoryName(_projectpath);
                // RulesManager gets the project folder before any rule file is read.
                RulesManager.WorkingFolder = driverBaseDir;
                driverProjectName = Path.GetFileName(_projectpath);
                setTextBlock((string)GetResource("driverName") + " " + driverProjectName, driverName);
                driverConfiguration = parameters[2].Trim();
                driverPlatform = parameters[3].Trim();

                // This code runs on the UI thread during construction, so these text blocks are
                // set directly. The driver name above is queued through setTextBlock instead.
                configurationTextBlock.Text = "Configuration: " + driverConfiguration;
                platformTextBlock.Text = "Platform: " + driverPlatform;

                try
                {
                    // Variables set on this process are inherited by the cmd.exe children started
                    // later, so the msbuild runs see the chosen configuration and platform.
                    Environment.SetEnvironmentVariable("CONFIGURATION_SDV", driverConfiguration);
                    Environment.SetEnvironmentVariable("PLATFORM_SDV", driverPlatform);
                }
                catch (Exception)
                {
                    System.Windows.MessageBox.Show((string)GetResource("error_incorrectArguments"), (string)GetResource("caption_sdv"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    System.Windows.Application.Current.Shutdown();
                    Environment.Exit(Constants.ERROR_CODE);
                }
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show((string)GetResource("error_incorrectArguments"), (string)GetResource("caption_sdv"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                System.Windows.Application.Current.Shutdown();
                Environment.Exit(Constants.ERROR_CODE);
            }
        }

        /* This method intializes the resource configuration (timeout, spaceout and processor count) at the start */ 
        private void initializeConfiguration()
        {
            // A project-level sdv-default.xml takes precedence over the per-model default in
            // <sdvPath>data\<type>\. This needs detectedDriverType to be set already.
            string environmentPath=null;
            // Look for sdv-default.xml in the project folder. If it does not exist, fall back to sdv\data\<drivertype>.

            if (File.Exists(driverBaseDir + "\\sdv-default.xml"))
            {
                environmentPath=driverBaseDir;
            }
            else
            {
                environmentPath=sdvPath + "data\\" + detectedDriverType + "\\";
            }


            // A null result ends the program. Timeout is shown divided by 60 with integer
            // division, so 3599 shows as 59; writeControllerConfiguration multiplies the entered
            // value by 60 again.
            SlamConfig config = SlamConfig.DESerialize(environmentPath, driverBaseDir);
            
            if (config == null)
            {
                System.Windows.MessageBox.Show((string)GetResource("error_SdvVariableNotSet"), (string)GetResource("caption_sdv"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                System.Windows.Application.Current.Shutdown();
                Environment.Exit(Constants.ERROR_CODE);
                return;
            }

            //  populate timeout
            timeout.Text = (config.Timeout / 60).ToString();

            //  populate spaceout
            spaceout.Text = config.Spaceout.ToString();

            //  populate processor count
            for (int count = 0; count < Environment.ProcessorCount; count++)
            {
                // One entry per logical processor, labelled 1 to N, so index i stands for i+1
                // threads.
                ComboBoxItem item = new ComboBoxItem();
                item.Content = (count + 1).ToString();
                processorCountConfiguration.Items.Add(item);
            }
            // A stored thread count of 0 selects the last entry, which means all processors. Any
            // other count n selects index n-1, so 4 selects "4". The index only exists when n is
            // at most the processor count.
            if (config.NumberOfThreads == 0)
            {
                processorCountConfiguration.SelectedIndex = processorCountConfiguration.Items.Count - 1;
            }
            else
            {
                processorCountConfiguration.SelectedIndex = config.NumberOfThreads - 1;
            }
        }

        private void initializeDateTime()
        {
            // The clock style follows the culture's short time pattern. A pattern starting with
            // uppercase H, such as HH:mm, means 24-hour mode and hides AM/PM. Lowercase h patterns
            // stay in 12-hour mode.
            DateTimeFormatInfo dfi = CultureInfo.CurrentUICulture.DateTimeFormat;

            // populate hours, minutes, ampm
            if (dfi.ShortTimePattern.StartsWith("H"))
            {
                is24Hour = true;
                ampm.Visibility = Visibility.Hidden;
            }

            if (is24Hour)
            {
                // Hours are 0-23 in 24-hour mode and 1-12 otherwise. button_startSDV_Click turns
                // the selected index back into an hour.
                for (int count = 0; count < 24; count++)
                {
                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = count.ToString();
                    hours.Items.Add(item);
                }
            }

            else
            {
                for (int count = 1; count <= 12; count++)
                {
                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = count.ToString();
                    hours.Items.Add(item);
                }
            }

            // Index 11 is "12" in 12-hour mode, which together with AM means midnight, and "11" in
            // 24-hour mode.
            hours.SelectedIndex = 11;   //  12th

            // Minutes come in five-minute steps 0, 5 … 55, so index i means i*5 minutes.
            for (int count = 0; count < 12; count++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = (count * 5).ToString();
                minutes.Items.Add(item);
            }

            minutes.SelectedIndex = 0;  //  first
            ampm.SelectedIndex = 0;     // 12AM by default

            // Any later date can be picked here; a time already passed is rejected only when the
            // run is started.
            date.DisplayDateEnd = DateTime.MaxValue;
            date.SelectedDate = DateTime.Now;
        }

        /* This functions checks if an instance of the SDVController is running in the system - assumption is that it is not distributed. Returns true if another instance is running, else false*/
        private Boolean singleSdvController()
        {
            // Counts processes with this executable's name, this one included. It returns true
            // only when that count is 1, and the constructor exits when it returns false.
            String name = Process.GetCurrentProcess().ProcessName;
            int count = 0;
            foreach (Process p in Process.GetProcesses())
            {
                if (p.ProcessName.Equals(name))
                {
                    count++;
                }
            }

            if (count > 1)
            {
                return false;
            }

            return true;
        }

        /* This functions checks if the folder has the sdv or dirty.txt in the folder*/
        private Boolean checkFolderSanity()
        {
            // Any of these leftovers in the project folder (the tool's temp directory,
            // sdv\dirty.txt or staticdv.job) blocks a new run and the display of prior results
            // until the folder is cleaned.
            if (Directory.Exists(driverBaseDir + "\\" + Sdv.TempDirectoryName) || File.Exists(driverBaseDir + "\\sdv\\dirty.txt") || File.Exists(driverBaseDir + "\\staticdv.job"))
            {
                MessageBox.Show((string)GetResource("error_folderNotClean"), (string)GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            return true;
        }

        /* This function checks if passed c and p are the valid configration and platform*/
        private void checkConfigurationAndPlatform(String c, String p)
        {
            try
            {
                Boolean configurationFound = false;
                // The project is opened twice: evaluated, for its ProjectConfiguration items, and
                // as raw XML, so that PropertyGroup conditions can be compared as written.
                var proj = new ProjectInstance(driverBaseDir + "\\" + driverProjectName);
                var xmlProj = ProjectRootElement.Open(driverBaseDir + "\\" + driverProjectName);
                foreach (ProjectItemInstance item in proj.GetItems("ProjectConfiguration"))
                {
                    foreach (ProjectPropertyGroupElement pb in xmlProj.PropertyGroups)
                    {
                        // The condition must equal the standard form apart from case. For Release
                        // and x64 that is '$(Configuration)|$(Platform)'=='Release|x64', and any
                        // spacing difference fails the match.
                        if (pb.Condition.Equals("'$(Configuration)|$(Platform)'=='" + c + "|" + p + "'", StringComparison.InvariantCultureIgnoreCase))
                        {
                            configurationFound = true;
                            foreach (ProjectPropertyElement pp in pb.Properties)
                            {
                                // A matching group that sets UseDebugLibraries to true ends the
                                // program with the invalid-configuration error.
                                if (pp.Name.Equals("UseDebugLibraries", StringComparison.InvariantCultureIgnoreCase) && pp.Value.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    System.Windows.MessageBox.Show((string)GetResource("error_invalidConfiguration"), (string)GetResource("caption_sdv"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                                    System.Windows.Application.Current.Shutdown();
                                    Environment.Exit(Constants.ERROR_CODE);
                                }
                            }
                        }
                    }
                }

                // Only Win32, x86 or x64, in any case, is accepted as the platform.
                if (!p.Equals("win32", StringComparison.InvariantCultureIgnoreCase) && !p.Equals("x86", StringComparison.InvariantCultureIgnoreCase) && !p.Equals("x64", StringComparison.InvariantCultureIgnoreCase))
                {
                    System.Windows.MessageBox.Show((string)GetResource("error_invalidPlatform"), (string)GetResource("caption_sdv"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    System.Windows.Application.Current.Shutdown();
                    Environment.Exit(Constants.ERROR_CODE);
                }

                if (!configurationFound)
                {
                    System.Windows.MessageBox.Show((string)GetResource("error_configurationPlatform"), (string)GetResource("caption_sdv"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    System.Windows.Application.Current.Shutdown();
                    Environment.Exit(Constants.ERROR_CODE);
                }
            }
            catch (Exception)
            {
                // Any failure while loading or reading the project is reported as an unknown
                // configuration or platform, and the program exits.
                System.Windows.MessageBox.Show((string)GetResource("error_configurationPlatform"), (string)GetResource("caption_sdv"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                System.Windows.Application.Current.Shutdown();
                Environment.Exit(Constants.ERROR_CODE);
            }
        }

        /// <summary>
        /// Startup order matters. Arguments are read before the project is checked. Driver type
        /// detection comes before rules, rule sets and resource configuration, which all depend on
        /// detectedDriverType. Rule check boxes are created before rule sets, because choosing a
        /// set checks boxes. Any failure on the way shows a message and exits the process.
        /// </summary>
        public MainWindow()
        {
            //  check for enough parameters.
            if (Environment.GetCommandLineArgs().Length < 4)
            {
                System.Windows.MessageBox.Show((string)GetResource("error_incorrectArgumentCount"), (string)GetResource("caption_sdv"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                System.Windows.Application.Current.Shutdown();
                Environment.Exit(Constants.ERROR_CODE);
            }

            // Only one controller may run at a time, judged by process name.
            if (!singleSdvController())
            {
                System.Windows.MessageBox.Show((string)GetResource("error_singleInstance"), (string)GetResource("caption_sdv"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                System.Windows.Application.Current.Shutdown();
                Environment.Exit(Constants.ERROR_CODE);
            }

            // The XAML controls must exist before any initializer below touches them.
            InitializeComponent();

            //  indeterminate = false on startup
            ruleProgressBar.IsIndeterminate = false;

            //  initializations on startup
            initializePaths();
            parseArguments();
            checkConfigurationAndPlatform(driverConfiguration, driverPlatform);

            String oldCurrentDirectory = System.Environment.CurrentDirectory;
            // detectDriverType runs with the project folder as the current directory, which is
            // restored afterwards. The sdv subfolder is created first if it is missing.
            System.Environment.CurrentDirectory = driverBaseDir;
            if (!Directory.Exists(driverBaseDir + "\\sdv"))
            {
                Directory.CreateDirectory(driverBaseDir + "\\sdv");
            }
            
            detectDriverType();
            System.Environment.CurrentDirectory = oldCurrentDirectory;

            // populateRules must come before populateRuleSets, because selecting a rule set
            // updates the boxes that populateRules creates.
            populateRules();
            populateRuleSets();
            initializeDateTime();
            initializeConfiguration();

            // Shows an earlier run's results when sdv\check_sdv.xml exists and the folder passes
            // checkFolderSanity.
            launchResultsView();
        }

        #endregion

        #region tab1 configuration
        /// <summary>
        /// True only when the chosen RuleSets entry is the custom entry; no selection counts as
        /// false.
        /// </summary>
        private bool isCustomRuleSelected()
        {
            if (RuleSets.SelectedItem == null)
            {
                return false;
            }
            return ((string)RuleSets.SelectedItem).Equals(CustomRuleSelection, StringComparison.InvariantCultureIgnoreCase);
        }
        /// <summary>
        /// The select-all and clear buttons work only for a custom selection, and never while a run
        /// is active.
        /// </summary>
        private void updateRuleSelectionButtonStatus()
        {
            if (sdvRunning)
            {
                button_clearRuleSelection.IsEnabled = false;
                button_selectAllRules.IsEnabled = false;
            }
            else
            {
                if (isCustomRuleSelected())
                {
                    button_clearRuleSelection.IsEnabled = true;
                    button_selectAllRules.IsEnabled = true;
                }
                else
                {
                    button_clearRuleSelection.IsEnabled = false;
                    button_selectAllRules.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Lists the model's rule-set names without extension plus the custom entry, then picks the
        /// starting entry from the project's default.sdv. An empty set list or any exception ends
        /// the program.
        /// </summary>
        private void populateRuleSets()
        {
            try
            {
                ArrayList ruleSets = RulesManager.GetAvailableRuleSets(sdvPath, detectedDriverType);

                if (ruleSets.Count == 0)
                {
                    throw new Exception("No rule set found for current driver model: " + detectedDriverType);
                }

                foreach (String str in ruleSets)
                {
                    this.RuleSets.Items.Add(getNameWithoutExtension(str));
                }
                // Added after all sets, so its index is Items.Count - 1.
                RuleSets.Items.Add(CustomRuleSelection);

                //  check if default.sdv exists in the project folder.
                String specifiedDefaultRuleSet = null;
                Boolean defaultSdvFileExists = false;

                String defaultSDVPath = driverBaseDir + "\\default.sdv";
                if (File.Exists(defaultSDVPath))
                {
                    defaultSdvFileExists = true;

                    // A well-formed default.sdv holds one non-blank line naming a rule set, such
                    // as myset.sdv. Lines that do not end in .sdv are taken as individual rule
                    // names.
                    String[] nonEmptyLines = File.ReadAllLines(defaultSDVPath);
                    Boolean possiblyCustomRuleFile = false;
                    foreach (String nonemptyLine in nonEmptyLines)
                    {
                        if (!String.IsNullOrWhiteSpace(nonemptyLine))
                        {
                            // A second non-blank line after a set name makes the file ambiguous,
                            // so an error is shown and the set named default is used.
                            if (specifiedDefaultRuleSet != null)
                            {
                                MessageBox.Show((string)GetResource("error_default_sdv"), (string)GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                                specifiedDefaultRuleSet = "default";
                                break;
                            }
                            //  it has one of the specified rule sets.
                            if (nonemptyLine.EndsWith(".sdv", StringComparison.InvariantCultureIgnoreCase))
                            {
                                specifiedDefaultRuleSet = getNameWithoutExtension(nonemptyLine);
                            }
                            else
                            {
                                possiblyCustomRuleFile = true;
                            }
                        }
                    }
                    // Mixing a rule-set line with rule-name lines is also ambiguous and falls back
                    // to default.
                    if (specifiedDefaultRuleSet != null)
                    {
                        //  file name has been read.
                        if (possiblyCustomRuleFile)
                        {
                            MessageBox.Show((string)GetResource("error_default_sdv"), (string)GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                            specifiedDefaultRuleSet = "default";

                        }
                    }
                }

                // Looks for the named set case-insensitively, and along the way remembers a set
                // literally called default as the fallback.
                Boolean defaultRuleSetFound = false;
                String defaultRuleSetName = null;
                foreach (String str in ruleSets)
                {
                    String strname = getNameWithoutExtension(str);

                    if (specifiedDefaultRuleSet != null)
                    {
                        if (strname.Equals(specifiedDefaultRuleSet, StringComparison.InvariantCultureIgnoreCase))
                        {
                            defaultRuleSetName = strname;
                            defaultRuleSetFound = true;
                            break;
                        }
                    }

                    if (strname.Equals("default", StringComparison.InvariantCultureIgnoreCase))
                    {
                        defaultRuleSetName = strname;
                    }
                }

                // A named set that does not exist is reported and replaced by default.
                // defaultRuleSetFound is set so that the custom entry is not chosen below.
                if (!defaultRuleSetFound && specifiedDefaultRuleSet != null)
                {
                    MessageBox.Show((string)GetResource("error_ruleSetNotFound") + specifiedDefaultRuleSet, (string)GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                    
                    specifiedDefaultRuleSet = "default";
                    defaultRuleSetFound = true;
                }
                
                // Chooses the found or default set. If default.sdv exists but names no set (only
                // rule names), the custom entry is chosen, provided a set called default exists.
                // Otherwise the first entry is used. For example, a file listing two rule names
                // selects the custom entry.
                if (defaultRuleSetName != null)
                {
                    if ((defaultSdvFileExists && !defaultRuleSetFound))
                    {
                        RuleSets.SelectedIndex = RuleSets.Items.Count - 1;
                    }
                    else
                        RuleSets.SelectedItem = defaultRuleSetName;
                }
                else
                {
                    RuleSets.SelectedIndex = 0;
                }
            }
            catch (Exception)
            {
                // Without rule sets the window cannot work, so the program exits.
                MessageBox.Show((string)GetResource("error_ruleSet"), (string)GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown();
                Environment.Exit(Constants.ERROR_CODE);
            }
        }

        private void clearRuleSelection()
        {
            // Only unchecks the boxes; their enabled state is left as it is.
            foreach (ListBoxItem ruleItem in ruleSelectionList.Items)
            {
                CheckBox box = (CheckBox)ruleItem.Content;
                box.IsChecked = false;
            }
        }

        private ArrayList readDefaultRuleFile()
        {
            String fullPath = (Path.GetFullPath(driverBaseDir)) + "\\" + "default.sdv";
            // Reads the project's default.sdv through RulesManager, passing sdvPath and the
            // detected model.
            ArrayList rulesToBeSelected = RulesManager.ReadFile(fullPath, sdvPath, detectedDriverType);
            for (int i = 0; i < rulesToBeSelected.Count; i++)
            {
                String s = (string)rulesToBeSelected[i];
                getNameWithoutExtension(s);
            }

            return rulesToBeSelected;
        }

        /// <summary>
        /// Checks exactly the rule boxes named by the current selection. The custom entry uses
        /// customRules, read from default.sdv the first time. A named set reads
        /// &lt;sdvPath&gt;data\&lt;type&gt;\&lt;set&gt;.sdv. An empty set shows an error and clears
        /// all boxes.
        /// </summary>
        private void updateRuleSelection()
        {
            ArrayList rulesToBeSelected = new ArrayList();

            String rulesToBeSelectedPath = Path.GetFullPath(sdvPath) + "data" + "\\" + detectedDriverType;
            Boolean isCustomRuleSelection = isCustomRuleSelected();
            if (isCustomRuleSelection)
            {
                if (customRules == null)
                {
                    customRules = readDefaultRuleFile();
                }
                rulesToBeSelected = customRules;
            }
            else
            {
                ArrayList temprules = RulesManager.ReadFile(rulesToBeSelectedPath + "\\" + RuleSets.SelectedItem + ".sdv", sdvPath, detectedDriverType);

                if (temprules.Count == 0)
                {
                    MessageBox.Show("No rules found for rule set: " + RuleSets.SelectedItem, (string)GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                    clearRuleSelection();
                    return;
                }
                rulesToBeSelected.AddRange(temprules);
            }


            // Names are trimmed, lower-cased, cut at the first dot and de-duplicated, so " RuleA.x
            // " becomes rulea. lastSelectedRules keeps them in first-seen order.
            Hashtable deduplication = new Hashtable();

            lastSelectedRules = new ArrayList();
            foreach (String s in rulesToBeSelected)
            {
                String transformed = getNameWithoutExtension(s.Trim().ToLower(CultureInfo.InvariantCulture));
                if (deduplication[transformed] == null)
                {
                    deduplication.Add(transformed, transformed);
                    lastSelectedRules.Add(transformed);
                }
            }

            // Box captions carry doubled underscores (see populateRules), so they are lower-cased
            // and un-doubled before lookup: Rule__A becomes rule_a.
            foreach (ListBoxItem item in ruleSelectionList.Items)
            {
                CheckBox box = (CheckBox)item.Content;
                String transformed = ((string)box.Content).Trim().ToLower(CultureInfo.InvariantCulture).Replace("__", "_");
                if (deduplication[transformed] != null)
                {
                    box.IsChecked = true;
                }
                else
                {
                    box.IsChecked = false;
                }
                // A box is editable only in custom mode while no run is active.
                box.IsEnabled = isCustomRuleSelection && !sdvRunning;
            }
        }

        private void populateRules()
        {
            try
            {
                // Lists every rule available for the model; an empty list counts as failure and
                // ends the program.
                ArrayList rulesTable = RulesManager.GetAvailableRules(sdvPath, detectedDriverType);

                if (rulesTable.Count == 0)
                {
                    throw new Exception("No available rules found for driver type: " + detectedDriverType);
                }

                this.ruleSelectionList.Items.Clear();

                foreach (String rule in rulesTable)
                {
                    if (!String.IsNullOrEmpty(rule))
                    {
                        String r = rule;
                        ListBoxItem item = new ListBoxItem();
                        item.IsTabStop = false;
                        CheckBox box = new CheckBox();
                        // The box keeps the raw name in Name. Its caption doubles each underscore,
                        // because WPF treats a single underscore in string content as an
                        // access-key marker and hides it; the caption A__B shows as A_B.
                        box.Name = r;

                        r = String.Empty;
                        for (int i = 0; i < rule.Length; i++)
                        {
                            if (rule[i].Equals('_'))
                            {
                                r += "__";
                            }
                            else
                            {
                                r += rule[i];
                            }
                        }

                        box.Content = r;
                        box.IsTabStop = true;
                        box.IsThreeState = false;
                        item.Content = box;

                        this.ruleSelectionList.Items.Add(item);
                    }
                }

                // Shows the model name, already renamed to WDF for a supported KMDF project.
                this.driverTypeDisplay.Text = (string)GetResource("driverType") + " " + detectedDriverType;
            }
            catch (Exception)
            {
                MessageBox.Show((string)GetResource("error_ruleListNotFound"), (string)GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                Environment.Exit(Constants.ERROR_CODE);
            }
        }
        #endregion

        /* This function outputs a build file to "intended" FOLDER to generate sdv specific log*/
        private void generateUnsupportedLogs()
        {
            try
            {
                this.Cursor = Cursors.Wait;
                // Writes a one-off script that runs msbuild's sdv target with /scan, always as
                // win32, and ends by exiting with msbuild's error level. The & after cd lets
                // msbuild run even if cd fails.
                File.WriteAllText(driverBaseDir + "\\" + "runsdvui.cmd", "cd /d \"" + escapeForCmd(driverBaseDir) + "\"" + " &" + "msbuild " + "\"" + escapeForCmd(driverProjectName) + "\"" + " /t:sdv /p:configuration=\"" + escapeForCmd(driverConfiguration) + "\" /p:platform=\"win32\" /p:inputs=\"/devenv /scan\"" + Environment.NewLine + "@%COMSPEC% /c exit %errorlevel% ");

                // cmd.exe loads the x86 build environment and then runs the script. The call
                // blocks the UI thread until cmd.exe exits, and the script is deleted afterwards.
                ProcessStartInfo psi = new ProcessStartInfo("cmd.exe");
                String completeArguments = "\"" + visualStudioShellPath + "VC\\" + "vcvarsall.bat" + "\"" + " x86" + " & " + "runsdvui.cmd" + " & " + "exit";
                psi.Arguments = "/k " + completeArguments;
                psi.WorkingDirectory = driverBaseDir;
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;

                Process p = new Process();
                p.StartInfo = psi;

                p.Start();
                p.WaitForExit();
                File.Delete(driverBaseDir + "\\runsdvui.cmd");
                this.Cursor = Cursors.Arrow;
            }
            catch (Exception)
            {
                MessageBox.Show((string)SDVController.Resources.ResourceManager.GetObject("error_sdvClean"), (string)SDVController.Resources.ResourceManager.GetObject("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        
        /* This function routine programmatically detects the driver type and checks to verify whether the driver type is the one for the supported driver types - displays a message box and exits on failure*/
        private void detectDriverType()
        {

            Boolean isDetectedDriverTypeSupported = false;

            // Parse the project file looking for specific keywords.
            try
            {
                // Static and dynamic libraries and Utility projects are not verified as drivers,
                // so they end the program before any model lookup.
                var proj = new ProjectInstance(driverBaseDir + "\\" + driverProjectName);
                String configurationType = proj.GetPropertyValue("ConfigurationType");
                if (configurationType.Equals("StaticLibrary") || configurationType.Equals("DynamicLibrary"))
                {
                    MessageBox.Show((string)GetResource("error_driverTypeLib"), (string)GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    Application.Current.Shutdown();
                    Environment.Exit(Constants.ERROR_CODE);

                }
                else if (configurationType.Equals("Utility"))
                {
                    MessageBox.Show((string)GetResource("error_driverTypePackage"), (string)GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    Application.Current.Shutdown();
                    Environment.Exit(Constants.ERROR_CODE);
                }


                // the driver type can be KMDF, WDM, ndis, storport
                detectedDriverType = MsBuildEnvironmentClass.GetDriverType(driverBaseDir + "\\" + driverProjectName, sdvPath, driverPlatform, driverConfiguration);

                // A detected model must still pass IsSupportedDriverType. Only then is KMDF
                // renamed WDF, the name used for the data folders.
                if (!String.IsNullOrEmpty(detectedDriverType))
                {
                    // result and the out path are required by the call but are not read
                    // afterwards.
                    int result = 0;
                    // need an out string parameter.
                    String wdkPath = string.Empty;
                    if (!MsBuildEnvironmentClass.IsSupportedDriverType(detectedDriverType, driverBaseDir + "\\" + driverProjectName, driverPlatform, driverConfiguration, out result, out wdkPath))
                    {

                        isDetectedDriverTypeSupported = Constants.NOT_SUPPORTED;
                    }
                    else
                    {
                        if (detectedDriverType.Equals("KMDF", StringComparison.InvariantCultureIgnoreCase))
                        {
                            detectedDriverType = "WDF";
                        }

                        isDetectedDriverTypeSupported = Constants.SUPPORTED;
                    }

                }
                else
                {
                    isDetectedDriverTypeSupported = Constants.NOT_SUPPORTED;

                    //make sure that this is not set, because the logs are generated only if the driver type is either unknown or known but unsupported.
                    detectedDriverType = "Unknown";
                }

                // Unsupported or unknown models get the scan logs, a model-specific message, and
                // an exit with SUCCESS_CODE rather than ERROR_CODE. An unsupported KMDF project
                // still carries the name KMDF here, which is why both names are tested.
                if (isDetectedDriverTypeSupported == Constants.NOT_SUPPORTED)
                {
                    generateUnsupportedLogs();
                    StringBuilder sb = new StringBuilder();
                    if (detectedDriverType.Equals("KMDF", StringComparison.InvariantCultureIgnoreCase) || detectedDriverType.Equals("WDF", StringComparison.InvariantCultureIgnoreCase))
                    {
                        sb.AppendFormat((string)GetResource("error_driverTypeKMDF"));
                    }
                    else
                        if (detectedDriverType.Equals("ndis", StringComparison.InvariantCultureIgnoreCase))
                        {
                            sb.AppendFormat((string)GetResource("error_driverTypeNDIS"));
                        }
                    else
                        {
                            sb.AppendFormat((string)GetResource("error_driverType"), detectedDriverType);
                        }

                    MessageBox.Show(sb.ToString(), (string)GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    Application.Current.Shutdown();
                    Environment.Exit(Constants.SUCCESS_CODE);
                }

            }
            catch (Exception)
            {
                // Any exception while reading the project is handled like an unknown model: the
                // logs are written, a message mentions them, and the program exits.
                generateUnsupportedLogs();
                MessageBox.Show(new StringBuilder().AppendFormat((string)GetResource("error_driverType"), "Unknown").ToString() + System.Environment.NewLine + (string)GetResource("unsupportedLogGenerated"), (string)GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Warning);
                Application.Current.Shutdown();
                Environment.Exit(Constants.SUCCESS_CODE);
            }
        }

        /* This function looks for the os model in the specified file contents*/

        private static String getOsmodel(String drivertype, String[] filecontents)
        {
            // Returns the trimmed text after SDV_OSMODEL: from the last line that contains it, so
            // "SDV_OSMODEL: wdm" gives "wdm". With no such line, or a null array, drivertype is
            // returned unchanged.
            if (filecontents != null)
            {
                foreach (String str in filecontents)
                {
                    if (str.Contains("SDV_OSMODEL:"))
                    {
                        drivertype = str.Replace("SDV_OSMODEL:", String.Empty).Trim();
                    }
                }
            }

            return drivertype;
        }

        /* This function checks that the timeout, spaceout and processor count are within the allowed ranges */
        private Boolean isResourceConfigurationValid()
        {
            // Blank fields or no processor choice fail before any parsing.
            if (timeout.Text.Length <= 0 || spaceout.Text.Length <= 0 || processorCountConfiguration.SelectedIndex < 0)
            {
                MessageBox.Show((string)GetResource("error_resources"), (string)GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            try
            {
                // Index i means i+1 processors. Timeout is compared in the minutes shown and
                // spaceout as entered, against the inclusive Constants limits. A digit string too
                // long for Int32 throws and is rejected by the catch.
                int processorCount = processorCountConfiguration.SelectedIndex + 1;
                int timeoutValue = Int32.Parse(timeout.Text);
                int spaceoutValue = Int32.Parse(spaceout.Text);

                if (processorCount < 1 || processorCount > Environment.ProcessorCount || timeoutValue < Constants.SDV_MINIMUM_TIMEOUT || spaceoutValue < Constants.SDV_MINIMUM_SPACEOUT || spaceoutValue > Constants.SDV_MAXIMUM_SPACEOUT || timeoutValue > Constants.SDV_MAXIMUM_TIMEOUT)
                {
                    MessageBox.Show((string)GetResource("error_resources"), (string)GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                MessageBox.Show((string)GetResource("error_resources"), (string)GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
        }

        /* Event Handler - This function writes the configuration and starts SDV now or at the scheduled time */
        private void button_startSDV_Click(object sender, RoutedEventArgs e)
        {
            // Order matters: folder check, then default.sdv, then the scheduled time, then the
            // resource configuration, and only then confirmation. A failing step returns with
            // nothing started, but files written by earlier steps stay.
            if (!checkFolderSanity())
            {
                return;
            }

            if (isCustomRuleSelected())
            {
                if (!writeCustomConfiguration())
                {
                    return;
                }
            }
            else if (!writeCurrentConfiguration())
            {
                return;
            }

            DateTime scheduledTime = new DateTime();
            Boolean isScheduled = false;

            // Scheduling applies only when schedule is checked and verify now is not.
            if (!verifyNow.IsChecked.Value && scheduleVerification.IsChecked.Value)
            {
                DateTime selectedDate = date.SelectedDate.Value;
                // Converts the pickers to a 24-hour clock. In 12-hour mode, index i is hour i+1,
                // 12 AM becomes 0, and PM adds 12 except at 12. So index 2 with PM gives 15, and
                // index 11 with AM gives 0.
                int hour = hours.SelectedIndex;
                if (!is24Hour)
                {
                    hour++;
                }

                if (!is24Hour && ampm.SelectedIndex == 0 && hour == 12)
                {
                    hour = 0;
                }
                else if (!is24Hour && ampm.SelectedIndex == 1 && hour != 12)
                {
                    hour += 12;
                }

                // Index 7 gives 35 minutes; seconds are always zero.
                int minute = minutes.SelectedIndex * 5;
                scheduledTime = new DateTime(selectedDate.Year, selectedDate.Month, selectedDate.Day, hour, minute, 0);

                if (scheduledTime < DateTime.Now)
                {
                    MessageBox.Show((string)SDVController.Resources.ResourceManager.GetObject("error_pastTime"), (string)SDVController.Resources.ResourceManager.GetObject("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                isScheduled = true;
            }

            if (!writeControllerConfiguration())
            {
                return;
            }

            MessageBoxResult result = MessageBox.Show((string)GetResource("warning_sdvStart"), (string)GetResource("caption_sdv"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result != MessageBoxResult.OK)
            {
                return;
            }

            // From here the run is committed: controls are locked, old results cleared and
            // counters reset on the UI thread before any worker starts.
            disableControlsForRunMode();
            resetResultsPane();
            rulesToCheckCount = 0;
            propertiesToCheckCount = 0;
            rulesCheckedCount = 0;
            propertiesCheckedCount = 0;
            errorCount = 0;
            entryPointCount = 0;
            verificationStatus = (int)VerificationStatus.Start;

            if (!isScheduled)
            {
                // An immediate run gets a new thread that is not stored in sdvParentThread.
                Thread sdvThread = new Thread(new ThreadStart(executeSDV));
                sdvThread.Start();
                return;
            }

            //  reset the scheduling controls to their defaults.
            date.SelectedDate = DateTime.Now;
            hours.SelectedIndex = 11;
            minutes.SelectedIndex = 0;
            ampm.SelectedIndex = 0;
            verifyNow.IsChecked = true;
            scheduleVerification.IsChecked = false;

            // Tests the time again because the confirmation dialog may have stayed open past it. A
            // time already due shows the preparing text instead.
            if (scheduledTime.Subtract(DateTime.Now).TotalMilliseconds > 0)
            {
                setTextBlock((string)GetResource("scheduledFor") + " " + scheduledTime.ToShortDateString() + " " + scheduledTime.ToShortTimeString(), ruleProgressText);
            }
            else
            {
                setTextBlock((string)GetResource("progressBarStatus_preparing"), ruleProgressText);
            }

            // The waiting thread is kept so that killSDV can abort it, both while it waits and
            // while it performs the run.
            sdvParentThread = new Thread(new ParameterizedThreadStart(startScheduledSDV));
            sdvParentThread.Start(scheduledTime);
        }

        /* This function waits until the scheduled time and then runs SDV */
        private void startScheduledSDV(object info)
        {
            DateTime scheduledTime = (DateTime)info;
            // Thread.Sleep takes at most Int32.MaxValue milliseconds (about 24.8 days), so a later
            // schedule is waited for in several sleeps.
            while (scheduledTime > DateTime.Now)
            {
                // Math.Max covers a time that passes between the loop test and this computation.
                // The loop tests again after each sleep.
                Thread.Sleep(Math.Max(Convert.ToInt32(Math.Min((scheduledTime - DateTime.Now).TotalMilliseconds, Int32.MaxValue)), 0));
            }
            executeSDV();
        }

        /* This function cleans and processes every library in the given state and signals when done */
        private void libs(object state)
        {
            // Runs on a thread-pool thread. state brings in the library list and settings and
            // carries back result, then releases executeSDV through the event.
            State libraryState = state as State;
            Boolean success = true;

            for (int i = 0; i < libraryState.librariesList.Count; i++)
            {
                String code = (String)libraryState.librariesList[i];
                String dir = Path.GetDirectoryName(code);

                try
                {
                    // Each library gets a script that runs msbuild's sdv target with /clean and
                    // then with /lib. The & between them runs the second call even if the first
                    // fails, and the final line exits with the last error level.
                    File.WriteAllText(dir + "\\" + "runsdvui.cmd", "cd /d \"" + escapeForCmd(dir) + "\"" + " & " + "msbuild " + "\"" + escapeForCmd(code) + "\"" + " /t:sdv /p:inputs=\"/devenv /clean\" /p:configuration=\"" + escapeForCmd(libraryState.driverConfiguration) + "\" /p:platform=\"" + escapeForCmd(libraryState.driverPlatform) + "\"  & " + "msbuild " + "\"" + escapeForCmd(code) + "\"" + " /t:sdv /p:inputs=\"/devenv /lib\" /p:configuration=\"" + escapeForCmd(libraryState.driverConfiguration) + "\" /p:platform=\"" + escapeForCmd(libraryState.driverPlatform) + "\" " + Environment.NewLine + "@%COMSPEC% /c exit %errorlevel% ");
                }
                catch (Exception)
                {
                    MessageBox.Show((string)SDVController.Resources.ResourceManager.GetObject("error_sdvGeneral"), (string)SDVController.Resources.ResourceManager.GetObject("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    // A failed write marks the run as failed, but the loop still tries to run the
                    // script.
                    success = false;
                }

                ProcessStartInfo libraryPsi = new ProcessStartInfo("cmd.exe");
                // With && the script runs only if vcvarsall.bat returns 0.
                String completeArguments = "\"" + libraryState.visualStudioShellPath + "VC\\" + "vcvarsall.bat" + "\"" + " x86" + " && " + "runsdvui.cmd" + " && " + "exit %errorlevel%";
                libraryPsi.Arguments = "/k " + completeArguments;
                libraryPsi.WorkingDirectory = dir;
                libraryPsi.WindowStyle = ProcessWindowStyle.Hidden;
                libraryPsi.UseShellExecute = false;
                libraryPsi.RedirectStandardOutput = true;
                libraryPsi.RedirectStandardError = true;
                libraryPsi.CreateNoWindow = true;

                Process p = new Process();
                p.StartInfo = libraryPsi;

                try
                {
                    p.Start();
                    // Standard error is drained and standard output read to the end before
                    // WaitForExit so the child cannot stall on a full pipe.
                    p.BeginErrorReadLine();
                    String output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    File.Delete(dir + "\\runsdvui.cmd");

                    // Success is judged from the text: output lacking the word Publishing marks
                    // the library as failed and is copied to errorsTextBox.
                    if (!output.Contains("Publishing"))
                    {
                        MessageBox.Show((string)SDVController.Resources.ResourceManager.GetObject("error_sdvLibraryProcessing"), (string)SDVController.Resources.ResourceManager.GetObject("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Hand);
                        success = false;
                        appendTextBox(output, errorsTextBox);
                        bringErrorTextBoxToFocus();
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show((string)SDVController.Resources.ResourceManager.GetObject("error_sdvLibraryProcessing"), (string)SDVController.Resources.ResourceManager.GetObject("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    success = false;
                }
            }

            // result is false if any library failed; an empty list leaves it true.
            libraryState.result = success;
            libraryState.eventWaitHandle.Set();
        }

        /* This function processes the libraries and then runs the SDV check on the driver project */
        private void executeSDV()
        {
            // Runs off the UI thread (a new thread or the scheduling thread), so each UI change
            // goes through the Dispatcher helpers.
            updateProgressBar(true);
            setProgressBar(Constants.PROGRESS_BAR_MIN, Constants.PROGRESS_BAR_MAX, 0, ruleProgressBar);
            setTextBlock("Processing Libraries...", ruleProgressText);

            State state = new State();
            state.visualStudioShellPath = visualStudioShellPath;
            state.driverConfiguration = driverConfiguration;
            state.driverPlatform = driverPlatform;
            state.librariesList = new ArrayList();

            //  collect the library list on the UI thread.
            Dispatcher.Invoke(DispatcherPriority.Normal, new _setButtons(() =>
            {
                // Invoke, unlike BeginInvoke, waits, so the list is complete before libs is
                // queued. WPF items may only be read on the UI thread.
                for (int i = 0; i < librariesList.Items.Count; i++)
                {
                    ListBoxItem item = librariesList.Items.GetItemAt(i) as ListBoxItem;
                    state.librariesList.Add((String)item.Content);
                }
            }));

            // The pool thread processes libraries while this thread blocks on the event. A failure
            // restores the controls and abandons the run.
            ThreadPool.QueueUserWorkItem(new WaitCallback(libs), state);
            state.eventWaitHandle.WaitOne();

            if (!state.result)
            {
                enableControlsForNotRunMode();
                updateProgressBar(false);
                setProgressBar(Constants.PROGRESS_BAR_MIN, Constants.PROGRESS_BAR_MAX, Constants.PROGRESS_BAR_MAX, ruleProgressBar);
                return;
            }

            setTextBlock("Building...", ruleProgressText);

            try
            {
                // The check script ends with exit 0 whatever msbuild returned. Success or failure
                // is read instead from the SDV exit code line in the output by checkCompletion.
                File.WriteAllText(driverBaseDir + "\\" + "runsdvui.cmd", "cd /d \"" + escapeForCmd(driverBaseDir) + "\"" + " &&" + "msbuild " + "\"" + escapeForCmd(driverProjectName) + "\"" + " /t:sdv /p:inputs=\"/devenv /check\" /p:configuration=\"" + escapeForCmd(driverConfiguration) + "\" /p:platform=\"" + escapeForCmd(driverPlatform) + "\" " + Environment.NewLine + "@%COMSPEC% /c exit 0 ");
            }
            catch (Exception)
            {
                MessageBox.Show((string)SDVController.Resources.ResourceManager.GetObject("error_sdvGeneral"), (string)SDVController.Resources.ResourceManager.GetObject("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Hand);
                System.Windows.Application.Current.Shutdown();
                Environment.Exit(Constants.ERROR_CODE);
            }

            // The shared psi and currentProc are set so that killSDV and CloseWindow can see the
            // running process.
            psi = new ProcessStartInfo("cmd.exe");
            String completeArguments = "\"" + visualStudioShellPath + "VC\\" + "vcvarsall.bat" + "\"" + " x86" + " && " + "runsdvui.cmd" + " && " + "exit";
            psi.Arguments = "/k " + completeArguments;
            psi.WorkingDirectory = driverBaseDir;
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            psi.UseShellExecute = false;
            psi.RedirectStandardError = true;
            psi.RedirectStandardOutput = true;
            psi.CreateNoWindow = true;

            Process p = new Process();
            currentProc = p;
            p.StartInfo = psi;
            p.OutputDataReceived += new DataReceivedEventHandler(outputStringProcessor);
            p.ErrorDataReceived += new DataReceivedEventHandler(errorStringProcessor);

            // Must run before the tool starts, so the previous run's check_sdv.xml is read before
            // the new run can change it.
            processPreviousResults();

            try
            {
                p.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), (string)SDVController.Resources.ResourceManager.GetObject("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Hand);
                currentProc = null;
                psi = null;
                return;
            }

            // Watchers left from an earlier run are disposed before new ones are created.
            if (sdvWatcher != null)
            {
                sdvWatcher.Dispose();
            }
            if (sdvWatcher2 != null)
            {
                sdvWatcher2.Dispose();
            }
            if (resultFileSystemWatcher != null)
            {
                resultFileSystemWatcher.Dispose();
            }

            // Watches the project folder for a directory named sdv being created, which starts the
            // chain that ends at the per-rule .done files.
            sdvWatcher = new FileSystemWatcher();
            sdvWatcher.Path = driverBaseDir + "\\";
            sdvWatcher.Created += new FileSystemEventHandler(setupSdvDirectoryWatcher);
            sdvWatcher.NotifyFilter = NotifyFilters.DirectoryName;
            sdvWatcher.Filter = "sdv";
            sdvWatcher.EnableRaisingEvents = true;

            // The async readers pass each line to outputStringProcessor and errorStringProcessor
            // on pool threads. WaitForExit without a timeout also waits for redirected output to
            // drain, so cumulativeOutput is complete for checkCompletion.
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            p.WaitForExit();

            // Reports any failure before the shared run state is cleared.
            checkCompletion();

            currentProc = null;
            sdvParentThread = null;

            if (sdvWatcher != null)
            {
                sdvWatcher.Dispose();
            }
            if (sdvWatcher2 != null)
            {
                sdvWatcher2.Dispose();
            }
            if (resultFileSystemWatcher != null)
            {
                resultFileSystemWatcher.Dispose();
            }
            // The references are cleared so the next run and the stop handler find no watchers.
            sdvWatcher2 = null;
            sdvWatcher = null;
            resultFileSystemWatcher = null;

            enableControlsForNotRunMode();
            updateProgressBar(false);
            setProgressBar(Constants.PROGRESS_BAR_MIN, Constants.PROGRESS_BAR_MAX, Constants.PROGRESS_BAR_MAX, ruleProgressBar);
            setTextBlock((string)GetResource("verificationStatus_complete"), ruleProgressText);
        }

        private String getNameWithoutExtension(String r)
        {
            // Cuts at the first dot, not the last: a.b.sdv gives a, and a name with no dot is
            // returned whole.
            return r.Split('.')[0];
        }

        /* Once the sdv folder has been created, watch it for the results folder */
        private void setupSdvDirectoryWatcher(object sender, FileSystemEventArgs e)
        {
            // Runs on a watcher thread when the sdv folder appears. It only creates the next
            // watcher, which waits for sdv\results.
            if (e.FullPath.EndsWith("sdv"))
            {
                if (sdvWatcher2 != null)
                {
                    sdvWatcher2.Dispose();
                }

                sdvWatcher2 = new FileSystemWatcher();
                sdvWatcher2.Path = driverBaseDir + "\\sdv\\";
                sdvWatcher2.Created += new FileSystemEventHandler(setupResultProcessor);
                sdvWatcher2.NotifyFilter = NotifyFilters.DirectoryName;
                sdvWatcher2.Filter = "results";
                sdvWatcher2.EnableRaisingEvents = true;
            }
        }

        /* Remembers the rules of the previous run so the progress can account for them */
        private void processPreviousResults()
        {
            // Collects rule names recorded by the previous run's sdv\check_sdv.xml: rules that are
            // not preconditions, plus preprocessed rules. With no file, the table stays empty and
            // the count stays 0.
            previousRulesTable.Clear();
            previousDifferentRuleCount = 0;

            if (File.Exists(driverBaseDir + "\\sdv\\check_sdv.xml"))
            {
                // A copy in the project folder is given to DeserializeSdv and deleted afterwards.
                FileUtility.CopyFile(driverBaseDir + "\\sdv\\check_sdv.xml", driverBaseDir + "\\check_sdv.xml", driverBaseDir);
                Sdv sdv = Sdv.DeserializeSdv(driverBaseDir, driverBaseDir + "\\");
                FileUtility.Del(driverBaseDir + "\\check_sdv.xml", driverBaseDir);

                // Only the first driver entry is read.
                for (int i = 0; i < sdv.Drivers[0].Rules.Count; i++)
                {
                    Rule rule = sdv.Drivers[0].Rules[i];
                    if (!rule.Precondition && previousRulesTable[rule.Name] == null)
                    {
                        previousRulesTable.Add(rule.Name, rule.Name);
                    }
                }

                for (int i = 0; i < sdv.Drivers[0].PreprocessedRules.Count; i++)
                {
                    Rule rule = sdv.Drivers[0].PreprocessedRules[i];
                    if (previousRulesTable[rule.Name] == null)
                    {
                        previousRulesTable.Add(rule.Name, rule.Name);
                    }
                }
            }
        }

        /* Once the results folder exists, watch it for finished rules and count the rules to check */
        private void setupResultProcessor(object sender, FileSystemEventArgs e)
        {
            // Creates the *.done watcher. If check_sdv.xml exists at that moment, it also reads
            // entry points and lines of code and counts the work: rules that are not preconditions
            // and preprocessed rules go to rulesToCheckCount, while precondition rules and
            // PreconditionRules go to propertiesToCheckCount.
            if (e != null && e.FullPath.EndsWith("results"))
            {
                resultFileSystemWatcher = new FileSystemWatcher();
                resultFileSystemWatcher.Path = driverBaseDir + "\\sdv\\results\\";
                resultFileSystemWatcher.Filter = "*.done";
                resultFileSystemWatcher.Created += new FileSystemEventHandler(processFile);
                resultFileSystemWatcher.EnableRaisingEvents = true;

                if (File.Exists(driverBaseDir + "\\sdv\\check_sdv.xml"))
                {
                    int previouslyCheckedCount = 0;
                    FileUtility.CopyFile(driverBaseDir + "\\sdv\\check_sdv.xml", driverBaseDir + "\\check_sdv.xml", driverBaseDir);
                    Sdv sdv = Sdv.DeserializeSdv(driverBaseDir, driverBaseDir + "\\");
                    FileUtility.Del(driverBaseDir + "\\check_sdv.xml", driverBaseDir);

                    entryPointCount = sdv.Drivers[0].EntryPoints.Count;
                    linesOfCodeCount = sdv.Drivers[0].Loc;

                    for (int i = 0; i < sdv.Drivers[0].Rules.Count; i++)
                    {
                        Rule rule = sdv.Drivers[0].Rules[i];
                        if (!rule.Precondition)
                        {
                            rulesToCheckCount++;
                            if (previousRulesTable[rule.Name] != null)
                            {
                                previouslyCheckedCount++;
                            }
                        }
                        else
                        {
                            propertiesToCheckCount++;
                        }
                    }

                    for (int i = 0; i < sdv.Drivers[0].PreconditionRules.Count; i++)
                    {
                        propertiesToCheckCount++;
                    }

                    for (int i = 0; i < sdv.Drivers[0].PreprocessedRules.Count; i++)
                    {
                        Rule rule = sdv.Drivers[0].PreprocessedRules[i];
                        rulesToCheckCount++;
                        if (previousRulesTable[rule.Name] != null)
                        {
                            previouslyCheckedCount++;
                        }
                    }

                    // Counts previous names that do not reappear: with 10 previous names of which
                    // 8 reappear, the count is 2.
                    previousDifferentRuleCount = previousRulesTable.Count - previouslyCheckedCount;
                }
            }
        }

        private void processFile(object sender, FileSystemEventArgs e)
        {
            // Each .done file gets its own thread, so the watcher callback returns at once while
            // processFileBody waits for the result file.
            new Thread(new ParameterizedThreadStart(processFileBody)).Start(e);
        }

        /* Reads the result of a finished rule and updates the results pane */
        private void processFileBody(object eventArgs)
        {
            FileSystemEventArgs e = (FileSystemEventArgs)eventArgs;

            // lock(this) makes concurrent result files update the counters and lists one file at a
            // time.
            lock (this)
            {
                String fileName = e.Name;
                if (String.IsNullOrEmpty(fileName))
                {
                    return;
                }

                //  strip the ".done" extension.
                String ruleName = fileName.Remove(fileName.Length - 5);
                // rule1.done leads to sdv\results\rule1_SDV.xml. The loop polls every 100 ms until
                // that file has content.
                FileInfo resultFile = new FileInfo(driverBaseDir + "\\sdv\\results\\" + ruleName + "_SDV.xml");
                while (resultFile.Length == 0)
                {
                    Thread.Sleep(100);
                    resultFile.Refresh();
                }

                // Precondition rules count as properties; all other rules count as rules.
                Rule rule = Rule.DeserializeRule(ruleName, driverBaseDir, driverBaseDir);
                if (rule.Precondition)
                {
                    propertiesCheckedCount++;
                }
                else
                {
                    rulesCheckedCount++;
                }

                // Iterations from each result add to the test total, which is shown multiplied by
                // entry points.
                for (int i = 0; i < rule.ResultCollection.Count; i++)
                {
                    totalTestsRun += rule.ResultCollection[i].Iterations;
                }

                if (rule.Precondition)
                {
                    preconditionResults.Add(new RuleResult(ruleName, rule.Result, rule.SingleDefect, ruleName + "\\bug1\\", true));
                    preconditionResults.Sort(new Comparison<RuleResult>(RuleResult.compareResult));
                }
                else
                {
                    // A rule with no results gets one plain row. Otherwise each result gets a row,
                    // and a defect row links to <rule>\bug<n>\. With several results, defect rows
                    // are labelled rule(n), so errors 1 and 2 give rule1(1) and rule1(2).
                    if (rule.ResultCollection.Count == 0)
                    {
                        ruleResults.Add(new RuleResult(ruleName, rule.Result, false, String.Empty, false));
                    }
                    else
                    {
                        for (int j = 0; j < rule.ResultCollection.Count; j++)
                        {
                            Result r = rule.ResultCollection[j];
                            if (r.Error > 0)
                            {
                                errorCount++;
                                if (rule.ResultCollection.Count > 1)
                                {
                                    ruleResults.Add(new RuleResult(ruleName + "(" + r.Error + ")", rule.Result, true, ruleName + @"\" + "bug" + r.Error + @"\", false));
                                }
                                else
                                {
                                    ruleResults.Add(new RuleResult(ruleName, rule.Result, true, ruleName + @"\" + "bug" + r.Error + @"\", false));
                                }
                            }
                            else
                            {
                                ruleResults.Add(new RuleResult(ruleName, rule.Result, false, String.Empty, false));
                            }
                        }
                    }
                    ruleResults.Sort(new Comparison<RuleResult>(RuleResult.compareResult));
                }

                // The lambdas run later on the UI thread, outside the lock, so they read copies
                // of the shared lists taken here.
                RuleResult[] ruleRows = ruleResults.ToArray();
                RuleResult[] preconditionRows = preconditionResults.ToArray();
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new _setButtons(() =>
                {
                    ruleResultsList.Items.Clear();
                    // Rows are added from the end of the sorted array, so the lists show
                    // compareResult order reversed.
                    for (int i = ruleRows.Length - 1; i >= 0; i--)
                    {
                        ruleResultsList.Items.Add(ruleRows[i]);
                    }
                }));

                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new _setButtons(() =>
                {
                    preconditionResultsList.Items.Clear();
                    for (int i = preconditionRows.Length - 1; i >= 0; i--)
                    {
                        preconditionResultsList.Items.Add(preconditionRows[i]);
                    }

                    // errorCount is read when this lambda runs on the UI thread, so it may already
                    // include files processed later.
                    if (errorCount > 0)
                    {
                        defectsFound.FontWeight = FontWeights.Bold;
                        reviewDefects.Visibility = Visibility.Visible;
                    }
                }));

                // Rules and properties count together toward one percentage of all work.
                setProgressBar(Constants.PROGRESS_BAR_MIN, rulesToCheckCount + propertiesToCheckCount, rulesCheckedCount + propertiesCheckedCount, ruleProgressBar);
                setTextBlock((string)GetResource("entryPoints") + entryPointCount, entryPointsFound);

                // Complete once checked rules reach the expected count plus
                // previousDifferentRuleCount. With 20 to check and 2 differing previous names, the
                // text switches at 22.
                if (rulesCheckedCount == rulesToCheckCount + previousDifferentRuleCount)
                {
                    setTextBlock((string)GetResource("verificationStatus_complete"), ruleProgressText);
                }
                else
                {
                    setTextBlock(rulesCheckedCount + " / " + rulesToCheckCount + " " + (string)GetResource("rulesChecked"), ruleProgressText);
                }

                setTextBlock((string)GetResource("defectsFound") + errorCount, defectsFound);
                // Tests run is iterations times entry points; 50 iterations and 4 entry points
                // show 200.
                setTextBlock((string)GetResource("testsRun") + (totalTestsRun * entryPointCount).ToString(), testsRun);
            }
        }

        private void errorStringProcessor(object sendingProcess, DataReceivedEventArgs outLine)
        {
            // Standard error lines go to errorsTextBox as they arrive, with no newline added. The
            // null that ends the stream is skipped.
            String line = outLine.Data;
            if (!String.IsNullOrEmpty(line))
            {
                appendTextBox(line, errorsTextBox);
            }
        }

        /* This function reports a failed verification based on the exit code and the last reached stage */
        private void checkCompletion()
        {
            // A stopped run is not reported as a failure.
            if (sdvWasKilled)
            {
                return;
            }

            String message = String.Empty;
            // Finds the first exit code line in the collected output. The text after the colon is
            // parsed with surrounding blanks allowed, so "SDV exit code: 3" gives 3.
            Regex exitCodeRegex = new Regex(@"SDV exit code:\s*\d*", RegexOptions.Singleline);

            if (exitCodeRegex.IsMatch(cumulativeOutput))
            {
                String exitCodeText = exitCodeRegex.Match(cumulativeOutput).Value;
                int exitCode = Int32.Parse(exitCodeText.Split(':')[1]);

                // Exit code 0 can still hide a failure. check_sdv.xml's own SDVExitCode is
                // consulted, and without that file the last stage reached chooses the message. For
                // example, output showing Scan …Done but no Compile …Done reports
                // error_sdvCompile.
                if (exitCode == 0)
                {
                    if (File.Exists(driverBaseDir + "\\sdv\\check_sdv.xml"))
                    {
                        Sdv sdv = Sdv.DeserializeSdv(driverBaseDir + "\\sdv\\", driverBaseDir);
                        if (sdv.SDVExitCode != 0)
                        {
                            message = Sdv.sdvExitCodeDescriptions[sdv.SDVExitCode];
                        }
                    }
                    else
                    {
                        switch (verificationStatus)
                        {
                            case (int)VerificationStatus.Build:
                                message = (string)GetResource("error_sdvLink");
                                break;
                            case (int)VerificationStatus.Check:
                                // Reaching the check stage without check_sdv.xml is a failure only
                                // when sdv\dirty.txt exists.
                                if (File.Exists(driverBaseDir + "\\sdv\\dirty.txt"))
                                {
                                    message = (string)GetResource("error_sdvCheck");
                                }
                                break;
                            case (int)VerificationStatus.Compile:
                                message = (string)GetResource("error_sdvCheck");
                                break;
                            case (int)VerificationStatus.Scan:
                                message = (string)GetResource("error_sdvCompile");
                                break;
                            case (int)VerificationStatus.Start:
                                message = (string)GetResource("error_sdvBuild");
                                break;
                        }
                    }
                }
                else
                {
                    // A non-zero code indexes the description table directly.
                    message = Sdv.sdvExitCodeDescriptions[exitCode];
                }
            }
            else
            {
                // Output without any exit code line uses a fixed entry of the description table.
                message = Sdv.sdvExitCodeDescriptions[6];
            }

            // An empty message means success. Otherwise the message is shown, the whole collected
            // output is copied, and the error tab is brought forward.
            if (!String.IsNullOrEmpty(message))
            {
                MessageBox.Show(message, (string)SDVController.Resources.ResourceManager.GetObject("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Hand);
                appendTextBox(cumulativeOutput, errorsTextBox);
                bringErrorTextBoxToFocus();
            }
        }

        /* This function follows the SDV output to track the current stage */
        private void outputStringProcessor(object sendingProcess, DataReceivedEventArgs outLine)
        {
            // Runs on a pool thread for each standard output line. Library and build warnings go
            // to their boxes and stay out of cumulativeOutput. All other lines are kept and, once
            // leading blanks are trimmed, may advance the stage.
            String line = outLine.Data;
            if (String.IsNullOrEmpty(line))
            {
                return;
            }

            if (line.Contains("Library not processed"))
            {
                appendTextBox(line + Environment.NewLine, warningsTextBox);
                return;
            }

            if (line.Contains("Build warning"))
            {
                appendTextBox(line + Environment.NewLine, errorsTextBox);
                return;
            }

            cumulativeOutput = cumulativeOutput + line + Environment.NewLine;
            line = line.TrimStart(' ', '\t');

            // Build …Done means building finished and linking follows; Scan …Done leads to
            // compiling. The stage is simply overwritten, so each matching line sets its stage
            // whatever came before.
            if (line.StartsWith("Build") && line.Contains("...Done"))
            {
                verificationStatus = (int)VerificationStatus.Build;
                setTextBlock("Linking...", ruleProgressText);
                return;
            }

            if (line.StartsWith("Scan") && line.Contains("...Done"))
            {
                verificationStatus = (int)VerificationStatus.Scan;
                setTextBlock("Compiling...", ruleProgressText);
                return;
            }

            if (line.StartsWith("Compile") && line.Contains("...Done"))
            {
                verificationStatus = (int)VerificationStatus.Compile;
                return;
            }

            // Any line starting with Check sets the check stage, finished or not.
            if (line.StartsWith("Check"))
            {
                verificationStatus = (int)VerificationStatus.Check;
            }
        }

        /* This function stops the running verification and the SDV tools */
        public static int killSDV()
        {
            // Set first, so checkCompletion on the run thread stays silent once the process dies.
            sdvWasKilled = true;

            try
            {
                if (currentProc != null)
                {
                    // Kill ends only cmd.exe and not the processes it started, so the SDV tools
                    // are also looked up by name below.
                    currentProc.Kill();
                }

                if (sdvParentThread != null)
                {
                    // Abort ends a scheduled wait, or a scheduled run in progress on that thread.
                    sdvParentThread.Abort();
                }

                foreach (Process p in Process.GetProcesses())
                {
                    if (p.ProcessName.Equals("slam") || p.ProcessName.Equals("staticdv") || p.ProcessName.Equals("slamcl") || p.ProcessName.Equals("wlimit") || p.ProcessName.Equals("bebop"))
                    {
                        p.Kill();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a process that exited before Kill, is shown with its
                // details, and KILL_ERROR is returned.
                MessageBox.Show((string)SDVController.Resources.ResourceManager.GetObject("error_sdvStop") + ex.ToString(), (string)SDVController.Resources.ResourceManager.GetObject("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return Constants.KILL_ERROR;
            }

            return Constants.KILL_SUCCESS;
        }

        /* Event Handler - This function stops SDV after confirmation */
        private void button_stopSDV_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show((string)GetResource("stopSdv"), (string)GetResource("caption_sdv"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result != MessageBoxResult.OK)
            {
                return;
            }

            // Afterwards the watchers are disposed and the run references cleared. For an
            // immediate run, the run thread also returns from WaitForExit and performs its own
            // cleanup.
            int killResult = killSDV();

            if (resultFileSystemWatcher != null)
            {
                resultFileSystemWatcher.Dispose();
            }
            if (sdvWatcher != null)
            {
                sdvWatcher.Dispose();
            }
            if (sdvWatcher2 != null)
            {
                sdvWatcher2.Dispose();
            }
            if (currentProc != null)
            {
                currentProc = null;
            }
            if (sdvParentThread != null)
            {
                sdvParentThread = null;
            }

            if (killResult == Constants.KILL_SUCCESS)
            {
                MessageBox.Show((string)SDVController.Resources.ResourceManager.GetObject("message_sdvStopped"), (string)GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Information);
            }

            // Results are cleared and the controls unlocked even when killing failed.
            resetResultsPane();
            enableControlsForNotRunMode();
        }

        /* This function checks the rule selection and updates the Default.sdv accordingly */
        private Boolean writeCurrentConfiguration()
        {

            try
            {
                // Replaces default.sdv with one line naming the chosen set; the set myset is
                // written as myset.sdv. populateRuleSets reads this back on the next start.
                if (File.Exists(driverBaseDir + "\\" + "default.sdv"))
                {
                    File.Delete(driverBaseDir + "\\" + "default.sdv");
                }

                String content = (RuleSets.SelectedItem as String) + ".sdv";
                File.WriteAllText(driverBaseDir + "\\" + "default.sdv", content);
                return true;
            }
            catch (Exception)
            {
                MessageBox.Show((string)GetResource("error_writingFile"), (string)GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
        }

        /* Event Handler - Update the libraries pane after getting the library information from the cached SDV data*/

        private void button_toLibraries_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Sdv sdv = new Sdv();
                // Reads the SDV cache from the local application data folder and lists each
                // standalone library that has a project file, as <Path>\<Vcxproj>.
                sdv.LoadCacheData(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Environment.CurrentDirectory);

                for (int i = 0; i < sdv.StandaloneLibraries.Count; i++)
                {
                    if (String.IsNullOrEmpty(sdv.StandaloneLibraries[i].Vcxproj))
                    {
                        continue;
                    }

                    ListBoxItem item = new ListBoxItem();
                    String _lib = sdv.StandaloneLibraries[i].Path + "\\" + sdv.StandaloneLibraries[i].Vcxproj;

                    item.Content = _lib;
                    item.Name = "lib" + librariesList.Items.Count;
                    item.IsTabStop = true;

                    // A path already listed, compared case-insensitively, is not added again. The
                    // item name lib<n> uses the count before adding.
                    Boolean FoundExistingItem = false;
                    foreach (ListBoxItem li in librariesList.Items)
                    {
                        if (((string)li.Content).Equals(_lib, StringComparison.InvariantCultureIgnoreCase))
                        {
                            FoundExistingItem = true;
                        }
                    }

                    if (!FoundExistingItem)
                    {
                        librariesList.Items.Add(item);
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), (string)GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /* This function validates and writes the resource configuration */
        private Boolean writeControllerConfiguration()
        {
            //  validate resource configuration.
            if (!isResourceConfigurationValid())
            {
                return false;
            }

            try
            {
                // Starts from the model's default configuration in sdv\data, not from the
                // project's sdv-default.xml. It overwrites timeout (minutes times 60, so 5 becomes
                // 300), spaceout and thread count (index plus one), then serializes with the
                // project folder.
                SlamConfig slamconfig=SlamConfig.DESerialize(sdvPath+"\\data\\"+detectedDriverType+"\\", driverBaseDir);
                
                slamconfig.Timeout = Int32.Parse(timeout.Text) * 60;
                slamconfig.Spaceout = Int32.Parse(spaceout.Text);
                slamconfig.NumberOfThreads = processorCountConfiguration.SelectedIndex + 1;
                Boolean result=slamconfig.Serialize(driverBaseDir, driverBaseDir);

                // A false result and an exception both show the same error and stop the start.
                if (!result)
                {
                    MessageBox.Show((string)SDVController.Resources.ResourceManager.GetObject("error_writeConfiguration"), (string)SDVController.Resources.ResourceManager.GetObject("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
            }
            catch (Exception)
            {
                MessageBox.Show((string)SDVController.Resources.ResourceManager.GetObject("error_writeConfiguration"), (string)SDVController.Resources.ResourceManager.GetObject("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            return true;
        }

        // writes the custom rule selection to default.sdv.
        private Boolean writeCustomConfiguration()
        {
            try
            {
                // Rebuilds default.sdv from the checked boxes; at least one box must be checked.
                String outputFileName = (Path.GetFullPath(driverBaseDir)) + "\\" + "default.sdv";

                if (File.Exists(outputFileName))
                {
                    File.Delete(outputFileName);
                }
            
                ArrayList selectedrules = getSelectedRules();
                if (selectedrules.Count == 0)
                {
                    MessageBox.Show((string)SDVController.Resources.ResourceManager.GetObject("error_selectAtLeastOneRule"), (string)SDVController.Resources.ResourceManager.GetObject("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }

                ArrayList truerulenames=selectedrules;
                selectedrules=new ArrayList();

                // Captions carry doubled underscores, so they are undone before writing: A__B is
                // written as A_B.
                foreach (string s in truerulenames)
                {
                    selectedrules.Add(s.Replace("__", "_"));
                }

                if (!RulesManager.WriteFile(outputFileName, selectedrules, new ArrayList() ))
                {
                    MessageBox.Show((string)SDVController.Resources.ResourceManager.GetObject("error_writeConfiguration"), (string)SDVController.Resources.ResourceManager.GetObject("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
            }
            catch (Exception)
            {
                MessageBox.Show((string)SDVController.Resources.ResourceManager.GetObject("error_writeConfiguration"), (string)SDVController.Resources.ResourceManager.GetObject("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            return true;
        }

        /* Event Handler - This function gets invoked when you select the button to take you back to configure pane*/
        private void button_backToConfigurePage_Click(object sender, RoutedEventArgs e)
        {
            tabControl1.SelectedIndex = 0;
        }

        /* EventHandler - This function gets invoked when you select the button to take you back to rules pane*/
        private void button_backToRules_Click(object sender, RoutedEventArgs e)
        {
            tabControl1.SelectedIndex = 1;

        }
        /* Resets the results pane so that one can execute the sdv command again on the same instance of the sdv controller*/
        private void resetResultsPane()
        {
            // Sets controls directly, so it must run on the UI thread; its callers are click
            // handlers.
            this.setTextBlock((string)GetResource("entryPoints"), this.entryPointsFound);
            this.setTextBlock(String.Empty, this.ruleProgressText);
            this.setTextBlock((string)GetResource("defectsFound"), this.defectsFound);
            this.setTextBlock((string)GetResource("testsRun"), this.testsRun);
            this.setTextBlock(String.Empty, this.sdvStatus);
            this.setProgressBar(Constants.PROGRESS_BAR_MIN, Constants.PROGRESS_BAR_MAX, 0, this.ruleProgressBar);
            this.ruleResultsList.Items.Clear();
            this.preconditionResultsList.Items.Clear();
            ruleResults.Clear();

            preconditionResults.Clear();
            warningsTextBox.Clear();
            errorsTextBox.Clear();

            linesOfCodeCount = 0;
            totalTestsRun = 0;
            errorCount = 0;
            entryPointCount = 0;
            rulesCheckedCount = 0;
            propertiesCheckedCount = 0;
            rulesToCheckCount = 0;
            propertiesToCheckCount = 0;
            // Watcher references are dropped here; the run and stop paths dispose the watchers
            // themselves.
            resultFileSystemWatcher = null;
            sdvWatcher = null;
            sdvWatcher2 = null;
            // Clearing the killed flag lets the next run's checkCompletion report failures again.
            sdvWasKilled = false;
            cumulativeOutput = String.Empty;
            errorsTextBox.Clear();
            warningsTextBox.Clear();
            tabControl1.SelectedIndex = 0;
            resultsTab.SelectedIndex = 0;
            updateProgressBar(false);
            defectsFound.FontWeight = FontWeights.Normal;
            reviewDefects.Visibility = Visibility.Hidden;
        }

        /* Event handler to go back to the library pane when there are no errors*/

        private void button_backToLibraryPane_Click(object sender, RoutedEventArgs e)
        {
            this.button_toLibraries_Click(sender, e);
        }

        
        /* This Event Handler tries avoid non-numeric inputs for number of processors, timeout and spaceout*/

        private void textBox_previewTextInput_ensureNumeric(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Typed text that Convert.ToInt32 cannot parse is marked handled and never reaches
                // the box. So 7 passes, while a or - is blocked.
                Convert.ToInt32(e.Text); //don't set this equal to a variable, it's unnecessary.
                e.Handled = false;
            }
            catch (Exception)
            {
                e.Handled = true;
                return;
            }
            base.OnPreviewTextInput(e);
        }

        /* EventHandler - This function gets invoked when you select the button to reset the rule selection*/

        private void button_resetRuleSelection_Click(object sender, RoutedEventArgs e)
        {
            clearRuleSelection();
        }

        /* This function gets invoked when you click select all rules*/
        private void button_selectAllRules_Click(object sender, RoutedEventArgs e)
        {
            // The button is enabled only in custom mode (see updateRuleSelectionButtonStatus).
            foreach (ListBoxItem ruleItem in ruleSelectionList.Items)
            {
                CheckBox box = (CheckBox)ruleItem.Content;
                box.IsChecked = true;
            }
        }

        /* This function gets invoked when you click on hyperlink for defect in results pane and invokes a thread to invoke sdvdefect.exe using /src and average line number*/

        private void defect_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;
                Process execute = new Process();
                // Starts sdvdefect.exe from <sdvPath>\bin and adds SDV=sdvPath to its environment
                // when the variable is not already present. It reuses the shared psi field.
                psi = new ProcessStartInfo(this.sdvPath + @"\bin\sdvdefect.exe");
                if (!psi.EnvironmentVariables.ContainsKey("SDV"))
                {
                    psi.EnvironmentVariables.Add("SDV", this.sdvPath);
                }

                psi.WorkingDirectory = driverBaseDir;
                // The link target is the row's bugPath, e.g. "rule1\bug1\", resolved under
                // sdv\check in the project folder.
                psi.Arguments = @"sdv\check\" + e.Uri.ToString();
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                execute.StartInfo = psi;
                // The viewer is started without waiting, so the window stays responsive.
                execute.Start();
                e.Handled = true;
                this.Cursor = Cursors.Arrow;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /* This function gets invoked when you click reset configuration to defaults in io resources*/
        private void resetResourceConfiguration_Click(object sender, RoutedEventArgs e)
        {
            // Defaults are all processors and the largest allowed timeout and spaceout, which
            // isResourceConfigurationValid accepts.
            this.processorCountConfiguration.SelectedIndex = Environment.ProcessorCount - 1;
            this.timeout.Text = Constants.SDV_MAXIMUM_TIMEOUT.ToString();
            this.spaceout.Text = Constants.SDV_MAXIMUM_SPACEOUT.ToString();
        }

        /* This function gets invoked when you click verify now in the user input tab*/
        private void verifyNow_Click(object sender, RoutedEventArgs e)
        {
            // The two check boxes act as a pair: unchecking one checks the other. The date and
            // time pickers follow the schedule state, with AM/PM enabled only in 12-hour mode.
            if (verifyNow.IsChecked.Value)
            {
                date.IsEnabled = false;
                hours.IsEnabled = false;
                minutes.IsEnabled = false;
                ampm.IsEnabled = false;
                scheduleVerification.IsChecked = false;
            }
            else
            {
                scheduleVerification.IsChecked = true;
                date.IsEnabled = true;
                hours.IsEnabled = true;
                minutes.IsEnabled = true;
                if (!is24Hour)
                    ampm.IsEnabled = true;
            }

        }

        /* This funtion gets invoked to call sdv online help */
        private void ShowHelp(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Opens the help address from resources with the shell's default handler.
            Process.Start((string)GetResource("msdnSdvUrl"));
            e.Handled = true;
        }

        private void help_link_click(object sender, RoutedEventArgs e)
        {
            Process.Start((string)GetResource("msdnSdvUrl"));
            e.Handled = true;
        }

        /* This function gets invoked when you click is schedule verification in the user input tab*/
        private void scheduleVerification_Click(object sender, RoutedEventArgs e)
        {
            // Mirror image of verifyNow_Click, driven from the schedule box.
            if (!scheduleVerification.IsChecked.Value)
            {
                date.IsEnabled = false;
                hours.IsEnabled = false;
                minutes.IsEnabled = false;
                ampm.IsEnabled = false;
                verifyNow.IsChecked = true;
            }
            else
            {
                verifyNow.IsChecked = false;
                date.IsEnabled = true;
                hours.IsEnabled = true;
                minutes.IsEnabled = true;
                if (!is24Hour)
                    ampm.IsEnabled = true;
            }
        }

        /*This function removes the library from the SDVController*/
        private void button_removeLibrary_Click(object sender, RoutedEventArgs e)
        {
            cleanLibraries();
        }

        /*This function adds the library to the SDVController*/

        private void button_addLibrary_Click(object sender, RoutedEventArgs e)
        {
            // A Windows Forms dialog limited to one existing .vcxproj file.
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.CheckFileExists = true;
            ofd.Multiselect = false;
            ofd.ValidateNames = true;
            ofd.AddExtension = true;
            ofd.CheckPathExists = true;
            ofd.Filter = "VCXPROJ files (*.vcxproj)|*.vcxproj";
            ofd.Title = "Select the project file of the library";

            if (ofd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            foreach (ListBoxItem li in librariesList.Items)
            {
                // An exact, case-sensitive match with a listed path ends without adding anything.
                if (li.Content.Equals(ofd.FileName))
                {
                    return;
                }
            }

            if (!String.IsNullOrEmpty(ofd.FileName))
            {
                String _lib = ofd.FileName;

                ListBoxItem item = new ListBoxItem();
                item.Content = _lib;

                item.IsTabStop = true;
                item.Content = _lib;
                // The name lib<n> uses the count before adding, so the first library is lib0.
                item.Name = "lib" + librariesList.Items.Count;

                librariesList.Items.Add(item);
            }

        }

        /* This function cleans the libraries specified by the users */
        private void cleanLibraries()
        {
            this.Cursor = Cursors.Wait;
            // Walks the selection backwards, because removing an item from Items also drops it
            // from SelectedItems. Each removed library is then cleaned with msbuild's sdv target
            // and /clean in its own folder.
            for (int i = this.librariesList.SelectedItems.Count - 1; i >= 0; i--)
            {
                ListBoxItem item = (ListBoxItem)librariesList.SelectedItems[i];
                librariesList.Items.Remove(item);
                String str = (String)item.Content;

                String dir = Path.GetDirectoryName(str);

                try
                {
                    // The script changes into the library folder, so only the file name is passed
                    // to msbuild.
                    File.WriteAllText(dir + "\\" + "runsdvui.cmd", "cd /d \"" + escapeForCmd(dir) + "\"" + " &&" + "msbuild " + "\"" + escapeForCmd(Path.GetFileName(str)) + "\"" + " /t:sdv /p:inputs=\"/devenv /clean\" /p:configuration=\"" + escapeForCmd(this.driverConfiguration) + "\" /p:platform=\"" + escapeForCmd(this.driverPlatform) + "\" " + Environment.NewLine + "@%COMSPEC% /c exit 0 ");
                }
                catch (Exception ex)
                {
                    MessageBox.Show((string)SDVController.Resources.ResourceManager.GetObject("error_sdvGeneral") + ex.ToString(), (string)SDVController.Resources.ResourceManager.GetObject("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    System.Windows.Application.Current.Shutdown();
                    Environment.Exit(Constants.ERROR_CODE);
                }

                ProcessStartInfo psi = new ProcessStartInfo("cmd.exe");
                String completeArguments = "\"" + this.visualStudioShellPath + "VC\\" + "vcvarsall.bat" + "\"" + " x86" + " && " + "runsdvui.cmd" + " && " + "exit";
                psi.Arguments = "/k " + completeArguments;
                psi.WorkingDirectory = dir;
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                psi.RedirectStandardError = true;
                psi.CreateNoWindow = true;

                Process p = new Process();
                p.StartInfo = psi;

                try
                {
                    p.Start();
                    // Both redirected pipes are drained so the child cannot stall on a full one.
                    p.BeginOutputReadLine();
                    p.BeginErrorReadLine();
                    // Runs synchronously on the UI thread, one library after another.
                    p.WaitForExit();
                    File.Delete(dir + "\\runsdvui.cmd");
                }
                catch (Exception)
                {
                    // A failed launch stops the loop, and the selected libraries not yet reached
                    // stay in the list.
                    MessageBox.Show((string)SDVController.Resources.ResourceManager.GetObject("error_sdvLibraryProcessing"), (string)SDVController.Resources.ResourceManager.GetObject("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
            }
            this.Cursor = Cursors.Arrow;
        }

        /* This function adds libraries as specified by the users*/

        private void processLibraries()
        {

            // Processes each listed library with /clean and then /lib, as libs does, but entirely
            // on the UI thread through BeginInvoke. Failures go to errorsTextBox and a message box
            // instead of a result flag.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new _setButtons(() =>
            {
                for (int i = 0; i < this.librariesList.Items.Count; i++)
                {
                    ListBoxItem item = (ListBoxItem)librariesList.Items.GetItemAt(i);
                    String code = (String)item.Content;

                    String dir = Path.GetDirectoryName(code);

                    try
                    {
                        File.WriteAllText(dir + "\\" + "runsdvui.cmd", "cd /d \"" + escapeForCmd(dir) + "\"" + " & " + "msbuild " + "\"" + escapeForCmd(code) + "\"" + " /t:sdv /p:inputs=\"/devenv /clean\" /p:configuration=\"" + escapeForCmd(this.driverConfiguration) + "\" /p:platform=\"" + escapeForCmd(this.driverPlatform) + "\"  & " + "msbuild " + "\"" + escapeForCmd(code) + "\"" + " /t:sdv /p:inputs=\"/devenv /lib\" /p:configuration=\"" + escapeForCmd(this.driverConfiguration) + "\" /p:platform=\"" + escapeForCmd(this.driverPlatform) + "\" " + Environment.NewLine + "@%COMSPEC% /c exit %errorlevel% ");
                    }
                    catch (Exception)
                    {
                        MessageBox.Show((string)SDVController.Resources.ResourceManager.GetObject("error_sdvGeneral"), (string)SDVController.Resources.ResourceManager.GetObject("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    ProcessStartInfo psi = new ProcessStartInfo("cmd.exe");
                    String completeArguments = "\"" + this.visualStudioShellPath + "VC\\" + "vcvarsall.bat" + "\"" + " x86" + " && " + "runsdvui.cmd" + " && " + "exit %errorlevel%";
                    psi.Arguments = "/k " + completeArguments;
                    psi.WorkingDirectory = dir;
                    psi.WindowStyle = ProcessWindowStyle.Hidden;
                    psi.UseShellExecute = false;
                    psi.RedirectStandardOutput = true;
                    psi.RedirectStandardError = true;
                    psi.CreateNoWindow = true;

                    Process p = new Process();
                    p.StartInfo = psi;

                    try
                    {
                        p.Start();
                        p.BeginErrorReadLine();
                        String output = p.StandardOutput.ReadToEnd();
                        p.WaitForExit();


                        if (!(output.Contains("Publishing")))
                        {
                            this.appendTextBox("Error processing library: " + code + Environment.NewLine + output, this.errorsTextBox);
                            this.Cursor = Cursors.Arrow;
                            MessageBox.Show((string)SDVController.Resources.ResourceManager.GetObject("error_sdvLibraryProcessing"), (string)SDVController.Resources.ResourceManager.GetObject("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Hand);
                        }

                        File.Delete(dir + "\\runsdvui.cmd");
                    }
                    catch (Exception)
                    {
                        this.Cursor = Cursors.Arrow;
                        MessageBox.Show((string)SDVController.Resources.ResourceManager.GetObject("error_sdvLibraryProcessing"), (string)SDVController.Resources.ResourceManager.GetObject("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                this.Cursor = Cursors.Arrow;
            }));

        }

        /* This function populates the results pane if it has results. This happens if someone resets data directory but does not reset install path */
        private void launchResultsView()
        {
            // Starts on the first tab. A folder with leftovers fails checkFolderSanity, which
            // shows its error, and no prior results appear.
            tabControl1.SelectedIndex = 0;

            if (!checkFolderSanity())
            {
                return;
            }

            if (File.Exists(driverBaseDir + "\\sdv\\check_sdv.xml"))
            {
                Sdv sdv=Sdv.DeserializeSdv(driverBaseDir + "\\sdv\\", driverBaseDir);
                
                // A non-zero SDVExitCode means the earlier run failed, so none of its rows are
                // shown.
                if (sdv.SDVExitCode != 0)
                {
                    this.setTextBlock("No prior results to display.", this.ruleProgressText);
                    return;
                }

                // Rows are built as in processFileBody, except that names lose any extension. Each
                // rule of the first driver goes into the lists, which are then sorted and added in
                // reverse.
                for (int i = 0; i < sdv.Drivers[0].Rules.Count; i++)
                {
                    Rule rule = sdv.Drivers[0].Rules[i];

                    if (rule.Precondition)
                    {
                        preconditionResults.Add(new RuleResult(getNameWithoutExtension(rule.Name), rule.Result, rule.SingleDefect, getNameWithoutExtension(rule.Name) + "\\bug1\\", true));
                    }
                    else
                    {
                        if (rule.ResultCollection.Count == 0)
                        {
                            ruleResults.Add(new RuleResult(getNameWithoutExtension(rule.Name), rule.Result, false, String.Empty, false));
                        }
                        else
                        {
                            for (int j = 0; j < rule.ResultCollection.Count; j++)
                            {
                                Result r = rule.ResultCollection[j];
                                if (r.Error > 0)
                                {
                                    errorCount++;
                                    if (rule.ResultCollection.Count > 1)
                                    {
                                        ruleResults.Add(new RuleResult(getNameWithoutExtension(rule.Name) + "(" + (r.Error) + ")", rule.Result, true, getNameWithoutExtension(rule.Name) + @"\" + "bug" + r.Error + @"\", false));
                                    }
                                    else
                                    {
                                        ruleResults.Add(new RuleResult(getNameWithoutExtension(rule.Name), rule.Result, true, getNameWithoutExtension(rule.Name) + @"\" + "bug" + r.Error + @"\", false));
                                    }
                                }
                                else
                                {
                                    ruleResults.Add(new RuleResult(getNameWithoutExtension(rule.Name), rule.Result, false, String.Empty, false));
                                }
                            }
                        }
                    }

                }

                ruleResults.Sort(new Comparison<RuleResult>(RuleResult.compareResult));
                preconditionResults.Sort(new Comparison<RuleResult>(RuleResult.compareResult));

                for (int i = ruleResults.Count - 1; i >= 0; i--)
                {
                    ruleResultsList.Items.Add(ruleResults.ElementAt(i));
                }
                for (int i = preconditionResults.Count - 1; i >= 0; i--)
                {
                    preconditionResultsList.Items.Add(preconditionResults.ElementAt(i));
                }

                if (errorCount > 0)
                {
                    defectsFound.FontWeight = FontWeights.Bold;
                    reviewDefects.Visibility = Visibility.Visible;
                }

                
                // Entry points come from the top-level EntryPoints list here, whereas a live run
                // uses Drivers[0].EntryPoints. Tests run shows the stored total, which is 0 on a
                // fresh start.
                this.setTextBlock((string)GetResource("entryPoints") + sdv.EntryPoints.Count, this.entryPointsFound);
                this.setTextBlock("Prior Results as of " + File.GetLastWriteTime(driverBaseDir + "\\sdv\\check_sdv.xml").ToString(), this.ruleProgressText);
                this.setTextBlock((string)GetResource("defectsFound") + errorCount, this.defectsFound);
                this.setTextBlock((string)GetResource("testsRun") + totalTestsRun, this.testsRun);
            }
            else
            {
                this.setTextBlock("No Results To Display", this.ruleProgressText);
            }
        }
        /* Event Handler - This function gets invoked when you select the button to go to the results pane*/
        private void button_gotoResults_Click(object sender, RoutedEventArgs e)
        {
            tabControl1.SelectedIndex = 3;
        }

        /* This function performs cleanup when the clean is clicked */
        private void button_clean_Click(object sender, RoutedEventArgs e)
        {
        
            try
            {
                // Runs msbuild's sdv target with /clean on the driver project and waits for it on
                // the UI thread.
                File.WriteAllText(driverBaseDir + "\\" + "runsdvui.cmd", "cd /d \"" + escapeForCmd(driverBaseDir) + "\"" + " & " + "msbuild " + "\"" + escapeForCmd(driverProjectName) + "\"" + " /t:sdv /p:inputs=\"/devenv /clean\" /p:configuration=\"" + escapeForCmd(driverConfiguration) + "\" /p:platform=\"" + escapeForCmd(driverPlatform) + "\" " + Environment.NewLine + "@%COMSPEC% /c exit %errorlevel% ");

                ProcessStartInfo psi = new ProcessStartInfo("cmd.exe");
                // Unlike the other launches, this one chains with &, so the script and exit run
                // even if vcvarsall.bat fails.
                String completeArguments = "\"" + this.visualStudioShellPath + "VC\\" + "vcvarsall.bat " + "\"" + " x86" + " & " + "runsdvui.cmd" + " & " + "exit";
                psi.Arguments = "/k " + completeArguments;
                psi.WorkingDirectory = driverBaseDir;
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                Process p = new Process();

                this.Cursor = Cursors.Wait;
                p.StartInfo = psi;
                p.Start();
                p.WaitForExit();

                //  reset the results pane.
                resetResultsPane();

                this.Cursor = Cursors.Arrow;

                // Cleaning counts as successful only if the folder passes checkFolderSanity and
                // the sdv folder is gone.
                if (!checkFolderSanity() || Directory.Exists(driverBaseDir + @"\sdv"))
                {
                    MessageBox.Show((string)SDVController.Resources.ResourceManager.GetObject("error_sdvClean"), (string)SDVController.Resources.ResourceManager.GetObject("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                else
                {
                    MessageBox.Show((string)SDVController.Resources.ResourceManager.GetObject("message_cleanSuccess"), (string)GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception)
            {
                MessageBox.Show((string)SDVController.Resources.ResourceManager.GetObject("error_sdvClean"), (string)SDVController.Resources.ResourceManager.GetObject("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

       /* This function gets invoked when you switch tabs; the libraries tab reloads the library list*/ 
        private void tabControl1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e == null)
                return;

            // SelectionChanged bubbles up from nested selectors such as combo and list boxes.
            // Comparing e.Source with sender ignores those and reacts only to the tab control's
            // own change.
            e.Handled = true;
            if (e.Source != sender)
                return;

            // Tab index 3 reloads the library list from the SDV cache each time it is selected.
            if (tabControl1.SelectedIndex == 3)
            {
                this.Cursor = Cursors.Wait;
                button_toLibraries_Click(sender, e);
                this.Cursor = Cursors.Arrow;
            }
        }

        /* This function gets invoked when you click on the link to display rules*/
        private void Hyperlink_RequestNavigate_rulesUrl(object sender, RequestNavigateEventArgs e)
        {
            // Picks the rules documentation link for the detected model. KMDF and WDF share one
            // link, and any other model, Unknown included, gets the general link.
            if (detectedDriverType.Equals("ndis", StringComparison.InvariantCultureIgnoreCase))
            {
                Process.Start((string)GetResource("rulesUrlndis"));
            }
            else
                if (detectedDriverType.Equals("storport", StringComparison.InvariantCultureIgnoreCase))
                {
                    Process.Start((string)GetResource("rulesUrlstorport"));
                }
                else
                    if (detectedDriverType.Equals("kmdf", StringComparison.InvariantCultureIgnoreCase) || detectedDriverType.Equals("wdf", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Process.Start((string)GetResource("rulesUrlkmdf"));
                    }
                    else
                        if (detectedDriverType.Equals("wdm", StringComparison.InvariantCultureIgnoreCase))
                        {
                            Process.Start((string)GetResource("rulesUrlwdm"));
                        }
                        else
                        {
                            Process.Start((string)GetResource("rulesUrl"));
                        }
        }
        /* Gets the selected rules and returns them in an array list */
        private ArrayList getSelectedRules()
        {
            // Returns the captions of checked boxes in list order, still with doubled underscores;
            // writeCustomConfiguration undoes them.
            ArrayList selectedRules = new ArrayList();

            foreach (ListBoxItem ruleItem in ruleSelectionList.Items)
            {
                CheckBox box = (CheckBox)ruleItem.Content;
                if (box.IsChecked == true)
                {
                    selectedRules.Add(box.Content);
                }
            }

            return selectedRules;
        }

        private void RuleSets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // the sequence of this matters because this function ultimately sets the rule names in the rule pane.
            customRules = lastSelectedRules;
            // customRules takes the names last applied before updateRuleSelection replaces
            // lastSelectedRules. So switching from a set to the custom entry starts from that
            // set's rules. On the first selection both are null, and default.sdv is read instead.
            updateRuleSelectionButtonStatus();
            updateRuleSelection();
        }

        /// <summary>
        /// Hand-off object between executeSDV and libs on the thread pool, carrying inputs gathered
        /// on the UI thread and the outcome back.
        /// </summary>
        private class State
        {
            public Boolean result;
            public ArrayList librariesList;
            public String driverConfiguration;
            public String driverPlatform;
            public String visualStudioShellPath;
            /// <summary>
            /// Starts unsignaled. libs sets it once, after writing result, which releases
            /// executeSDV from WaitOne.
            /// </summary>
            public EventWaitHandle eventWaitHandle = new ManualResetEvent(false);
        }
    }
}
