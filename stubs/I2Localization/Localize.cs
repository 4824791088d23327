// Stand-in for I2 Localization's Localize component: writes its term's translation into the text of a component on its object (any component with a string "text" property, e.g. TextMeshPro).
using System;
using System.Reflection;
using UnityEngine;

namespace I2.Loc;

public class Localize : MonoBehaviour
{
    public string mTerm = string.Empty;
    public string mTermSecondary = string.Empty;
    [NonSerialized] public string FinalTerm, FinalSecondaryTerm;

    public string Term { get => mTerm; set => SetTerm(value); }
    public string SecondaryTerm { get => mTermSecondary; set => SetTerm(null, value); }

    void OnEnable() => OnLocalize();

    public void SetTerm(string primary) => SetTerm(primary, null);
    public void SetTerm(string primary, string secondary)
    {
        if (!string.IsNullOrEmpty(primary)) mTerm = primary;
        if (!string.IsNullOrEmpty(secondary)) mTermSecondary = secondary;
        OnLocalize(true);
    }

    public void OnLocalize(bool Force = false)
    {
        if (!Force && (!enabled || !gameObject.activeInHierarchy)) return;
        FinalTerm = mTerm; FinalSecondaryTerm = mTermSecondary;
        string text = string.IsNullOrEmpty(mTerm) ? null : LocalizationManager.GetTranslation(mTerm);
        string font = string.IsNullOrEmpty(mTermSecondary) ? null : LocalizationManager.GetTranslation(mTermSecondary);
        // Uses the first other component with a public, writable string "text" property. I2
        // instead goes through the localize targets it has registered for known component types.
        foreach (var c in GetComponents<Component>())
        {
            if (c == this) continue;
            var tp = c.GetType().GetProperty("text", BindingFlags.Public | BindingFlags.Instance);
            if (tp == null || tp.PropertyType != typeof(string) || !tp.CanWrite) continue;
            if (text != null) tp.SetValue(c, text);
            var fp = c.GetType().GetProperty("font", BindingFlags.Public | BindingFlags.Instance);
            if (!string.IsNullOrEmpty(font) && fp != null && fp.CanWrite)
            {
                var asset = Resources.Load(font, fp.PropertyType);
                if (asset != null) fp.SetValue(c, asset);
            }
            return;
        }
    }
}
