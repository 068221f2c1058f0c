/*
 * Swaps the renderer's main texture when a ChangeTeamTexture message with a team number arrives on
 * this GameObject.
 */
using UnityEngine;

public class ChangeTeamTexture : MonoBehaviour 
{
    public Texture m_Team0Texture;
    public Texture m_Team1Texture;

    public virtual void OnEnable()
    {
        Messenger<int>.AddListener(this.gameObject, MsgKeys.ChangeTeamTexture, OnChangeTeamTexture);
    }

    public virtual void OnDisable()
    {
        Messenger<int>.RemoveListener(this.gameObject, MsgKeys.ChangeTeamTexture, OnChangeTeamTexture);
    }

    void OnChangeTeamTexture(ref int Team)
    {
        // Light team gets m_Team0Texture; every other value, neutral included, gets
        // m_Team1Texture, and a null texture leaves the material as it is.
        if (Team == TeamManager.LightTeamID)
        {
            if (null != m_Team0Texture)
            {
                renderer.material.SetTexture("_MainTex", m_Team0Texture);
            }
        }
        else
        {
            if (null != m_Team1Texture)
            {
                renderer.material.SetTexture("_MainTex", m_Team1Texture);
            }
        }
    }
}
