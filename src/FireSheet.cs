using UnityEngine;
 
/// <summary>
/// Fire as something you can walk through. This spreads a number of little flame quads across a
/// strip, some in front and some behind, to make one wide, irregular wall of flame in a single draw.
///
/// Each flame carries its own phase, speed, height and sway, so it never reads as a pattern repeating.
/// <see cref="Heat"/> is handed to the shader, for holding the line lit or letting it die.
/// </summary>
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class FireSheet : MonoBehaviour
{
	static readonly int HeatId = Shader.PropertyToID("_Heat");

	public float Heat { get; private set; } = 1f;

	MeshRenderer rend;
	MaterialPropertyBlock block;

	public static FireSheet Build(Transform parent, Vector3 worldCentre, float width, float depth,
		int count, float height = 1f)
	{
		var holder = new GameObject("Fire", typeof(MeshFilter), typeof(MeshRenderer));
		holder.transform.SetParent(parent, true);
		holder.transform.position = worldCentre;
		holder.transform.rotation = Quaternion.identity;
		// Cancel the parent's scale, so a container dropped into a scaled scene still fits.
		Vector3 s = parent != null ? parent.lossyScale : Vector3.one;
		holder.transform.localScale = new Vector3(
			1f / Mathf.Max(0.0001f, s.x), 1f / Mathf.Max(0.0001f, s.y), 1f / Mathf.Max(0.0001f, s.z));

		var sheet = holder.AddComponent<FireSheet>();
		sheet.Make(width, depth, count, height);
		return sheet;
	}

	void Make(float width, float depth, int count, float height)
	{
		var mf = GetComponent<MeshFilter>();
		rend = GetComponent<MeshRenderer>();
		block = new MaterialPropertyBlock();

		// A count below one still builds one flame.
		count = Mathf.Max(1, count);
		var verts = new Vector3[count * 4];
		var uvs = new Vector2[count * 4];
		var uv2 = new Vector4[count * 4];
		var tris = new int[count * 6];

		for (int i = 0; i < count; i++)
		{
			// Spread across the width, with a little irregular nudge so it is not a comb, and put
			// every other one behind so the sheet has depth rather than being a flat card.
			float along = count == 1 ? 0.5f : (i + 0.5f) / count;
			bool back = i % 2 == 1;
			float x = (along - 0.5f) * width + Random.Range(-0.12f, 0.12f);
			// Back flames sit behind the centre line and front ones in front, so the two rows
			// never cross.
			float z = back ? depth * Random.Range(0.10f, 0.40f) : -depth * Random.Range(0.05f, 0.35f);
			var centre = new Vector3(x, 0f, z);

			float phase = Random.value;
			float speed = Random.Range(0.75f, 1.25f);
			float flameHeight = height * Random.Range(0.6f, 1.25f) * (back ? 0.8f : 1.0f);
			float sway = Random.Range(0.6f, 1.4f);
			// Per-flame values go in the second UV set for the shader; all four corners get the
			// same cell so the quad moves as one.
			var cell = new Vector4(phase, speed, flameHeight, sway);

			int v = i * 4;
			// All four corners start at the same point; the shader spreads them into a quad using
			// the first UVs.
			for (int c = 0; c < 4; c++) { verts[v + c] = centre; uv2[v + c] = cell; }
			uvs[v + 0] = new Vector2(0, 0);
			uvs[v + 1] = new Vector2(1, 0);
			uvs[v + 2] = new Vector2(1, 1);
			uvs[v + 3] = new Vector2(0, 1);

			int t = i * 6;
			tris[t + 0] = v + 0; tris[t + 1] = v + 2; tris[t + 2] = v + 1;
			tris[t + 3] = v + 0; tris[t + 4] = v + 3; tris[t + 5] = v + 2;
		}

		var mesh = new Mesh { name = "FireSheet" };
		mesh.vertices = verts;
		mesh.SetUVs(0, uvs);
		mesh.SetUVs(1, uv2);
		mesh.triangles = tris;
		// The bounds are set by hand because every vertex sits at its centre; the mesh's own
		// bounds would be flat and get the fire culled while still on screen.
		mesh.bounds = new Bounds(Vector3.zero,
			new Vector3(width + 2f, height * 3f + 2f, depth + 2f));
		mf.sharedMesh = mesh;

		rend.sharedMaterial = Shared();
		rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		rend.receiveShadows = false;
		rend.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
	}

	// A sheet that Build made owns its mesh, so the mesh goes with it.
	void OnDestroy()
	{
		if (rend != null) Destroy(GetComponent<MeshFilter>().sharedMesh);
	}

	/// <summary>0 is cold, 1 is the full lit wall.</summary>
	public void SetHeat(float heat)
	{
		Heat = Mathf.Clamp01(heat);
		// A sheet made some other way than Build has no renderer cached yet; Heat is stored but
		// nothing is sent.
		if (rend == null) return;
		// Reads the current block first so other properties set on it are kept.
		rend.GetPropertyBlock(block);
		block.SetFloat(HeatId, Heat);
		rend.SetPropertyBlock(block);
	}

	static Material shared;

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
	static void Forget()
	{
		// A Material is a Unity object that can be destroyed between domain reloads while this static
		// still holds it. Forget it so the next fire rebuilds rather than handing back something dead.
		shared = null;
	}

	static Material Shared()
	{
		if (shared != null) return shared;
		shared = Resources.Load<Material>("M_Fire");
		if (shared == null)
		{
			// Fallback so the fire reads correctly even where the authored asset is unavailable.
			shared = new Material(Shader.Find("Platformer/Fire")) { name = "M_Fire", enableInstancing = true };
		}
		return shared;
	}
}
