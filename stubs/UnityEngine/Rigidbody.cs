// Stand-in for UnityEngine.Rigidbody (Unity 4 engine): forces and velocities moved on each fixed step; no gravity; contacts send their messages (Physics) but push nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        static readonly List<Rigidbody> s_All = new List<Rigidbody>();
        public Rigidbody() { s_All.Add(this); }
        Vector3 m_Force, m_Torque;   // accelerations to apply this step
        Vector3 m_Kick, m_Spin;      // velocity changes to apply this step

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        /// <summary>
        /// Mass stays 1 with no setter in this stub, so Force and Impulse act the same as
        /// Acceleration and VelocityChange; in Unity mass is settable.
        /// </summary>
        public float mass { get; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; } = 0.05f;
        public bool isKinematic { get; set; }
        public bool freezeRotation { get; }
        public RigidbodyConstraints constraints { get; set; }
        public float maxAngularVelocity { get; } = 7f;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; }

        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);
        public void AddForce(Vector3 force, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: m_Force += force / mass; break;
                case ForceMode.Acceleration: m_Force += force; break;
                case ForceMode.Impulse: m_Kick += force / mass; break;
                default: m_Kick += force; break;
            }
        }
        public void AddRelativeForce(Vector3 force, ForceMode mode) => AddForce(transform.TransformDirection(force), mode);
        public void AddRelativeForce(float x, float y, float z, ForceMode mode) => AddRelativeForce(new Vector3(x, y, z), mode);
        public void AddTorque(float x, float y, float z, ForceMode mode) => AddTorque(new Vector3(x, y, z), mode);
        public void AddRelativeTorque(float x, float y, float z, ForceMode mode) => AddRelativeTorque(new Vector3(x, y, z), mode);
        public void AddTorque(Vector3 torque) => AddTorque(torque, ForceMode.Force);
        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: m_Torque += torque / mass; break;
                case ForceMode.Acceleration: m_Torque += torque; break;
                case ForceMode.Impulse: m_Spin += torque / mass; break;
                default: m_Spin += torque; break;
            }
        }
        /// <summary>
        /// The mode is dropped here, so every relative torque acts as ForceMode.Force; Unity
        /// applies the given mode.
        /// </summary>
        public void AddRelativeTorque(Vector3 torque, ForceMode mode) => AddTorque(transform.TransformDirection(torque));
        public void MovePosition(Vector3 position) => transform.position = position;
        public void MoveRotation(Quaternion rot) => transform.rotation = rot;

        // One fixed step for every body on an active object: forces to velocities, drag, constraints, then the move.
        internal static void StepAll(float dt)
        {
            s_All.RemoveAll(b => b == null);
            foreach (Rigidbody b in s_All.ToArray())
                if (b.gameObject != null && b.gameObject.activeInHierarchy) b.Step(dt);
        }

        void Step(float dt)
        {
            Vector3 v = velocity + m_Force * dt + m_Kick, w = angularVelocity + m_Torque * dt + m_Spin;
            m_Force = m_Torque = m_Kick = m_Spin = Vector3.zero;
            if (isKinematic) return;
            v *= Mathf.Clamp01(1f - drag * dt);
            w *= Mathf.Clamp01(1f - angularDrag * dt);
            if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;
            RigidbodyConstraints c = constraints;
            if ((c & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((c & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((c & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationX) != 0 || freezeRotation) w.x = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationY) != 0 || freezeRotation) w.y = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationZ) != 0 || freezeRotation) w.z = 0f;
            velocity = v; angularVelocity = w;
            transform.position += v * dt;
            if (w.sqrMagnitude > 0f) transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * transform.rotation;
        }
    }

    [System.Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32,
        FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }
}
