// Stand-in for UnityEngine.AnimationCurve and Keyframe: keyed curves evaluated with cubic Hermite tangents, clamped outside the keys.
using System;
using System.Collections.Generic;

namespace UnityEngine;

[Serializable]
public struct Keyframe
{
    /// <summary>
    /// Unity's Keyframe also carries in and out weights and a weighted mode; this stub has none of
    /// them, so Evaluate always uses plain cubic Hermite segments.
    /// </summary>
    public float time, value, inTangent, outTangent;

    public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
    public Keyframe(float time, float value, float inTangent, float outTangent)
    {
        this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
    }
}

[Serializable]
public class AnimationCurve
{
    [SerializeField] Keyframe[] curve;

    public AnimationCurve() { curve = new Keyframe[0]; }
    public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

    public Keyframe[] keys
    {
        get => (Keyframe[])(curve ?? new Keyframe[0]).Clone();
        set { var k = (Keyframe[])(value ?? new Keyframe[0]).Clone(); Array.Sort(k, (a, b) => a.time.CompareTo(b.time)); curve = k; }
    }
    public int length => curve?.Length ?? 0;
    public Keyframe this[int index] => curve[index];

    public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
    {
        if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
        float s = (valueEnd - valueStart) / (timeEnd - timeStart);
        return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, s), new Keyframe(timeEnd, valueEnd, s, 0f));
    }
    public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
        timeStart == timeEnd ? new AnimationCurve(new Keyframe(timeStart, valueStart)) : new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
    public static AnimationCurve Constant(float timeStart, float timeEnd, float value) => Linear(timeStart, value, timeEnd, value);

    public int AddKey(float time, float value)
    {
        var list = new List<Keyframe>(curve ?? new Keyframe[0]);
        if (list.Exists(k => k.time == time)) return -1;
        int i = list.FindIndex(k => k.time > time);
        if (i < 0) i = list.Count;
        float slope = 0f;
        if (i > 0 && i < list.Count) slope = (list[i].value - list[i - 1].value) / (list[i].time - list[i - 1].time);
        list.Insert(i, new Keyframe(time, value, slope, slope));
        curve = list.ToArray();
        return i;
    }
    public int AddKey(Keyframe key)
    {
        var list = new List<Keyframe>(curve ?? new Keyframe[0]);
        if (list.Exists(k => k.time == key.time)) return -1;
        list.Add(key);
        keys = list.ToArray();
        return Array.FindIndex(curve, k => k.time == key.time);
    }
    public void RemoveKey(int index) { var list = new List<Keyframe>(curve); list.RemoveAt(index); curve = list.ToArray(); }

    public float Evaluate(float time)
    {
        int n = length;
        if (n == 0) return 0f;
        // Times before the first key or after the last always clamp to that key's value here,
        // whereas Unity applies the curve's preWrapMode and postWrapMode, which can also loop or
        // ping-pong.
        if (n == 1 || time <= curve[0].time) return curve[0].value;
        if (time >= curve[n - 1].time) return curve[n - 1].value;
        int i = 1;
        while (curve[i].time < time) i++;
        Keyframe k0 = curve[i - 1], k1 = curve[i];
        float dt = k1.time - k0.time;
        if (dt <= 0f) return k1.value;
        if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
        float t = (time - k0.time) / dt, t2 = t * t, t3 = t2 * t;
        return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * k0.outTangent * dt
             + (t3 - t2) * k1.inTangent * dt + (-2f * t3 + 3f * t2) * k1.value;
    }
}
