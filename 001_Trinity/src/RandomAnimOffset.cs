using UnityEngine;

public class RandomAnimOffset : MonoBehaviour {

    public float m_MinAnimationOffsetValue = 0.8f;
    public float m_MaxAnimationOffsetValue = 1.3f;
  
	// Use this for initialization
	protected void Start () {

        // Each check relies on the one before, since the clip's name is needed to look up its
        // state.
        if (null == animation)
        {
            Debug.LogWarning("Trying to play RandomAnimOffset on object without Animation component (" + name + ")");
            return;
        }
        if (null == animation.clip)
        {
            Debug.LogWarning("Trying to play RandomAnimOffset on object without AnimationClip (" + name + ")");
            return;
        }
        if (null == animation[animation.clip.name])
        {
            Debug.LogWarning("Trying to play RandomAnimOffset on object with an invalid AnimationState (" + name + ") [" + animation.clip.name + "]");
            return;
        }

        // With the defaults, a clip at speed 1 ends up between 0.8 and 1.3. Any speed already set
        // is multiplied, not replaced.
        animation[animation.clip.name].normalizedSpeed *= Random.Range(m_MinAnimationOffsetValue, m_MaxAnimationOffsetValue);  // scale the speed by a random factor between the min and max offset values
        animation[animation.clip.name].normalizedTime = Random.value;  // randomly sets the animation start time
    }
}
