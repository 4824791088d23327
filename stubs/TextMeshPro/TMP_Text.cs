// Stand-in for TextMeshPro's text components: they hold the text and its look; SetText formats numbers as TextMeshPro does; nothing is drawn.
using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }
    /// <summary>
    /// TextMeshPro gives these options combined horizontal and vertical bit values and has many
    /// more members. Here they count 0 to 9, so an int cast to or from them does not match
    /// TextMeshPro.
    /// </summary>
    public enum TextAlignmentOptions { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight, Justified }
    public enum TextRenderFlags { DontRender = 0, Render = 255 }

    public class TMP_FontAsset : ScriptableObject
    {
        public Material material;
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public int vertexIndex;
        public int materialReferenceIndex;
        public bool isVisible;
    }

    public struct TMP_MeshInfo
    {
        public Mesh mesh;
        public Vector3[] vertices;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[8];
        public TMP_MeshInfo[] meshInfo = Array.Empty<TMP_MeshInfo>();
        public TMP_Text textComponent;
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected FontStyles m_fontStyle;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected Color32 m_outlineColor = new Color32(0, 0, 0, 255);
        [SerializeField] protected float m_outlineWidth;
        [SerializeField] protected bool m_enableWordWrapping = true;
        [SerializeField] protected TextRenderFlags m_renderMode = TextRenderFlags.Render;
        [NonSerialized] TMP_TextInfo info;

        public bool havePropertiesChanged { get; set; } = true;

        T Changed<T>(T v) { havePropertiesChanged = true; return v; }
        public virtual string text { get => m_text; set { if (m_text != value) m_text = Changed(value ?? ""); } }
        public override Color color { get => m_Color; set { if (m_Color != value) m_Color = Changed(value); } }
        public float alpha { get => m_Color.a; set { var c = m_Color; c.a = value; color = c; } }
        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = Changed(value); }
        public float fontSize { get => m_fontSize; set => m_fontSize = Changed(value); }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = Changed(value); }
        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = Changed(value); }
        public Color32 outlineColor { get => m_outlineColor; set => m_outlineColor = Changed(value); }
        public float outlineWidth { get => m_outlineWidth; set => m_outlineWidth = Changed(value); }
        public bool enableWordWrapping { get => m_enableWordWrapping; set => m_enableWordWrapping = Changed(value); }
        public TextRenderFlags renderMode { get => m_renderMode; set => m_renderMode = value; }
        // A copy made by Instantiate gets its own.
        public TMP_TextInfo textInfo => info != null && ReferenceEquals(info.textComponent, this) ? info : info = new TMP_TextInfo { textComponent = this };

        // The text is taken in as it is now, as TextMeshPro copies it into its own buffer.
        public void SetText(string sourceText) { m_text = sourceText == null ? "" : new string(sourceText.AsSpan()); havePropertiesChanged = true; }
        public void SetText(StringBuilder sourceText) => SetText(sourceText?.ToString());
        public void SetText(string format, float arg0) => SetText(Format(format, arg0, 0f, 0f));
        public void SetText(string format, float arg0, float arg1) => SetText(Format(format, arg0, arg1, 0f));
        public void SetText(string format, float arg0, float arg1, float arg2) => SetText(Format(format, arg0, arg1, arg2));

        // "{n}" puts argument n rounded to a whole number, "{n:d}" puts it with d decimals.
        static string Format(string format, float a0, float a1, float a2)
        {
            if (format == null) return "";
            var sb = new StringBuilder(format.Length + 16);
            for (int i = 0; i < format.Length; i++)
            {
                int close = format[i] == '{' ? format.IndexOf('}', i) : -1;
                if (close > i + 1 && format[i + 1] >= '0' && format[i + 1] <= '2')
                {
                    var spec = format.Substring(i + 2, close - i - 2);
                    int decimals = 0;
                    if (spec.Length == 0 || spec[0] == ':' && int.TryParse(spec.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out decimals))
                    {
                        float v = format[i + 1] == '0' ? a0 : format[i + 1] == '1' ? a1 : a2;
                        // Through decimal so the float's shown digits are rounded (6.345f to 2 places is 6.35).
                        bool dec = Math.Abs(v) < 1e27f && decimals <= 20;
                        string s = dec ? Math.Round((decimal)v, decimals, MidpointRounding.AwayFromZero).ToString("F" + decimals, CultureInfo.InvariantCulture)
                                       : v.ToString("F" + decimals, CultureInfo.InvariantCulture);
                        sb.Append(s.StartsWith("-") && s.Trim('-', '0', '.') == "" ? s.Substring(1) : s);
                        i = close;
                        continue;
                    }
                }
                sb.Append(format[i]);
            }
            return sb.ToString();
        }

        // Lays the text out as characters (four vertices each) without building a mesh.
        public void ForceMeshUpdate()
        {
            var ti = textInfo;
            int n = m_text.Length;
            if (ti.characterInfo.Length < n) Array.Resize(ref ti.characterInfo, Math.Max(n, ti.characterInfo.Length * 2));
            for (int i = 0; i < n; i++)
                ti.characterInfo[i] = new TMP_CharacterInfo { character = m_text[i], index = i, vertexIndex = 4 * i, isVisible = !char.IsWhiteSpace(m_text[i]) };
            ti.characterCount = n;
            havePropertiesChanged = false;
        }
        public virtual void UpdateGeometry(Mesh mesh, int index) { }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text { }

    public class TextMeshProUGUI : TMP_Text { }
}
