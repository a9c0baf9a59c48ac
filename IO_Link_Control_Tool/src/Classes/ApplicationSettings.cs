/*
 * Keeps application-wide settings in a lazily created singleton whose persisted members are mapped
 * to JSON names through Newtonsoft attributes. Defaults come from field and property initializers.
 * Reset restores a chosen subset of them, empties the master, plugin and module lists, and re-adds
 * the bundled DLLs found beside the executable. SetLanguage records the language and applies the
 * matching culture to the current thread and as the process default. StandardDocumentSettings_t
 * groups the paths to IODD standard definitions, checker executables and the vendor table, and
 * AssemblyModule_t is a read-only name, version and description record.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using SolvoTra.IO_Link_Control_Tool.Resources.Strings;
using SolvoTra.IODDCatalogWpf.Models;
using SolvoTra.IOLink.IODD.Types;

using SolvoTra.ControlTool.Shared.Classes;
using SolvoTra.ControlTool.Shared.Resources.Strings;

using SolvoTra.ControlTool.SDK.Classes;

using GalaSoft.MvvmLight.Messaging;

using SolvoTra.ControlTool.Shared;

namespace SolvoTra.IO_Link_Control_Tool.Classes
{
  /// <summary>
  /// Major/minor pair persisted as "settingsVersion". A fresh instance reports 0.0 and Reset sets
  /// it to 1.0.
  /// </summary>
  public class SettingsVersion_t
  {
    public SettingsVersion_t(int major, int minor)
    {
      Major = major;
      Minor = minor;
    }

    public int Major { get; set; }
    public int Minor { get; set; }
  }

  [Serializable]
  public sealed class ApplicationSettings_t
  {
    private static ApplicationSettings_t _instance;
    /// <summary>
    /// Backing field for ApiKey. It starts empty, and the setter turns null into an empty string,
    /// so the getter never returns null.
    /// </summary>
    private string _apiKey = "";

    public const string DefaultIoddCheckerV11Path = @"C:\Program Files (x86)\IO-Link Community\IODD V1.1 Checker\IODDChecker.exe";
    public const string DefaultIoddCheckerV101Path = @"C:\Program Files (x86)\IO-Link Community\IODD V1.0.1 Checker\IODDChecker.exe";

    /// <summary>
    /// The private constructor leaves the Instance property as the only way to obtain a settings
    /// object from outside the class.
    /// </summary>
    private ApplicationSettings_t()
    {
      Standards = new StandardDocumentSettings_t();
    }

    [JsonProperty("triggerDataStorageAfterBlockParametrization")]
    public bool TriggerDataStorageUploadOnBlockParametrization { get; set; } = false;

    [JsonProperty("userRole")]
    [JsonConverter(typeof(StringEnumConverter))]
    public UserRole UserRole { get; set; }

    /// <summary>
    /// JsonIgnore keeps the key in memory only, so it is not written or read with the other
    /// settings.
    /// </summary>
    [JsonIgnore]
    public string ApiKey
    {
      get => _apiKey;
      set
      {
        if (value == null)
        {
          _apiKey = "";
        }
        else
        {
          _apiKey = value;
        }
      }
    }

    /// <summary>
    /// Values below 8 are raised to 8, so setting 4 stores 8 while 12 is kept. A JSON value passes
    /// through this setter too, so a stored 5 loads as 8.
    /// </summary>
    [JsonProperty("maximumNumberOfPorts")]
    public ushort MaximumNumberOfPorts
    {
      get => _maximumNumberOfPorts;
      set
      {
        if (value < 8)
        {
          _maximumNumberOfPorts = 8;
        }
        else
        {
          _maximumNumberOfPorts = value;
        }
      }
    }

    [JsonProperty("ioddImportValidation")]
    [JsonConverter(typeof(StringEnumConverter))]
    public IoddImportValidation IoddImportValidation { get; set; } = IoddImportValidation.WarningUIAllowed;

    [JsonProperty("firstLoad")]
    public bool FirstLoad { get; set; } = true;

    [JsonProperty("crc")]
    public UInt32 Crc { get; set; } = 0;

    [JsonProperty("settingsVersion")]
    public SettingsVersion_t SettingsVersion { get; set; } = new SettingsVersion_t(0, 0);

    [JsonProperty("language")]
    [JsonConverter(typeof(StringEnumConverter))]
    public UILanguages Language { get; set; } = UILanguages.English;

    [JsonProperty("theme")]
    [JsonConverter(typeof(StringEnumConverter))]
    public AppTheme Theme { get; set; } = AppTheme.Light;

    /// <summary>
    /// Built from the user's local application data folder at the moment the instance is created.
    /// Reset does not touch it.
    /// </summary>
    [JsonProperty("downloadDirectory")]
    public string DownloadDirectory { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Miledor", "atIOLink", "Downloads");

    /// <summary>
    /// These two are public fields rather than properties, and the JsonProperty attribute still
    /// includes them in serialization.
    /// </summary>
    [JsonProperty("communicationModuleDirectory")]
    public string CommunicationModuleDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Miledor", "atIOLink", "Communication Modules");

    [JsonProperty("pluginDirectory")]
    public string PluginsDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Miledor", "atIOLink", "Plugins");

    [JsonProperty("standards")]
    public StandardDocumentSettings_t Standards { get; set; } = new StandardDocumentSettings_t();

    /// <summary>
    /// These lists are internal, and JsonProperty opts them into serialization even though they are
    /// not public.
    /// </summary>
    [JsonProperty("masters")]
    internal List<MasterDescriptor_t> Masters { get; set; } = new List<MasterDescriptor_t>();

    [JsonProperty("plugins")]
    internal List<ModuleDescriptor_t> Plugins { get; set; } = new List<ModuleDescriptor_t>();

    [JsonProperty("modules")]
    internal List<ModuleDescriptor_t> Modules { get; set; } = new List<ModuleDescriptor_t>();

    [JsonProperty("loadIODDAutomatically")]
    public bool LoadIoddAutomatically { get; set; } = true;

    /// <summary>
    /// The first read creates the instance. The private setter ignores null, so an assignment of
    /// null keeps the existing object.
    /// </summary>
    public static ApplicationSettings_t Instance
    {
      get
      {
        if (_instance == null) { _instance = new ApplicationSettings_t(); }
        return _instance;
      }
      private set { if (value != null) _instance = value; }
    }

    /// <summary>
    /// A fresh instance reports 10 ports until the setter runs, because the setter's lower limit of
    /// 8 only applies on assignment.
    /// </summary>
    private ushort _maximumNumberOfPorts = 10;

    /// <summary>
    /// Reset does not restore every default. TriggerDataStorageUploadOnBlockParametrization becomes
    /// true although its initializer is false, and UserRole becomes Owner. The directories, ApiKey,
    /// FirstLoad, Crc and MaximumNumberOfPorts are left unchanged.
    /// </summary>
    public void Reset()
    {
      IoddImportValidation = IoddImportValidation.WarningUIAllowed;
      TriggerDataStorageUploadOnBlockParametrization = true;
      LoadIoddAutomatically = true;

      Language = UILanguages.English;
      UserRole = UserRole.Owner;
      Theme = AppTheme.Light;
      Standards = new StandardDocumentSettings_t();

      // Plugins, modules and masters are emptied before the bundled ones are added again below.
      Plugins.Clear();

      Modules.Clear();

      Masters.Clear();
      
      // Marks the settings as version 1.0 after a reset.
      SettingsVersion = new SettingsVersion_t(1, 0);

      // Each bundled DLL is looked up in the application base directory and added only if the file
      // exists, so a missing DLL leaves its entry out. The STIWrapper goes into Modules with
      // legacy set to false.
      string name = @"SolvoTra.STIWrapper.dll";
      var path = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, @"SolvoTra.STIWrapper.dll");
      bool legacy = false;
      if (File.Exists(path))
        Modules.Add(new ModuleDescriptor_t(name, path, legacy)); ;

      // Both plugin DLLs are registered with legacy set to true.
      name = @"SolvoTra.Plugins.MasterFrimwareUpdate.dll";
      path = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, @"SolvoTra.Plugins.MasterFrimwareUpdate.dll");
      legacy = true;
      if (File.Exists(path))
        Plugins.Add(new ModuleDescriptor_t(name, path, legacy)); ;

      name = @"SolvoTra.Plugins.SIOConfiguration.dll";
      path = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, @"SolvoTra.Plugins.SIOConfiguration.dll");
      legacy = true;
      if (File.Exists(path))
        Plugins.Add(new ModuleDescriptor_t(name, path, legacy));
    }

    /// <summary>
    /// Writes the language through the _instance field rather than this, then sets the culture on
    /// the current thread and as the default for threads that have set no culture of their own.
    /// </summary>
    public void SetLanguage( UILanguages iLanguages )
    {
      _instance.Language = iLanguages;
      // The culture name is taken from the enum value's description. The CultureInfo constructor
      // throws CultureNotFoundException if that name is not a known culture.
      CultureInfo culture = new CultureInfo( Utility.GetEnumDescription(iLanguages) );
      Thread.CurrentThread.CurrentCulture = culture;
      Thread.CurrentThread.CurrentUICulture = culture;
      CultureInfo.DefaultThreadCurrentCulture = culture;
      CultureInfo.DefaultThreadCurrentUICulture = culture;
    }
  }

  /// <summary>
  /// Its defaults point under the machine-wide common application data folder, except the checker
  /// paths, which use the constants in ApplicationSettings_t.
  /// </summary>
  [Serializable]
  public sealed class StandardDocumentSettings_t
  {
    [JsonProperty("standardDefinitionV11Path")]
    public string StandardDefinitionV11Path { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Miledor", "IO-Link", "Standards", @"IODD-StandardDefinitions1.1.xml");

    [JsonProperty("standardDefinitionV101Path")]
    public string StandardDefinitionV101Path { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Miledor", "IO-Link", "Standards", @"IODD-StandardDefinitions1.0.1.xml");

    [JsonProperty("standardUnitDefinitionV11Path")]
    public string StandardUnitDefinitionV11Path { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Miledor", "IO-Link", "Standards", @"IODD-StandardUnitDefinitions1.1.xml");

    [JsonProperty("checkerV11Path")]
    public string CheckerV11Path { get; set; } = ApplicationSettings_t.DefaultIoddCheckerV11Path;

    [JsonProperty("checkerV101Path")]
    public string CheckerV101Path { get; set; } = ApplicationSettings_t.DefaultIoddCheckerV101Path;

    [JsonProperty("vendorIdTablePath")]
    public string VendorIdTablePath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Miledor", "IO-Link", "Vendors", @"VendorTable.xml");

    /// <summary>
    /// Copies five paths from the argument but leaves VendorIdTablePath as it is. A null argument
    /// throws when its first property is read.
    /// </summary>
    public void Copy(StandardDocumentSettings_t standardDocumentSettings)
    {
      this.StandardDefinitionV11Path = standardDocumentSettings.StandardDefinitionV11Path;
      this.StandardDefinitionV101Path = standardDocumentSettings.StandardDefinitionV101Path;
      this.StandardUnitDefinitionV11Path = standardDocumentSettings.StandardUnitDefinitionV11Path;
      this.CheckerV11Path = standardDocumentSettings.CheckerV11Path;
      this.CheckerV101Path = standardDocumentSettings.CheckerV101Path;
    }
  }


  [Serializable]
  public sealed class AssemblyModule_t
  {
    /// <summary>
    /// Null arguments are stored as empty strings, so none of the three properties is ever null.
    /// </summary>
    public AssemblyModule_t( String name, String version, String description)
    {
      Name = name ?? string.Empty;
      Version = version ?? string.Empty;
      Description = description ?? string.Empty;
    }

    public String Name { get; }
    public String Version { get; }
    public String Description { get; }
  }
}
