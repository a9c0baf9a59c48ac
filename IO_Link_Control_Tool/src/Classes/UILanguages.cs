using System.ComponentModel;

namespace SolvoTra.IO_Link_Control_Tool.Classes
{
    /// <summary>
    /// The languages of the user interface. The description is the culture name that
    /// ApplicationSettings_t.SetLanguage applies; the settings file stores the member name.
    /// </summary>
    public enum UILanguages
    {
        [Description("en-US")]
        English = 0,
        /// <summary>
        /// Another name of Korean (ProfileCharacteristicCollection_t uses it). Declared before
        /// Korean so that the settings file gets "Korean", the name App.Main reads: the JSON
        /// writer picks among equal values by position (the start tests check it).
        /// </summary>
        [Description("ko-KR")]
        korean = 1,
        [Description("ko-KR")]
        Korean = 1,
        [Description("zh-CN")]
        Chinese = 2,
        [Description("ja-JP")]
        Japanese = 3
    }
}
