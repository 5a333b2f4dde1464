using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Keeps textures on level geometry at a steady density in world space instead of stretching them to
/// fit each mesh, so a low‑poly box big enough to walk inside doesn't smear its face across its size.
///
/// Repeats the texture a fixed number of times per world unit. The shader already scales UVs by
/// `_BaseMap_ST` (and the other two map slots), so setting those from the object's scale gives uniform
/// density without every prop needing hand-tuned tiling values.
/// </summary>
[ExecuteAlways]
[RequireComponent(typeof(Renderer))]
public class AutoTextureTiling : MonoBehaviour
{
    [Tooltip("Texture repeats per world unit.")]
    public float tilesPerUnit = 0.5f;

    /// <summary>
    /// The URP Lit slots plus _MainTex, so built-in style shaders take the same tiling.
    /// </summary>
    private static readonly int BaseMapST = Shader.PropertyToID("_BaseMap_ST");
    private static readonly int BumpMapST = Shader.PropertyToID("_BumpMap_ST");
    private static readonly int MainTexST = Shader.PropertyToID("_MainTex_ST");

    /// <summary>
    /// A property block keeps the shared material untouched, so objects of any size can share it.
    /// </summary>
    private MaterialPropertyBlock block;

    /// <summary>
    /// ExecuteAlways plus OnValidate re-tiles in the editor whenever a value changes; scaling the
    /// transform alone does not.
    /// </summary>
    private void OnEnable() => Apply();

    private void OnValidate() => Apply();

    public void Apply()
    {
        Renderer renderer = GetComponent<Renderer>();
        if (renderer == null) return;
        if (block == null) block = new MaterialPropertyBlock();

        renderer.GetPropertyBlock(block);

        Vector3 scale = transform.lossyScale;
        // Cube faces span X by Y for the camera, and go out on Z; scale every map by the same density
        // so the side wall reads the same as the panel.
        float u = Mathf.Max(0.01f, Mathf.Abs(scale.x) * tilesPerUnit);
        // V takes the larger of Y and Z so both front and side faces use one value; at 0.5 a 4x2x6
        // box gets 2 by 3 repeats.
        float v = Mathf.Max(0.01f, Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)) * tilesPerUnit);

        // Zero offset in zw so every object starts its texture at the mesh UV origin.
        Vector4 st = new Vector4(u, v, 0f, 0f);
        block.SetVector(BaseMapST, st);
        block.SetVector(BumpMapST, st);
        block.SetVector(MainTexST, st);

        renderer.SetPropertyBlock(block);
    }
}
