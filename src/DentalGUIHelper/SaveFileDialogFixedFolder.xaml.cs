/*
 * WPF control implementing ISaveFileDialog that lists and saves files in one folder:
 * InitialDirectory when set, otherwise the process's current directory. ShowDialog hosts the
 * control in a new window, parses Filter into the save-as-type combo box and selects its first
 * entry, which fills the file list. Picking a listed file copies its name into the text box. Save
 * adds the filter's extension where needed, asks before overwriting if OverwritePrompt is set, and
 * closes with a true result. The window field w is set by ShowDialog and cleared by Save or
 * Cancel.
 */
using DentalConfig;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DentalGUIHelper
{
    /// <summary>
    /// Wurzel für die Windows-basierte SaveFallDialog-Darstellung  ist immer das aktuellle Arbeitsverzeichnis  
    /// </summary>
    public partial class SaveFileDialogFixedFolder : UserControl, ISaveFileDialog
    {
        /// <summary>
        /// Window hosting the current showing; null when the control is not shown.
        /// </summary>
        private Window w;
        private ObservableCollection<FileInfo> _existingFiles = new ObservableCollection<FileInfo>();
        private ObservableCollection<FileFilterInfo> _filterInfos = new ObservableCollection<FileFilterInfo>();
        private string _fileName = string.Empty;

        #region Constructors
        public SaveFileDialogFixedFolder()
        {
            InitializeComponent();
            // Bindings then resolve against this control's own properties, such as ExistingFiles
            // and FilterInfos.
            DataContext = this;
            // Enter and Escape are handled while focus is inside the control.
            KeyDown += this.HandleKeyPress;
        }

        #endregion

        #region Properties

        public Window Owner { get; set; }

        public ObservableCollection<FileInfo> ExistingFiles
        {
            get => _existingFiles;
            set => _existingFiles = value;
        }

        public ObservableCollection<FileFilterInfo> FilterInfos
        {
            get => _filterInfos;
            set => _filterInfos = value;
        }

        /// <summary>
        /// Shows the save file dialog
        /// </summary>
        /// <returns>True if selected</returns>
        public bool ShowDialog()
        {
            w = new SolverenContentInStripeWindow(this);

            // Cleared so entries from an earlier showing do not remain.
            _existingFiles.Clear();
            _filterInfos.Clear();
            // A preset FileName seeds the text box.
            tbFilename.Text = FileName;
            lTitle.Content = this.Title;

            if (string.IsNullOrWhiteSpace(Title))
            {
                lTitle.Visibility = Visibility.Collapsed;
            }

            // Try to set owner window
            w.Owner = Owner ?? Application.Current?.MainWindow;

            // Parse filter string into list of filter description to do filtering etc...
            var filters = FileDialogFilterParser.Parse(this.Filter);

            foreach (var filter in filters)
            {
                _filterInfos.Add(filter);
            }

            // Selecting the first filter raises SelectionChanged, which fills ExistingFiles with
            // files matching that filter.
            cbSaveAsType.SelectedIndex = 0;

            VisualTreeConfigurator.Walk(this);

            // A null DialogResult, as after Cancel or closing the window, counts as false.
            return w.ShowDialog().GetValueOrDefault();
        }
        #endregion

        #region ISaveFileDialog Members

        public bool RestoreDirectory
        {
            // Always reports true; setting it is not supported and throws.
            get => true;
            set => throw new NotSupportedException();
        }

        public string FileName
        {
            get => _fileName;
            set => _fileName = value;
        }

        public string Filter { get; set; }

        public bool OverwritePrompt { get; set; }

        public bool AddExtension { get; set; }

        public string Title
        {
            get => lTitle.Content as string;
            set => lTitle.Content = value;
        }

        public bool SupportMultiDottedExtensions { get; set; }

        public int FilterIndex
        {
            // Both getting and setting throw; the file type is chosen only in the combo box.
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public string InitialDirectory { get; set; }

        public string DefaultExt { get; set; }


        #endregion

        #region Helpers

        /// <summary>
        /// The initial directory we're working from.
        /// </summary>
        protected string WorkingDirectory
        {
            get
            {
                // A whitespace-only InitialDirectory counts as unset.
                if (!string.IsNullOrWhiteSpace(InitialDirectory))
                    return InitialDirectory;
                return Environment.CurrentDirectory;
            }
        }

        /// <summary>
        /// Custom places have no effect on this dialog.
        /// </summary>
        public void AddCustomPlace(string projectDir)
        {
        }

        public void AddCustomPlaces(IEnumerable<string> places)
        {
        }

        #endregion

        #region Event Handlers

        private void bSave_Click(object sender, RoutedEventArgs e)
        {
            if (w != null)
            {
                var chosenFilename = tbFilename.Text;
                // FileName is cleared first, so saving with an empty text box closes with a true
                // result and a null FileName.
                FileName = null;  // Mark no selection

                if (!string.IsNullOrWhiteSpace(chosenFilename))
                {
                    // Example: "report" with filter "*.txt" becomes "report.txt".
                    FileName = GetFileNameWithExtension(chosenFilename);

                    // Ask if overwrite when the file already exists and overwrite is allowed.
                    if (OverwritePrompt && File.Exists(Path.Combine(WorkingDirectory, FileName)))
                    {
                        // Existence is checked in the working directory; any answer but Yes
                        // returns and leaves the window open, with FileName already holding the
                        // composed name.
                        if (SolverenMessageBox.Show(w, ConfigBase.Translation.StringFormat("FileDialog.FileExists", FileName),
                            ConfigBase.Translation["FileDialog.ConfirmSaveAs"], MessageBoxButton.YesNo, MessageBoxImage.Warning)
                            != MessageBoxResult.Yes) return;
                    }
                }

                // The handler is detached before closing, and clearing w makes a second Save or
                // Cancel click do nothing.
                w.KeyDown -= this.HandleKeyPress;
                w.DialogResult = true;
                w.Close();
                w = null;
            }
        }

        /// <summary>
        /// Rebuilds the file list from the top level of the working directory, using each pattern
        /// of the newly selected filter; a missing directory leaves the list empty.
        /// </summary>
        private void cbSaveAsType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _existingFiles.Clear();

            HashSet<FileInfo> filesToAdd = new HashSet<FileInfo>();

            var rootDir = WorkingDirectory;
            if (!Directory.Exists(rootDir)) { return; }

            var di = new DirectoryInfo(rootDir);

            if (e.AddedItems.Count > 0)
            {
                // Only the first newly selected item is used.
                var item = e.AddedItems[0] as FileFilterInfo;

                foreach (string wildcard in item.Wildcard)
                {
                    filesToAdd.UnionWith(di.GetFiles(wildcard));
                }
            }

            foreach (var fileItem in filesToAdd)
                _existingFiles.Add(fileItem);
        }

        private void dgAvailFiles_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            var fileInfo = dgAvailFiles.SelectedItem as FileInfo;

            if (fileInfo != null)
            {
                tbFilename.Text = fileInfo.Name;
                // Clearing the selection lets the same file be picked again with the next click.
                dgAvailFiles.SelectedItem = null;
            }
        }

        private void bCancel_Click(object sender, RoutedEventArgs e)
        {
            if (w != null)
            {
                w.KeyDown -= this.HandleKeyPress;
                w.Close();
                w = null;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (tbFilename != null && bSave != null)
            {
                tbFilename.Focus();
                tbFilename.SelectAll();
                // Save is enabled only when the text box has text; FileName_TextChanged keeps this
                // current while typing.
                bSave.IsEnabled = !string.IsNullOrEmpty(tbFilename.Text);
            }
        }

        void HandleKeyPress(object sender, KeyEventArgs e)
        {
            // Enter saves only while Save is enabled.
            if ((e.Key == Key.Return || e.Key == Key.Enter) && bSave != null && bSave.IsEnabled)
            {
                bSave_Click(null, null);
                return;
            }

            // && binds tighter than ||, so this means Escape, or Enter while Cancel has focus; the
            // Enter case is reached only when Save is disabled.
            if (e.Key == Key.Escape || e.Key == Key.Enter && bCancel is { IsFocused: true })
            {
                bCancel_Click(null, null);
                return;
            }
        }

        private void FileName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender == null || bSave == null)
                return;

            if (sender == tbFilename)
                bSave.IsEnabled = !string.IsNullOrEmpty(tbFilename.Text);
        }

        string GetFileNameWithExtension(string fileName)
        {
            var chosenFilename = string.Empty;

            // Without a selected FileFilterInfo the result is an empty string.
            if (!string.IsNullOrWhiteSpace(fileName) && cbSaveAsType is { SelectedItem: FileFilterInfo })
            {
                chosenFilename = fileName;
                // Hat der Benutzer eine Dateiendung angegeben? Wenn nicht, die generische
                var wcard = (cbSaveAsType.SelectedItem as FileFilterInfo).Wildcard[0];
                // Für multi punkt extensions muss spitz words index of gesucht werden
                var pos = this.SupportMultiDottedExtensions ? wcard.IndexOf('.') : wcard.LastIndexOf('.');
                // Example: for pattern "*.tar.gz" the extension is ".tar.gz" when multi-dotted
                // extensions are supported and ".gz" otherwise; a pattern with no dot gives an
                // empty extension.
                var desiredExt = pos < 0 ? string.Empty : wcard.Substring(pos, wcard.Length - pos);
                // The extension is appended only if it has no '*' or '?', the name does not
                // already end with it (ignoring case), and AddExtension is set. So "*.*" yields
                // ".*" and leaves the name unchanged, and an empty extension never appends
                // anything.
                if (desiredExt.IndexOfAny(new[] { '*', '?' }) < 0 && !chosenFilename.EndsWith(desiredExt, StringComparison.InvariantCultureIgnoreCase) && this.AddExtension)
                    chosenFilename = chosenFilename + desiredExt;
            }

            return chosenFilename;
        }
        #endregion
    }
}
