/*
 * Runs the car for about 21 simulated seconds in 0.02 s frames and prints its state. Each pass
 * writes scripted input into GameManager and makes timed calls on PlayerVehicle. It then runs
 * Simulate, which turns the torques left on the WheelColliders into wheel rpm, car pose and
 * velocity. Only after that does Scene.Frame run the scripts' Update and LateUpdate, matching
 * Unity, where physics runs before Update.
 */
using System;
using UnityEngine;

/// <summary>
/// Does Unity's part for the player's car: builds the scene, runs the frames with the player's input
/// and what the physics engine would do, and prints what the car does.
/// </summary>
public static class Program
{
    const float Step = 0.02f;

    public static void Main()
    {
        Scene scene = new Scene();
        GameManager game = scene.game;
        PlayerVehicle player = scene.player;
        Print("Start", scene);
        game.stateManager.SetState(game.gameStates.actionPhase);

        AudioClip heard = null;
        for (int frame = 1; Time.time < 21; frame++)
        {
            // Taken from the frame count rather than the summed Time.time, so the schedule does
            // not drift; frame 150 gives t = 3, and At accepts only a 0.01 s window, so each
            // scheduled time falls in exactly one frame.
            float t = frame * Step;
            game.accelerating = t >= 1 && t < 3 || t >= 4 && t < 16;
            game.steer = t >= 4.5f && t < 4.9f ? -60 : t >= 7 && t < 7.4f ? 60 : 0;
            game.currentGear = t >= 9 && t < 12.5f ? 1 : 0;
            string call = null;
            if (At(t, 3) || At(t, 18)) { player.PressBrake(); call = "PressBrake"; }
            if (At(t, 4) || At(t, 19.5f)) { player.ReleaseBrake(); call = "ReleaseBrake"; }
            if (At(t, 18.5f)) { player.FullStop(); call = "FullStop"; }

            Vector3 before = scene.car.transform.position;
            Simulate(scene);
            scene.Frame(Step);
            // Simulate moves the car speed × 0.02 m per frame, so a jump of more than 3 m in one
            // frame would need over 150 m/s and is taken as a reset.
            if (Vector3.Distance(before, scene.car.transform.position) > 3)
                call = "put back above a save point";

            if (scene.carSound.clip != heard && scene.carSound.isPlaying)
                Console.WriteLine("{0,5:F2}s car sound: {1}", Time.time, (heard = scene.carSound.clip).name);
            if (At(t, 20))
            {
                player.AddWheelTurnSpin(400, 5);
                call = "AddWheelTurnSpin(400, 5)";
            }
            if (call != null || frame % 20 == 0)
                Print(call, scene);
        }

        player.StopSound();
        Console.WriteLine("StopSound: car sound playing {0}", scene.carSound.isPlaying);
        game.stateManager.SetState(game.gameStates.menu);
        scene.Frame(Step);
        Print("left the action phase", scene);
    }

    static bool At(float t, float when)
    {
        return Math.Abs(t - when) < Step / 2;
    }

    // What Unity's physics would do: the wheels turn with their motor and brake torque, the car rolls
    // with its front wheels and turns with their steering, falls to the ground and is held at a wall.
    static void Simulate(Scene scene)
    {
        float torque = 0, brake = 0;
        foreach (WheelCollider wheel in scene.wheels)
        {
            torque += wheel.motorTorque;
            brake += wheel.brakeTorque;
        }
        float rpm = scene.wheels[0].rpm + torque * 3 * Step;
        // Drag of 10 rpm per second even without brake, plus 2 per unit of total brake torque;
        // 1000 total brake torque takes 40.2 rpm per frame, and an rpm of 30 then stops at 0
        // rather than reversing.
        float slowing = (brake * 2 + 10) * Step;
        rpm = Math.Abs(rpm) <= slowing ? 0 : rpm - Math.Sign(rpm) * slowing;
        foreach (WheelCollider wheel in scene.wheels)
            wheel.rpm = rpm;

        Transform car = scene.car.transform;
        // 100 rpm at radius 0.4 gives 100 × 2π × 0.4 / 60 ≈ 4.19 m/s; negative rpm gives negative
        // speed, so the car moves backwards.
        float speed = rpm * 2 * (float)Math.PI * scene.wheels[0].radius / 60;
        // Yaw in degrees: at 4.19 m/s, a 10° front-left and 0° back-left steer turns 4.19 × 10 /
        // 2.6 × 0.02 ≈ 0.32° per frame; negative speed flips the turn.
        car.Rotate(Vector3.up * speed * (scene.wheels[0].steerAngle - scene.wheels[2].steerAngle) / 2.6f * Step, Space.Self);
        scene.body.velocity = car.forward * speed;
        Vector3 next = car.position + scene.body.velocity * Step;
        RaycastHit hit;
        // Only the wall layer is tested, and 2.5 m beyond the next position, so a car heading
        // along z stops with its center at least 2.5 m short of the wall face at z 139.5.
        if (Physics.Linecast(car.position, next + scene.body.velocity.normalized * 2.5f, out hit, 1 << Scene.WallLayer))
        {
            next = car.position;
            scene.body.velocity = Vector3.zero;
        }
        // Height eases to 0.8 at 0.1 m per frame whatever lies below, so a car put back higher
        // sinks to that height.
        next.y = Mathf.MoveTowards(next.y, 0.8f, 5 * Step);
        car.position = next;
    }

    static void Print(string note, Scene scene)
    {
        GameManager game = scene.game;
        Console.WriteLine("{0,5:F2}s pos {1} speed {2,5:F1} rpm {3,6:F1} engine {4,6:F0} gear {5} steer {6,5:F1} camera {7} at {8} music {9} pitch {10:F2} trail {11} grip {12} motor {13:F0} brake {14:F0} {15}",
            Time.time, scene.car.transform.position, scene.body.velocity.magnitude, scene.wheels[0].rpm, scene.player.GetRPM(),
            scene.player.CurrentGear, scene.wheels[0].steerAngle, game.GetCurrentCameraIndex(), scene.follow.transform.position,
            SoundManager.Instance.GetMusicState() ? "on" : "off", SoundManager.Instance.GetComponent<AudioSource>().pitch,
            EffectManager.IsEffectPlaying(game.prefabs.fxTrail, scene.player.trailHolderRight) ? "on" : "off", scene.wheels[0].sidewaysFriction.stiffness,
            scene.wheels[0].motorTorque, scene.wheels[0].brakeTorque, note);
    }
}
