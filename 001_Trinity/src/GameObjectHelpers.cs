/*
 * Static lookups for named children and for components in children and parents within the
 * transform hierarchy.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameObjectHelpers {
  public static Transform FindChildRecursive(Transform trans, string name) {
    // Depth-first: each child is compared before its descendants are searched, so with children A
    // (holding X) and X, the X under A is returned first.
    for(int i=0; i<trans.childCount; ++i){
      Transform child = trans.GetChild(i);
      if( child.name == name){ return child; }

      Transform recursiveChild = FindChildRecursive( child, name );
      if( null != recursiveChild ){ return recursiveChild; }
    }
    return null;
  }

  public static T GetComponentInSpecificChild<T>(GameObject obj, string childName) where T : Component {
    // Transform.FindChild looks only at direct children, or at a slash-separated path, not the
    // whole tree.
    Transform child = obj.transform.FindChild(childName);
    if(null == child) { return null; }
    return (child.gameObject.GetComponent<T>());
  }

  public static T[] GetComponentsInSpecificChildren<T>(GameObject obj, string childName) where T : Component {
    List<T> children = new List<T>();
    // Passing true includes inactive objects; obj itself is searched too, and matching is by game
    // object name.
    T[] allChildren = obj.GetComponentsInChildren<T>(true);
    foreach(T child in allChildren) {
      if(child.name == childName) {
        children.Add(child);
      }
    }
    return children.ToArray();
  }

  public static UnityEngine.Component GetComponentInParentRecursive(System.Type t, GameObject obj) {
    // The search starts at the parent, so obj's own components are never checked; it returns null
    // once it passes the root.
    if(null == obj.transform.parent) { return null; }
    GameObject parent = obj.transform.parent.gameObject;
    if(null == parent) { return null; }
    Component comp = parent.GetComponent(t);
    if(null != comp) { return comp; }
    return GetComponentInParentRecursive(t,parent);
  }

  public static T GetComponentInParentRecursive<T>(GameObject obj) where T : Component {
    if(null == obj.transform.parent) { return null; }
    GameObject parent = obj.transform.parent.gameObject;
    if(null == parent) { return null; }
    T comp = parent.GetComponent<T>();
    if(null != comp) { return comp; }
    return GetComponentInParentRecursive<T>(parent);
  }
}
