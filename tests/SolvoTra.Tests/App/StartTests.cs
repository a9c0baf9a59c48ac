using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using SolvoTra.IO_Link_Control_Tool.Classes;
using Xunit;

namespace SolvoTra.Tests.App
{
    // The start (App.Main, OnStartup) reads the settings file only when CrcChecker accepts it.
    // ApplicationSettings_t and App are not in the build yet: the file here has the settings'
    // own keys ("language", "crc", ...) as they write them.
    public class StartTests
    {
        static string SettingsJson(UILanguages language) => JsonConvert.SerializeObject(new
        {
            language,
            crc = 0u,
            settingsVersion = new { major = 1, minor = 0 },
            masters = new[] { new { name = "Master 1", connectionString = "127.0.0.1:5000" } },
        }, new StringEnumConverter());

        static string TempFile() => Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "ApplicationConfiguration.json");

        [Fact]
        public void SettingsFileIsWrittenAcceptedAndReadBack()
        {
            string path = TempFile();
            CrcChecker.WriteFile(path, SettingsJson(UILanguages.Japanese));

            Assert.True(CrcChecker.CheckFile(path));
            JObject read = JObject.Parse(File.ReadAllText(path));
            Assert.Equal("Japanese", (string)read["language"]);
            Assert.Equal("127.0.0.1:5000", (string)read["masters"][0]["connectionString"]);
            Assert.NotEqual(0u, (uint)read["crc"]);
        }

        [Fact]
        public void FileChangedOutsideTheAppIsRefused()
        {
            string path = TempFile();
            CrcChecker.WriteFile(path, SettingsJson(UILanguages.English));
            File.WriteAllText(path, File.ReadAllText(path).Replace("Master 1", "Master 2"));
            Assert.False(CrcChecker.CheckFile(path));

            File.WriteAllText(path, "{ \"language\": \"English\" }");
            Assert.False(CrcChecker.CheckFile(path));
        }

        // App.Main picks the culture from the name the file holds; SetLanguage from the
        // member's description. Both must give the same culture for every language.
        [Fact]
        public void EachLanguageGivesTheSameCultureOnBothStartPaths()
        {
            var mainCultures = new Dictionary<string, string>
                { { "Korean", "ko-KR" }, { "English", "en-US" }, { "Chinese", "zh-CN" }, { "Japanese", "ja-JP" } };
            foreach (UILanguages language in Enum.GetValues(typeof(UILanguages)))
            {
                string path = TempFile();
                CrcChecker.WriteFile(path, SettingsJson(language));
                string written = (string)JObject.Parse(File.ReadAllText(path))["language"];

                Assert.True(mainCultures.TryGetValue(written, out string culture), written);
                Assert.Equal(culture, new CultureInfo(Utility.GetEnumDescription(language)).Name);
            }
        }
    }
}
