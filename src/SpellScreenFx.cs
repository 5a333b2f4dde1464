using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The look of a weapon's attack written over the whole screen: a wave racing
/// out from where the hit lands and crossing the picture, fading as it goes, with
/// the camera thrown so the impact of the swing is read by the screen, not only
/// by the hit.
///
/// The shader is found by name ("Platformer/SpellScreen") and the overlay is built
/// on demand, so no scene needs anything wired.
/// </summary>
public class SpellScreenFx : MonoBehaviour
{
    /// <summary>
    /// The shader reads these three names; property IDs are looked up once so Update does no string
    /// hashing each frame.
    /// </summary>
    static readonly int ProgressId = Shader.PropertyToID("_Progress");
    static readonly int CentreId = Shader.PropertyToID("_Centre");
    static readonly int AspectId = Shader.PropertyToID("_Aspect");

    static SpellScreenFx instance;

    Image sheet;
    Material material;
    float age = -1f;

    Vector2 centre = new Vector2(0.5f, 0.5f);

    [Tooltip("How long the wave takes to cross the screen and die.")]
    public float duration = 0.85f;
    [Tooltip("How hard the camera is thrown. Short and violent reads as an impact; a long shake just reads as a wobble.")]
    public float cameraShake = 1.9f;
    [Tooltip("The whole quake is over in a fraction of a second, which is what makes it hit.")]
    public float cameraShakeTime = 0.28f;

    /// <summary>
    /// The world point is part of the call: the wave is thrown at where the hit is
    /// landing, rather than pinned to the middle of the picture. Falls back to the
    /// middle when the point is behind the camera or there is no camera.
    /// </summary>
    public static void Play(Vector3 worldPoint)
    {
        // Built on first use, so no scene has to hold the component; DontDestroyOnLoad keeps one
        // overlay alive across scene loads.
        if (instance == null)
        {
            var holder = new GameObject("SpellScreenFx");
            DontDestroyOnLoad(holder);
            instance = holder.AddComponent<SpellScreenFx>();
        }
        instance.Begin(worldPoint);
    }

    void Awake()
    {
        // A second copy, whether placed in a scene or made some other way, removes itself so only
        // one overlay ever draws.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        Build();
    }

    void Build()
    {
        var canvas = gameObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // High sorting order puts the wave over other overlay canvases with a lower order.
        canvas.sortingOrder = 850;

        var sheetGO = new GameObject("Sheet", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        sheetGO.transform.SetParent(transform, false);
        var rt = (RectTransform)sheetGO.transform;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        sheet = sheetGO.GetComponent<Image>();
        // The sheet covers the whole screen, so it must never catch clicks or taps meant for UI
        // below it.
        sheet.raycastTarget = false;
        sheet.enabled = false;

        var shader = Shader.Find("Platformer/SpellScreen");
        if (shader == null)
        {
            // Without the shader the component turns itself off and Begin returns early on the
            // null material, so Play does nothing at all.
            enabled = false;
            return;
        }
        material = new Material(shader) { name = "M_SpellScreen (runtime)" };
        sheet.material = material;
    }

    void Begin(Vector3 worldPoint)
    {
        if (material == null) return;

        var cam = Camera.main;
        // Reset every call so a point behind the camera uses the middle, not the last hit's
        // centre.
        centre = new Vector2(0.5f, 0.5f);
        if (cam != null)
        {
            var v = cam.WorldToViewportPoint(worldPoint);
            // Negative z means the point is behind the camera, where viewport x and y are mirrored
            // and meaningless.
            if (v.z > 0f)
                centre = new Vector2(Mathf.Clamp01(v.x), Mathf.Clamp01(v.y));

            var shake = cam.GetComponent<SideScrollCamera>();
            if (shake != null)
                shake.Shake(cameraShake, cameraShakeTime);
        }

        age = 0f;
        sheet.enabled = true;
    }

    void Update()
    {
        if (age < 0f) return;

        // Unscaled time lets the wave finish even while the game is paused or slowed by timeScale.
        age += Time.unscaledDeltaTime;
        // The floor on duration keeps a zero or negative inspector value from dividing by zero; at
        // 0.85 s, 0.425 s in gives t = 0.5.
        float t = age / Mathf.Max(duration, 0.01f);
        if (t >= 1f)
        {
            age = -1f;
            // Progress is set back to zero so the sheet does not show a last frame of the old wave
            // when it is next enabled.
            material.SetFloat(ProgressId, 0f);
            sheet.enabled = false;
            return;
        }

        material.SetFloat(ProgressId, t);
        material.SetVector(CentreId, new Vector4(centre.x, centre.y, 0f, 0f));
        // The 1.78 fallback covers a zero-height screen, such as a minimised window, to avoid
        // dividing by zero.
        material.SetFloat(AspectId, Screen.height > 0 ? (float)Screen.width / Screen.height : 1.78f);
    }
}
