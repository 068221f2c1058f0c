// Stand-in for EZ GUI SpriteText (bitmap-font text label): keeps text, colour, font settings and layout measures; draws nothing (its MeshRenderer is kept, as in the kit).
using System.Text.RegularExpressions;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class SpriteText : MonoBehaviour
{
    public enum Anchor_Pos { Upper_Left, Upper_Center, Upper_Right, Middle_Left, Middle_Center, Middle_Right, Lower_Left, Lower_Center, Lower_Right }

    // Width of one glyph relative to the character size (bitmap fonts are drawn about half as wide as tall).
    const float GlyphAspect = 0.5f;
    static readonly Regex s_colorTag = new Regex(@"\[#[0-9a-fA-F]{6}([0-9a-fA-F]{2})?\]");

    public string text = "";
    public float offsetX;
    public float characterSize = 1f;
    public float characterSpacing = 1f;
    public float lineSpacing = 1.1f;
    public Anchor_Pos anchor = Anchor_Pos.Upper_Left;
    public TextAsset font;
    public Color color = Color.white;
    public Color transitionColor = Color.white;
    public float maxWidth;
    public bool multiline = true;
    public bool parseColorTags = true;
    public bool hideAtStart;
    public bool persistent;
    public Camera renderCamera;
    protected bool m_hidden;
    protected SpriteFont m_spriteFont;
    protected Material m_fontMaterial;
    protected bool m_clipped;
    protected Rect3D m_clippingRect;

    protected virtual void Awake()
    {
        if (hideAtStart)
            m_hidden = true;
    }

    public virtual void Start() { }

    public string Text
    {
        get { return text; }
        set { text = value ?? ""; UpdateMesh(); }
    }

    // The text as displayed: colour tags removed.
    string DisplayString
    {
        get { return parseColorTags ? s_colorTag.Replace(text ?? "", "") : (text ?? ""); }
    }

    public Color Color
    {
        get { return color; }
        set { SetColor(value); }
    }

    public void SetColor(Color c)
    {
        color = c;
    }

    public bool Persistent
    {
        get { return persistent; }
        set { persistent = value; }
    }

    public Camera RenderCamera
    {
        get { return renderCamera; }
    }

    public float CharacterSpacing
    {
        get { return characterSpacing; }
        set { characterSpacing = value; }
    }

    public void SetCharacterSize(float size)
    {
        characterSize = size;
    }

    public void SetLineSpacing(float spacing)
    {
        lineSpacing = spacing;
    }

    public void SetFont(TextAsset newFont, Material fontMaterial)
    {
        font = newFont;
        m_spriteFont = newFont != null ? new SpriteFont(newFont) : null;
        m_fontMaterial = fontMaterial;
    }

    public void SetFont(SpriteFont newFont, Material fontMaterial)
    {
        m_spriteFont = newFont;
        font = newFont != null ? newFont.fontDef : null;
        m_fontMaterial = fontMaterial;
    }

    public void Hide(bool tf)
    {
        m_hidden = tf;
    }

    public bool IsHidden()
    {
        return m_hidden;
    }

    /// <summary>
    /// The body is empty in this stub, unlike EZ GUI, which rebuilds the text mesh here, so setting
    /// Text shows nothing.
    /// </summary>
    public void UpdateMesh()
    {
    }

    // Distance from one line's baseline to the next.
    public float LineSpan
    {
        get { return characterSize * lineSpacing; }
    }

    /// <summary>
    /// Every glyph has this one width in this stub, unlike EZ GUI, which measures each character
    /// from the font definition, so widths and wraps here are estimates.
    /// </summary>
    float GlyphWidth
    {
        get { return characterSize * GlyphAspect * characterSpacing; }
    }

    // Lines after breaking on newlines and, for multiline text with a maxWidth, word-wrapping.
    string[] DisplayLines()
    {
        string[] raw = DisplayString.Split('\n');
        if (!multiline || maxWidth <= 0f || GlyphWidth <= 0f)
            return raw;
        int maxChars = Mathf.Max(1, (int)(maxWidth / GlyphWidth));
        var lines = new System.Collections.Generic.List<string>();
        foreach (string line in raw)
        {
            string rest = line;
            while (rest.Length > maxChars)
            {
                int cut = rest.LastIndexOf(' ', maxChars);
                if (cut <= 0) cut = maxChars;
                lines.Add(rest.Substring(0, cut));
                rest = rest.Substring(cut).TrimStart(' ');
            }
            lines.Add(rest);
        }
        return lines.ToArray();
    }

    public int GetDisplayLineCount()
    {
        return DisplayLines().Length;
    }

    public float GetFullWidth()
    {
        float w = 0f;
        foreach (string line in DisplayString.Split('\n'))
            w = Mathf.Max(w, line.Length * GlyphWidth);
        return w;
    }

    public float TotalWidth
    {
        get
        {
            float w = 0f;
            foreach (string line in DisplayLines())
                w = Mathf.Max(w, line.Length * GlyphWidth);
            return w;
        }
    }

    public Rect3D ClippingRectText
    {
        get { return m_clippingRect; }
        set { m_clippingRect = value; m_clipped = true; }
    }

    public void UnclipText()
    {
        m_clipped = false;
    }
}
