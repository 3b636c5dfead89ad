/*
 * Builds the application's modal dialogs and hands each one to MessageBoxService.Show as a
 * MessageBoxInfo (title, content, icon key, buttons, optional footer buttons and a Validate
 * delegate). The short helpers show plain text boxes and turn the clicked button into a bool or
 * return it as is. The create-style helpers build a view model and attach folder-picker commands
 * to it. They pass a Validate closure that reads the view model as the user left it, then give the
 * callback either that view model or null when the box was closed. Exception dialogs add a
 * clipboard-copy footer button only in debug mode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using CroplandWpf.Components;
using CroplandWpf.MVVM;
using Valbera.Core;
using Valbera.UI.Controllers;
using Valbera.UI.ViewModels;
using Valbera.UI.ViewModels.Alerts;
using Exceptionless;
using Valbera.Integration.Utils;
using Valbera.Properties;
using System.Linq;
using Control = System.Windows.Controls.Control;
using Clipboard = System.Windows.Clipboard;
using MessageBoxButton = CroplandWpf.Components.MessageBoxButton;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;

namespace Valbera.UI
{
    public static class AlertHelpers
    {

        #region convenience methods

        /// <summary>
        /// Uses the application name as the title and the warning icon. ShowError and ShowInfo are
        /// built the same way and differ only in the icon key.
        /// </summary>
        public static void ShowWarning(string content)
        {
            MessageBoxService.Show(new MessageBoxInfo
            {
                Title = Core.Properties.Resources.ApplicationName,
                Content = content,
                IconBrushKey = MessageBoxIconBrushDefaultKeys.Warning,
            });
        }

        public static void ShowError(string content)
        {
            MessageBoxService.Show(new MessageBoxInfo
            {
                Title = Core.Properties.Resources.ApplicationName,
                Content = content,
                IconBrushKey = MessageBoxIconBrushDefaultKeys.Error,
            });
        }

        public static void ShowInfo(string content)
        {
            MessageBoxService.Show(new MessageBoxInfo
            {
                Title = Core.Properties.Resources.ApplicationName,
                Content = content,
                IconBrushKey = MessageBoxIconBrushDefaultKeys.Information
            });
        }

        public static void ShowExceptionIfDebug(Exception exception, string header = null, string windowTitle = null, string messageContentOverride = null)
        {
            // Outside debug mode the exception is dropped without any dialog, so callers must not
            // rely on this for errors the user has to see.
            if(CoreUtils.IsDebugMode())
            {
                ShowException(exception, header, windowTitle, messageContentOverride);
            }

        }

        /// <summary>
        /// Passing null for iconBrushKey falls back to the question icon. The result is true only
        /// when Yes was clicked; No or any other way of dismissing the box gives false.
        /// </summary>
        public static bool ShowYesNo(string content, string iconBrushKey = null)
        {
            if(iconBrushKey == null)
            {
                iconBrushKey = MessageBoxIconBrushDefaultKeys.Question;
            }

            return MessageBoxService.Show(new MessageBoxInfo
            {
                IconBrushKey = iconBrushKey,
                Title = Core.Properties.Resources.ApplicationName,
                Content = content,
                Buttons = MessageBoxButtons.YesNo,
            }) == MessageBoxButton.Yes;
        }

        /// <summary>
        /// Same as ShowYesNo plus one footer button built from buttonHeader and buttonAction. The
        /// footer action does not decide the return value; only a click on Yes returns true.
        /// </summary>
        public static bool ShowYesNoWithFooterButton(string content, string buttonHeader, Action<object> buttonAction, string iconBrushKey = null)
        {
            if (iconBrushKey == null)
            {
                iconBrushKey = MessageBoxIconBrushDefaultKeys.Question;
            }

            return MessageBoxService.Show(new MessageBoxInfo
            {
                IconBrushKey = iconBrushKey,
                Title = Core.Properties.Resources.ApplicationName,
                Content = content,
                Buttons = MessageBoxButtons.YesNo,
                FooterButtons = MessageBoxFooterButtonsCollection.Single(buttonHeader, buttonAction, null, true)
            }) == MessageBoxButton.Yes;
        }

        /// <summary>
        /// Unlike ShowYesNo, returns the clicked button itself, so the caller can tell No apart
        /// from Cancel or a close.
        /// </summary>
        public static MessageBoxButton ShowYesNoCancel(string content, string iconBrushKey = null)
        {
            if(iconBrushKey == null)
            {
                iconBrushKey = MessageBoxIconBrushDefaultKeys.Question;
            }

            return MessageBoxService.Show(new MessageBoxInfo()
            {
                IconBrushKey = iconBrushKey,
                Title = Core.Properties.Resources.ApplicationName,
                Content = content,
                Buttons = MessageBoxButtons.YesNoCancel,
            });
        }

        /// <summary>
        /// In debug mode a footer button copies the exception text. A null header becomes
        /// "Exception occurred". windowTitle and messageContentOverride are passed on to
        /// MessageBoxService.ShowException unchanged.
        /// </summary>
        public static void ShowException(Exception exception, string header = null, string windowTitle = null, string messageContentOverride = null)
        {
            MessageBoxFooterButtonsCollection footerButtons = null;
            if (CoreUtils.IsDebugMode())
            {
                footerButtons = MessageBoxFooterButtonsCollection.New(new[] { DebugCopyButton(exception) });
            }

            string messageContent = header ?? "Exception occurred";
            MessageBoxService.ShowException(exception, windowTitle, messageContent, messageContentOverride, footerButtons);
        }

        public static void ShowOpenConciergeOnSkillException(Exception exception, string path, Guid sessionId, string command)
        {
            // The dialog result is compared with this instance by reference in the check below. A
            // newly created button with the same caption would not match.
            MessageBoxButton submit = new MessageBoxButton("Submit for Investigation", true);
            MessageBoxButton cancel =  new MessageBoxButton("Cancel", false);
            MessageBoxInfo messageBoxInfo = new MessageBoxInfo
            {
                Title = $"Failed: {command.Capitalize()}",
                Content = new ExceptionInfo(
                    "",
                    exception?.GetType().Name,
                    exception?.Message ?? "Unknown error.",
                    exception?.StackTrace,
                    path,
                    "Would you like to have one of our team members investigate this file?"),
                IconBrushKey = MessageBoxIconBrushDefaultKeys.Exception,
                ContentTemplateKey = MessageBoxContentTemplateDefaultKeys.Exception,
                AdditionalContentTemplateKey = MessageBoxAdditionalContentTemplateDefaultKeys.Exception,
                Buttons = MessageBoxButtons.CreateNew(submit, cancel)
            };
            // Only Submit opens the concierge, given the command and the session id as a string.
            // Cancel or closing the box does nothing further.
            if (MessageBoxService.Show(messageBoxInfo) == submit)
            {
                ApplicationUtils.OpenConcierge(command, sessionId.ToString());
            }
        }

        static MessageBoxFooterButton DebugCopyButton(Exception ex)
        {
            // Copies the exception's type name, a colon and its message on one line, followed by
            // the stack trace on the next line. Example: "IOException:Disk full" then the trace.
            return new MessageBoxFooterButton("Debug:copy", _ => Clipboard.SetText($"{ex.GetType().Name}:{ex.Message}{Environment.NewLine}{ex.StackTrace}"), null, false);
        }

        #endregion convenience methods

        #region ShowBlueprintNotMatching

        /// <summary>
        /// Shows an information box that names the first file and counts the rest; callers must
        /// pass a non-empty list.
        /// </summary>
        public static void ShowBlueprintNotMatching(string command, List<UIFileItemViewModel> fileItems)
        {
            // fileItems must hold at least one item or indexing it throws. With 1 file only its
            // name is shown, with 2 it adds " and 1 other file", with 5 " and 4 other files".
            int fileCount = fileItems.Count;
            string message = $"There's no skill for '{fileItems[0].ExtendedFileInfo.FullName}'" +
                                   $"{(fileCount > 1 ? $" and {fileCount - 1} other file{(fileCount > 2 ? "s" : "")}" : "")}" +
                                   $" that supports '{command}'.";

            MessageBoxService.Show(new MessageBoxInfo
            {
                Title = Core.Properties.Resources.ApplicationName,
                Content = message,
                IconBrushKey = MessageBoxIconBrushDefaultKeys.Information,
            });
        }

        #endregion ShowBlueprintNotMatching

        #region ShowNotAllowedToConvertMoreThanOne

        /// <summary>
        /// Returns true only when the user picks the button that runs the verb on this one file.
        /// "See Plans" or closing the box returns false. The verb is shown as given on the button
        /// but lowercased in the message: verb "Convert" and file "a.pdf" give the button "Convert
        /// a.pdf" and the text "...to convert more than one file...".
        /// </summary>
        public static bool ShowNotAllowedToConvertMoreThanOne(string fileName, string verb)
        {
            MessageBoxButton upgradeButton = new MessageBoxButton("See Plans", true);
            MessageBoxButton convertRightNow = new MessageBoxButton(verb + " " + fileName, false);

            return MessageBoxService.Show(new MessageBoxInfo
            {
                Title = Core.Properties.Resources.ApplicationName,
                Content = $"You need to purchase a paid plan to {verb.ToLower()} more than one file in a batch.",
                IconBrushKey = MessageBoxIconBrushDefaultKeys.Valbera,
                Buttons = MessageBoxButtons.CreateNew(upgradeButton, convertRightNow)
            }) == convertRightNow;
        }


        #endregion ShowNotAllowedToConvertMoreThanOne

        #region ShowCreateShortcut

        public static void ShowCreateShortcut(string command, string fileExtension, string outputDirectory, Action<UICreateShortcutViewModel> callback = null)
        {
            MessageBoxFooterButton learnMore = new MessageBoxFooterButton("Learn More", _ => ApplicationUtils.OpenWebpage(Resources.ShortcutsUrl), null, false);
            // The shortcut name is cut to at most 50 characters. Math.Min stops Substring from
            // throwing on shorter commands: a 12-character command is kept whole, an 80-character
            // one keeps its first 50.
            UICreateShortcutViewModel viewModel = new UICreateShortcutViewModel
            {
                Name = command.Substring(0, Math.Min(command.Length, 50)),
                OutputDirectory = outputDirectory,
                FileExtension = fileExtension,
                RunInAgent = true
            };
            // The command writes into the same view model the dialog shows and that Validate later
            // reads. Cancelling the folder browser or picking a blank path leaves the previous
            // directory in place.
            viewModel.OnSelectOutputDirectory = new DelegateCommand(_ =>
            {
                using (var dialog = new FolderBrowserDialog())
                {
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK &&
                        !(string.IsNullOrWhiteSpace(dialog.SelectedPath)))
                    {
                        viewModel.OutputDirectory = dialog.SelectedPath;
                    }
                }
            }, null);



            MessageBoxButton inputButtonPress = MessageBoxService.Show(new MessageBoxInfo
            {
                Title = "",
                Content = viewModel,
                IconBrushKey = MessageBoxIconBrushDefaultKeys.None,
                ContentTemplateKey = "templateMessageBoxContent_CreateShortcut",
                AdditionalContentTemplateKey = null,
                FooterButtons = MessageBoxFooterButtonsCollection.New(learnMore),
                Buttons = MessageBoxButtons.CreateNew("Create Shortcut"),
                Validate = () =>
                {
                    // Runs as the dialog's Validate delegate. A missing output directory opens a
                    // second information box on top and returns false.
                    if (!Directory.Exists(viewModel.OutputDirectory))
                    {
                        ShowInfo("The selected output directory does not exist.");
                        return false;
                    }
                    return true;
                }
            });

            // Any result other than Close counts as acceptance and passes the edited view model.
            // Close passes null, so callbacks must check for null before using the result.
            callback?.Invoke(inputButtonPress == MessageBoxButton.Close ? null : viewModel);
        }


        #endregion ShowCreateShortcut

        #region ShowExitPitch

        /// <summary>
        /// The counts are formatted with "N0", which uses group separators from the current culture
        /// and no decimals, so 12345 shows as "12,345" where the comma groups thousands. Returns
        /// true only when Register is clicked; Exit or closing returns false.
        /// </summary>
        public static bool ShowExitPitch(string command, int fileTypes, int skills)
        {
            // The footer's last argument is true here, while the other Learn More buttons in this
            // class pass false.
            MessageBoxFooterButton learnMore = new MessageBoxFooterButton("Learn More", _ => ApplicationUtils.OpenWebpage(Resources.LearnMoreUrl), null, true);
            UIExitPitchViewModel viewModel = new UIExitPitchViewModel
            {
                FileTypes = fileTypes.ToString("N0"),
                Skills = skills.ToString("N0"),
                Command = command
            };
            MessageBoxButton register = new MessageBoxButton("Register", true);
            MessageBoxButton exitValbera = new MessageBoxButton("Exit", false);
            return MessageBoxService.Show(new MessageBoxInfo
            {
                Title = "",
                Content = viewModel,
                IconBrushKey = MessageBoxIconBrushDefaultKeys.Valbera,
                ContentTemplateKey = "templateMessageBoxContent_ExitPitch",
                AdditionalContentTemplateKey = null,
                FooterButtons = MessageBoxFooterButtonsCollection.New(learnMore),
                Buttons = MessageBoxButtons.CreateNew(register, exitValbera)
            }) == register;
        }

        #endregion ShowExitPitch

        #region ShowCreateCommandLineAlias

        /// <summary>
        /// validateName is called directly inside Validate, so it must not be null. callback is
        /// invoked with ?. and may be null even though it has no default value.
        /// </summary>
        public static void ShowCreateCommandLineAlias(string command, string fromExtension, string toExtension, Func<string,bool> validateName, Action<UICreateCommandLineAliasViewModel> callback)
        {
            MessageBoxFooterButton learnMore = new MessageBoxFooterButton("Learn More", _ => ApplicationUtils.OpenWebpage(Resources.CommandLineAliasesUrl), null, false);
            // Opens the alias manager as a second modal window over the still-open create dialog.
            MessageBoxFooterButton manageCommandLineAliases = new MessageBoxFooterButton("Manage Aliases", _ => new UIManageCommandLineAliasController().GetWindow().ShowDialog(), null, false);
            UICreateCommandLineAliasViewModel viewModel = new UICreateCommandLineAliasViewModel(fromExtension, toExtension, command);
            MessageBoxButton inputButtonPress = MessageBoxService.Show(new MessageBoxInfo
            {
                Title = "",
                Content = viewModel,
                IconBrushKey = MessageBoxIconBrushDefaultKeys.None,
                ContentTemplateKey = "templateMessageBoxContent_CreateCommandLineAlias",
                AdditionalContentTemplateKey = null,
                FooterButtons = MessageBoxFooterButtonsCollection.New(learnMore, manageCommandLineAliases),
                Buttons = MessageBoxButtons.CreateNew("Create Alias"),
                Validate = () =>
                {
                    // Checks the name the user typed at the time of the click, not the one the
                    // view model was built with. A false result shows a warning that the alias is
                    // taken and rejects the input.
                    bool result = validateName(viewModel.Name);
                    if (!result)
                    {
                        ShowWarning($"Alias '{viewModel.Name}' is taken.");
                    }

                    return result;
                }
            });
            callback?.Invoke(inputButtonPress == MessageBoxButton.Close ? null : viewModel);
        }


        #endregion ShowCreateCommandLineAlias

        #region ShowCreateCommandLineScript

        /// <summary>
        /// Shows the script with only an OK button and returns nothing. The copy footer button puts
        /// the exact script string passed in on the clipboard.
        /// </summary>
        public static void ShowCreateCommandLineScript(string script)
        {
            MessageBoxFooterButton learnMore = new MessageBoxFooterButton("Learn More", _ => ApplicationUtils.OpenWebpage(Resources.CommandLineToolsUrl), null, false);
            MessageBoxFooterButton copyToClipboard = new MessageBoxFooterButton("Copy to Clipboard", _ => Clipboard.SetText(script), null, false);
            UICreateCommandLineScriptViewModel viewModel = new UICreateCommandLineScriptViewModel(script);
            MessageBoxService.Show(new MessageBoxInfo
            {
                Title = "",
                Content = viewModel,
                IconBrushKey = MessageBoxIconBrushDefaultKeys.None,
                ContentTemplateKey = "templateMessageBoxContent_CreateCommandLineScript",
                AdditionalContentTemplateKey = null,
                FooterButtons = MessageBoxFooterButtonsCollection.New(learnMore, copyToClipboard),
                Buttons = MessageBoxButtons.OK
            });
        }

        #endregion ShowCreateCommandLineScript

        #region ShowCreateTrigger

        public static void ShowCreateTrigger(string command, string fileExtension, string parentFolder, Action<UICreateTriggerFolderViewModel> callback = null)
        {
            MessageBoxFooterButton learnMore = new MessageBoxFooterButton("Learn More", _ => ApplicationUtils.OpenWebpage(Resources.TriggerFoldersUrl), null, false);
            MessageBoxFooterButton manageTriggers = new MessageBoxFooterButton("Manage Trigger Folders", _ => new UIManageTriggerFoldersController().GetWindow().ShowDialog(), null, false);

            // The output directory starts empty, which Validate accepts because it checks the
            // directory only when one is set. The parent folder starts as the one the caller
            // passed in.
            UICreateTriggerFolderViewModel viewModel = new UICreateTriggerFolderViewModel
            {
                Name = command,
                ParentFolder = parentFolder,
                OutputDirectory = "",
                FileExtension = fileExtension,
                RunInAgent = true
            };
            
            viewModel.OnSelectOutputDirectory = new DelegateCommand(_ =>
            {
                using (var dialog = new FolderBrowserDialog())
                {
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK &&
                        !(string.IsNullOrWhiteSpace(dialog.SelectedPath)))
                    {
                        viewModel.OutputDirectory = dialog.SelectedPath;
                    }
                }
            }, null);
            // Works like the output-directory picker but updates ParentFolder, which Validate then
            // combines with Name to get the folder that will be created.
            viewModel.OnSelectParentFolder = new DelegateCommand(_ =>
            {
                using (var dialog = new FolderBrowserDialog())
                {
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK &&
                        !(string.IsNullOrWhiteSpace(dialog.SelectedPath)))
                    {
                        viewModel.ParentFolder = dialog.SelectedPath;
                    }
                }
            }, null);

            MessageBoxButton inputButtonPress = MessageBoxService.Show(new MessageBoxInfo
            {
                Title = "",
                Content = viewModel,
                IconBrushKey = MessageBoxIconBrushDefaultKeys.None,
                ContentTemplateKey = "templateMessageBoxContent_CreateFolder",
                AdditionalContentTemplateKey = null,
                FooterButtons = MessageBoxFooterButtonsCollection.New(learnMore, manageTriggers),
                Buttons = MessageBoxButtons.CreateNew("Create Trigger"),
                Validate = () =>
                {
                    // Checks run in order and stop at the first failure, each with its own
                    // message. Path.GetInvalidFileNameChars includes the path separators, so the
                    // name cannot contain them and the combined path is always a direct child of
                    // the parent folder.
                    if(viewModel.Name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                    {
                        ShowInfo("Invalid characters in name.");
                        return false;
                    }

                    // An empty output folder passes; a non-empty one must exist.
                    if (!string.IsNullOrEmpty(viewModel.OutputDirectory) && !Directory.Exists(viewModel.OutputDirectory))
                    {
                        ShowInfo("The selected output folder does not exist.");
                        return false;
                    }
                    // Unlike the output folder, the parent folder is required and must already
                    // exist.
                    if (!Directory.Exists(viewModel.ParentFolder))
                    {
                        ShowInfo("The selected parent folder does not exist.");
                        return false;
                    }

                    // Example: parent "C:\Drop" and name "Resize" give "C:\Drop\Resize", which
                    // must not exist yet or the trigger is refused.
                    string newFolder = Path.Combine(viewModel.ParentFolder, viewModel.Name);
                    if (Directory.Exists(Path.Combine(viewModel.ParentFolder, viewModel.Name)))
                    {
                        ShowInfo($"The folder '{newFolder}' already exists.");
                        return false;
                    }

                    return true;
                }
            });

            // The callback gets null on Close and the view model otherwise, as in the other create
            // dialogs.
            callback?.Invoke(inputButtonPress == MessageBoxButton.Close ? null : viewModel);
        }


        #endregion ShowCreateTrigger

        #region ShowCreateHotkey

        public static void ShowCreateHotkey(string command, string fileExtension, Action<UICreateHotkeyViewModel> callback = null)
        {
            MessageBoxFooterButton learnMore = new MessageBoxFooterButton("Learn More", _ => ApplicationUtils.OpenWebpage(Resources.HotkeysUrl), null, false);
            MessageBoxFooterButton manageHotkeys = new MessageBoxFooterButton("Manage Hotkeys", _ => new UIManageHotkeysController().GetWindow().ShowDialog(), null, false);
            // Hotkey is not set here; the user enters it in the dialog, and Validate rejects the
            // input while it is still empty.
            UICreateHotkeyViewModel viewModel = new UICreateHotkeyViewModel
            {
                Name = command,
                OutputDirectory = "",
                FileExtension = fileExtension,
                RunInAgent = true
            };
            viewModel.OnSelectOutputDirectory = new DelegateCommand(_ =>
            {
                using (var dialog = new FolderBrowserDialog())
                {
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK &&
                        !(string.IsNullOrWhiteSpace(dialog.SelectedPath)))
                    {
                        viewModel.OutputDirectory = dialog.SelectedPath;
                    }
                }
            }, null);

            MessageBoxButton inputButtonPress = MessageBoxService.Show(new MessageBoxInfo
            {
                Title = "",
                Content = viewModel,
                IconBrushKey = MessageBoxIconBrushDefaultKeys.None,
                ContentTemplateKey = "templateMessageBoxContent_CreateHotkey",
                AdditionalContentTemplateKey = null,
                FooterButtons = MessageBoxFooterButtonsCollection.New(learnMore, manageHotkeys),
                Buttons = MessageBoxButtons.CreateNew("Create Hotkey"),
                Validate = () =>
                {
                    // Checks run in order: a name, a hotkey, the hotkey's availability according
                    // to HotkeyVerifier, and then the output folder, which may be empty but must
                    // exist if set. Availability is checked only after the text is known to be
                    // non-empty.
                    if(string.IsNullOrEmpty(viewModel.Name))
                    {
                        ShowInfo("Please specify a name.");
                        return false;
                    }
                    if(string.IsNullOrEmpty(viewModel.Hotkey))
                    {
                        ShowInfo("Please specify a hotkey.");
                        return false;
                    }
                    if (!HotkeyVerifier.Verify(viewModel.Hotkey))
                    {
                        ShowInfo($"Hotkey '{viewModel.Hotkey}' is not available.");
                        return false;
                    }
                    if (!string.IsNullOrEmpty(viewModel.OutputDirectory) && !Directory.Exists(viewModel.OutputDirectory))
                    {
                        ShowInfo("The selected output folder does not exist.");
                        return false;
                    }

                    return true;
                }
            });

            // Close yields null and any other result yields the view model carrying the entered
            // name and hotkey.
            callback?.Invoke(inputButtonPress == MessageBoxButton.Close ? null : viewModel);
        }


        #endregion ShowCreateHotkey
    }
}
