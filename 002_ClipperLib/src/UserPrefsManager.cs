/*
 * Wraps PlayerPrefs for strings, booleans and integers. Each static method takes a raw string key.
 * Each instance overload first maps an enum key to that string through the injected config, then
 * calls the static method. Setters write to disk at once unless save is false.
 */
using UnityEngine;
using Zenject;

public class UserPrefsManager {

    [Inject] private GameConfig     _gameConfig;

    public string GetString(GameEnums.UserPrefsKeys key, string defaultValue = "") {
        return GetString(_gameConfig.UserPrefs[key], defaultValue);
    }

    public static string GetString(string key, string defaultValue = "") {
        return PlayerPrefs.GetString(key, defaultValue);
    }

    public void SetString(GameEnums.UserPrefsKeys key, string value, bool save = true) {
        SetString(_gameConfig.UserPrefs[key], value, save);
    }

    public static void SetString(string key, string value, bool save = true) {
        PlayerPrefs.SetString(key, value);
        // With save false the value stays in memory until a later PlayerPrefs.Save, so several
        // writes can be batched.
        if (save) {
            PlayerPrefs.Save();
        }
    }

    public bool GetBoolean(GameEnums.UserPrefsKeys key, bool defaultValue = false) {
        return GetBoolean(_gameConfig.UserPrefs[key], defaultValue);
    }

    public static bool GetBoolean(string key, bool defaultValue = false) {
        // Booleans are stored as 1 or 0, and only a stored 1 reads as true; for example, a stored
        // 2 reads as false.
        return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
    }

    public void SetBoolean(GameEnums.UserPrefsKeys key, bool value, bool save = true) {
        SetBoolean(_gameConfig.UserPrefs[key], value, save);
    }

    public static void SetBoolean(string key, bool value, bool save = true) {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
        if (save) {
            PlayerPrefs.Save();
        }
    }

    public int GetInt(GameEnums.UserPrefsKeys key, int defaultValue = 0) {
        return GetInt(_gameConfig.UserPrefs[key], defaultValue);
    }

    /// <summary>
    /// AnalyticsManager reads its event counters through this method, and it uses negative values
    /// to mark a counter that has fired.
    /// </summary>
    public static int GetInt(string key, int defaultValue = 0) {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public void SetInt(GameEnums.UserPrefsKeys key, int value, bool save = true) {
        SetInt(_gameConfig.UserPrefs[key], value, save);
    }

    public static void SetInt(string key, int value, bool save = true) {
        PlayerPrefs.SetInt(key, value);
        if (save) {
            PlayerPrefs.Save();
        }
    }
}
