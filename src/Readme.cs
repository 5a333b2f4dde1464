using System;
using UnityEngine;

/// <summary>
/// Data for the Readme asset.
/// </summary>
public class Readme : ScriptableObject
{
    // StyleSheets to use for the Readme.
    public UnityEngine.UIElements.StyleSheet commonStyle;
    /// <summary>
    /// Dark or light is picked to match the editor skin, on top of commonStyle.
    /// </summary>
    public UnityEngine.UIElements.StyleSheet darkStyle;
    public UnityEngine.UIElements.StyleSheet lightStyle;

    // The Icon to show in the left-hand corner.
    public Texture2D icon;
    // The title of the Readme file.
    public string title;
    // The sections of the Readme, as editable in the inspector.
    public Section[] sections;
    // Marks that we've loaded a window layout.
    public bool loadedLayout;

    [Serializable]
    public class Section
    {
        /// <summary>
        /// Each section may use any of these fields; empty ones are simply left out.
        /// </summary>
        public string heading, text, linkText, url;
    }
}
