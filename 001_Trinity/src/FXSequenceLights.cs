/*
 * Fires the child particle emitters one at a time in name order, repeating. A cooldown timer
 * counts down in Update. When it elapses, StepSequence runs every m_StepDelay seconds and emits
 * from one emitter per step. After the last emitter, the index and the timer are reset.
 */
using UnityEngine;

public class FXSequenceLights : MonoBehaviour {
  private int m_CurrentEmitterIndex = 0;
  private ParticleEmitter[] m_LightParticleSequence = null;
  private Timer m_CooldownTimer = null;

  public bool m_ReverseOrder = false;
  public float m_Cooldown = 1.0f; //seconds
  public float m_StepDelay = 0.5f; //seconds

  public void OnEnable() {
    m_CooldownTimer = new Timer(m_Cooldown, false);
    m_LightParticleSequence = GetComponentsInChildren<ParticleEmitter>();
    // Sorts by object name, ascending or, with m_ReverseOrder, descending; Light1, Light2, Light3
    // fire in that order or reversed.
    System.Array.Sort(m_LightParticleSequence, CompareLightParticlesByName);
    foreach(ParticleEmitter particle in m_LightParticleSequence) {
      particle.emit = false;
    }
  }

  public void Update() {
    // An elapsed timer is no longer updated, so BeginSequence runs once per cooldown until
    // EndSequence resets it; with no emitters it does nothing and the timer stays elapsed.
    if(!m_CooldownTimer.GetIsElapsed()) {
      m_CooldownTimer.Update(Time.deltaTime);
      if(m_CooldownTimer.GetIsElapsed()) {
        BeginSequence();
      }
    }
  }

  private void BeginSequence() {
    if(m_CurrentEmitterIndex < m_LightParticleSequence.Length) {
      InvokeRepeating("StepSequence", 0.01f, m_StepDelay);
    }
  }

  private void StepSequence() {
    if(null != m_LightParticleSequence[m_CurrentEmitterIndex]) {
      m_LightParticleSequence[m_CurrentEmitterIndex].Emit();
    }
    m_CurrentEmitterIndex++;
    if(m_CurrentEmitterIndex >= m_LightParticleSequence.Length) {
      EndSequence();
    }
  }

  private void EndSequence() {
    CancelInvoke("StepSequence");
    m_CooldownTimer.Reset();
    m_CurrentEmitterIndex = 0;
  }

  private int CompareLightParticlesByName(ParticleEmitter A, ParticleEmitter B) {
    if(m_ReverseOrder) {
      return B.name.CompareTo(A.name);
    }
    return A.name.CompareTo(B.name);
  }
}
