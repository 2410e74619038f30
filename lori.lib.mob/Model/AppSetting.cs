using SQLite;

namespace lori.lib.mob.Model
{
    /// <summary>
    /// One value a key; flags hold "true".
    /// </summary>
    public class AppSetting
    {
        [PrimaryKey]
        public AppSettingKey SettingKey { get; set; }
        public string SettingValue { get; set; }
    }

    public enum AppSettingKey
    {
        SwitchLanguage = 1,
        CultureCode = 2,
        TestMode = 3,
        SystemRunMode = 4,
        AskedHelp = 5,
        AppHelpGiftCardSearchPageEverDisplayed = 6,
        Has_VisitedAppGiftCard = 7,
        Has_VisitedAppGiftCardCustomise = 8
    }

    /// <summary>
    /// The target of a one-column "select ... as Id" query.
    /// </summary>
    public class SqliteInt
    {
        public int Id { get; set; }
    }
}
