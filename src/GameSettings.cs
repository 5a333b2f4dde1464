using System;
using UnityEngine;

/// <summary>
/// The player's options: how loud the music plays and which touch controls move him.
///
/// Kept in PlayerPrefs like the game's other values, and read once when first used. The
/// settings screen writes them; anything showing them listens to Changed.
/// </summary>
public static class GameSettings
{
    /// <summary>How he is moved on a touch screen.</summary>
    public enum Scheme
    {
        /// <summary>The two move pads, left and right.</summary>
        Pads,
        /// <summary>One stick in place of the pads.</summary>
        Joystick
    }

    const string MusicKey = "music_level";
    const string ControlsKey = "controls_scheme";

    static float music;
    static Scheme controls;

    /// <summary>Raised whenever a setting is written.</summary>
    public static event Action Changed;

    static GameSettings()
    {
        // Full music and the pads until the player says otherwise.
        music = Mathf.Clamp01(PlayerPrefs.GetFloat(MusicKey, 1f));
        controls = PlayerPrefs.GetInt(ControlsKey, (int)Scheme.Pads) == (int)Scheme.Joystick
            ? Scheme.Joystick : Scheme.Pads;
    }

    /// <summary>Music volume from 0 to 1, on top of the music player's own mix.</summary>
    public static float Music
    {
        get => music;
        set
        {
            music = Mathf.Clamp01(value);
            PlayerPrefs.SetFloat(MusicKey, music);
            PlayerPrefs.Save();
            Changed?.Invoke();
        }
    }

    /// <summary>The move pads or the joystick.</summary>
    public static Scheme Controls
    {
        get => controls;
        set
        {
            controls = value;
            PlayerPrefs.SetInt(ControlsKey, (int)controls);
            PlayerPrefs.Save();
            Changed?.Invoke();
        }
    }
}
