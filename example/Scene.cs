/*
 * Builds a fresh scene for the car and drives its scripts as Unity's player loop would. The
 * constructor first marks the previous scene's roots destroyed, then resets the shared GameManager
 * and Time.time. It creates the ground, ice, wall, the car with its wheels and child targets, the
 * camera, the sound manager and the trail prefab. Finally it sends Awake to every root, and only
 * then Start.
 */
using UnityEngine;

/// <summary>
/// Unity's part: builds the scene that Unity would load for the car, calls Awake and Start,
/// and runs a frame as Unity's player loop does. The example and the tests share it.
/// </summary>
public class Scene
{
    public const int WallLayer = 8;

    /// <summary>
    /// The next constructor destroys this scene's roots, so they drop out of tag lookups, ray casts
    /// and messages, though they stay in GameObject.all.
    /// </summary>
    static Scene current;

    public readonly GameManager game = Singleton<GameManager>.Instance;
    public readonly GameObject car = new GameObject("Car");
    public readonly PlayerVehicle player;
    public readonly Vehicle vehicle;
    public readonly Rigidbody body;
    public readonly AudioSource carSound;
    public readonly WheelCollider[] wheels = new WheelCollider[4];
    public readonly SmoothFollow follow;
    public readonly GameObject[] roots;

    public Scene()
    {
        // Loading a scene ends the one before.
        if (current != null)
            foreach (GameObject root in current.roots)
                Object.Destroy(root);
        current = this;
        Time.time = 0;
        // GameManager is fetched, not created here, so its input, gear, camera index and state are
        // reset for every scene to start alike.
        game.steer = 0;
        game.accelerating = false;
        game.currentGear = 0;
        game.SetCurrentCameraIndex(0);
        game.stateManager.SetState(game.gameStates.menu);

        GameObject ground = Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(400, 1, 400));
        // The ice top is at y 0.05, 5 cm above the ground top at 0, over x −20..20 and z 65..95,
        // so downward casts there hit the ice first.
        GameObject ice = Box("Ice", new Vector3(0, -0.45f, 80), new Vector3(40, 1, 30));
        ice.tag = "Ice";
        GameObject wall = Box("Wall", new Vector3(0, 2, 140), new Vector3(60, 4, 1));
        wall.layer = WallLayer;

        car.tag = "VEHICLE";
        car.transform.position = new Vector3(0, 0.8f, 0);
        body = car.AddComponent<Rigidbody>();
        vehicle = car.AddComponent<Vehicle>();
        player = car.AddComponent<PlayerVehicle>();
        carSound = car.AddComponent<AudioSource>();
        player.centerOfMass = Child("CenterOfMass", car.transform, new Vector3(0, -0.3f, 0)).transform;
        player.GearRatio = new float[] { 10, 7, 5, 4 };
        player.trailHolderRight = Child("TrailHolderRight", car.transform, new Vector3(0.8f, -0.3f, -2));
        vehicle.cameraTarget = Child("CameraTarget", car.transform, new Vector3(0, 1, 0));
        vehicle.cameraTarget.transform.rotation = Quaternion.AngleAxis(180, Vector3.up);
        vehicle.cameraTargetReverse = Child("CameraTargetReverse", car.transform, new Vector3(0, 1, 0));
        vehicle.cameraTransform2 = Child("CameraTransform2", car.transform, new Vector3(0, 1.5f, 0.5f)).transform;

        player.wheelTransforms = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            // Even i is on the left and i < 2 at the front: 0 front-left, 1 front-right, 2
            // back-left, 3 back-right, as assigned below. At world y 0.6, a wheel's ground cast
            // reaches 0.3 + 0.4 = 0.7 m down, to y −0.1, past the ground top.
            Vector3 place = new Vector3(i % 2 == 0 ? -0.8f : 0.8f, -0.2f, i < 2 ? 1.3f : -1.3f);
            wheels[i] = Child("Wheel" + i, car.transform, place).AddComponent<WheelCollider>();
            wheels[i].radius = 0.4f;
            // WheelFrictionCurve is a struct, so the chained assignment gives forward and sideways
            // friction separate copies; changing one leaves the other.
            wheels[i].forwardFriction = wheels[i].sidewaysFriction = new WheelFrictionCurve { extremumSlip = 1, extremumValue = 20000, asymptoteSlip = 2, asymptoteValue = 10000, stiffness = 1 };
            player.wheelTransforms[i] = Child("WheelModel" + i, Child("WheelPivot" + i, car.transform, place).transform, Vector3.zero).transform;
        }
        player.FrontLeftWheel = wheels[0];
        player.FrontRightWheel = wheels[1];
        player.BackLeftWheel = wheels[2];
        player.BackRightWheel = wheels[3];

        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        follow = camera.AddComponent<SmoothFollow>();
        // 1 << 8 = 256, which selects the wall's layer only.
        follow.mask.value = 1 << WallLayer;

        GameObject sound = new GameObject("SoundManager");
        sound.AddComponent<SoundManager>();
        game.prefabs.fxTrail = new GameObject("fxTrail");
        game.prefabs.fxTrail.AddComponent<ParticleSystem>();

        roots = new GameObject[] { ground, ice, wall, car, camera, sound, game.prefabs.fxTrail };
        // Every root gets Awake before any gets Start, so Start code can use SoundManager.Instance
        // even though the car is messaged before the SoundManager object.
        Send("Awake");
        Send("Start");
    }

    /// <summary>
    /// One frame of dt seconds: Update on every object, then LateUpdate.
    /// </summary>
    public void Frame(float dt)
    {
        // Both are set before Update, so on the first frame scripts already see deltaTime 0.02 and
        // time 0.02.
        Time.deltaTime = dt;
        Time.time += dt;
        Send("Update");
        Send("LateUpdate");
    }

    void Send(string message)
    {
        // Only these roots are messaged, and SendMessage reaches only a root's own components, so
        // components on child objects such as the wheels get no calls.
        foreach (GameObject root in roots)
            root.SendMessage(message);
    }

    static GameObject Box(string name, Vector3 center, Vector3 size)
    {
        GameObject box = new GameObject(name);
        box.transform.position = center;
        box.AddComponent<BoxCollider>().size = size;
        return box;
    }

    static GameObject Child(string name, Transform parent, Vector3 localPosition)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent;
        child.transform.localPosition = localPosition;
        return child;
    }
}
