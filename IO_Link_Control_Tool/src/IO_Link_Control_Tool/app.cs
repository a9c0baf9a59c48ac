/*
 * Starts the WPF application and sets its language before any window exists. Main reads the
 * configuration file's "language" value, or falls back to the system culture, and sets that
 * culture for the UI thread and for threads created later. Only after that does it create App and
 * MainWindow. Run then raises OnStartup. That method fills the shared settings object from the
 * same file when its CRC check passes, and resets it otherwise. It then applies the language,
 * hooks a handler for unhandled UI exceptions and makes tooltips show on disabled controls.
 */
using System;
using System.Windows;
using SolvoTra.IO_Link_Control_Tool.Classes;
using SolvoTra.ControlTool.Shared.Classes;
using Newtonsoft.Json.Linq;
using System.Globalization;
using System.Threading;

namespace IO_Link_Control_Tool
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            ApplicationSettings_t settings = ApplicationSettings_t.Instance;

            try
            {
                if (System.IO.File.Exists(Constants.ApplicationConfigurationPath))
                {
                    // A file that fails the CRC check is never deserialized. It is logged and
                    // replaced by default settings.
                    if (CrcChecker.CheckFile(Constants.ApplicationConfigurationPath))
                    {
                        // PopulateObject copies the file's values onto the existing singleton, so
                        // properties missing from the JSON keep their current values.
                        Newtonsoft.Json.JsonConvert.PopulateObject(System.IO.File.ReadAllText(Constants.ApplicationConfigurationPath), settings);

                        // reset application settings if configuration version is outdated.
                        if (settings.SettingsVersion.Major == 0 && settings.SettingsVersion.Minor == 0)
                            ApplicationSettings_t.Instance.Reset();
                    }
                    else
                    {
                        MessageLogger.Instance.LogError(String.Format("Loading the application configuration failed, the configuration file's CRC is invalid."));
                        ApplicationSettings_t.Instance.Reset();
                    }
                }
                else
                {
                    ApplicationSettings_t.Instance.Reset();

                    // Matching uses exact culture names, so for example "en-GB" or "ko" is not
                    // matched and falls through to English.
                    string localeName = CultureInfo.CurrentCulture.ToString();

                    if (localeName == "ko-KR")
                        settings.Language = UILanguages.Korean;
                    else if (localeName == "en-US")
                        settings.Language = UILanguages.English;
                    else if (localeName == "zh-CN")
                        settings.Language = UILanguages.Chinese;
                    else if (localeName == "ja-JP")
                        settings.Language = UILanguages.Japanese;
                    else 
                        settings.Language = UILanguages.English;

                }
            }
            catch (Exception ex)
            {
                // Any failure, such as unreadable JSON, leaves the settings reset to defaults
                // rather than partly filled.
                ApplicationSettings_t.Instance.Reset();
                MessageLogger.Instance.LogError(String.Format("Loading the application configuration failed with error message: {0}.", ex.ToString()));
            }

            // This runs on every path, including after a reset or an exception, so the UI language
            // is always applied once at startup.
            ApplicationSettings_t.Instance.SetLanguage(settings.Language);

            // Connects DispatcherUnhandledException event handler method
            System.Windows.Application.Current.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(Current_DispatcherUnhandledException);

            // Show tooltips on disabled controls
            System.Windows.Controls.ToolTipService.ShowOnDisabledProperty.OverrideMetadata(typeof(System.Windows.Controls.Control), new FrameworkPropertyMetadata(true));
        }

        // Handles unhandled exceptions
        void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Shows only the exception's message text, not its stack trace.
            MessageBox.Show(string.Format("Unhandled exception occurred: {0}", e.Exception.Message), "Unhandled Exception", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// The constructor is private, so Main is the only place an App is created.
        /// </summary>
        private App()
        {           
            InitializeComponent();
        }

        /// <summary>
        /// WPF requires its UI thread to be a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // Initialize Culture before view is created
            try
            {
                string localeName = "";

                if (System.IO.File.Exists(Constants.ApplicationConfigurationPath))
                {
                    // When the CRC check fails, no language is read and localeName stays unset.
                    if (SolvoTra.IO_Link_Control_Tool.Classes.CrcChecker.CheckFile(Constants.ApplicationConfigurationPath))
                    {
                        // Using StreamReader to load the json file
                        // https://www.newtonsoft.com/json/help/html/ReadingWritingJSONFile.htm
                        using (System.IO.StreamReader file = System.IO.File.OpenText(Constants.ApplicationConfigurationPath))
                        using (Newtonsoft.Json.JsonTextReader reader = new Newtonsoft.Json.JsonTextReader(file))
                        {
                            JObject configuration = (JObject)JToken.ReadFrom(reader);
                            // If the key is missing, the indexer returns null and ToString throws.
                            // The catch below then logs the error and leaves the culture
                            // unchanged.
                            string language = configuration["language"].ToString();

                            if (language == "Korean")
                                localeName = "ko-KR";
                            else if (language == "English")
                                localeName = "en-US";
                            else if (language == "Chinese")
                                localeName = "zh-CN";
                            else if (language == "Japanese")
                                localeName = "ja-JP";
                            else
                                localeName = "en-US";
                        }
                    }
                }
                else
                {
                    localeName = CultureInfo.CurrentCulture.ToString();
                }

                CultureInfo cultureInfo;

                cultureInfo = new CultureInfo(localeName);
                Thread.CurrentThread.CurrentCulture = cultureInfo;
                Thread.CurrentThread.CurrentUICulture = cultureInfo;
                // The default thread cultures make threads created later start with the same
                // culture as the UI thread.
                CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
                CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
            }
            catch (Exception ex)
            {
                MessageLogger.Instance.LogError(string.Format("Loading the application CultureInfo failed with error message: {0}.", ex.ToString()));   
            }

            App app = new App();

            // The window is created only after the culture is set, so its localized resources load
            // in the chosen language.
            MainWindow window = new MainWindow();
            app.Run(window);
        }
    }
}
