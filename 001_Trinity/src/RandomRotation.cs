/*
 * Spins the object at a steady random rate about a random unit axis or its local X, Y or Z axis,
 * starting from a random angle. Awake fixes the axis, speed and sign once. OnEnable listens for
 * PauseWorld messages and starts a coroutine that rotates by elapsed time times speed about every
 * 0.0333 seconds unless paused, and OnDisable stops both.
 */
using UnityEngine;
using System.Collections;

public class RandomRotation : MonoBehaviour {
  public Axis _WhichAxis = Axis.RANDOM;

  public float _AngularVelocityMin = 50.0f;

  public float _AngularVelocityMax = 100.0f;

  public bool _RandomizeSpinDirection = true;

  private Vector3 _randomAxis = Vector3.zero;

  private float _angularVelocity;

  private Transform _transform;

  private bool _paused;

  public enum Axis {
    RANDOM,
    X,
    Y,
    Z
  }

  // Use this for initialization
  void Awake() {
    _transform = transform;
    
    switch (_WhichAxis) {
      case Axis.RANDOM:
      default:
        _randomAxis.x = Random.Range(-1.0f, 1.0f);
        _randomAxis.y = Random.Range(-1.0f, 1.0f);
        _randomAxis.z = Random.Range(-1.0f, 1.0f);
        _randomAxis.Normalize();
        break;
      case Axis.X:
        _randomAxis = Vector3.right;
        break;
      case Axis.Y:
        _randomAxis = Vector3.up;
        break;
      case Axis.Z:
        _randomAxis = Vector3.forward;
        break;
    }


    _angularVelocity = Random.Range(_AngularVelocityMin, _AngularVelocityMax);

    _transform.Rotate(_randomAxis, Random.Range(0.0f, 360.0f));

    // Random.Range on ints excludes the maximum, so 0 to 999 gives exactly half the cases a
    // reversed spin.
    if (_RandomizeSpinDirection && Random.Range(0, 1000) < 500) {
      _angularVelocity = -_angularVelocity;
    }
  }

  void OnEnable() {
    Messenger<bool>.AddListener(gameObject, "PauseWorld", OnPauseWorld);
    if (Mathf.Abs(_angularVelocity) > Mathf.Epsilon) {
      StartCoroutine(UpdateRotation());
    }
  }

  void OnDisable() {
    Messenger<bool>.RemoveListener(gameObject, "PauseWorld", OnPauseWorld);
    StopAllCoroutines();
  }

  void OnPauseWorld(ref bool pauseWorld) {
    _paused = pauseWorld;
  }

  IEnumerator UpdateRotation() {
    float lastTime = Time.time;

    while (true) {
      float thisTime = Time.time;
      float deltaTime = thisTime - lastTime;
      // lastTime advances even while paused, so on resume the object rotates from the current time
      // instead of jumping by the whole paused span.
      lastTime = thisTime;

      if (!_paused) {
        _transform.Rotate(_randomAxis, deltaTime * _angularVelocity);
      }

      yield return new WaitForSeconds(0.0333f);
    }
  }
}
