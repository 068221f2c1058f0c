/*
 * Draws a texture at the mouse position in OnGUI in place of the system cursor, which is shown
 * only while the custom one is off. A persistent instance survives scene loads and later
 * persistent copies destroy themselves. The EnableCustomCursor message turns the custom cursor on
 * or off.
 */
using UnityEngine;

public class CustomCursor : MonoBehaviour
{
    /// <summary>
    /// Static, so it is shared by every instance and marks that a persistent cursor already exists.
    /// </summary>
    private static bool m_Init;

    public Texture2D m_CursorImage;
    public int m_CursorWidth;
    public int m_CursorHeight;
    public bool m_Persistent;

    /// <summary>
    /// Cursor isn't neccissary in editor mode
    /// </summary>
    public bool m_DisableInEditor = true;

    /// <summary>
    /// Enabled flag.
    /// </summary>
    private bool m_enabled;

    /// <summary>
    /// Focus flag.
    /// </summary>
    private bool m_focus = true;

    private bool m_CustomEnabled = true;

    private void Awake()
    {
        if(m_Persistent)
        {
            if(!m_Init)
            {
                transform.parent = null;
                DontDestroyOnLoad(gameObject);
                m_Init = true;
            }
            else
            {
                // Only the first persistent instance is kept; any later one is removed at once,
                // along with its whole GameObject.
                DestroyImmediate(gameObject);
            }
        }
    }

    private void OnEnable()
    {    
        // The m_enabled flag keeps the listener from being added twice, or removed when it was
        // never added.
        if( m_enabled ) { return; }
        m_enabled = true;
        Messenger<bool>.AddListener( gameObject, "EnableCustomCursor", OnEnableCustomCursor );
    }

    private void OnDisable()
    {
        if( !m_enabled ) { return; }
        m_enabled = false;
        Messenger<bool>.RemoveListener( gameObject, "EnableCustomCursor", OnEnableCustomCursor );
    }

    private void Start()
    {
        UpdateShowCursor();
    }

    private void OnEnableCustomCursor( ref bool enable )
    {
        m_CustomEnabled = enable;
        UpdateShowCursor();
    }

    private void UpdateShowCursor()
    {
        // The system cursor is shown exactly when the custom one is hidden, so only one of them is
        // drawn.
        Screen.showCursor = CustomCursorHidden();
    }

    private bool CustomCursorHidden()
    {
        return ( null == m_CursorImage || ( m_DisableInEditor && Application.isEditor ) || !m_CustomEnabled );
    }

    /// <summary>
    /// Executed by Unity to draw the GUI.
    /// </summary>
    private void OnGUI()
    {
        if( !m_focus || CustomCursorHidden() )
        {
            return;
        }

        //the mouse should not be on the level above the viewport
        if (Input.mousePosition.x < 0f || Input.mousePosition.y > Screen.height)
        {
            return;
        }
        else
        {
            // GUI space has y pointing down while Input.mousePosition has y pointing up, so the
            // top edge is Screen.height minus the mouse y.
            GUI.DrawTexture(
                new Rect(Input.mousePosition.x, Screen.height - Input.mousePosition.y, m_CursorWidth, m_CursorHeight),
                m_CursorImage);
        }
    }
}
