using UnityEngine;

public class Vehicle : MonoBehaviour
{
    // What the chase camera follows, forward and in reverse.
    public GameObject cameraTarget;
    public GameObject cameraTargetReverse;

    // Where the fixed camera sits.
    public Transform cameraTransform2;
}
