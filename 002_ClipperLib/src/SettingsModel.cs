/*
 * Player preferences stored in the file named by FileName. The initializers are defaults:
 * everything is on except vibration for wrong moves, and keys missing from loaded JSON keep these
 * values.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class SettingsModel
{
    [JsonProperty("vibration_wrong")]
    public bool VibrationWrong = false;

    [JsonProperty("vibration_right")]
    public bool VibrationRight = true;

    [JsonProperty("sounds")]
    public bool Sounds = true;

    [JsonProperty("musics")]
    public bool Musics = true;

    [JsonProperty("one_hand_control")]
    public bool OneHandControl = true;

    public static string FileName = "Settings.save";
}
