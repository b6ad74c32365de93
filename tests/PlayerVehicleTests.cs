/*
 * Tests that drive the car, its chase camera, its sound and its trail through a scene built by
 * Scene, where each test stands in for the engine by setting wheel rpm, velocity, position and the
 * frame step itself. A test builds a scene, usually moves the game into its action phase, sets
 * inputs on the game object, runs frames and then checks wheel torques, steer angles, camera
 * placement and audio clips. The tests share Singleton<GameManager>, SoundManager and the
 * NGUITools volume, so they run one at a time, and a test that changes a shared volume sets it
 * back before it ends.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Tests of what the car and its camera do, in the example's scene; the test does Unity's part
// (frames, Time, wheel rpm, velocity).
public class PlayerVehicleTests
{
    /// <summary>
    /// Each frame lasts 0.02 seconds, so 50 frames make one second of play.
    /// </summary>
    const float Step = 0.02f;

    /// <summary>
    /// The driving tests need the action phase: in the default state the engine sound does not
    /// start, as the sound test checks.
    /// </summary>
    static Scene InAction()
    {
        Scene scene = new Scene();
        scene.game.stateManager.SetState(scene.game.gameStates.actionPhase);
        return scene;
    }

    /// <summary>
    /// Sets the same rpm on every wheel in place of the physics; it stays until the next Spin.
    /// </summary>
    static void Spin(Scene scene, float rpm)
    {
        foreach (WheelCollider wheel in scene.wheels)
            wheel.rpm = rpm;
    }

    static void Frames(Scene scene, int count, float dt = Step)
    {
        for (int i = 0; i < count; i++)
            scene.Frame(dt);
    }

    /// <summary>
    /// Compares the straight-line distance between the two points with the tolerance, and the
    /// failure message shows both vectors.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
    {
        Assert.True(Vector3.Distance(expected, actual) < tolerance, actual + " is not " + expected);
    }

    /// <summary>
    /// A dot product above 0.999 between the camera's forward and the direction to the point means
    /// it is off by less than about 2.6 degrees.
    /// </summary>
    static bool LooksAt(Transform camera, Vector3 point)
    {
        return Vector3.Dot(camera.forward, (point - camera.position).normalized) > 0.999f;
    }

    /// <summary>
    /// Counts only children that have a ParticleSystem and are playing, so a finished or
    /// component-less child is skipped.
    /// </summary>
    static int Trails(Scene scene)
    {
        int count = 0;
        foreach (Transform child in scene.player.trailHolderRight.transform)
            if (child.GetComponent<ParticleSystem>() != null && child.GetComponent<ParticleSystem>().isPlaying)
                count++;
        return count;
    }

    [Fact]
    public void StartSetsUpTheCarTheCameraAndTheGoals()
    {
        // Goals are set before the scene is built to show that setup resets them: the test expects
        // -1 goals and no goal areas afterwards.
        Singleton<GameManager>.Instance.currentGoals = 3;
        Singleton<GameManager>.Instance.goalAreas.Add(new GameObject("Goal"));
        Scene scene = new Scene();

        Near(new Vector3(0, -0.3f, 0), scene.body.centerOfMass);
        Assert.Equal(10, scene.wheels[0].brakeTorque);
        Assert.Equal(10, scene.wheels[1].brakeTorque);
        // The camera starts 15 up and 8 behind the car, matching an offset whose z holds the
        // distance behind as a positive 8.
        Near(new Vector3(0, 15, -8), scene.follow.transform.position);
        Assert.True(LooksAt(scene.follow.transform, scene.car.transform.position));
        Assert.Same(scene.vehicle.cameraTarget.transform, scene.follow.target);
        Assert.Equal(15, scene.follow.offset.y);
        Assert.Equal(8, scene.follow.offset.z);
        Assert.Equal(-1, scene.game.currentGoals);
        Assert.Empty(scene.game.goalAreas);
    }

    [Fact]
    public void ChaseCameraEasesToTheTurnedOffsetAndStopsAtTheWall()
    {
        Scene scene = InAction();
        // With the view turned 90 degrees, 150 frames (3 seconds) are expected to ease the camera
        // to the side of the car, 8 along negative x.
        scene.follow.userRotationY = 90;
        Frames(scene, 150);
        Assert.Equal(3, scene.follow.offset.y);
        Near(new Vector3(-8, 4.8f, 0), scene.follow.transform.position, 0.05f);
        Assert.True(LooksAt(scene.follow.transform, scene.follow.target.position));

        scene.follow.userRotationY = 0;
        // The car is moved near z 145, and the camera is expected to stop at 140.5 rather than
        // follow it all the way.
        scene.car.transform.position = new Vector3(0, 0.8f, 145);
        Frames(scene, 150);
        Assert.Equal(140.5f, scene.follow.transform.position.z, 3);
    }

    [Fact]
    public void EngineSoundStartsOnceInTheActionPhaseAndMusicFollowsTheWheels()
    {
        Scene scene = new Scene();
        scene.game.soundVolume = 0.5f;
        AudioSource music = SoundManager.Instance.GetComponent<AudioSource>();
        // A frame outside the action phase leaves the engine sound off.
        scene.Frame(Step);
        Assert.False(scene.carSound.isPlaying);

        scene.game.stateManager.SetState(scene.game.gameStates.actionPhase);
        scene.Frame(Step);
        Assert.True(scene.carSound.isPlaying);
        Assert.Equal("sfx_engineStart", scene.carSound.clip.name);
        Assert.True(music.isPlaying && music.loop);
        Assert.Equal("engine_loop", music.clip.name);
        Assert.Equal(0.5f, music.volume);

        // After stopping the engine sound, a later frame must not start it again, so the start
        // clip plays once per action phase.
        scene.carSound.Stop();
        Spin(scene, 275);
        scene.Frame(Step);
        Assert.False(scene.carSound.isPlaying);
        // Music pitch is expected to be 1 + rpm / 550 / 3; with rpm 275 that is 1 + 0.5 / 3, about
        // 1.1667.
        Assert.Equal(1 + 275f / 550 / 3, music.pitch, 4);

        scene.game.stateManager.SetState(scene.game.gameStates.menu);
        scene.Frame(Step);
        Assert.False(music.isPlaying);
        scene.game.soundVolume = 1;
    }

    [Fact]
    public void DriveGivesTorqueByGearAndCutsItAboveMaxWheelRpm()
    {
        Scene scene = InAction();
        scene.game.accelerating = true;
        Spin(scene, 100);
        scene.Frame(Step);
        Assert.Equal(30, scene.wheels[1].motorTorque);
        Assert.Equal(6, scene.wheels[3].motorTorque, 4);
        Assert.Equal(0, scene.wheels[0].brakeTorque);
        Assert.Equal(1000, scene.player.GetRPM());

        // At 551 wheel rpm, one past 550, the drive torque is expected to drop to zero.
        Spin(scene, 551);
        scene.Frame(Step);
        Assert.Equal(0, scene.wheels[0].motorTorque);

        // When the accelerator is released, torque goes to zero and the idle brake torque of 10
        // from setup comes back.
        scene.game.accelerating = false;
        Spin(scene, 100);
        scene.Frame(Step);
        Assert.Equal(0, scene.wheels[2].motorTorque);
        Assert.Equal(10, scene.wheels[0].brakeTorque);
    }

    [Fact]
    public void GearboxShiftsUpPastMaxAndDownBelowMinEngineRpm()
    {
        Scene scene = InAction();
        // At 350 wheel rpm the gearbox is expected to shift up from gear 0 to 1, and at 120 to
        // shift back down.
        Spin(scene, 350);
        scene.Frame(Step);
        Assert.Equal(1, scene.player.CurrentGear);

        Spin(scene, 120);
        scene.Frame(Step);
        Assert.Equal(0, scene.player.CurrentGear);
    }

    [Fact]
    public void ReverseBrakesWhileRollingForwardThenDrivesBack()
    {
        Scene scene = InAction();
        scene.game.accelerating = true;
        // Gear 1 with forward-rolling wheels is the reverse case: the wheels are braked at 10
        // while the torque is negative, -18 on the front and -6 on the rear.
        scene.game.currentGear = 1;
        Spin(scene, 199);
        scene.Frame(Step);
        Assert.Equal(10, scene.wheels[3].brakeTorque);
        Assert.Equal(-18, scene.wheels[0].motorTorque, 4);
        Assert.Equal(-6, scene.wheels[2].motorTorque, 4);
        Assert.Equal("sfx_engineStart", scene.carSound.clip.name);

        // At 200 rpm forward, one more than before, the sound switches to the brakes clip.
        Spin(scene, 200);
        scene.Frame(Step);
        Assert.Equal("brakes", scene.carSound.clip.name);

        // Once the wheels roll backwards the brake is released and the reverse torque stays at
        // -18.
        Spin(scene, -50);
        scene.Frame(Step);
        Assert.Equal(0, scene.wheels[0].brakeTorque);
        Assert.Equal(-18, scene.wheels[1].motorTorque, 4);
    }

    [Fact]
    public void SteeringTurnsFrontAndCounterSteersRearLessAsRpmRises()
    {
        Scene scene = InAction();
        // Full steer gives -7 degrees at the front and a counter-steer of half that, 3.5, at the
        // rear; the model's pivot turns with the front wheel.
        scene.game.steer = 100;
        scene.Frame(Step);
        Assert.Equal(-7, scene.wheels[1].steerAngle, 4);
        Assert.Equal(3.5f, scene.wheels[3].steerAngle, 4);
        Near(Quaternion.AngleAxis(-7, Vector3.up) * Vector3.forward, scene.player.wheelTransforms[0].parent.forward);

        // At 400 rpm the front angle halves to -3.5, so steering weakens as rpm rises.
        Spin(scene, 400);
        scene.Frame(Step);
        Assert.Equal(-3.5f, scene.wheels[0].steerAngle, 4);

        // AddWheelTurnSpin sets the angle directly: 5 on the front and -5 on the rear.
        scene.player.AddWheelTurnSpin(1000, 5);
        Assert.Equal(5, scene.wheels[0].steerAngle);
        Assert.Equal(-5, scene.wheels[2].steerAngle);
    }

    [Fact]
    public void SteeringRollingBackwardsTurnsTheFrontAtHalf()
    {
        Scene scene = InAction();
        scene.game.steer = 100;
        // Rolling backwards at -100 rpm, the front turns at half, -3.5, while the rear keeps 3.5.
        Spin(scene, -100);
        scene.Frame(Step);
        Assert.Equal(-3.5f, scene.wheels[0].steerAngle, 4);
        Assert.Equal(3.5f, scene.wheels[2].steerAngle, 4);
    }

    [Fact]
    public void WheelsSitOnTheGroundSpinAndBalanceTheCar()
    {
        Scene scene = InAction();
        scene.game.accelerating = true;
        Transform[] models = scene.player.wheelTransforms;
        // Starting at (20, 0.8, 80) and running 60 frames gives the wheel models time to settle on
        // the ground before the checks.
        scene.car.transform.position = new Vector3(20, 0.8f, 80);
        Spin(scene, 100);
        Frames(scene, 60);
        scene.body.velocity = new Vector3(0, 0, 10);
        scene.Frame(Step);
        Assert.Equal(0.75f, models[0].position.y, 2);
        Assert.Equal(0.7f, models[1].position.y, 2);
        Near(new Vector3(5f / 3, -0.3f, 0), scene.body.centerOfMass);
        // After velocity is set to 10 forward, one frame is expected to add a downward speed of 10
        // × 0.02 = 0.2.
        Assert.Equal(-10 * Step, scene.body.velocity.y, 4);

        Vector3 forward = models[0].forward;
        scene.Frame(Step);
        // Between two frames the wheel model is expected to turn 16 degrees about its axle.
        Assert.Equal(System.Math.Cos(16 * Mathf.Deg2Rad), Vector3.Dot(forward, models[0].forward), 3);

        // Raised to y 5, the wheels hang in the air, and after 60 frames a model sits at 4.5.
        scene.car.transform.position = new Vector3(0, 5, 0);
        Frames(scene, 60);
        Assert.Equal(4.5f, models[2].position.y, 2);
    }

    [Fact]
    public void IceGivesAWheelIceFrictionAndTwiceTheTurn()
    {
        Scene scene = InAction();
        WheelFrictionCurve initial = scene.wheels[0].sidewaysFriction;
        scene.game.steer = 100;
        // At z 64.5 only wheel 0 is on ice: its stiffness drops to 0.2 sideways and 0.6 forward,
        // and its steer doubles to -14 while wheel 1 keeps the base values.
        scene.car.transform.position = new Vector3(20, 0.8f, 64.5f);
        scene.Frame(Step);
        Assert.Equal(0.2f, scene.wheels[0].sidewaysFriction.stiffness);
        Assert.Equal(0.6f, scene.wheels[0].forwardFriction.stiffness);
        Assert.Equal(initial, scene.wheels[1].sidewaysFriction);
        Assert.Equal(-14, scene.wheels[0].steerAngle, 4);
        Assert.Equal(-7, scene.wheels[1].steerAngle, 4);
        Assert.Equal(3.5f, scene.wheels[2].steerAngle, 4);

        // At z 95.5 wheel 2 is on ice instead, so wheel 0 gets its base friction back and wheel
        // 2's counter-steer doubles to 7.
        scene.car.transform.position = new Vector3(20, 0.8f, 95.5f);
        scene.Frame(Step);
        Assert.Equal(initial, scene.wheels[0].sidewaysFriction);
        Assert.Equal(0.2f, scene.wheels[2].sidewaysFriction.stiffness);
        Assert.Equal(-7, scene.wheels[0].steerAngle, 4);
        Assert.Equal(7, scene.wheels[2].steerAngle, 4);
        Assert.Equal(3.5f, scene.wheels[3].steerAngle, 4);
    }

    [Fact]
    public void StuckCarIsPutBackAtTheSavePointOrTheOneBefore()
    {
        Scene scene = InAction();
        scene.game.accelerating = true;
        Transform car = scene.car.transform;
        scene.body.velocity = new Vector3(0, 0, 10);
        // Moving 10 forward over 0.6-second frames, the car is then placed at z 25 and run one
        // more frame, so that position can serve as the later save point.
        Frames(scene, 2, 0.6f);
        car.position = new Vector3(0, 0.8f, 25);
        scene.Frame(0.6f);

        // Stopped at z 30 for 1.2 seconds, the car is expected back at (0, 2.8, 0), 2 above the
        // road, and not at z 25.
        scene.body.velocity = Vector3.zero;
        car.position = new Vector3(0, 0.8f, 30);
        Frames(scene, 2, 0.6f);
        Near(new Vector3(0, 2.8f, 0), car.position);

        // Stopped again, now at z 40, the car is expected back at z 25.
        car.position = new Vector3(0, 0.8f, 40);
        Frames(scene, 2, 0.6f);
        Near(new Vector3(0, 2.8f, 25), car.position);
    }

    [Fact]
    public void BrakeRampsUpToFullTorqueAndReleaseAndFullStopSetIt()
    {
        Scene scene = InAction();
        scene.game.accelerating = true;
        Spin(scene, 100);
        scene.Frame(Step);
        scene.carSound.Stop();

        scene.player.PressBrake();
        Assert.Equal("brakes", scene.carSound.clip.name);
        Assert.True(scene.carSound.isPlaying);
        // Two half-second frames bring the brake torque to 70, two more bring it to 140, and the
        // gear drops to 0 with no trail left under the holder.
        Frames(scene, 2, 0.5f);
        Assert.Equal(70, scene.wheels[3].brakeTorque);
        Frames(scene, 2, 0.5f);
        Assert.Equal(140, scene.wheels[0].brakeTorque);
        Assert.Equal(0, scene.player.CurrentGear);
        Assert.Null(scene.player.trailHolderRight.GetComponentInChildren<ParticleSystem>());

        scene.player.ReleaseBrake();
        Assert.Equal(10, scene.wheels[2].brakeTorque);

        scene.Frame(Step);
        scene.player.CurrentGear = 2;
        scene.player.FullStop();
        Assert.Equal(0, scene.player.CurrentGear);
        Assert.Null(scene.player.trailHolderRight.GetComponentInChildren<ParticleSystem>());

        // After a press and a single half-second frame, FullStop leaves the brake torque at 70.
        scene.player.PressBrake();
        scene.Frame(0.5f);
        scene.player.FullStop();
        Assert.Equal(70, scene.wheels[1].brakeTorque);
    }

    [Fact]
    public void TrailPlaysOnceWhileAcceleratingAndAgainAfterABrake()
    {
        Scene scene = InAction();
        scene.game.accelerating = true;
        // At 20 wheel rpm no trail plays; at 21 one plays, and the extra frame shows it is not
        // started a second time.
        Spin(scene, 20);
        scene.Frame(Step);
        Assert.Equal(0, Trails(scene));

        Spin(scene, 21);
        Frames(scene, 2);
        Assert.Equal(1, Trails(scene));

        scene.player.PressBrake();
        scene.Frame(Step);
        Assert.Equal(0, Trails(scene));

        scene.player.ReleaseBrake();
        scene.Frame(Step);
        Assert.Equal(1, Trails(scene));
    }

    [Fact]
    public void ReverseCameraSwitchesBothWays()
    {
        Scene scene = InAction();
        Transform camera = scene.follow.transform;
        scene.game.accelerating = true;
        // Sets the gear and rpm, runs a frame and checks the camera index the game reports.
        void Roll(int gear, float rpm, int cameraIndex)
        {
            scene.game.currentGear = gear;
            Spin(scene, rpm);
            scene.Frame(Step);
            Assert.Equal(cameraIndex, scene.game.GetCurrentCameraIndex());
        }

        // Reversing from camera 0 gives index 3 and from camera 1 gives 4; both aim at the reverse
        // target with the camera parented to the car.
        Roll(1, -10, 3);
        Assert.Same(scene.vehicle.cameraTargetReverse.transform, scene.follow.target);
        Assert.Same(scene.car.transform, camera.parent);
        Roll(0, 10, 0);
        Assert.Same(scene.vehicle.cameraTarget.transform, scene.follow.target);
        Assert.Null(camera.parent);

        scene.game.SetCurrentCameraIndex(1);
        Roll(1, -10, 4);
        Assert.Same(scene.vehicle.cameraTargetReverse.transform, scene.follow.target);
        Assert.Same(scene.car.transform, camera.parent);
        // Going forward on camera 1 clears the target and leaves the camera on the car, at
        // cameraTransform2's position.
        Roll(0, 10, 1);
        Assert.Null(scene.follow.target);
        Assert.Same(scene.car.transform, camera.parent);
        Near(scene.vehicle.cameraTransform2.position, camera.position);
    }

    [Fact]
    public void StopSoundStopsTheCarSoundWhileNguiSoundIsOn()
    {
        Scene scene = InAction();
        scene.Frame(Step);
        // With the NGUI volume at 0, StopSound leaves the engine sound playing; it stops only when
        // the volume is back at 1.
        NGUITools.soundVolume = 0;
        scene.player.StopSound();
        Assert.True(scene.carSound.isPlaying);

        NGUITools.soundVolume = 1;
        scene.player.StopSound();
        Assert.False(scene.carSound.isPlaying);
    }
}
