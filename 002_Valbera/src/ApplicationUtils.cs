/*
 * Helpers for the desktop app's shell-level tasks: starting the JalreTix agent, opening web pages,
 * files and folders, copying and registering the shell extension in Store builds, and asking the
 * user for cloud-upload consent. Most web entry points end in OpenWebpage. OpenWebpage uses
 * _GetDefaultBrowserPath to find a browser executable in the registry and falls back to starting
 * the URL itself. Several helpers read SettingsHelper.Activation to prefill an email unless the
 * activation is anonymous. Consent is stored in the core Settings, so the dialog is shown only
 * until the user agrees once.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using CroplandWpf.Components;
using Valbera.Analytics;
using Valbera.Core;
using Valbera.License.Client;
using Valbera.Properties;
using Valbera.UI;
using Microsoft.Win32;

namespace Valbera {
    public static class ApplicationUtils {
        /// <summary>
        /// Start the Agent application (right-click processing through shell integration).
        /// </summary>
        public static void SetupAgent() {
            // The agent is looked for next to the running executable, so both files must be in the
            // same directory.
            string _fileName = Process.GetCurrentProcess().MainModule.FileName;
            string _agentExeName = Path.Combine(Path.GetDirectoryName(_fileName), "JalreTix.exe");

            if (File.Exists(_agentExeName)) {
                // Add all future JalreTixs to startup
                using(RegistryKey _registryRunKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true)) {
                    _registryRunKey.SetValue("JalreTix", _agentExeName);
                }

                // The agent is launched only when no process named JalreTix is running, so calling
                // this repeatedly does not start duplicates.
                if (!Process.GetProcessesByName("JalreTix").Any()) {
                    Process.Start(_agentExeName);
                }
            }
        }

        /// <summary>
        /// Open URL using the system's default system browser.
        /// </summary>
        /// <param name="url">The URL to open.</param>
        public static void OpenWebpage(string url) {
            try {
                string _browserPath = _GetDefaultBrowserPath();

                // When no browser path is found, the URL itself is passed as the file to start.
                // Otherwise it is given as the argument to the browser executable.
                ProcessStartInfo _processInfo = string.IsNullOrEmpty(_browserPath)
                                                ? new ProcessStartInfo(url)
                                                : new ProcessStartInfo(_browserPath, url);
                Process.Start(_processInfo);
            } catch(Exception _ex) {
                AlertHelpers.ShowException(_ex, header: "Failed to open default web browser.");
            }
        }

        public static void OpenConcierge(string command = "", string sessionId = "") {
            // The email stays empty when there is no activation or it is anonymous. An empty value
            // is still sent as an empty prefill parameter.
            string _email = "";
            Activation _act = SettingsHelper.Activation;
            if(_act != null && !_act.IsAnonymous) {
                _email = _act.Email;
            }
            
            // Addresses ending in valbera.com are not prefilled into the form.
            if(_email.EndsWith("valbera.com"))
                _email = "";
            // The command and email are URL-encoded, but sessionId is appended as given.
            OpenWebpage("https://airtable.com/FORM_ID_PLACEHOLDER?prefill_Skill=" + WebUtility.UrlEncode(command) + "&prefill_Email=" + WebUtility.UrlEncode(_email) + "&prefill_SessionId="+sessionId);
        }
        public static void OpenPurchase(string email = null) {
            OpenWebpageWithEmail(Valbera.Core.Properties.Resources.PurchaseUrl, email);
        }

        public static void OpenSuggestMissingSkill() {
            OpenWebpage(Resources.SuggestNewSkillUrl);
        }

        public static void OpenFeedback(string email = null) {
            OpenWebpageWithEmail(Valbera.Core.Properties.Resources.FeedbackUrl, email);
        }
        /// <summary>
        /// The GUID's default string form, such as 8 hex digits, a dash and so on, is appended
        /// directly to the resource URL.
        /// </summary>
        public static void OpenFeedbackForSession(Guid sessionId) {
            OpenWebpage(Resources.FeedbackForSessionUrl + sessionId.ToString());
        }

        public static void TellAFriend()
        {
            var activation = SettingsHelper.Activation;
            var key = activation?.ReferralKey;
            
            // Nothing happens when there is no activation or no referral key. Any exception from
            // opening the page is swallowed.
            if(!string.IsNullOrEmpty(key))
            {
                try {
                    OpenWebpage($@"https://valbera.com/referrals?referralKey={key}");
                } catch {
                }
            }
            
        }
        
        public static void OpenWebpageWithEmail(string url, string email) {
            // Get email from licensing
            if(email == null && !(SettingsHelper.Activation?.IsAnonymous ?? true)) {
                email = SettingsHelper.Activation?.Email;
            }
            // Pass email used for licensing on to the feedback form
            if(email != null) {
                url += "?email=" + WebUtility.UrlEncode(email);
            }
            OpenWebpage(url);
        }

        /// <summary>
        /// Two lookups are tried. If the per-user UserChoice key exists, its ProgId names a class
        /// whose shell\open\command holds the browser command. Otherwise the command is taken from
        /// HKCR\HTTP\shell\open\command, or failing that from the user's http association key. The
        /// first quoted segment of that command is returned. Any exception, such as a missing
        /// ProgId value, yields null, which makes OpenWebpage start the URL directly.
        /// </summary>
        public static string _GetDefaultBrowserPath() {
            try {
                RegistryKey _urlAssociation = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice", false);
                if(_urlAssociation == null) {
                    RegistryKey _browserKey = Registry.ClassesRoot.OpenSubKey(@"HTTP\shell\open\command", false)
                                              ?? Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http", false);
                    if(_browserKey != null) {
                        string _browserPath = _CleanBrowserPath(_browserKey.GetValue(null) as string);
                        _browserKey.Close();
                        return _browserPath;
                    }
                    return null;
                }
                else {
                    string _progId = _urlAssociation.GetValue("ProgId").ToString();
                    _urlAssociation.Close();
                    // With a ProgId of "ChromeHTML", the resulting path is
                    // "ChromeHTML\shell\open\command" under HKEY_CLASSES_ROOT.
                    string _path = @"$BROWSER$\shell\open\command".Replace("$BROWSER$", _progId);
                    RegistryKey _actualClass = Registry.ClassesRoot.OpenSubKey(_path, false);
                    if(_actualClass != null) {
                        string _browserPath = _CleanBrowserPath(_actualClass.GetValue(null) as string);
                        _actualClass.Close();
                        return _browserPath;
                    }
                    return null;
                }
            } catch(Exception) {
                return null;
            }
        }

        /// <summary>
        /// Opens explorer at the specified FileInfo and selects it.
        /// </summary>
        public static void OpenFolderWithFileSelected(FileInfo fileInfo) {
            if(fileInfo.Exists) {
                //Clean up file path so it can be navigated OK
                string arg = @"/select, """ + fileInfo.FullName + @"""";
                Process.Start("explorer.exe", arg);
            }
        }

        /// <summary>
        /// Opens the specified file with its associated application.
        /// </summary>
        public static void OpenFile(FileInfo fileInfo) {
            try {
                var proc = new Process();
                proc.StartInfo.FileName = fileInfo.FullName;
                proc.StartInfo.Verb = "";
                // Shell execution is what lets a document path open in its associated program. The
                // empty Verb selects the default action.
                proc.StartInfo.UseShellExecute = true;
                proc.Start();
            }
            catch(Exception _ex) {
                AlertHelpers.ShowException(_ex, header: "Failed to open the file.");
            }
        }

        /// <summary>
        /// A null command, which happens when the key has no default string value, throws on Split.
        /// It is handled the same way as a value with no quotes.
        /// </summary>
        private static string _CleanBrowserPath(string command) {
            string[] parts = command.Split('"');
            // The registry command value is expected to start with a quoted executable path, e.g.
            // "\"C:\\b\\b.exe\" -- \"%1\"" splits so that index 1 is C:\b\b.exe. A value with no
            // quotes makes parts[1] throw; the only callers sit inside the try in
            // _GetDefaultBrowserPath, which then returns null.
            return parts[1];
        }

        /// <summary>
        /// The value is read once when the class is initialized and reused for every later call.
        /// </summary>
        public static bool IsWindowsStore { get; } = StoreHelper.IsWindowsStore;


        public static FileInfo GetWhatsNewFileInfo() {
            return CoreUtils.ResolveInRoot("WhatsNew.html");
        }

        public static void ShowWhatsNew() {
            FileInfo fileInfo = GetWhatsNewFileInfo();
            if(fileInfo != null && fileInfo.Exists) {
                // Only spaces are escaped when building the file URI. The page opens through the
                // same browser logic as web links.
                OpenWebpage(@"file:///" + fileInfo.FullName.Replace(" ", "%20"));
            }
        }

        public static void StoreShellActions() {
            // Progress and errors are written to the Windows Application event log under the
            // source "Application". This is the only trace of what the method did.
            EventLog eventLog = new EventLog("Application");
            eventLog.Source = "Application";

            try {
                eventLog.WriteEntry(string.Format("IsStore {0}", IsWindowsStore));
                // Outside Store builds, the method only logs the IsStore flag.
                if(IsWindowsStore) {
                    eventLog.WriteEntry("Before dir create");

                    string appBaseDirectory = AppContext.BaseDirectory;
                    string _baseDirectory = appBaseDirectory ?? "";

                    string targetDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Valbera_AB";
                    string srmSource = appBaseDirectory + "srm.exe";
                    string srmTarget = targetDirectory + "\\srm.exe";
                    string dllSource = appBaseDirectory + "\\lib\\Valbera.ShellStore.dll";
                    string dllTarget = targetDirectory + "\\Valbera.ShellStore.dll";
                    string sharpShellSource = appBaseDirectory + "\\lib\\SharpShell.dll";
                    string sharpShellTarget = targetDirectory + "\\SharpShell.dll";
                    string installPathFile = targetDirectory + "\\PathValbera.txt";

                    // The target folder is listed with cmd's dir, and the captured output decides
                    // whether the copy and registration already happened.
                    ProcessStartInfo dirStartInfo = new ProcessStartInfo() {
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        FileName = "cmd.exe",
                        Arguments = @"/c dir """ + targetDirectory + @"""",
                        Verb = "runas"
                    };
                    Process _processControl = new Process();

                    _processControl.StartInfo = dirStartInfo;
                    _processControl.Start();
                    string dirOutput = _processControl.StandardOutput.ReadToEnd();
                    _processControl.WaitForExit();
                    _processControl.Dispose();
                    eventLog.WriteEntry(dirOutput);
                    // Both srm.exe and the shell extension DLL must appear in the listing to skip
                    // registration. If the folder is missing or either file is absent, everything
                    // is copied and registered again.
                    if(dirOutput.Contains("srm.exe") && dirOutput.Contains("Valbera.ShellStore.dll")) {
                        eventLog.WriteEntry("Shell registered was before. No need registering.");
                    }
                    else {
                        eventLog.WriteEntry("Need registering shell for store ");
                        // The commands are joined with a single &, so each one runs even when an
                        // earlier copy fails. "echo f |" answers xcopy's file-or-directory prompt
                        // with "file". The last step writes the install directory into
                        // PathValbera.txt in the same folder.
                        String _registerArgs = "/c " +
                                               @"echo f | xcopy /Y """ + srmSource + @""" """ + srmTarget + @""" & " +
                                               @"echo f | xcopy /Y  """ + dllSource + @""" """ + dllTarget + @""" & " +
                                               @"echo f | xcopy /Y """ + sharpShellSource + @""" """ + sharpShellTarget + @""" & " +
                                               @"""" + srmTarget + @""" install """ + dllTarget + @""" -codebase & " +
                                               @"echo " + _baseDirectory + @" > """ + installPathFile + @""" ";
                        eventLog.WriteEntry(_registerArgs);

                        // The registration process is started and not waited for, so the method
                        // returns before copying or registration finishes.
                        Process.Start(new ProcessStartInfo() {
                            FileName = "cmd.exe",
                            Arguments = _registerArgs,
                            Verb = "runas"
                        });
                    }
                }
            }
            catch(Exception ex) {
                // Exceptions are logged with message and stack trace and not rethrown. The finally
                // block disposes the event log in every case.
                eventLog.WriteEntry("StoreShellActions Message=" + ex.Message + " Stacktrace=" + ex.StackTrace);
            }
            finally {
                eventLog.Dispose();
            }
        }

        public static string[] GetStartupArguments(System.Windows.StartupEventArgs startupEventArgs) {
            // Store builds pass the raw arguments through StoreHelper for translation. Other
            // builds use them unchanged.
            return StoreHelper.IsWindowsStore ? StoreHelper.GetStartupArguments(startupEventArgs.Args) : startupEventArgs.Args;
        }


        /// <summary>
        /// Consent that was already saved returns true without showing the dialog, unless force is
        /// set. moreThanOne only changes "file" to "files" in the message.
        /// </summary>
        public static bool AskForCloudConsent(bool moreThanOne, bool force = false) {
            if(!force && Valbera.Core.Properties.Settings.Default.HasConsentedForCloudSkills) {
                return true;
            }
            // The footer button opens the privacy policy page without closing the dialog's Yes/No
            // choice.
            var buttonCollection = MessageBoxFooterButtonsCollection.Single("Privacy Policy", _ => OpenWebpage(Valbera.Core.Properties.Resources.PrivacyUrl));
            // One GUID is shared by the shown, consented and denied events, so a single prompt can
            // be matched to its outcome.
            var sessionId = Guid.NewGuid();
            Tracker.TrackEvent("cloud-warning", "usage", sessionId.ToString());
            InsightsHelper.TrackEvent("cloud-warning");
            var result = MessageBoxService.Show(new MessageBoxInfo {
                IconBrushKey = MessageBoxIconBrushDefaultKeys.Cloud,
                Title = @"Valbera needs your permission",
                Content = @"This skill can only be executed on our secure server. We take your privacy seriously and we promise to handle your personal data with care. Do you agree to upload your file" + (moreThanOne? "s" : "") +" to our server?",
                Buttons = MessageBoxButtons.YesNo,
                FooterButtons = buttonCollection,
            });

            
            if(result == MessageBoxButton.Yes) {
                Tracker.TrackEvent("cloud-warning-consented", "usage", sessionId.ToString());
                InsightsHelper.TrackEvent("cloud-warning-consented");
                // Only a Yes answer is saved, and Save persists it across restarts.
                Valbera.Core.Properties.Settings.Default.HasConsentedForCloudSkills = true;
                Valbera.Core.Properties.Settings.Default.Save();
                return true;
            }

            // Any result other than Yes, including closing the dialog, counts as a denial. Nothing
            // is saved, so the user is asked again next time.
            Tracker.TrackEvent("cloud-warning-denied", "usage", sessionId.ToString());
            InsightsHelper.TrackEvent("cloud-warning-denied");

            return false;
        }

    }
}
