/*
 * DoPost calls GlobalSettings.SetFullScreenTemporarily(false), then the page's WbCanvas.postToWall
 * with the stored ID and data; IDs of zero or below, including the default -1, post nothing.
 */
using UnityEngine;

public class FBPostToWall : MonoBehaviour {
  protected int m_WallPostID = -1;
  protected string m_Data = string.Empty;

  public void SetWallPostID(int WallID) {
    m_WallPostID = WallID;
  }
  public void SetData(string data) {
    m_Data = data;
  }

  public void DoPost() {
    if (m_WallPostID > 0) {
      GlobalSettings.SetFullScreenTemporarily(false);
        Application.ExternalCall("WbCanvas.postToWall", m_WallPostID, m_Data);
    }
  }
}
