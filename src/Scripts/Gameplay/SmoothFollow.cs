using UnityEngine;

public class SmoothFollow : MonoBehaviour {

	// The target we are following
	public	Transform target;
	// The distance in the x-z plane to the target
	public	float		distance = 8.0f;
	// the height we want the camera to be above the target
	public	float		height = 4.0f;
	public	float		heightDamping = 2.0f;
	public	float		rotationDamping = 3.0f;

		public bool lockedView = true;

        public LayerMask mask;

        public Vector3 offset = Vector3.zero;
        public Vector3 lookOffset = Vector3.zero;

        public static SmoothFollow Instance;

        public float userRotationY;

		Vector3 upLerp = Vector3.zero;

        void Awake()
        {
           Instance = this;
        }

		// Update is called once per frame
		void LateUpdate () {

				// Early out if we don't have a target
				if (!target) return;

                Vector3 vo = offset.x * target.right + offset.y * target.up + offset.z * target.forward;
                Vector3 wantedPosition = target.position + Quaternion.AngleAxis(userRotationY, target.up) * vo;
                this.transform.position = Vector3.Lerp(this.transform.position, wantedPosition, Time.deltaTime * 5);

                // Look at target
                if (Vector3.Dot(Vector3.up, target.up) < 0.3f)
                {
                    transform.rotation = Quaternion.LookRotation(target.position - this.transform.position, upLerp);
                }
                else
                {
                    transform.LookAt(target.position);
                }

                RaycastHit hit;
                if(Physics.Linecast(target.position, transform.position, out hit, mask.value))
                {
                    transform.position = hit.point;
                }

                upLerp = Vector3.Lerp(upLerp, target.up, Time.deltaTime * 10);
        }

}
