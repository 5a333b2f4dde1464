using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Going from one level to the next, and starting one over.
///
/// Every way out of a level comes through here, so whatever the last scene left behind
/// (a paused or slowed clock, a held touch pad) is put right before the next one opens.
/// </summary>
public static class GameFlow
{
    /// <summary>
    /// Loads the named scene in place of the current one. An empty name is refused, so a
    /// portal or film with no destination set stays where it is.
    /// </summary>
    public static void LoadLevel(string sceneName)
    {
        if (string.IsNullOrEmpty(sceneName))
        {
            Debug.LogError("GameFlow: no scene name given, nothing loaded.");
            return;
        }

        // A menu, hit-stop or time slow may have held the clock when the level was left.
        Time.timeScale = 1f;
        // A pad held down as the scene goes would otherwise keep him running in the next one.
        TouchInput.Clear();
        SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
    }

    /// <summary>Loads the active level again from its start.</summary>
    public static void RestartLevel()
    {
        LoadLevel(SceneManager.GetActiveScene().name);
    }
}
