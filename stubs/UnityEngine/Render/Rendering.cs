// Stand-in for the Unity engine: UnityEngine.Rendering (enums, Volume, VolumeProfile, volume parameters) and
// UnityEngine.Rendering.Universal (Vignette, ColorAdjustments, UniversalAdditionalCameraData). Values are kept;
// no post-processing happens. Headless; no drawing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }

    public abstract class VolumeParameter
    {
        /// <summary>Whether this value takes part in blending (set by Override).</summary>
        public bool overrideState { get; set; }
    }

    public class VolumeParameter<T> : VolumeParameter
    {
        protected T m_Value;

        public VolumeParameter() { }
        public VolumeParameter(T value, bool overrideState = false) { m_Value = value; this.overrideState = overrideState; }

        public virtual T value { get => m_Value; set => m_Value = value; }

        /// <summary>Marks the parameter overridden and sets its value.</summary>
        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }

        public static implicit operator T(VolumeParameter<T> prop) => prop.m_Value;
    }

    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    /// <summary>A float kept within [min, max].</summary>
    public class ClampedFloatParameter : FloatParameter
    {
        public float min, max;
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min;
            this.max = max;
            m_Value = Math.Clamp(value, min, max);
        }
        public override float value { get => m_Value; set => m_Value = Math.Clamp(value, min, max); }
    }

    public class ColorParameter : VolumeParameter<Color>
    {
        public ColorParameter(Color value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active { get; set; } = true;

        /// <summary>This component's parameters (its VolumeParameter fields and properties).</summary>
        public IEnumerable<VolumeParameter> parameters
        {
            get
            {
                // Only public properties are scanned, so a parameter held in a public field is not
                // listed; Unity's own volume components declare their parameters as public fields
                // and find them that way.
                foreach (var p in GetType().GetProperties())
                    if (typeof(VolumeParameter).IsAssignableFrom(p.PropertyType) && p.GetIndexParameters().Length == 0)
                        if (p.GetValue(this) is VolumeParameter v) yield return v;
            }
        }

        public void SetAllOverridesTo(bool state)
        {
            foreach (var p in parameters) p.overrideState = state;
        }
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>Adds a new component of type T (one per type); overrides marks all its parameters overridden.</summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            if (Has<T>()) throw new InvalidOperationException("Component already exists in the volume");
            T c = CreateInstance<T>();
            c.SetAllOverridesTo(overrides);
            components.Add(c);
            return c;
        }

        public bool Has<T>() where T : VolumeComponent
        {
            foreach (var c in components) if (c is T) return true;
            return false;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components) if (c is T t) { component = t; return true; }
            component = null;
            return false;
        }

        public void Remove<T>() where T : VolumeComponent => components.RemoveAll(c => c is T);
    }

    public class Volume : MonoBehaviour
    {
        public bool isGlobal { get; set; } = true;
        public float priority { get; set; }
        public float weight { get => w; set => w = Math.Clamp(value, 0f, 1f); }
        float w = 1f;
        public float blendDistance { get; set; }
        public VolumeProfile sharedProfile { get; set; }
        /// <summary>Same profile as sharedProfile (no per-volume copy is made here).</summary>
        public VolumeProfile profile { get => sharedProfile; set => sharedProfile = value; }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum CameraOverrideOption { Off = 0, On = 1, UsePipelineSettings = 2 }

    public sealed class Vignette : VolumeComponent
    {
        public ColorParameter color { get; } = new ColorParameter(Color.black);
        public ClampedFloatParameter intensity { get; } = new ClampedFloatParameter(0f, 0f, 1f);
        public ClampedFloatParameter smoothness { get; } = new ClampedFloatParameter(0.2f, 0.01f, 1f);
    }

    public sealed class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure { get; } = new FloatParameter(0f);
        public ClampedFloatParameter contrast { get; } = new ClampedFloatParameter(0f, -100f, 100f);
        public ClampedFloatParameter hueShift { get; } = new ClampedFloatParameter(0f, -180f, 180f);
        public ClampedFloatParameter saturation { get; } = new ClampedFloatParameter(0f, -100f, 100f);
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public bool renderPostProcessing { get; set; }
        public bool renderShadows { get; set; } = true;
        public CameraOverrideOption requiresColorOption { get; set; } = CameraOverrideOption.UsePipelineSettings;
        public CameraOverrideOption requiresDepthOption { get; set; } = CameraOverrideOption.UsePipelineSettings;
    }
}

namespace UnityEngine.UIElements
{
    /// <summary>A UI Toolkit style sheet asset (only referenced by the editor readme; holds nothing).</summary>
    public class StyleSheet : ScriptableObject { }
}
