// Stand-in for Unity's physics components (Collider, Rigidbody): plain, they hold values; nothing is simulated.
namespace UnityEngine
{
    public class Collider : Component
    {
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        // Nothing is simulated.
        public void AddForce(Vector3 force) { }
    }
}
