using System.Collections.Generic;
using UnityEngine;

// Gives the open scene some life: a slow, irregular breeze through the foliage.
//
// This rotates each tree about its own pivot. Modest amplitude, and bigger trees
// damped a little, because a tall tree leaning four degrees reads as a thrashing tree.
//
// Each tree gets its own phase from its position, so the forest does not move
// in lockstep.
public class TreeSway : MonoBehaviour
{
    // The parent whose children are swayed. If unset, this object is used.
    [Header("What sways")]
    [Tooltip("Everything under here whose name starts with one of the prefixes below.")]
    public Transform root;

    public string[] namePrefixes = { "trees_", "tree_single_" };

    [Header("Breeze")]
    [Tooltip("Lean at rest, in degrees. A couple of degrees reads as a breeze at this distance.")]
    public float swayAngle = 2.2f;
    [Tooltip("Full lean cycles per second.")]
    public float swaySpeed = 0.42f;
    [Tooltip("A second, faster ripple layered on so the motion is not a clean metronome.")]
    public float flutterAngle = 0.7f;
    public float flutterSpeed = 1.35f;

    [Header("Gusts")]
    [Tooltip("How far the gust pulls the strength up and down, as a fraction of the lean.")]
    [Range(0f, 1f)]
    public float gustDepth = 0.45f;
    public float gustSpeed = 0.13f;

    [Header("Size")]
    [Tooltip("Bigger trees lean a little less, the way heavy timber does.")]
    [Range(0f, 1f)]
    public float sizeDamping = 0.35f;

    private Transform[] trees;
    private Quaternion[] restRotations;
    private float[] phases;
    private float[] weights;

    void Start()
    {
        if (root == null) root = transform;

        var found = new List<Transform>();
        foreach (Transform child in root)
        {
            if (Matches(child.name)) found.Add(child);
        }
        trees = found.ToArray();

        restRotations = new Quaternion[trees.Length];
        phases = new float[trees.Length];
        weights = new float[trees.Length];

        // Starting above zero keeps the division below finite when every tree has zero height
        // scale.
        float maxScale = 0.01f;
        for (int i = 0; i < trees.Length; i++)
        {
            maxScale = Mathf.Max(maxScale, trees[i].localScale.y);
        }

        for (int i = 0; i < trees.Length; i++)
        {
            restRotations[i] = trees[i].rotation;

            // Position decorrelates neighbouring trees.
            Vector3 p = trees[i].position;
            // Wrapping into 0..2π keeps the phase small far from the origin, e.g. x=10, z=0 gives
            // 3.7.
            phases[i] = Mathf.Repeat(p.x * 0.37f + p.z * 0.71f, Mathf.PI * 2f);

            float size = Mathf.Clamp01(trees[i].localScale.y / maxScale);
            // A tree at the largest scale leans by 1 - sizeDamping, e.g. 0.65 of the full angle at
            // the default 0.35.
            weights[i] = Mathf.Lerp(1f, 1f - sizeDamping, size);
        }
    }

    void Update()
    {
        if (trees == null || trees.Length == 0) return;

        float t = Time.time;
        // At the default depth 0.45 the main lean swings between 0.55 and 1.45 of swayAngle, about
        // every 7.7 seconds.
        float gust = 1f + gustDepth * Mathf.Sin(t * gustSpeed * Mathf.PI * 2f);

        for (int i = 0; i < trees.Length; i++)
        {
            Transform tr = trees[i];
            // A tree destroyed after Start leaves a null entry that is skipped.
            if (tr == null) continue;

            float ph = phases[i];
            float breeze = Mathf.Sin(t * swaySpeed * Mathf.PI * 2f + ph) * swayAngle * gust
                         + Mathf.Sin(t * flutterSpeed * Mathf.PI * 2f + ph * 1.7f) * flutterAngle;
            breeze *= weights[i];

            // Lean about two axes so the motion is a sway, not a cartwheel.
            Quaternion lean = Quaternion.AngleAxis(breeze, Vector3.forward)
                            * Quaternion.AngleAxis(breeze * 0.35f, Vector3.right);

            // Applying the lean in world space on top of the captured rest rotation means each
            // frame replaces the last lean instead of adding to it.
            tr.rotation = lean * restRotations[i];
        }
    }

    bool Matches(string name)
    {
        foreach (string p in namePrefixes)
        {
            // Empty prefixes are ignored, since every name starts with the empty string.
            if (!string.IsNullOrEmpty(p) && name.StartsWith(p)) return true;
        }
        return false;
    }
}
