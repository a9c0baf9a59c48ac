/*
 * Presents a settings dialog over the shared ApplicationSettings_t singleton. Window_Loaded copies
 * the stored values into the controls, and the browse buttons fill text boxes through WinForms
 * file and folder dialogs. The vendor table button downloads a fresh table into the folder of the
 * stored table path. Nothing reaches the singleton until Apply runs ApplySettings and sets
 * DialogResult; Close discards all edits, including a path filled in by the download.
 */
namespace SolvoTra.IO_Link_Control_Tool.Views
{
    using System;
    using System.IO;
    using System.Net;
    using System.Resources;
    using System.Windows;
    using System.Windows.Controls;

    using SolvoTra.IO_Link_Control_Tool.Classes;
    using SolvoTra.IO_Link_Control_Tool.Properties;

    using ControlTool.Shared.Classes;

    using IODDCatalogWpf;
    using IODDCatalogWpf.Models;

    using Resources;
    using MessageBox = System.Windows.Forms.MessageBox;

    /// <summary>
    /// Interaktionslogik für SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            // Builds the XAML controls, which every later method reads or writes, so it must run
            // before any of them.
            InitializeComponent();
        }

        #region Private Methods
        /// <summary>
        /// Copies every control's state into the singleton, reversing InitializeSettings;
        /// Window_Loaded has already filled the controls, so untouched fields are written back
        /// unchanged.
        /// </summary>
        private void ApplySettings()
        {
            var settings = ApplicationSettings_t.Instance;

            settings.TriggerDataStorageUploadOnBlockParametrization = this.CheckBoxTriggerDataStorageOnBpEnd.IsChecked.Value;
            settings.Standards.CheckerV101Path = this.TextBoxCheckerV101path.Text;
            settings.Standards.CheckerV11Path = this.TextBoxCheckerV11path.Text;

            // The combo order must match the enum order: index 2 becomes (byte)2 and so the enum
            // member with value 2; with no selection (-1) the stored language stays as it was.
            if (this.ComboBoxUILanguage.SelectedIndex > -1)
                settings.Language = (UILanguages)(byte)this.ComboBoxUILanguage.SelectedIndex;

            if (this.ComboBoxUITheme.SelectedIndex > -1)
                settings.Theme = (AppTheme)(byte)this.ComboBoxUITheme.SelectedIndex;

            settings.Standards.StandardDefinitionV11Path = this.TextBoxStandardDefinitionsV11.Text;
            settings.Standards.StandardDefinitionV101Path = this.TextBoxStandardDefinitionsV101.Text;
            settings.Standards.StandardUnitDefinitionV11Path = this.TextBoxStandardUnitDefinitionsV11.Text;
            settings.Standards.VendorIdTablePath = this.TextBoxVendorIdTable.Text;
            settings.DownloadDirectory = this.TextBoxDownloadDirectory.Text;

            // The property is assigned only when the ordinal text differs, so its setter does not
            // run for an unchanged path.
            if(!settings.CommunicationModuleDirectoryPath.Equals(TextBoxCommunicationModulePath.Text))
                settings.CommunicationModuleDirectoryPath = TextBoxCommunicationModulePath.Text;

            if(!settings.PluginsDirectory.Equals(TextBoxPluginDirectoryPath.Text))
                settings.PluginsDirectory = TextBoxPluginDirectoryPath.Text;

            // Checked in order None, then Valid; any other state, including the ValidCrc button
            // being checked, falls through to ValidCrc.
            if (RadioButtonValidationNone.IsChecked.HasValue && RadioButtonValidationNone.IsChecked.Value)
            {
                settings.IoddImportValidation = IoddImportValidation.None;
            }
            else if (RadioButtonValidationValid.IsChecked.HasValue && RadioButtonValidationValid.IsChecked.Value)
            {
                settings.IoddImportValidation = IoddImportValidation.Valid;
            }
            else
            {
                settings.IoddImportValidation = IoddImportValidation.ValidCrc;
            }

            settings.LoadIoddAutomatically = this.CheckBoxLoadIoddAutomatically.IsChecked.Value;
        }

        /// <summary>
        /// Runs from Window_Loaded and maps each stored value onto its control, the inverse of
        /// ApplySettings.
        /// </summary>
        private void InitializeSettings()
        {
            var settings = ApplicationSettings_t.Instance;

            // The enum's numeric value is used directly as the item index, so the combo items must
            // follow enum order.
            ComboBoxUILanguage.SelectedIndex = (int)settings.Language;
            ComboBoxUITheme.SelectedIndex = (int)settings.Theme;
            CheckBoxTriggerDataStorageOnBpEnd.IsChecked = settings.TriggerDataStorageUploadOnBlockParametrization;

            this.TextBoxCheckerV101path.Text = settings.Standards.CheckerV101Path;
            this.TextBoxCheckerV11path.Text = settings.Standards.CheckerV11Path;

            this.TextBoxStandardDefinitionsV11.Text = settings.Standards.StandardDefinitionV11Path;
            this.TextBoxStandardDefinitionsV101.Text = settings.Standards.StandardDefinitionV101Path;
            this.TextBoxStandardUnitDefinitionsV11.Text = settings.Standards.StandardUnitDefinitionV11Path;
            this.TextBoxVendorIdTable.Text = settings.Standards.VendorIdTablePath;
            this.TextBoxDownloadDirectory.Text = settings.DownloadDirectory;
            this.TextBoxCommunicationModulePath.Text = settings.CommunicationModuleDirectoryPath;
            this.TextBoxPluginDirectoryPath.Text = settings.PluginsDirectory;
            this.CheckBoxLoadIoddAutomatically.IsChecked = settings.LoadIoddAutomatically;

            // No default case, so an unlisted value leaves the radio buttons in their XAML state.
            switch (settings.IoddImportValidation)
            {
                case IoddImportValidation.None:
                    RadioButtonValidationNone.IsChecked = true;
                    break;
                case IoddImportValidation.Valid:
                    RadioButtonValidationValid.IsChecked = true;
                    break;
                case IoddImportValidation.ValidCrc:
                    RadioButtonValidationValidCrc.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// Returns true only when the user confirms with a non-empty file name; otherwise the out
        /// path stays null and the caller keeps its text.
        /// </summary>
        private bool SelectChecker(out string checkerPath)
        {
            checkerPath = null;

            var dialog = new System.Windows.Forms.OpenFileDialog
            {
                Title = TextResources.selectCheckerDialogTitleString,
                Filter = "IODD Checker (*.exe)|*.exe",
                FileName = string.Empty
            };

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && !string.IsNullOrEmpty(dialog.FileName))
            {
                checkerPath = dialog.FileName;
            }
           
            return (checkerPath != null);
        }

        /// <summary>
        /// Downloads the vendor table over HTTPS and stores it as VendorTable.xml beside the saved
        /// table path, overwriting any file there; only the text box changes, so the path is kept
        /// only after Apply.
        /// </summary>
        private void UpdateVendorIdTable()
        {
            // Uses the saved setting, not the text box, so a path picked in this session but not
            // yet applied is ignored.
            var directory = Path.GetDirectoryName(ApplicationSettings_t.Instance.Standards.VendorIdTablePath);
            var vendorTableUrl = "https://io-link.com/share/Downloads/Vendor_ID_Table.xml";
            var filePath = directory == null ? null : Path.Combine(directory, "VendorTable.xml");


            // A null directory (no stored path, or a root path) fails this test and shows the
            // directory error instead of trying the download.
            if (Directory.Exists(directory))
            {
                try
                {
                    // These process-wide ServicePointManager values must be set before the
                    // WebClient connects, so the request uses TLS 1.2; they also affect later
                    // connections in the process.
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                    using (var client = new WebClient())
                    {
                        client.DownloadFile(vendorTableUrl, filePath);
                    }

                    // Reached only after DownloadFile returns without throwing, so a failed
                    // download leaves the previous text.
                    TextBoxVendorIdTable.Text = filePath;
                }
                catch (Exception ex)
                {
                    var errorMessage = ex.Message;
                    // Inner exception text, when present, replaces the outer message in the error
                    // box.
                    if (ex.InnerException != null) errorMessage = ex.InnerException.Message;

                    _ = MessageBox.Show(string.Format(TextResources.Anexceptionoccurredwhiledownloading, vendorTableUrl, errorMessage), "Error");
                }
            }
            else
            {
                _ = MessageBox.Show(string.Format(TextResources.Thedirectory, directory), "Error");
            }
        }

        /// <summary>
        /// Returns true only for an existing folder that the user confirms and
        /// Utility.IsDirectoryWritable accepts; a non-writable pick shows a warning and leaves the
        /// out path null.
        /// </summary>
        private bool SelectWritableFolder(out string folderPath)
        {
            folderPath = null;
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            var dialogResult = dialog.ShowDialog();

            if (dialogResult == System.Windows.Forms.DialogResult.OK && Directory.Exists(dialog.SelectedPath))
            {
                if (Utility.IsDirectoryWritable(dialog.SelectedPath, false))
                {
                    folderPath = dialog.SelectedPath;
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("The selected directory must be writable for the current user, please select a user specific directory.", "Warning");
                }
            }
            return (folderPath != null);
        }
        #endregion Private Methods

        /// <summary>
        /// Closes without calling ApplySettings, so changes made in the dialog are discarded.
        /// </summary>
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ButtonApply_Click(object sender, RoutedEventArgs e)
        {
            ApplySettings();

            // When the window was opened with ShowDialog, setting DialogResult closes it and
            // returns true to the caller.
            DialogResult = true;
        }

        #region Private Eventmethods
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeSettings();
        }

        private void ButtonSelectV101Checker_Click(object sender, RoutedEventArgs e)
        {
            if (SelectChecker(out string path))
            {
                TextBoxCheckerV101path.Text = path;
            }
        }

        private void ButtonSelectV11Checker_Click(object sender, RoutedEventArgs e)
        {
            if (SelectChecker(out string path))
            {
                TextBoxCheckerV11path.Text = path;
            }
        }

        /// <summary>
        /// One handler serves three buttons and tells them apart by the control Name; a sender with
        /// any other name leaves all text boxes unchanged.
        /// </summary>
        private void ButtonSelect_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.OpenFileDialog
            {
                Filter = "XML files (*.xml)|*.xml",
                FileName = string.Empty,
                Title = "Open Standard Definition"
            };

            var result = dialog.ShowDialog();

            // A cancelled dialog or a file name that does not exist changes nothing.
            if (result == System.Windows.Forms.DialogResult.OK && File.Exists(dialog.FileName))
            {
                if (sender is Button)
                {
                    if ((sender as Button).Name.Equals("ButtonStandardDefinitionV11"))
                    {
                        TextBoxStandardDefinitionsV11.Text = dialog.FileName;
                    }
                    else if ((sender as Button).Name.Equals("ButtonStandardDefinitionV101"))
                    {
                        TextBoxStandardDefinitionsV101.Text = dialog.FileName;
                    }
                    else if ((sender as Button).Name.Equals("ButtonStandardUnitDefinitionV11"))
                    {
                        TextBoxStandardUnitDefinitionsV11.Text = dialog.FileName;
                    }
                }
            }
        }

        private void ButtonVendorIdTable_Click(object sender, RoutedEventArgs e)
        {
            UpdateVendorIdTable();
        }

        private void ButtonSaveApiKey_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Updates the download box only when SelectWritableFolder succeeds.
        /// </summary>
        private void ButtonSelectDownloadFolder_Click(object sender, RoutedEventArgs e)
        {
            if (SelectWritableFolder(out string directory))
            {
                TextBoxDownloadDirectory.Text = directory;
            }
        }

        /// <summary>
        /// Same writable-folder check as the download folder; the path reaches settings only
        /// through Apply.
        /// </summary>
        private void ButtonCommunicationModulePath_Click(object sender, RoutedEventArgs e)
        {
            if (SelectWritableFolder(out string directory))
            {
                TextBoxCommunicationModulePath.Text = directory;
            }
        }

        /// <summary>
        /// Same as the folder buttons above; ApplySettings writes the plugin path only if its text
        /// differs from the stored value.
        /// </summary>
        private void ButtonPluginDirectoryPath_Click(object sender, RoutedEventArgs e)
        {
            if (SelectWritableFolder(out string directory))
            {
                TextBoxPluginDirectoryPath.Text = directory;
            }
        }
        #endregion
    }
}
