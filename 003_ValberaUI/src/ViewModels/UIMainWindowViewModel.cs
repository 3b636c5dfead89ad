/*
 * Holds the bindable state of the main window: input files, the chosen skill and its parameters,
 * output settings, jobs, search results, and loading and update-download progress. Files enter
 * through TryAddInputFiles and leave through RemoveInputFiles. A handler on the InputFiles
 * collection then derives the default output directory and the file counts. Many properties have
 * no backing field and are computed on read (Show*, IsJobsFinished, DropHereText). The setters of
 * the stored properties they depend on raise their names so bindings refresh. Commands are
 * settable and supplied from outside. The class also receives update-download progress as an
 * IProgress<double>.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using CroplandWpf.BaseClasses;
using CroplandWpf.Components;
using CroplandWpf.MVVM;
using Valbera.Core;
using Valbera.Core.PathTemplates;
using Valbera.Core.Plugins.Manifests.Commands;
using Valbera.Integration;
using Valbera.Integration.Meta;
using Valbera.UI.Parameters;
using Valbera.UI.Previews;
using Valbera.Utils;

namespace Valbera.UI.ViewModels
{
    public class UIMainWindowViewModel : ViewModelBase, IProgress<double>
    {
        /// <summary>
        /// Each alias shares the underlying value of the state it names, so ViewState ==
        /// ViewStates.Populated is true exactly when the state is FilesAndProperties. None is value
        /// 0, so a new instance already holds it before the constructor runs.
        /// </summary>
        public enum ViewStates
        {
            None,
            DropZones,
            Loading,
            FilesAndProperties,
            InProgress,
            SelectPlanAndRegister,
            DownloadUpdates,
            // The names the controller uses for the same states.
            Default = None,
            ReadyToAcceptFiles = DropZones,
            Populated = FilesAndProperties,
            BlockingDialog = SelectPlanAndRegister,
            UpdatesDownloading = DownloadUpdates
        }

        /// <summary>
        /// Default and CommandList are the same values as Search and Matches, so either spelling
        /// passes the SearchMode equality check in ShowSearch and ShowMatches.
        /// </summary>
        public enum SearchModes
        {
            Search,
            Matches,
            Default = Search,
            CommandList = Matches
        }

        private UISelectPlanAndRegisterViewModel _uISelectPlanAndRegisterViewModel;

        private MenuItemsCollection _windowMenu;
        /// <summary>
        /// Mirrors InputFiles.Count. It is written only by the InputFiles collection handler, so it
        /// stays current only for changes made to the collection that handler is attached to.
        /// </summary>
        private int _inputFilesCount;
        private string _commandText;

        private string _creditCost;

        private ObservableCollection<string> _convertTo;

        private ObservableCollection<string> _convertFrom;

        private string _skillTitle;

        private string _skillVerb;

        private string _skillDescription;

        private string _skillHelpText;

        private string _skillUrl;
        private bool _isCloudSkill;

        private string _selectedSkillFullId;

        private CategoryType _categoryType;

        private ViewStates _viewState;

        private SearchModes _searchMode;

        private string _outputDirectory;
        private string _outputPathTemplate;
        private OutputFileNameConflictStrategies _outputFileNameConflictStrategy;
        private bool _outputShowAdvanced;

        private ObservableRangeCollection<UIFileItemViewModel> _inputFiles;

        private int _fileSkillsCount;
        private int _selectedSkillCategoryIndex;

        private List<CategoryViewModel> _fileSkillCategories;

        private UIFileItemViewModel _selectedFileItem;

        private bool _hasPreview;
        private bool _hasFullSizedParam;
        private bool _showFileListComboBoxInPreview;
        private bool _generatePreviewFailed;
        private UIPreviewViewModel _preview;

        private ObservableCollection<UIJobViewModel> _jobs;

        private int _jobsCount;
        private int _jobsFinished;
        private int _jobsDone;

        private int _sessionRating;

        private ObservableCollection<UIParameterViewModel> _parameters;

        /// <summary>
        /// Public fields with no change notification, so bindings to them do not refresh when they
        /// are reassigned. Nothing in this class reads or writes them.
        /// </summary>
        public CommandMatch[] DebugAlternativeSkills;

        public string DebugBlueprintXml;

        private ObservableCollection<UISkillReferenceViewModel> _related;

        private ObservableCollection<UIRecommendationViewModel> _recommendations;

        private ObservableCollection<UISearchItemViewModel> _searchResults;

        private double _windowWidth;

        private double _windowHeight;


        private bool _hasInternetConnection;

        /// <summary>
        /// Delays showing the loading indicator by two seconds. LoadingProgressValue starts it, and
        /// the tick handler stops it after one tick, so it works as a one-shot. As a
        /// DispatcherTimer, its Tick runs on the dispatcher of the thread that created this
        /// instance.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer _loadingProgressVisibilityTimer =
            new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal)
            {
                Interval = TimeSpan.FromMilliseconds(2000)
            };

        private string _loadingProgressLabel;
        private bool _showLoadingProgress;
        private double _loadingProgress;

        /// <summary>
        /// The collection is assigned before the handler is attached, and the handler is attached
        /// only to this instance. A collection assigned later through the InputFiles setter does
        /// not get the output-directory and count logic.
        /// </summary>
        public UIMainWindowViewModel()
        {
            InputFiles = new ObservableRangeCollection<UIFileItemViewModel>();
            ConvertFrom = new ObservableCollection<string>();

            // Runs after every add, remove or reset of the input files. A directory the user
            // picked (UserSelectedOutputDirectory) is never overwritten here. Otherwise the
            // default is recomputed on each change.
            InputFiles.CollectionChanged += (sender, args) =>
            {
                // set default output directory
                if (InputFiles.Any() && !UserSelectedOutputDirectory)
                {
                    // Directory names are compared with a trailing separator added, so files whose
                    // folder equals the temp directory path don't count toward the default.
                    var tempPath = IntegrationUtils.GetTempDirectoryPath();
                    // Collects the distinct folders of the input files, leaving out files sitting
                    // in the temp directory.
                    var dirs = InputFiles
                        .Where(e => e.ExtendedFileInfo.DirectoryName + Path.DirectorySeparatorChar != tempPath)
                        .Select(e => e.ExtendedFileInfo.DirectoryName)
                        .Distinct();

                    // Materialises the query once so it is not re-run by Count and FirstOrDefault.
                    var directories = dirs as string[] ?? dirs.ToArray();
                    // Example: files in C:\a and C:\b give two folders, so OutputDirectory becomes
                    // the output-directory token. Files only in C:\a give C:\a. Files only in the
                    // temp directory give no folders, so the desktop path is used.
                    if (directories.Count() > 1)
                        OutputDirectory = PathTemplateParserConstants.OutputDirectoryToken;
                    else
                        OutputDirectory = directories.FirstOrDefault() ?? IntegrationUtils.GetDesktopDirectoryPath();
                }

                // When the list becomes empty the user's directory choice is forgotten too. The
                // next file added therefore gets a freshly computed default.
                if (!InputFiles.Any())
                {
                    OutputDirectory = null;
                    UserSelectedOutputDirectory = false;
                }

                // update derived properties
                OnPropertyChanged("IsInputFilesSelected");
                OnPropertyChanged("SearchPlaceholder");
                // The setter ignores an equal value, so changes that leave the count unchanged
                // raise no InputFilesCount notification.
                InputFilesCount = InputFiles.Count;
            };

            // _viewState is already None (value 0), so this assignment hits the setter's equality
            // check and raises no notification.
            ViewState = ViewStates.None;

            StringSearchAutocompleteFocusController = new FocusController();
            OutputFileNameConflictStrategy = OutputFileNameConflictStrategies.UseNextAvailableFilename;

            // Hooks the one-shot tick that decides whether the loading indicator becomes visible.
            _loadingProgressVisibilityTimer.Tick += LoadingProgressVisibilityTimerTick;
        }

        public FocusController StringSearchAutocompleteFocusController { get; }

        public string ApplicationName { get; set; }

        public bool IsDebugMode { get; set; }

        public bool DidJustUpdate { get; set; }

        public bool IsClosing { get; set; }

        public UISelectPlanAndRegisterViewModel UISelectPlanAndRegisterViewModel
        {
            get { return _uISelectPlanAndRegisterViewModel; }
            set
            {
                if (value == _uISelectPlanAndRegisterViewModel) return;
                _uISelectPlanAndRegisterViewModel = value;
                OnPropertyChanged();
            }
        }

        public MenuItemsCollection WindowMenu
        {
            get { return _windowMenu; }
            set
            {
                if (value == _windowMenu) return;
                _windowMenu = value;
                OnPropertyChanged();
            }
        }

        public int InputFilesCount
        {
            get { return _inputFilesCount; }
            set
            {
                if (value == _inputFilesCount) return;
                _inputFilesCount = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True only in FilesAndProperties and DropZones (and their aliases Populated and
        /// ReadyToAcceptFiles). The ViewState setter raises this name on every state change.
        /// </summary>
        public bool AllowFileDrop
        {
            get { return ViewState == ViewStates.FilesAndProperties || ViewState == ViewStates.DropZones; }
        }

        public string CommandText
        {
            get { return _commandText; }
            set
            {
                if (value == _commandText) return;
                _commandText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Plain auto-property without notification, so views bound to it do not refresh when it is
        /// reassigned.
        /// </summary>
        public string LastCommandText { get; set; }

        public string CreditCost
        {
            get { return _creditCost; }
            set
            {
                if (value == _creditCost) return;
                _creditCost = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<string> ConvertTo
        {
            get { return _convertTo; }
            set
            {
                if (value == _convertTo) return;
                _convertTo = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<string> ConvertFrom
        {
            get { return _convertFrom; }
            set
            {
                if (value == _convertFrom) return;
                _convertFrom = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Example: if InputFiles.Extensions() yields the single entry "pdf", this returns " .pdf
        /// skills". Zero entries or two or more give " skills". TryAddInputFiles and
        /// RemoveInputFiles raise this name after changing the list.
        /// </summary>
        public string LabelFileTypeSkills
        {
            get
            {
                var extensions = InputFiles.Extensions();
                return extensions.Length == 1 ? " ." + extensions[0] + " skills" : " skills";
            }
        }

        public string SkillTitle
        {
            get { return _skillTitle; }
            set
            {
                if (value == _skillTitle) return;
                _skillTitle = value;
                OnPropertyChanged();
            }
        }

        public string SkillVerb
        {
            get { return _skillVerb; }
            set
            {
                if (value == _skillVerb) return;
                _skillVerb = value;
                OnPropertyChanged();
            }
        }

        public string SkillDescription
        {
            get { return _skillDescription; }
            set
            {
                if (value == _skillDescription) return;
                _skillDescription = value;
                OnPropertyChanged();
            }
        }

        public string SkillHelpText
        {
            get { return _skillHelpText; }
            set
            {
                if (value == _skillHelpText) return;
                _skillHelpText = value;
                OnPropertyChanged();
            }
        }

        public string SkillUrl
        {
            get { return _skillUrl; }
            set
            {
                if (value == _skillUrl) return;
                _skillUrl = value;
                OnPropertyChanged();
            }
        }

        public bool IsCloudSkill
        {
            get { return _isCloudSkill; }
            set
            {
                if (value == _isCloudSkill) return;
                _isCloudSkill = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// ShowSearch, ShowMatches and ShowParameters all derive from IsSkillSelected, which reads
        /// this value, so all three are re-raised here.
        /// </summary>
        public string SelectedSkillFullId
        {
            get { return _selectedSkillFullId; }
            set
            {
                if (value == _selectedSkillFullId) return;
                _selectedSkillFullId = value;
                OnPropertyChanged();
                OnPropertyChanged("ShowSearch");
                OnPropertyChanged("ShowMatches");
                OnPropertyChanged("ShowParameters");
            }
        }

        /// <summary>
        /// Null and the empty string both count as no selection.
        /// </summary>
        public bool IsSkillSelected
        {
            get { return !string.IsNullOrEmpty(SelectedSkillFullId); }
        }

        public CategoryType CategoryType
        {
            get { return _categoryType; }
            set
            {
                if (value == _categoryType) return;
                _categoryType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raises AllowFileDrop as well because that property is computed from the current state.
        /// </summary>
        public ViewStates ViewState
        {
            get { return _viewState; }
            set
            {
                if (value == _viewState) return;
                _viewState = value;
                OnPropertyChanged();
                OnPropertyChanged("AllowFileDrop");
            }
        }

        public SearchModes SearchMode
        {
            get { return _searchMode; }
            set
            {
                if (value == _searchMode) return;
                _searchMode = value;
                OnPropertyChanged();
                OnPropertyChanged("ShowSearch");
                OnPropertyChanged("ShowMatches");
            }
        }

        /// <summary>
        /// No change notification. The InputFiles collection handler reads it to decide whether to
        /// overwrite OutputDirectory, and clears it when the list empties.
        /// </summary>
        public bool UserSelectedOutputDirectory { get; set; }

        public string OutputDirectory
        {
            get { return _outputDirectory; }
            set
            {
                if (value == _outputDirectory) return;
                _outputDirectory = value;
                OnPropertyChanged();
            }
        }

        public string OutputPathTemplate
        {
            get { return _outputPathTemplate; }
            set
            {
                if (value == _outputPathTemplate) return;
                _outputPathTemplate = value;
                OnPropertyChanged();
            }
        }

        public OutputFileNameConflictStrategies OutputFileNameConflictStrategy
        {
            get { return _outputFileNameConflictStrategy; }
            set
            {
                if (value == _outputFileNameConflictStrategy) return;
                _outputFileNameConflictStrategy = value;
                OnPropertyChanged();
            }
        }

        public bool OutputShowAdvanced
        {
            get { return _outputShowAdvanced; }
            set
            {
                if (value == _outputShowAdvanced) return;
                _outputShowAdvanced = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Replacing the collection here notifies bindings but does not move the constructor's
        /// CollectionChanged handler to the new instance.
        /// </summary>
        public ObservableRangeCollection<UIFileItemViewModel> InputFiles
        {
            get { return _inputFiles; }
            set
            {
                if (Equals(value, _inputFiles)) return;
                _inputFiles = value;
                OnPropertyChanged();
            }
        }

        public int FileSkillsCount
        {
            get { return _fileSkillsCount; }
            set
            {
                if (value == _fileSkillsCount) return;
                _fileSkillsCount = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Has no equality check, so every assignment raises a notification, including the one the
        /// FileSkillCategories setter makes.
        /// </summary>
        public int SelectedSkillCategoryIndex
        {
            get { return _selectedSkillCategoryIndex; }
            set
            {
                _selectedSkillCategoryIndex = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The value must not be null, since FindIndex is called on it right after assignment.
        /// </summary>
        public List<CategoryViewModel> FileSkillCategories
        {
            get { return _fileSkillCategories; }
            set
            {
                _fileSkillCategories = value;
                OnPropertyChanged();

                // Select the "Convert" category by default, falling back to the first one
                var indexOfConvert = FileSkillCategories.FindIndex(e => e.Category == "Convert");
                // Example: categories Edit, Convert, Share give index 1. A list without a Convert
                // category, or an empty list, gives index 0.
                SelectedSkillCategoryIndex = indexOfConvert > -1 ? indexOfConvert : 0;
            }
        }

        public UIFileItemViewModel SelectedFileItem
        {
            get { return _selectedFileItem; }
            set
            {
                if (Equals(value, _selectedFileItem)) return;
                _selectedFileItem = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// ShowCategoryIcon and ShowPreview both read this flag, so they are re-raised with it.
        /// </summary>
        public bool HasPreview
        {
            get { return _hasPreview; }
            set
            {
                if (value == _hasPreview) return;
                _hasPreview = value;
                OnPropertyChanged();
                OnPropertyChanged("ShowCategoryIcon");
                OnPropertyChanged("ShowPreview");
            }
        }

        public bool HasFullSizedParam
        {
            get { return _hasFullSizedParam; }
            set
            {
                if (value == _hasFullSizedParam) return;
                _hasFullSizedParam = value;
                OnPropertyChanged();
                OnPropertyChanged("ShowCategoryIcon");
                OnPropertyChanged("ShowPreview");
            }
        }

        public bool ShowFileListComboBoxInPreview
        {
            get { return _showFileListComboBoxInPreview; }
            set
            {
                if (value == _showFileListComboBoxInPreview) return;
                _showFileListComboBoxInPreview = value;
                OnPropertyChanged();
            }
        }

        public bool GeneratePreviewFailed
        {
            get { return _generatePreviewFailed; }
            set
            {
                if (value == _generatePreviewFailed) return;
                _generatePreviewFailed = value;
                OnPropertyChanged();
            }
        }

        public UIPreviewViewModel Preview
        {
            get { return _preview; }
            set
            {
                if (Equals(value, _preview)) return;
                _preview = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Computed on read. The InputFiles collection handler raises it after each change.
        /// </summary>
        public bool IsInputFilesSelected
        {
            get { return InputFiles.Count > 0; }
        }

        public ObservableCollection<UIJobViewModel> Jobs
        {
            get { return _jobs; }
            set
            {
                if (Equals(value, _jobs)) return;
                _jobs = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raises every derived flag that reads JobsCount. JobsFinished and JobsDone do the same
        /// for the flags that read them.
        /// </summary>
        public int JobsCount
        {
            get { return _jobsCount; }
            set
            {
                if (Equals(value, _jobsCount)) return;
                _jobsCount = value;
                OnPropertyChanged();
                OnPropertyChanged("IsJobsFinished");
                OnPropertyChanged("ShowJobsProgress");
                OnPropertyChanged("ShowFeedbackBar");
            }
        }

        public int JobsFinished
        {
            get { return _jobsFinished; }
            set
            {
                if (Equals(value, _jobsFinished)) return;
                _jobsFinished = value;
                OnPropertyChanged();
                OnPropertyChanged("IsJobsFinished");
                OnPropertyChanged("ShowFeedbackBar");
            }
        }

        public int JobsDone
        {
            get { return _jobsDone; }
            set
            {
                if (Equals(value, _jobsDone)) return;
                _jobsDone = value;
                OnPropertyChanged();
                OnPropertyChanged("ShowFeedbackBar");
            }
        }

        /// <summary>
        /// True once at least one job exists and the finished count has reached the total. Example:
        /// JobsCount 3 and JobsFinished 3 give true. JobsFinished 2 gives false, and JobsCount 0
        /// always gives false.
        /// </summary>
        public bool IsJobsFinished
        {
            get { return JobsCount > 0 && !(JobsCount > JobsFinished); }
        }

        /// <summary>
        /// Shown only for three or more jobs: a count of 2 gives false, 3 gives true.
        /// </summary>
        public bool ShowJobsProgress
        {
            get { return JobsCount > 2; }
        }

        /// <summary>
        /// Example: 3 jobs all finished with JobsDone 1 shows the bar. With JobsDone 0 it stays
        /// hidden, even though IsJobsFinished is true.
        /// </summary>
        public bool ShowFeedbackBar
        {
            get { return IsJobsFinished && JobsDone > 0; }
        }

        public int SessionRating
        {
            get { return _sessionRating; }
            set
            {
                if (Equals(value, _sessionRating)) return;
                _sessionRating = value;
                OnPropertyChanged();
                OnPropertyChanged("HasRatedSession");
            }
        }

        /// <summary>
        /// Any rating above zero counts as rated. Zero or negative means not rated.
        /// </summary>
        public bool HasRatedSession
        {
            get { return SessionRating > 0; }
        }

        public ObservableCollection<UIParameterViewModel> Parameters
        {
            get { return _parameters; }
            set
            {
                if (Equals(value, _parameters)) return;
                _parameters = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// None of these command properties is assigned in this class. They stay null until set
        /// from outside.
        /// </summary>
        public ICommand OnSelectFilesAll { get; set; }
        public ICommand OnSelectFilesOther { get; set; }
        public ICommand OnSelectFilesFromComputer { get; set; }
        public ICommand OnSearchRefresh { get; set; }
        public ICommand OnSearchComplete { get; set; }
        public ICommand OnRemoveFile { get; set; }
        public ICommand OnRemoveAllFiles { get; set; }
        public ICommand OnBackFromParameters { get; set; }
        public ICommand OnRun { get; set; }
        public ICommand OnReset { get; set; }
        public ICommand OnAbort { get; set; }
        public ICommand OnSelectOutputDirectory { get; set; }
        public ICommand OnBackFromInProgress { get; set; }
        public ICommand OnExit { get; set; }
        public ICommand OnSuggestMissingSkill { get; set; }
        public ICommand OnShowMatches { get; set; }
        public ICommand OnBackFromMatches { get; set; }
        public ICommand OnSelectByCommandMatches { get; set; }
        public ICommand OnSelectByCommandRecommendation { get; set; }
        public ICommand OnSelectByCommandInterest { get; set; }
        public ICommand OnSelectByCommandRelated { get; set; }
        public ICommand OnSelectById { get; set; }
        public ICommand OnWindowSizeOrPositionChanged { get; set; }
        public ICommand OnPreviewPanelSizeChanged { get; set; }
        public ICommand OnRefreshHasInternetConnection { get; set; }
        public ICommand OnDropItemRemovableItemControl { get; set; }
        public ICommand OnShowAllFilesWindow { get; set; }
        public ICommand OnTellAFriend { get; set; }

        /// <summary>
        /// Passes the property name as a literal. It raises the same notification as the
        /// parameterless form would.
        /// </summary>
        public ObservableCollection<UISkillReferenceViewModel> Related
        {
            get { return _related; }
            set
            {
                if (Equals(value, _related)) return;
                _related = value;
                OnPropertyChanged("Related");
            }
        }

        public ObservableCollection<UIRecommendationViewModel> Recommendations
        {
            get { return _recommendations; }
            set
            {
                if (Equals(value, _recommendations)) return;
                _recommendations = value;
                OnPropertyChanged("Recommendations");
            }
        }

        /// <summary>
        /// Wraps the single file in a one-element array and returns the batch result.
        /// </summary>
        public bool TryAddInputFile(AddInputFile fileInput)
        {
            return TryAddInputFiles(new[] { fileInput });
        }

        /// <summary>
        /// Returns false when the batch adds nothing. Otherwise all accepted files are added in one
        /// AddRange, so the collection handler runs for the batch rather than once per file.
        /// </summary>
        public bool TryAddInputFiles(IList<AddInputFile> files)
        {
            // Distinct relies on AddInputFile's own equality. The path check compares only against
            // files already in the list, so two entries in one batch that Distinct keeps apart
            // both pass.
            var validFiles = files.Distinct()
                .Select(e => new
                {
                    FileInfo = new FileInfo(e.FileName),
                    e.FileTypeId,
                    e.Folder,
                    e.Tag
                })
                .Where(e => e.FileInfo.Exists &&
                            _inputFiles.All(f => f.ExtendedFileInfo.FileInfo.FullName != e.FileInfo.FullName))
                .ToList();

            // Empty input, missing files, or paths already present all end here without touching
            // the list.
            if (!validFiles.Any())
                return false;

            var validInputFiles = validFiles
                .Select(e => new UIFileItemViewModel(e.FileInfo.FullName, e.FileTypeId, e.Folder, e.Tag))
                .ToList();

            // Writes to the backing field's collection. Its CollectionChanged handler then updates
            // the output directory, counts and placeholder.
            _inputFiles.AddRange(validInputFiles);

            // LabelFileTypeSkills is computed from the list and has no setter, so it is raised by
            // hand here.
            OnPropertyChanged("LabelFileTypeSkills");
            return true;
        }

        /// <summary>
        /// Matches full paths with exact, case-sensitive string equality. Returns false and raises
        /// nothing when no name matches.
        /// </summary>
        public bool RemoveInputFiles(string[] fileNames)
        {
            // A deferred query: it is evaluated by Any and evaluated again when passed to
            // RemoveRange.
            var toRemove = _inputFiles.Where(e => fileNames.Contains(e.ExtendedFileInfo.FullName));
            var removed = toRemove.Any();
            if (removed)
            {
                _inputFiles.RemoveRange(toRemove);
                OnPropertyChanged("LabelFileTypeSkills");
            }
            return removed;
        }

        /// <summary>
        /// Search view: no skill selected and SearchMode is Search.
        /// </summary>
        public bool ShowSearch
        {
            get { return !IsSkillSelected && SearchMode == SearchModes.Search; }
        }

        /// <summary>
        /// Matches list: no skill selected and SearchMode is Matches.
        /// </summary>
        public bool ShowMatches
        {
            get { return !IsSkillSelected && SearchMode == SearchModes.Matches; }
        }

        /// <summary>
        /// At most one of ShowSearch, ShowMatches and ShowParameters is true at a time, because
        /// they split on IsSkillSelected and SearchMode.
        /// </summary>
        public bool ShowParameters
        {
            get { return IsSkillSelected; }
        }

        public ObservableCollection<UISearchItemViewModel> SearchResults
        {
            get { return _searchResults; }
            set
            {
                if (Equals(value, _searchResults)) return;
                _searchResults = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Zero or one file uses the singular wording. Two or more use the plural.
        /// </summary>
        public string SearchPlaceholder
        {
            get { return InputFiles.Count <= 1 ? "What would you like to do with this file?" : "What would you like to do with these files?"; }
        }

        // tally of intentions to execute this session
        public int ExecutedSkillsInSession { get; set; }
        /// <summary>
        /// Plain counters without notification. Nothing in this class changes them.
        /// </summary>
        public int SearchesInSession { get; set; }

        private double _uiScale = 1.0;
        /// <summary>
        /// No equality check, so every assignment notifies, even when the value is the same.
        /// </summary>
        public double UiScale
        {
            get { return _uiScale; }
            set
            {
                _uiScale = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Every assignment notifies, even when unchanged. It also re-raises the breakpoint and the
        /// two visibility flags that depend on the width.
        /// </summary>
        public double WindowWidth
        {
            get { return _windowWidth; }
            set
            {
                _windowWidth = value;
                OnPropertyChanged();
                OnPropertyChanged("WidthBreakpoint");
                OnPropertyChanged("ShowCategoryIcon");
                OnPropertyChanged("ShowPreview");
            }
        }

        public double WindowHeight
        {
            get { return _windowHeight; }
            set
            {
                _windowHeight = value;
                OnPropertyChanged();
            }
        }

        public enum Breakpoint
        {
            Small,
            Large
        }

        /// <summary>
        /// Example: a width of 790.9 is Small and 791 is Large.
        /// </summary>
        public Breakpoint WidthBreakpoint
        {
            get { return WindowWidth < 791 ? Breakpoint.Small : Breakpoint.Large; }
        }

        /// <summary>
        /// ShowCategoryIcon and ShowPreview are never both true: they need opposite HasPreview
        /// values, and both are false on a Small width or when HasFullSizedParam is set.
        /// </summary>
        public bool ShowCategoryIcon
        {
            get { return WidthBreakpoint == Breakpoint.Large && !HasPreview && !HasFullSizedParam; }
        }

        public bool ShowPreview
        {
            get { return WidthBreakpoint == Breakpoint.Large && HasPreview && !HasFullSizedParam; }
        }


        public bool HasInternetConnection
        {
            get { return _hasInternetConnection; }
            set
            {
                if (value == _hasInternetConnection) return;
                _hasInternetConnection = value;
                OnPropertyChanged();
            }
        }

        public string LoadingProgressLabel
        {
            get { return _loadingProgressLabel; }
            set
            {
                if (value == _loadingProgressLabel) return;
                _loadingProgressLabel = value;
                OnPropertyChanged();
            }
        }

        public bool ShowLoadingProgress
        {
            get { return _showLoadingProgress; }
            private set
            {
                if (value == _showLoadingProgress) return;
                _showLoadingProgress = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A value of zero or below stops the timer and hides the indicator at once. A positive
        /// value starts the two-second timer only when it is idle and the indicator is hidden, so
        /// repeated updates do not restart the delay.
        /// </summary>
        public double LoadingProgressValue
        {
            get { return _loadingProgress; }
            set
            {
                if (value == _loadingProgress) return;
                _loadingProgress = value;

                // Example: progress 0.2 starts the timer. If progress falls back to 0 within two
                // seconds, the timer is stopped and the indicator never appears.
                if (value > 0)
                {
                    if (!_loadingProgressVisibilityTimer.IsEnabled && !ShowLoadingProgress)
                        _loadingProgressVisibilityTimer.Start();
                }
                else
                {
                    // Stopping here keeps a pending tick from showing the indicator after loading
                    // has ended.
                    _loadingProgressVisibilityTimer.Stop();
                    ShowLoadingProgress = false;
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Shows the indicator only if progress is still positive when the delay expires, then
        /// stops the timer so it fires once per start.
        /// </summary>
        private void LoadingProgressVisibilityTimerTick(object sender, EventArgs e)
        {
            ShowLoadingProgress = _loadingProgress > 0;
            _loadingProgressVisibilityTimer.Stop();
        }

        private bool _debugShowGrid;
        public bool DebugShowGrid
        {
            get { return _debugShowGrid; }
            set
            {
                if (value == _debugShowGrid) return;
                _debugShowGrid = value;
                OnPropertyChanged();
            }
        }

        private double _percentUpdated;

        /// <summary>
        /// Set by Report, which also switches the view to DownloadUpdates.
        /// </summary>
        public double PercentUpdateDownloaded
        {
            get { return _percentUpdated; }
            set
            {
                if (value == _percentUpdated) return;
                _percentUpdated = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The updater's download progress: shows the download view with its percentage.
        /// </summary>
        public void Report(double value)
        {
            // Repeated reports change nothing here, because the ViewState setter returns on an
            // equal value. Leaving the other states also makes AllowFileDrop false.
            ViewState = ViewStates.DownloadUpdates;
            PercentUpdateDownloaded = value;
        }

        public ICommand OnDropEnter { get; set; }
        public ICommand OnDropLeave { get; set; }
        public ICommand OnDropFiles { get; set; }
        public ICommand OnPasteFiles { get; set; }
        public ICommand OnAutomate { get; set; }
        public ICommand OnRatedSession { get; set; }

        private ObservableCollection<UIRecommendationViewModel> _dropRecommendations;

        public ObservableCollection<UIRecommendationViewModel> DropRecommendations
        {
            get { return _dropRecommendations; }
            set
            {
                if (Equals(value, _dropRecommendations)) return;
                _dropRecommendations = value;
                OnPropertyChanged();
            }
        }

        private int _droppingFileCount;

        /// <summary>
        /// This and the two drop properties below feed DropHereText, so each re-raises it when
        /// changed.
        /// </summary>
        public int DroppingFileCount
        {
            get { return _droppingFileCount; }
            set
            {
                if (value == _droppingFileCount) return;
                _droppingFileCount = value;
                OnPropertyChanged();
                OnPropertyChanged("DropHereText");
            }
        }

        private int _droppingFileSkills;
        public int DroppingFileSkills
        {
            get { return _droppingFileSkills; }
            set
            {
                if (value == _droppingFileSkills) return;
                _droppingFileSkills = value;
                OnPropertyChanged();
                OnPropertyChanged("DropHereText");
            }
        }

        private string[] _droppingFileExtensions;
        public string[] DroppingFileExtensions
        {
            get { return _droppingFileExtensions; }
            set
            {
                if (value == _droppingFileExtensions) return;
                _droppingFileExtensions = value;
                OnPropertyChanged();
                OnPropertyChanged("DropHereText");
            }
        }

        /// <summary>
        /// Example: 3 files, 1234 skills and extensions {"png"} give "Drop files here to choose
        /// from all 1,234 .png skills" under a culture using commas as group separators. One file,
        /// 0 skills and null extensions give "Drop file here to choose from all skills".
        /// </summary>
        public string DropHereText
        {
            get
            {
                return "Drop file" + (DroppingFileCount > 1 ? "s" : "") + " here to choose from all " +
                       (DroppingFileSkills > 0 ? DroppingFileSkills.ToString("N0") + " " : "") +
                       (DroppingFileExtensions?.Length == 1 ? "." + DroppingFileExtensions[0] + " " : "") + "skills";
            }
        }
    }
}
