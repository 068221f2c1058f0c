/*
 * Once SetReady starts UpdateVertices, each pass sets every vertex to its baseHeight point with y
 * raised by scale times the sine of time times speed plus that point's x+y+z. It then writes the
 * mesh and recomputes normals. Quality level 0 skips this and rechecks each second, levels 1 and 2
 * update every 0.1 s, and higher levels update every frame.
 */
using UnityEngine;
using System.Collections;

class SinusCurveModifier : MonoBehaviour {  

  private Mesh mesh;
  private Vector3[] baseHeight = new Vector3[0];
  private Vector3[] vertices = new Vector3[0];
  public float scale = 10.0f;
  public float speed = 1.0f;

	void Start () {

	}

  void SetReady() {
    StartCoroutine("UpdateVertices");
  }

  IEnumerator UpdateVertices() {
    while (true) {
      int curQualityLevel = QualitySettings.GetQualityLevel();
      if (curQualityLevel > 0) {
        for (int i = 0; i < vertices.Length; i++) {
          Vector3 vertex = baseHeight[i];
          vertex.y += Mathf.Sin(Time.time * speed + baseHeight[i].x
            + baseHeight[i].y + baseHeight[i].z) * scale;
          vertices[i] = vertex;
        }
        mesh.vertices = vertices;
        mesh.RecalculateNormals();
      }

      if (curQualityLevel > 2) {
        yield return null;
      } else if (curQualityLevel > 0) {
        yield return new WaitForSeconds(0.1f);
      } else {
        yield return new WaitForSeconds(1.0f);
      }
    }
  }
}
