/*
 * An effect played for a collision. Play first applies damage, scaled from the collision
 * magnitude, to the source object through an AlterEnergy message. On clients it then plays the
 * base effect. That visual scales its particle emitters by m_VisualMagnitudeFactor and takes on
 * the source rigidbody's velocity. Servers apply damage only.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class CollisionEffect : BasicEffect
{
	public EnergyPool.Type m_DamageEnergyType;

	public float m_CollisionSpeedThreshold = 1f;

	public float m_VisualMagnitudeFactor = 1f;

	public float m_DamageMagnitudeFactor = 1f;

	public override void Awake()
	{
		// Negative inspector values are clamped to zero, so scaling never flips sign.
		this.m_CollisionSpeedThreshold = Mathf.Max(this.m_CollisionSpeedThreshold, 0f);
		this.m_VisualMagnitudeFactor = Mathf.Max(this.m_VisualMagnitudeFactor, 0f);
		this.m_DamageMagnitudeFactor = Mathf.Max(this.m_DamageMagnitudeFactor, 0f);
		base.Awake();
	}

	public bool Play(GameObject SourceGameObject, GameObject CollidingGameObject, float CollisionMagnitude)
	{
		// This must be set before PlayDamage, because the damage message goes to
		// m_SourceGameObject.
		this.m_SourceGameObject = SourceGameObject;
		this.PlayDamage(CollidingGameObject, CollisionMagnitude);
		if (uLink.Network.isServerOrCellServer)
		{
			return true;
		}
		if (!this.Play(SourceGameObject))
		{
			return false;
		}
		return true;
	}

	protected override void PlayVisual()
	{
		float visualMagnitudeFactor = this.m_VisualMagnitudeFactor;
		foreach (ParticleEmitter particleEmitter in this.m_ParticleEmitters)
		{
			if (null == particleEmitter)
			{
				continue;
			}
			// Example: a factor of 2 doubles random velocity, minimum and maximum energy, and
			// maximum size of each emitter.
			particleEmitter.rndVelocity *= visualMagnitudeFactor;
			particleEmitter.minEnergy *= visualMagnitudeFactor;
			particleEmitter.maxEnergy *= visualMagnitudeFactor;
			particleEmitter.maxSize *= visualMagnitudeFactor;
		}
		if (null != this.m_SourceGameObject && null != this.m_SourceGameObject.rigidbody)
		{
			// The effect launches with the source rigidbody's current velocity.
			base.rigidbody.velocity = this.m_SourceGameObject.rigidbody.velocity;
		}
		base.PlayVisual();
	}

	protected void PlayDamage(GameObject CollidingGameObject, float CollisionMagnitude)
	{
		// Example: magnitude 5 with factor 2 gives damage 10, sent as EnergyDelta -10. Zero damage
		// sends nothing.
		float damage = CollisionMagnitude * this.m_DamageMagnitudeFactor;
		if (damage > 0f)
		{
			EnergyPool.AlterEnergyParams alterEnergyParams = new EnergyPool.AlterEnergyParams();
			alterEnergyParams.EnergyType = this.m_DamageEnergyType;
			alterEnergyParams.EnergyDelta = -damage;
			// The effect's own object is reported as the instigator.
			alterEnergyParams.Instigator = base.gameObject;
			alterEnergyParams.DamageDisplay = string.Empty;
			alterEnergyParams.ProjectileRef = null;
			alterEnergyParams.Team = -1;
			alterEnergyParams.IsAOE = false;
			alterEnergyParams.Destroyed = false;
			Messenger<EnergyPool.AlterEnergyParams>.Broadcast(this.m_SourceGameObject, "AlterEnergy", ref alterEnergyParams, true);
		}
	}
}
