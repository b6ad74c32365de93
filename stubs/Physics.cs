// Stand-in for Unity's engine (not Unity's code): no physics engine, only ray casts against
// axis-aligned BoxColliders and the state that the host side sets as Unity's physics would.
namespace UnityEngine
{
    public class BoxCollider : Component
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Transform transform;
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            // ~0 tests every layer here, while Unity's default for this overload skips the Ignore
            // Raycast layer.
            return Cast(origin, direction.normalized, maxDistance, ~0, out hitInfo);
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
        {
            return Cast(start, (end - start).normalized, Vector3.Distance(start, end), layerMask, out hitInfo);
        }

        // The nearest box on the layers of layerMask that the ray enters within maxDistance.
        static bool Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            float nearest = maxDistance;
            foreach (GameObject gameObject in GameObject.all)
            {
                BoxCollider box = gameObject.GetComponent<BoxCollider>();
                if (!box || (layerMask & (1 << gameObject.layer)) == 0) continue;
                Vector3 min = box.transform.position + box.center - box.size / 2;
                Vector3 max = min + box.size;
                // A ray that starts inside a box hits it at distance 0 here, whereas Unity's casts
                // do not detect colliders that contain the origin.
                float enter = 0, exit = nearest;
                for (int axis = 0; axis < 3 && enter <= exit; axis++)
                {
                    if (Mathf.Abs(direction[axis]) < 1e-6f)
                    {
                        if (origin[axis] < min[axis] || origin[axis] > max[axis]) exit = -1;
                        continue;
                    }
                    float near = (min[axis] - origin[axis]) / direction[axis];
                    float far = (max[axis] - origin[axis]) / direction[axis];
                    enter = System.Math.Max(enter, System.Math.Min(near, far));
                    exit = System.Math.Min(exit, System.Math.Max(near, far));
                }
                if (enter > exit) continue;
                nearest = enter;
                hitInfo.point = origin + direction * enter;
                hitInfo.transform = box.transform;
            }
            return hitInfo.transform != null;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 centerOfMass;
        public Vector3 velocity;

        // A force on a body of unit mass over this frame.
        public void AddForce(Vector3 force)
        {
            velocity += force * Time.deltaTime;
        }
    }

    public struct WheelFrictionCurve
    {
        public float extremumSlip, extremumValue, asymptoteSlip, asymptoteValue, stiffness;
    }

    public struct WheelHit
    {
        public Vector3 point;
    }

    public class WheelCollider : Component
    {
        public WheelFrictionCurve forwardFriction, sidewaysFriction;
        public float brakeTorque, motorTorque, steerAngle;
        public float radius = 0.5f;
        public float suspensionDistance = 0.3f;
        /// <summary>
        /// Unity's WheelCollider.rpm is read-only and set by its physics; here it is a field that
        /// the host writes.
        /// </summary>
        public float rpm;

        public bool isGrounded => GetGroundHit(out WheelHit hit);

        // The ground under the wheel, within its suspension's reach.
        public bool GetGroundHit(out WheelHit hit)
        {
            bool found = Physics.Raycast(transform.position, -transform.up, out RaycastHit rayHit, suspensionDistance + radius);
            hit = new WheelHit { point = rayHit.point };
            return found;
        }
    }
}
