using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace projet11.Helpers
{
  /// <summary>
  /// This is the Settings static class that can be used in your Core solution or in any
  /// of your client applications. All settings are laid out the same exact way with getters
  /// and setters. 
  /// </summary>
  public static class Settings
  {
    /// <summary>
    /// Uses the platform store from Plugin.Settings, so values persist across app restarts.
    /// </summary>
    private static ISettings AppSettings
    {
      get
      {
        return CrossSettings.Current;
      }
    }

    public static string GeneralSettings
    {
      get
      {
        // Returns SettingsDefault when nothing is stored under SettingsKey. MainPage compares this
        // value with Client.key1.
        return AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault);
      }
      set
      {
        // Overwrites any earlier value under the same key.
        AppSettings.AddOrUpdateValue(SettingsKey, value);
      }
    }

    #region Setting Constants

    /// <summary>
    /// Changing this string makes values stored under the old key unreachable.
    /// </summary>
    const string SettingsKey = "settings_key";
    static readonly string SettingsDefault = string.Empty;

    #endregion
  }
}
