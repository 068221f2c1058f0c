// Stand-in for UnityEngine.Collision and ContactPoint (the data Unity passes to OnCollision* messages).
namespace UnityEngine
{
    public class Collision
    {
        public Collider collider;
        public ContactPoint[] contacts = new ContactPoint[0];
        public Vector3 relativeVelocity;
        public GameObject gameObject => collider != null ? collider.gameObject : null;
    }

    public struct ContactPoint
    {
        public Vector3 point;
    }
}
