// Stand-in for EZ GUI / SpriteManager 2 sprites (SpriteRoot, SimpleSprite, SpriteBase, AutoSpriteBase, PackedSprite): keeps size, colour, anchor and visibility; draws nothing (their MeshRenderer is kept, as in the kit).
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public abstract class SpriteRoot : MonoBehaviour
{
    public enum ANCHOR_METHOD { UPPER_LEFT, UPPER_CENTER, UPPER_RIGHT, MIDDLE_LEFT, MIDDLE_CENTER, MIDDLE_RIGHT, BOTTOM_LEFT, BOTTOM_CENTER, BOTTOM_RIGHT, TEXTURE_OFFSET }

    public float width;
    public float height;
    public Color color = Color.white;
    public ANCHOR_METHOD anchor = ANCHOR_METHOD.MIDDLE_CENTER;
    public bool hideAtStart;
    public bool persistent;
    public Camera renderCamera;
    protected bool m_hidden;
    protected Color m_transitionColor = Color.white;
    protected Texture m_texture;
    protected Vector2 m_lowerLeftPixel;
    protected Vector2 m_pixelDimensions;

    protected virtual void Awake()
    {
        if (hideAtStart)
            m_hidden = true;
    }

    public virtual void Start() { }

    protected virtual void OnEnable() { }

    protected virtual void OnDisable() { }

    public virtual Color Color
    {
        get { return color; }
        set { SetColor(value); }
    }

    /// <summary>
    /// This stub only stores the colour, unlike EZ GUI, which also recolours the sprite's mesh.
    /// </summary>
    public virtual void SetColor(Color c)
    {
        color = c;
    }

    public virtual Color TransitionColor
    {
        get { return m_transitionColor; }
        set { m_transitionColor = value; }
    }

    /// <summary>
    /// This stub only records the flag, unlike EZ GUI, which also hides the sprite's renderer.
    /// </summary>
    public virtual void Hide(bool tf)
    {
        m_hidden = tf;
    }

    public bool IsHidden()
    {
        return m_hidden;
    }

    public virtual void SetSize(float w, float h)
    {
        width = w;
        height = h;
    }

    public virtual void CalcSize()
    {
        if (m_pixelDimensions.x > 0f && m_pixelDimensions.y > 0f && (width <= 0f || height <= 0f))
            SetSize(m_pixelDimensions.x, m_pixelDimensions.y);
    }

    public ANCHOR_METHOD Anchor
    {
        get { return anchor; }
        set { SetAnchor(value); }
    }

    public virtual void SetAnchor(ANCHOR_METHOD a)
    {
        anchor = a;
    }

    public Camera RenderCamera
    {
        get { return renderCamera; }
    }

    public void SetTexture(Texture tex)
    {
        m_texture = tex;
    }

    public void SetLowerLeftPixel(int x, int y)
    {
        m_lowerLeftPixel = new Vector2(x, y);
    }

    public void SetPixelDimensions(int x, int y)
    {
        m_pixelDimensions = new Vector2(x, y);
    }

    // Screen-space rectangle of the sprite, from its anchor, size and the render camera (world units when there is none).
    public Rect GetScreenRect()
    {
        Vector3 p = transform.position;
        float left = p.x, bottom = p.y;
        switch (anchor)
        {
            case ANCHOR_METHOD.UPPER_CENTER: case ANCHOR_METHOD.MIDDLE_CENTER: case ANCHOR_METHOD.BOTTOM_CENTER: left -= width * 0.5f; break;
            case ANCHOR_METHOD.UPPER_RIGHT: case ANCHOR_METHOD.MIDDLE_RIGHT: case ANCHOR_METHOD.BOTTOM_RIGHT: left -= width; break;
        }
        switch (anchor)
        {
            case ANCHOR_METHOD.UPPER_LEFT: case ANCHOR_METHOD.UPPER_CENTER: case ANCHOR_METHOD.UPPER_RIGHT: bottom -= height; break;
            case ANCHOR_METHOD.MIDDLE_LEFT: case ANCHOR_METHOD.MIDDLE_CENTER: case ANCHOR_METHOD.MIDDLE_RIGHT: bottom -= height * 0.5f; break;
        }
        if (renderCamera == null)
            return new Rect(left, bottom, width, height);
        Vector3 a = renderCamera.WorldToScreenPoint(new Vector3(left, bottom, p.z));
        Vector3 b = renderCamera.WorldToScreenPoint(new Vector3(left + width, bottom + height, p.z));
        return Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
    }
}

public class SimpleSprite : SpriteRoot
{
    public bool autocalculatePixelDimensions;
}

public abstract class SpriteBase : SpriteRoot
{
    protected string m_curAnimName;
    protected int m_curAnimIndex = -1;
    protected bool m_animating;

    public virtual void PlayAnim(string name)
    {
        m_curAnimName = name;
        m_curAnimIndex = -1;
        m_animating = true;
    }
}

[System.Serializable]
public class TextureAnim
{
    public string name;

    public TextureAnim() { }

    public TextureAnim(string n)
    {
        name = n;
    }
}

public abstract class AutoSpriteBase : SpriteBase
{
}

public class PackedSprite : AutoSpriteBase
{
}

public class SpriteFont
{
    public TextAsset fontDef;

    public SpriteFont(TextAsset def)
    {
        fontDef = def;
    }
}

public struct Rect3D
{
    public Vector3 topLeft;
    public Vector3 topRight;
    public Vector3 bottomLeft;

    public Rect3D(Vector3 tl, Vector3 tr, Vector3 bl)
    {
        topLeft = tl;
        topRight = tr;
        bottomLeft = bl;
    }

    public static Rect3D MultFast(Rect3D rect, Matrix4x4 matrix)
    {
        return new Rect3D(matrix.MultiplyPoint3x4(rect.topLeft), matrix.MultiplyPoint3x4(rect.topRight), matrix.MultiplyPoint3x4(rect.bottomLeft));
    }
}
