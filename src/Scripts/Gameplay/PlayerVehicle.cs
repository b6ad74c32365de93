/*
 * Drives a four-wheel WheelCollider car while the GameManager's state is the action phase, reading
 * steer, accelerate and gear input from the GameManager singleton. Each frame it raycasts under
 * every wheel to place the wheel meshes and to switch wheels over surfaces tagged "Ice" to looser
 * friction. It shifts the center of mass sideways from suspension extension and applies forward or
 * reverse motor and brake torque. It keeps a two-deep history of respawn points, filled while
 * driving and used when the car sits still under throttle, and swaps the main camera's
 * SmoothFollow between forward and reverse views. Start captures the friction curves, center of
 * mass and camera setup that Update builds on, and PressBrake and ReleaseBrake toggle a flag that
 * makes Update call Brake every frame.
 */
using UnityEngine;
using System.Collections;

public class PlayerVehicle : MonoBehaviour
{
    /// <summary>
    /// Only seeds soundTimer in Start; Update then adds deltaTime to soundTimer every action-phase
    /// frame.
    /// </summary>
    private const float LOOP_SOUND_TIME = 2.7f;
    /// <summary>
    /// A torque of 10 used as the light holding brake when idle, released, or still rolling forward
    /// in reverse gear. The same constant also sets the camera height speed and the 10-unit respawn
    /// distance test in Update.
    /// </summary>
    private const float DEFAULT_BRAKE_TORQUE = 10f;
    private const float MAX_STEER_ANG = 720;
    /// <summary>
    /// Turns GameManager.steer into wheel angles; for example, steer 100 at standstill gives a
    /// front angle of -0.07 * 100 * 1 = -7 and a rear angle of +3.5.
    /// </summary>
    private const float STEER_ADJUSTMENT_FACTOR = 0.07f;

    public WheelCollider FrontLeftWheel;
    public WheelCollider FrontRightWheel;
    public WheelCollider BackLeftWheel;
    public WheelCollider BackRightWheel;

    /// <summary>
    /// Divided by the current gear ratio to get motor torque; with 300 and a ratio of 2, each front
    /// wheel gets 150 and each rear wheel 30.
    /// </summary>
    public float EngineTorque = 300;
    public float maxBrakeForce = 1;

    /// <summary>
    /// ShiftGears changes gear when EngineRPM reaches or passes these bounds.
    /// </summary>
    public float MaxEngineRPM = 3000;
    public float MinEngineRPM = 1000;

    /// <summary>
    /// The camera offset starts at startCameraHeight and Update lowers it toward idealCameraHeight.
    /// </summary>
    public float startCameraHeight = 15;
    public float idealCameraHeight = 3;
    public float idealCameraDistance = 8;

    /// <summary>
    /// The resting center of mass, captured in Start; Update rebuilds the live center of mass from
    /// it every frame rather than piling up offsets.
    /// </summary>
    Vector3 initialCOM = Vector3.zero;
    /// <summary>
    /// Built in Start and put on a wheel only for a frame in which its downward ray hits an object
    /// tagged "Ice".
    /// </summary>
    WheelFrictionCurve iceSidewaysFriction;
    WheelFrictionCurve iceForwardFriction;

    /// <summary>
    /// Copied from the front-left wheel only and put back on all four wheels at the top of every
    /// action-phase frame, so a wheel that leaves ice returns to normal grip on the next frame.
    /// </summary>
    WheelFrictionCurve initialSidewaysFriction;
    WheelFrictionCurve initialForwardFriction;

    /// <summary>
    /// The last time any wheel was off the ground; a new save point needs at least 1.5 seconds
    /// since then.
    /// </summary>
    float lastAirTime = 0;
    /// <summary>
    /// lastMagnitudeTimer is the game time at which a stalled, accelerating car is respawned.
    /// magnitudeTimerLeft holds the seconds still left, so while the accelerator is released the
    /// deadline is pushed forward and the countdown pauses instead of restarting.
    /// </summary>
    float magnitudeTimerLeft = 4f;
    float lastMagnitudeTimer = 4f;

    /// <summary>
    /// Wheel meshes in the order front-left, front-right, back-left, back-right; their parents are
    /// turned for steering and the meshes themselves are spun.
    /// </summary>
    public Transform[] wheelTransforms;
    public GameObject trailHolderRight;

    /// <summary>
    /// savePoint is the newest respawn pose and lastSavePoint the one before it; a new save pushes
    /// savePoint down into lastSavePoint.
    /// </summary>
    Vector3 savePoint = Vector3.zero;
    Quaternion saveRot = Quaternion.identity;

    Vector3 lastSavePoint = Vector3.zero;
    Quaternion lastSaveRot = Quaternion.identity;

    /// <summary>
    /// Multiplies wheel rpm into EngineRPM and divides EngineTorque, so CurrentGear must index a
    /// nonzero entry; Brake writes index 1, so it needs at least two entries.
    /// </summary>
    public float[] GearRatio;
    public int CurrentGear = 0;


    /// <summary>
    /// Average front wheel rpm times the gear ratio, so it is negative while the wheels turn
    /// backward.
    /// </summary>
    float EngineRPM = 0;
    /// <summary>
    /// Motor torque is cut while front-left rpm is beyond plus or minus 550, and engine pitch is
    /// scaled against this value.
    /// </summary>
    float MaxWheelRPM = 550;
    /// <summary>
    /// While coasting, the looped sound stops once front-left rpm falls strictly between 0 and 20
    /// in either direction.
    /// </summary>
    float MinWheelRPMForSound = 20;
	/// <summary>
	/// Keeps the reverse-gear brake sound to once per stop; it is re-armed each frame the forward
	/// gear is selected.
	/// </summary>
	bool brakeSoundPlayed = false;

    public Transform centerOfMass;

    private bool playingSound;
    private float soundTimer;
    private AudioSource audioSource;

    bool startSoundPlayed = false;
    bool engineStarted = false;

    int soundGear = 0;
    /// <summary>
    /// Ramps from 0 toward 1 at one unit per second while brakePressed is set; Brake and FullStop
    /// apply 140 times this value.
    /// </summary>
    float brakePower = 0;

    private bool brakePressed = false;

    /// <summary>
    /// Found by the "VEHICLE" tag in Start; it supplies the forward, reverse and second camera
    /// anchors used throughout Update.
    /// </summary>
    private Vehicle vehicle;

    void Start()
    {
        iceSidewaysFriction = new WheelFrictionCurve();
        iceSidewaysFriction.asymptoteSlip = 400;
        iceSidewaysFriction.extremumSlip = 0.2f;
        iceSidewaysFriction.extremumValue = 400;
        iceSidewaysFriction.stiffness = 0.2f;

        // WheelFrictionCurve is a struct, so this copies the sideways values, and the edits that
        // follow change only the forward curve.
        iceForwardFriction = iceSidewaysFriction;
        iceForwardFriction.asymptoteSlip = 2000;
        iceForwardFriction.extremumSlip = 0.6f;
        iceForwardFriction.extremumValue = 2000;
        iceForwardFriction.stiffness = 0.6f;


        // Taken from the front-left wheel alone and later applied to all four, so the other
        // wheels' inspector friction settings are replaced on the first action-phase frame.
        initialSidewaysFriction = FrontLeftWheel.sidewaysFriction;
        initialForwardFriction = FrontLeftWheel.forwardFriction;

        // Requires the centerOfMass transform to be assigned; its local position is treated as a
        // position in the rigidbody's local space.
        rigidbody.centerOfMass = centerOfMass.localPosition;
        initialCOM = centerOfMass.localPosition;

		// Requires an object tagged "VEHICLE" that carries a Vehicle component, since its camera
		// targets are read here and in Update.
		vehicle = GameObject.FindGameObjectWithTag ("VEHICLE").GetComponent<Vehicle> ();

        // Holds the front wheels with a light brake so the car does not roll before the action
        // phase begins.
        FrontLeftWheel.brakeTorque = DEFAULT_BRAKE_TORQUE;
        FrontRightWheel.brakeTorque = DEFAULT_BRAKE_TORQUE;

        soundTimer = LOOP_SOUND_TIME;
        playingSound = false;
        audioSource = GetComponent<AudioSource>();

        Camera.mainCamera.GetComponent<SmoothFollow>().offset.y = startCameraHeight;
        Camera.mainCamera.GetComponent<SmoothFollow>().offset.z = idealCameraDistance;

        // Places the camera idealCameraDistance units behind the car, then forces its height to
        // startCameraHeight and aims it at the car.
        Camera.mainCamera.transform.position = transform.position;
        Camera.mainCamera.transform.position -= transform.forward * idealCameraDistance;

        Camera.main.GetComponent<SmoothFollow>().target = vehicle.cameraTarget.transform;

        Vector3 cameraPosition = Camera.mainCamera.transform.position;
        cameraPosition.y = startCameraHeight;
        Camera.mainCamera.transform.position = cameraPosition;

        Camera.mainCamera.transform.LookAt(transform);

        // Both respawn slots start at the spawn pose, so a stall before any save returns the car
        // here.
        savePoint = lastSavePoint = transform.position;
        saveRot = lastSaveRot = transform.rotation;

        // Resets the GameManager's goal count and goal list whenever a vehicle starts.
        Singleton<GameManager>.Instance.currentGoals = -1;
        Singleton<GameManager>.Instance.goalAreas.Clear();
    }
    void Update()
    {
        // Lowers the follow height at 10 units per second; going from 15 to 3 takes 1.2 seconds.
        Camera.mainCamera.GetComponent<SmoothFollow>().offset.y = Mathf.MoveTowards(Camera.mainCamera.GetComponent<SmoothFollow>().offset.y, idealCameraHeight, Time.deltaTime * DEFAULT_BRAKE_TORQUE);

        // All driving runs only in the action phase; in every other state the engine music is
        // stopped.
        if (Singleton<GameManager>.Instance.stateManager.GetCurrentState() == Singleton<GameManager>.Instance.gameStates.actionPhase)
        {
            // The engine-start sound and loop music play once for the life of this component, not
            // once per phase.
            if (!startSoundPlayed)
            {
                if (!engineStarted)
                {
                    SoundManager.Instance.PlaySound("sfx_engineStart", gameObject);
                    SoundManager.Instance.PlayMusic("engine_loop", Singleton<GameManager>.Instance.soundVolume);
                    engineStarted = true;
                }
                startSoundPlayed = true;
            }

            // Resets every wheel to normal grip first, so the ice checks below only need to
            // override the wheels that are on ice this frame.
            SetupWheelFriction(FrontLeftWheel, initialForwardFriction, initialSidewaysFriction);
            SetupWheelFriction(FrontRightWheel, initialForwardFriction, initialSidewaysFriction);
            SetupWheelFriction(BackLeftWheel, initialForwardFriction, initialSidewaysFriction);
            SetupWheelFriction(BackRightWheel, initialForwardFriction, initialSidewaysFriction);

            // Each turn power doubles the steer angle of its own wheel when that wheel is over
            // ice.
            float leftTurnPower = 1;
            float rightTurnPower = 1;
            float rightTurnPower2 = 1;
            float leftTurnPower2 = 1;

            RaycastHit hit;
            // 1 when upright and 0 on the side; wheels that are off the ground hang by
            // suspensionDistance times this value, so they pull in as the car tips.
            float dot = Vector3.Dot(Vector3.up, transform.up);
            // The ray reaches twice the suspension travel plus the radius below the wheel, and the
            // mesh eases toward one suspension travel plus one radius above the hit point, at a
            // rate of 20 times deltaTime.
            if (Physics.Raycast(FrontLeftWheel.transform.position, -transform.up, out hit, (FrontLeftWheel.suspensionDistance * 2) + FrontLeftWheel.radius))
            {
                wheelTransforms[0].position = Vector3.Lerp(wheelTransforms[0].position, hit.point + transform.up * (FrontLeftWheel.suspensionDistance + FrontLeftWheel.radius), Time.deltaTime * 20);

                if (hit.transform.tag == "Ice")
                {
                    SetupWheelFriction(FrontLeftWheel, iceForwardFriction, iceSidewaysFriction);
                    leftTurnPower = 2;
                }
            }
            else
            {
                wheelTransforms[0].position = Vector3.Lerp(wheelTransforms[0].position, FrontLeftWheel.transform.position - transform.up * FrontLeftWheel.suspensionDistance * dot, Time.deltaTime * 20);
            }

            if (Physics.Raycast(FrontRightWheel.transform.position, -transform.up, out hit, (FrontRightWheel.suspensionDistance * 2) + FrontRightWheel.radius))
            {
                wheelTransforms[1].position = Vector3.Lerp(wheelTransforms[1].position, hit.point + transform.up * (FrontRightWheel.suspensionDistance + FrontRightWheel.radius), Time.deltaTime * 20);
                if (hit.transform.tag == "Ice")
                {
                    SetupWheelFriction(FrontRightWheel, iceForwardFriction, iceSidewaysFriction);
                    rightTurnPower = 2;
                }
            }
            else
            {
                wheelTransforms[1].position = Vector3.Lerp(wheelTransforms[1].position, FrontRightWheel.transform.position - transform.up * FrontRightWheel.suspensionDistance * dot, Time.deltaTime * 20);
            }

            if (Physics.Raycast(BackLeftWheel.transform.position, -transform.up, out hit, (BackLeftWheel.suspensionDistance * 2) + BackLeftWheel.radius))
            {
                wheelTransforms[2].position = Vector3.Lerp(wheelTransforms[2].position, hit.point + transform.up * (BackLeftWheel.suspensionDistance + BackLeftWheel.radius), Time.deltaTime * 20);
                if (hit.transform.tag == "Ice")
                {
                    SetupWheelFriction(BackLeftWheel, iceForwardFriction, iceSidewaysFriction);
                    leftTurnPower2 = 2;
                }
            }
            else
            {
                wheelTransforms[2].position = Vector3.Lerp(wheelTransforms[2].position, BackLeftWheel.transform.position - transform.up * BackLeftWheel.suspensionDistance * dot, Time.deltaTime * 20);
            }

            if (Physics.Raycast(BackRightWheel.transform.position, -transform.up, out hit, (BackRightWheel.suspensionDistance * 2) + BackRightWheel.radius))
            {
                wheelTransforms[3].position = Vector3.Lerp(wheelTransforms[3].position, hit.point + transform.up * (BackRightWheel.suspensionDistance + BackRightWheel.radius), Time.deltaTime * 20);
                if (hit.transform.tag == "Ice")
                {
                    SetupWheelFriction(BackRightWheel, iceForwardFriction, iceSidewaysFriction);
                    rightTurnPower2 = 2;
                }
            }
            else
            {
                wheelTransforms[3].position = Vector3.Lerp(wheelTransforms[3].position, BackRightWheel.transform.position - transform.up * BackRightWheel.suspensionDistance * dot, Time.deltaTime * 20);
            }

            // While rolling forward, steering shrinks with speed: at rpm 400 the factor is 1 - 0.5
            // = 0.5, and from rpm 800 upward it stays at the 0.05 floor. The rear wheels steer the
            // opposite way at half strength.
            if (FrontLeftWheel.rpm >= 0)
            {
                float rpmSteerFactor = Mathf.Clamp(1 - Mathf.Clamp01(Mathf.Abs(FrontLeftWheel.rpm) / 800), 0.05f, 1f);

                FrontLeftWheel.steerAngle = -STEER_ADJUSTMENT_FACTOR * Singleton<GameManager>.Instance.steer * rpmSteerFactor * leftTurnPower;
                FrontRightWheel.steerAngle = -STEER_ADJUSTMENT_FACTOR * Singleton<GameManager>.Instance.steer * rpmSteerFactor * rightTurnPower;

                BackLeftWheel.steerAngle = STEER_ADJUSTMENT_FACTOR * Singleton<GameManager>.Instance.steer * rpmSteerFactor * leftTurnPower2 * 0.5f;
                BackRightWheel.steerAngle = STEER_ADJUSTMENT_FACTOR * Singleton<GameManager>.Instance.steer * rpmSteerFactor * rightTurnPower2 * 0.5f;

            }
            else
            {
                // In reverse there is no speed scaling; front and rear angles are both halved and
                // still opposite in sign.
                FrontLeftWheel.steerAngle = -STEER_ADJUSTMENT_FACTOR * Singleton<GameManager>.Instance.steer * leftTurnPower * 0.5f;
                FrontRightWheel.steerAngle = -STEER_ADJUSTMENT_FACTOR * Singleton<GameManager>.Instance.steer * rightTurnPower * 0.5f;

                BackLeftWheel.steerAngle = STEER_ADJUSTMENT_FACTOR * Singleton<GameManager>.Instance.steer * leftTurnPower2 * 0.5f;
                BackRightWheel.steerAngle = STEER_ADJUSTMENT_FACTOR * Singleton<GameManager>.Instance.steer * rightTurnPower2 * 0.5f;

            }

            // Each balance is the extended fraction of that wheel's suspension, from 0 when fully
            // compressed to 1 at full drop; a wheel without ground contact keeps 1.
            float leftBalance = 1;
            float rightBalance = 1;
            float rightBalance2 = 1;
            float leftBalance2 = 1;

            WheelHit wheelHit;
            bool found = FrontLeftWheel.GetGroundHit(out wheelHit);
            if (found)
            {
                Vector3 localHit = FrontLeftWheel.transform.InverseTransformPoint(wheelHit.point);
                leftBalance = ((-localHit.y - FrontLeftWheel.radius) / FrontLeftWheel.suspensionDistance);
            }

            found = FrontRightWheel.GetGroundHit(out wheelHit);
            if (found)
            {
                Vector3 localHit = FrontRightWheel.transform.InverseTransformPoint(wheelHit.point);
                rightBalance = ((-localHit.y - FrontRightWheel.radius) / FrontRightWheel.suspensionDistance);
            }

            found = BackLeftWheel.GetGroundHit(out wheelHit);
            if (found)
            {
                Vector3 localHit = BackLeftWheel.transform.InverseTransformPoint(wheelHit.point);
                leftBalance2 = ((-localHit.y - BackLeftWheel.radius) / BackLeftWheel.suspensionDistance);
            }

            found = BackRightWheel.GetGroundHit(out wheelHit);
            if (found)
            {
                Vector3 localHit = BackRightWheel.transform.InverseTransformPoint(wheelHit.point);
                rightBalance2 = ((-localHit.y - BackRightWheel.radius) / BackRightWheel.suspensionDistance);
            }

            // Shifts the center of mass along local x by half the right-minus-left balance sum
            // times 10; with both right wheels at 1 and both left wheels at 0.5, that gives (0.5 +
            // 0.5) / 2 * 10 = 5 units to the right.
            Vector3 com = initialCOM + Vector3.right * ((rightBalance - leftBalance + rightBalance2 - leftBalance2) / 2) * 10;
            rigidbody.centerOfMass = com;

            // Editor-only marker of the live center of mass; it has no effect on the game.
            Debug.DrawRay(transform.TransformPoint(com), transform.forward * 2f, Color.magenta);

            wheelTransforms[0].parent.rotation = transform.rotation * Quaternion.AngleAxis(FrontLeftWheel.steerAngle, transform.up);
            wheelTransforms[1].parent.rotation = transform.rotation * Quaternion.AngleAxis(FrontLeftWheel.steerAngle, transform.up);

            // Rear wheel meshes follow their colliders' steer angles, limited to plus or minus 120
            // degrees.
            wheelTransforms[2].parent.rotation = transform.rotation * Quaternion.AngleAxis(Mathf.Clamp(BackLeftWheel.steerAngle, -120, 120), transform.up);
            wheelTransforms[3].parent.rotation = transform.rotation * Quaternion.AngleAxis(Mathf.Clamp(BackRightWheel.steerAngle, -120, 120), transform.up);

            // Spins every mesh by 0.8 times EngineRPM degrees per second; EngineRPM is still last
            // frame's value here, since it is updated just below.
            for(int i = 0; i < wheelTransforms.Length; i++)
            {
                wheelTransforms[i].Rotate(Vector3.right * EngineRPM * 0.8f * Time.deltaTime, Space.Self);
            }

            // Must come before ShiftGears, which compares this value with the RPM bounds.
            EngineRPM = ((FrontLeftWheel.rpm + FrontRightWheel.rpm) / 2f) * GearRatio[CurrentGear];
            ShiftGears();

            if (FrontLeftWheel.rpm > 0f)
            {
                // Raises the music pitch with speed only when moving forward; at rpm 550 the pitch
                // is 1 + 1/3.
                SoundManager.Instance.UpdateMusicPitch(1f + (FrontLeftWheel.rpm / MaxWheelRPM / 3));
            }
            soundTimer += Time.deltaTime;

            if (Singleton<GameManager>.Instance.accelerating)
            {
                // Records the seconds left before a stall respawn, so the non-accelerating branch
                // can freeze the countdown.
                magnitudeTimerLeft = lastMagnitudeTimer - Time.time;
                // At 0.2 or less the car counts as stalled; once the deadline passes it is
                // respawned and the deadline moves one second later, so a car that stays stuck is
                // respawned again each second.
                if (rigidbody.velocity.magnitude <= 0.2f)
                {                    
                    if (lastMagnitudeTimer < Time.time)
                    {
                        lastMagnitudeTimer = Time.time + 1;

                        // When the car is at least 10 units from the newest save point it goes
                        // back there; a car stuck near that point is sent to the older one
                        // instead. Either way it is lifted 2 units.
                        if(Vector3.Distance(transform.position,savePoint) >= DEFAULT_BRAKE_TORQUE)
                        {
                             transform.position = savePoint + Vector3.up * 2f;
                            transform.rotation = saveRot;
                        }
                        else
                        {
                            transform.position = lastSavePoint + Vector3.up * 2f;
                            transform.rotation = lastSaveRot;
                        }
                    }
                }
                else
                {
                    // Any movement pushes the deadline one second ahead, so a respawn needs about
                    // one second of standing still under throttle.
                    lastMagnitudeTimer = Time.time + 1;
                    
                    // A save point is taken only at least 20 units from the older point, with all
                    // four wheels grounded, tilt within 60 degrees of upright, and 1.5 seconds
                    // after the car last left the ground.
                    if (Vector3.Distance(transform.position, lastSavePoint) >= 20 && FrontRightWheel.isGrounded && FrontLeftWheel.isGrounded && BackLeftWheel.isGrounded && BackRightWheel.isGrounded && Vector3.Dot(Vector3.up, transform.up) >= 0.5f && ((Time.time - lastAirTime) >= 1.5f))
                    {
                        lastSavePoint = savePoint;
                        lastSaveRot = saveRot;

                        savePoint = this.transform.position;
                        saveRot = this.transform.rotation;
                    }

                    if(!FrontRightWheel.isGrounded || !FrontLeftWheel.isGrounded || !BackLeftWheel.isGrounded || !BackRightWheel.isGrounded)
                    {
                        lastAirTime = Time.time;
                    }
                }


                // Clears any user orbit of the follow camera while the accelerator is held.
                Camera.mainCamera.GetComponent<SmoothFollow>().userRotationY = 0;

                if (FrontLeftWheel.rpm > 20f && !EffectManager.IsEffectPlaying(Singleton<GameManager>.Instance.prefabs.fxTrail, trailHolderRight))
                {
                    EffectManager.PlayEffect(Singleton<GameManager>.Instance.prefabs.fxTrail, trailHolderRight, 0, false);
                }

                // Presses the car down with a force equal to its speed, so at a speed of 10 the
                // push is 10 along local down.
                rigidbody.AddForce(-transform.up * rigidbody.velocity.magnitude);
                // The GameManager's currentGear of 0 drives forward; that value is separate from
                // this class's CurrentGear, which indexes GearRatio. If the car still rolls
                // backward, a brake of 20 stops it first.
                if (Singleton<GameManager>.Instance.currentGear == 0)
                {
                    if (FrontLeftWheel.rpm < 0)
                    {
                        FrontLeftWheel.brakeTorque = 20;
                        FrontRightWheel.brakeTorque = 20;
                        BackLeftWheel.brakeTorque = 20;
                        BackRightWheel.brakeTorque = 20;
                    }
                    else
                    {
                        FrontLeftWheel.brakeTorque = BackRightWheel.brakeTorque = BackLeftWheel.brakeTorque = FrontRightWheel.brakeTorque = 0;
                    }

                    // Front wheels get the full geared torque and rear wheels a fifth of it.
                    FrontLeftWheel.motorTorque = (EngineTorque / GearRatio[CurrentGear]);
                    FrontRightWheel.motorTorque = (EngineTorque / GearRatio[CurrentGear]);
                    BackLeftWheel.motorTorque = (EngineTorque / GearRatio[CurrentGear]) * 0.2f;
                    BackRightWheel.motorTorque = (EngineTorque / GearRatio[CurrentGear]) * 0.2f;

                    if (!playingSound)
                    {
                        playingSound = true;
                        soundGear = 0;
                    }
                    else if (soundGear == 1)
                    {
                        SoundManager.Instance.StopLoopedSound();
                        playingSound = false;
                    }

                    // Once the wheels turn forward again, camera 3 returns to follow view 0 and
                    // camera 4 returns to view 1, which is parented to the vehicle at
                    // cameraTransform2.
                    if (FrontLeftWheel.rpm >= 0f)
                    {
                        if (Singleton<GameManager>.Instance.GetCurrentCameraIndex() == 3)
                        {
                            Singleton<GameManager>.Instance.SetCurrentCameraIndex(0);
                            Camera.mainCamera.GetComponent<SmoothFollow>().target = vehicle.cameraTarget.transform;
                            Camera.mainCamera.transform.parent = null;
                        }
                        else if (Singleton<GameManager>.Instance.GetCurrentCameraIndex() == 4)
                        {
                            Singleton<GameManager>.Instance.SetCurrentCameraIndex(1);
                            Camera.mainCamera.GetComponent<SmoothFollow>().target = null;
                            Camera.mainCamera.transform.position = vehicle.cameraTransform2.position;
                            Camera.mainCamera.transform.rotation = vehicle.cameraTransform2.rotation;
                            Camera.mainCamera.transform.parent = vehicle.transform;
                        }
                    }

                    brakeSoundPlayed = false;

                }
                else
                {
                    // Reverse gear: while the car still rolls forward it is held with the light
                    // brake, and the brake sound plays once when front-right rpm is at least 200
                    // with both front wheels on the ground.
                    if (FrontLeftWheel.rpm > 0)
                    {
                        FrontLeftWheel.brakeTorque = DEFAULT_BRAKE_TORQUE;
                        FrontRightWheel.brakeTorque = DEFAULT_BRAKE_TORQUE;
                        BackLeftWheel.brakeTorque = DEFAULT_BRAKE_TORQUE;
                        BackRightWheel.brakeTorque = DEFAULT_BRAKE_TORQUE;

                        if (FrontRightWheel.rpm >= 200 && !brakeSoundPlayed && FrontRightWheel.isGrounded && FrontLeftWheel.isGrounded)
                        {
                            //Play brake sound.
                            SoundManager.Instance.PlaySound("brakes", gameObject);
                            SoundManager.Instance.StopLoopedSound();

                            brakeSoundPlayed = true;
                        }

                    }
                    else
                    {
                        FrontLeftWheel.brakeTorque = BackRightWheel.brakeTorque = BackLeftWheel.brakeTorque = FrontRightWheel.brakeTorque = 0;
                    }

                    // Reverse drive uses 60 percent of geared torque on the front wheels and 20
                    // percent on the rear wheels.
                    FrontLeftWheel.motorTorque = (EngineTorque / GearRatio[CurrentGear]) * -0.6f;
                    FrontRightWheel.motorTorque = (EngineTorque / GearRatio[CurrentGear]) * -0.6f;
                    BackLeftWheel.motorTorque = (EngineTorque / GearRatio[CurrentGear]) * -0.2f;
                    BackRightWheel.motorTorque = (EngineTorque / GearRatio[CurrentGear]) * -0.2f;

                    // Once the wheels turn backward, view 0 becomes reverse view 3 and view 1
                    // becomes reverse view 4, both aimed at cameraTargetReverse.
                    if (FrontLeftWheel.rpm < 0)
                    {
                        if (Singleton<GameManager>.Instance.GetCurrentCameraIndex() == 0)
                        {
                            Singleton<GameManager>.Instance.SetCurrentCameraIndex(3);
                            Camera.mainCamera.GetComponent<SmoothFollow>().target = vehicle.cameraTargetReverse.transform;
                            Camera.mainCamera.transform.parent = vehicle.transform;
                        } 
                        else if (Singleton<GameManager>.Instance.GetCurrentCameraIndex() == 1)
                        {
                            Singleton<GameManager>.Instance.SetCurrentCameraIndex(4);
                            Camera.mainCamera.GetComponent<SmoothFollow>().target = vehicle.cameraTargetReverse.transform;
                            Camera.mainCamera.transform.parent = vehicle.transform;
                        }
                    }


                }

                // Runs after torque is set, so beyond plus or minus 550 rpm it overrides the drive
                // in both directions for this frame.
                if (FrontLeftWheel.rpm > MaxWheelRPM || FrontLeftWheel.rpm < -MaxWheelRPM)
                {
                    FrontLeftWheel.motorTorque = 0;
                    FrontRightWheel.motorTorque = 0;
                    BackLeftWheel.motorTorque = 0;
                    BackRightWheel.motorTorque = 0;
                }
            }
            else
            {
                // Without throttle the loop sound stops once rpm is strictly within 20 of zero;
                // exactly 0 does not count. The front wheels get the light brake and all drive is
                // removed.
                if ((FrontLeftWheel.rpm > 0 && FrontLeftWheel.rpm < MinWheelRPMForSound) || (FrontLeftWheel.rpm < 0 && FrontLeftWheel.rpm > -MinWheelRPMForSound))
                {
                    SoundManager.Instance.StopLoopedSound();
                    playingSound = false;
                }
                FrontLeftWheel.brakeTorque = DEFAULT_BRAKE_TORQUE;
                FrontRightWheel.brakeTorque = DEFAULT_BRAKE_TORQUE;
                FrontLeftWheel.motorTorque = 0;
                FrontRightWheel.motorTorque = 0;
                BackLeftWheel.motorTorque = 0;
                BackRightWheel.motorTorque = 0;

                // set max time when come stand
                lastMagnitudeTimer =  Time.time + magnitudeTimerLeft; 
            }
        }
        else
        {
            // Stops music only when SoundManager reports that music is playing.
            if (SoundManager.Instance.GetMusicState())
            {
                SoundManager.Instance.StopMusic();
            }
        }

        // Runs after all the torque code, so while the brake is held its torque replaces what was
        // set earlier in the frame.
        if (brakePressed)
            Brake();
    }
    /// <summary>
    /// Changes gear only when EngineRPM is outside the Min to Max range. On the way up it takes the
    /// lowest index whose ratio times front-left rpm is under Max; with ratios 4, 3, 2, rpm 800 and
    /// Max 3000, 3200 fails and 2400 passes, so gear 1 is chosen. On the way down it scans from the
    /// highest index for a product above Min. If no gear fits, the gear stays as it is, which is
    /// what happens for negative rpm.
    /// </summary>
    void ShiftGears()
    {
        int appropriateGear = CurrentGear;

        if (EngineRPM >= MaxEngineRPM)
        {
            appropriateGear = CurrentGear;

            for (int i = 0; i < GearRatio.Length; i++)
            {
                if (FrontLeftWheel.rpm * GearRatio[i] < MaxEngineRPM)
                {
                    appropriateGear = i;
                    break;
                }
            }

            CurrentGear = appropriateGear;
        }

        if (EngineRPM <= MinEngineRPM)
        {
            appropriateGear = CurrentGear;

            for (int j = GearRatio.Length - 1; j >= 0; j--)
            {
                if (FrontLeftWheel.rpm * GearRatio[j] > MinEngineRPM)
                {
                    appropriateGear = j;
                    break;
                }
            }

            CurrentGear = appropriateGear;
        }
    }
    /// <summary>
    /// Only sets the flag and plays the sound; the actual braking happens frame by frame in Brake
    /// until ReleaseBrake clears the flag.
    /// </summary>
    public void PressBrake()
    {
        SoundManager.Instance.PlaySound("brakes", gameObject);
        SoundManager.Instance.StopLoopedSound();
        playingSound = false;
        brakePressed = true;
    }
    /// <summary>
    /// Applies torque from brakePower before ramping it, so the first frame brakes with 0 and full
    /// torque of 140 arrives after one second. CurrentGear is 1 while brakePower is below 0.5 and 0
    /// from 0.5 on, since RoundToInt rounds 0.5 to the even 0.
    /// </summary>
    private void Brake()
    {
        FrontLeftWheel.brakeTorque = 140 * brakePower;
        FrontRightWheel.brakeTorque = 140 * brakePower;
        BackLeftWheel.brakeTorque = 140 * brakePower;
        BackRightWheel.brakeTorque = 140 * brakePower;

        brakePower = Mathf.MoveTowards(brakePower, 1, Time.deltaTime);

        CurrentGear = Mathf.RoundToInt(Mathf.Lerp(1, 0, brakePower));

        // Destroys only the first ParticleSystem component found, not its GameObject, so several
        // systems are removed one per frame.
        if (trailHolderRight.gameObject.GetComponentInChildren<ParticleSystem>() != null)
        {
            Destroy(trailHolderRight.gameObject.GetComponentInChildren<ParticleSystem>());
        }
    }

    /// <summary>
    /// Uses brakePower as it stands without ramping, so right after ReleaseBrake, when brakePower
    /// is 0, it applies no brake torque.
    /// </summary>
    public void FullStop()
    {
        FrontLeftWheel.brakeTorque = 140 * brakePower;
        FrontRightWheel.brakeTorque = 140 * brakePower;
        BackLeftWheel.brakeTorque = 140 * brakePower;
        BackRightWheel.brakeTorque = 140 * brakePower;

        CurrentGear = 0;

        if (trailHolderRight.gameObject.GetComponentInChildren<ParticleSystem>() != null)
        {
            Destroy(trailHolderRight.gameObject.GetComponentInChildren<ParticleSystem>());
        }

    }

    /// <summary>
    /// The amount is in degrees per second; 90 at a deltaTime of 0.02 adds 1.8. The direction
    /// follows the sign of EngineRPM, rear wheels move opposite to the front, and every angle is
    /// clamped to plus or minus max.
    /// </summary>
    public void AddWheelTurnSpin(float amount, float max)
    {
        // Calc angualr speed degrees / second
        amount *= Time.deltaTime;
        if (EngineRPM > 0)
        {
            FrontLeftWheel.steerAngle += amount;
            FrontRightWheel.steerAngle += amount;
            BackLeftWheel.steerAngle -= amount;
            BackRightWheel.steerAngle -= amount;
        }
        else
        {
            FrontLeftWheel.steerAngle -= amount;
            FrontRightWheel.steerAngle -= amount;
            BackLeftWheel.steerAngle += amount;
            BackRightWheel.steerAngle += amount;
        }

        FrontLeftWheel.steerAngle = Mathf.Clamp(FrontLeftWheel.steerAngle, -max, max);
        FrontRightWheel.steerAngle = Mathf.Clamp(FrontRightWheel.steerAngle, -max, max);

        BackLeftWheel.steerAngle = Mathf.Clamp(BackLeftWheel.steerAngle, -max, max);
        BackRightWheel.steerAngle = Mathf.Clamp(BackRightWheel.steerAngle, -max, max);
    }

    /// <summary>
    /// Assigns struct values, so later edits to the passed curves do not reach the wheel.
    /// </summary>
    public void SetupWheelFriction(WheelCollider col, WheelFrictionCurve forward, WheelFrictionCurve sideways)
    {
        col.sidewaysFriction = sideways;
        col.forwardFriction = forward;
    }

    /// <summary>
    /// Resets brakePower so that the next PressBrake ramps up from zero, and puts the light holding
    /// brake back on all four wheels.
    /// </summary>
    public void ReleaseBrake()
    {
        FrontLeftWheel.brakeTorque = DEFAULT_BRAKE_TORQUE;
        FrontRightWheel.brakeTorque = DEFAULT_BRAKE_TORQUE;
        BackLeftWheel.brakeTorque = DEFAULT_BRAKE_TORQUE;
        BackRightWheel.brakeTorque = DEFAULT_BRAKE_TORQUE;
        brakePower = 0;

        brakePressed = false;
    }

    /// <summary>
    /// Signed: negative while the front wheels turn backward.
    /// </summary>
    public float GetRPM()
    {
        return EngineRPM;
    }

    /// <summary>
    /// Stops the sound with a fadeout effect
    /// </summary>
    IEnumerator StopSoundCoroutine()
    {
        // Lowers the volume by 0.05 per frame, at least once, until it reaches 0.1 or less;
        // starting from 1.0 that takes about 18 frames. It then restores the starting volume
        // before stopping, so the next play starts at full level.
        float volumeStart = audioSource.volume;
        do
        {
            audioSource.volume -= 0.05f;
            yield return null;
        }
        while (audioSource.volume > 0.1f);

        audioSource.volume = volumeStart;
        audioSource.Stop();
    }

    /// <summary>
    /// Stops the sound without fade.
    /// </summary>
    public void StopSound()
    {
        // Stops only when an AudioSource was found in Start and NGUITools.soundVolume is above
        // zero.
        if (audioSource != null && NGUITools.soundVolume > 0)
        {
            audioSource.Stop();
        }
    }
}
