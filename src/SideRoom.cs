using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// A side room opened on top of a level that is held open behind him: a vault behind a door,
/// which he walks out of again into the same level, at the same door.
///
/// Entering fades the screen, switches off every root object of the level (the scene stays
/// loaded, so nothing in it is lost or reset), loads the room additively and makes it the
/// active scene. Leaving unloads the room, switches the level back on as it was and sets the
/// knight down where he is to come out. Both run their own fade on a runner that survives scene
/// loads, since the portal that asked is switched off or unloaded halfway through.
/// </summary>
public static class SideRoom
{
    /// <summary>True from the moment the room is up until he is back in the level.</summary>
    public static bool Inside { get; private set; }

    static Runner runner;
    static Scene level;
    static string room;
    static bool roomLoaded;
    static Vector3 comeBackAt;
    static PlayerController knight;
    // Only the roots this switched off, so anything the level had switched off itself stays off.
    static readonly List<GameObject> held = new List<GameObject>();

    /// <summary>
    /// Fades to fadeColor while the glow rises from 2 to 10, as a portal does, then holds the
    /// level and opens the named room scene. He comes back out at returnAt. Glow may be null.
    /// </summary>
    public static void Enter(string scene, Vector3 returnAt, float fadeTime, Color fadeColor, Light glow)
    {
        // One room at a time, and never a second trip while a fade is still running.
        if (Inside || string.IsNullOrEmpty(scene) || EnsureRunner().busy) return;
        runner.busy = true;
        // Removed first so a repeated Enter never listens twice.
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
        runner.StartCoroutine(Entering(scene, returnAt, fadeTime, fadeColor, glow));
    }

    /// <summary>
    /// Fades, closes the room and puts him back in the level he left, at the door he came in by.
    /// </summary>
    public static void Leave(float fadeTime, Color fadeColor, Light glow)
    {
        if (!Inside || EnsureRunner().busy) return;
        runner.busy = true;
        runner.StartCoroutine(Leaving(fadeTime, fadeColor, glow));
    }

    static IEnumerator Entering(string scene, Vector3 returnAt, float fadeTime, Color fadeColor, Light glow)
    {
        yield return runner.FadeOut(fadeTime, fadeColor, glow);

        level = SceneManager.GetActiveScene();
        // Found before the level goes dark: once it is off, the room's own knight is the only one.
        knight = Object.FindAnyObjectByType<PlayerController>();
        comeBackAt = returnAt;

        held.Clear();
        foreach (var root in level.GetRootGameObjects())
        {
            if (root == null || !root.activeSelf || root == runner.gameObject) continue;
            root.SetActive(false);
            held.Add(root);
        }

        room = scene;
        roomLoaded = false;
        SceneManager.LoadScene(scene, LoadSceneMode.Additive);
        // The room is up, and made the active scene, once sceneLoaded reports it.
        while (!roomLoaded) yield return null;
        Inside = true;

        yield return runner.FadeIn(fadeTime);
        runner.busy = false;
    }

    static IEnumerator Leaving(float fadeTime, Color fadeColor, Light glow)
    {
        yield return runner.FadeOut(fadeTime, fadeColor, glow);

        SceneManager.UnloadSceneAsync(room);
        foreach (var root in held)
            if (root != null) root.SetActive(true);
        held.Clear();
        SceneManager.SetActiveScene(level);

        // Stopped and set down clear of the door, which also makes it his new spawn point.
        if (knight != null) knight.WarpTo(comeBackAt);
        knight = null;
        Inside = false;

        yield return runner.FadeIn(fadeTime);
        runner.busy = false;
    }

    static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (mode == LoadSceneMode.Single)
        {
            // A level loaded in place of everything (a restart, the next level) leaves no level
            // behind him to come back to.
            Inside = false;
            held.Clear();
            knight = null;
            return;
        }
        if (scene.name == room)
        {
            SceneManager.SetActiveScene(scene);
            roomLoaded = true;
        }
    }

    /// <summary>
    /// Runs when the game starts, even with domain reload off in the editor, so a play session
    /// never begins inside a room the last one left.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Forget()
    {
        Inside = false;
        held.Clear();
        knight = null;
        runner = null;
    }

    static Runner EnsureRunner()
    {
        if (runner == null)
        {
            var go = new GameObject("SideRoom");
            Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<Runner>();
            runner.Build();
        }
        return runner;
    }

    /// <summary>
    /// The object the fades run on, kept across scene loads, with a full-screen sheet that is
    /// only switched on while a fade runs.
    /// </summary>
    class Runner : MonoBehaviour
    {
        /// <summary>A trip is under way; Enter and Leave wait for it to finish.</summary>
        public bool busy;

        GameObject fade;
        CanvasGroup group;
        Image sheet;

        public void Build()
        {
            fade = new GameObject("SideRoomFade", typeof(Canvas), typeof(CanvasGroup));
            fade.transform.SetParent(transform, false);
            var canvas = fade.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // The same order as a portal's own sheet, above the pads and every menu.
            canvas.sortingOrder = 500;
            group = fade.GetComponent<CanvasGroup>();
            group.alpha = 0f;

            var go = new GameObject("Sheet", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            go.transform.SetParent(fade.transform, false);
            var r = go.GetComponent<RectTransform>();
            r.anchorMin = Vector2.zero; r.anchorMax = Vector2.one;
            r.offsetMin = r.offsetMax = Vector2.zero;
            sheet = go.GetComponent<Image>();
            fade.SetActive(false);
        }

        /// <summary>Closes the screen on unscaled time, so it runs whatever the clock is doing.</summary>
        public IEnumerator FadeOut(float time, Color color, Light glow)
        {
            sheet.color = color;
            fade.SetActive(true);
            float rest = glow != null ? glow.intensity : 0f;
            for (float t = 0f; t < time; t += Time.unscaledDeltaTime)
            {
                group.alpha = Mathf.SmoothStep(0f, 1f, t / time);
                // The mouth light rises from 2 to 10 as the screen closes, as at a portal.
                if (glow != null) glow.intensity = 2f + 8f * group.alpha;
                yield return null;
            }
            group.alpha = 1f;
            // Put back behind the black, so the door he comes back out by is not left blazing.
            if (glow != null) glow.intensity = rest;
        }

        /// <summary>Opens the screen again, then takes the sheet away.</summary>
        public IEnumerator FadeIn(float time)
        {
            for (float t = 0f; t < time; t += Time.unscaledDeltaTime)
            {
                group.alpha = Mathf.SmoothStep(1f, 0f, t / time);
                yield return null;
            }
            group.alpha = 0f;
            fade.SetActive(false);
        }
    }
}
