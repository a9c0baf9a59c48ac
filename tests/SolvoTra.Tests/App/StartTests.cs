using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolvoTra.IO_Link_Control_Tool.Classes;
using Xunit;

namespace SolvoTra.Tests.App
{
    // The start: App.Main and OnStartup read the settings file only when CrcChecker accepts it;
    // MainWindow writes it on closing. Each test keeps its own ApplicationSettings_t (the
    // program's one is Instance, which other tests use) and writes to a file of its own.
    public class StartTests
    {
        static ApplicationSettings_t NewSettings()
        {
            var settings = (ApplicationSettings_t)Activator.CreateInstance(typeof(ApplicationSettings_t), true);
            settings.Reset();
            return settings;
        }

        // As MainWindow saves on closing.
        static string Save(ApplicationSettings_t settings)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "ApplicationConfiguration.json");
            CrcChecker.WriteFile(path, JsonConvert.SerializeObject(settings));
            return path;
        }

        // As OnStartup reads: PopulateObject into a settings object as the program starts with it.
        static ApplicationSettings_t Read(string path)
        {
            var read = (ApplicationSettings_t)Activator.CreateInstance(typeof(ApplicationSettings_t), true);
            JsonConvert.PopulateObject(File.ReadAllText(path), read);
            return read;
        }

        [Fact]
        public void SettingsFileIsWrittenAcceptedAndReadBack()
        {
            var settings = NewSettings();
            settings.Language = UILanguages.Japanese;
            settings.MaximumNumberOfPorts = 12;
            string path = Save(settings);

            Assert.True(CrcChecker.CheckFile(path));
            var read = Read(path);
            Assert.Equal(UILanguages.Japanese, read.Language);
            Assert.Equal(12, read.MaximumNumberOfPorts);
            // 0.0 would make OnStartup reset the settings it has just read.
            Assert.Equal(1, read.SettingsVersion.Major);
            Assert.Equal(settings.Modules.Count, read.Modules.Count);
        }

        [Fact]
        public void FileChangedOutsideTheAppIsRefused()
        {
            var settings = NewSettings();
            settings.MaximumNumberOfPorts = 12;
            string path = Save(settings);
            File.WriteAllText(path, File.ReadAllText(path).Replace("\"maximumNumberOfPorts\": 12", "\"maximumNumberOfPorts\": 13"));
            Assert.False(CrcChecker.CheckFile(path));

            File.WriteAllText(path, "{ \"language\": \"English\" }");
            Assert.False(CrcChecker.CheckFile(path));
        }

        // App.Main takes the culture from the language's name in the file (its table below);
        // OnStartup from SetLanguage. Both must give the same culture for every language.
        [Fact]
        public void EachLanguageGivesTheSameCultureOnBothStartPaths()
        {
            var mainCultures = new Dictionary<string, string>
                { { "Korean", "ko-KR" }, { "English", "en-US" }, { "Chinese", "zh-CN" }, { "Japanese", "ja-JP" } };
            var culture = CultureInfo.CurrentCulture;
            var uiCulture = CultureInfo.CurrentUICulture;
            try
            {
                foreach (UILanguages language in Enum.GetValues(typeof(UILanguages)))
                {
                    var settings = NewSettings();
                    settings.Language = language;
                    string path = Save(settings);
                    Assert.True(CrcChecker.CheckFile(path));
                    string written = (string)JObject.Parse(File.ReadAllText(path))["language"];

                    Assert.True(mainCultures.TryGetValue(written, out string mainCulture), written);
                    ApplicationSettings_t.Instance.SetLanguage(Read(path).Language);
                    Assert.Equal(mainCulture, CultureInfo.CurrentUICulture.Name);
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                CultureInfo.CurrentUICulture = uiCulture;
                CultureInfo.DefaultThreadCurrentCulture = null;
                CultureInfo.DefaultThreadCurrentUICulture = null;
            }
        }
    }
}
