/*
 * Holds state the game shares: the player's input fields, goal data, prefab references, a string
 * game state and the camera index. Each is read and written directly or through plain getters and
 * setters.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameManager
{
    // The player's input, written by the game's controls.
    public float steer;
    public bool accelerating;
    public int currentGear = 0; // 0 drive, anything else reverse

    public float soundVolume = 1f;
    public int currentGoals;
    public List<GameObject> goalAreas = new List<GameObject>();
    public Prefabs prefabs = new Prefabs();

    public StateManager stateManager = new StateManager();
    public GameStates gameStates = new GameStates();

    private int currentCameraIndex = 0;

    public int GetCurrentCameraIndex()
    {
        return currentCameraIndex;
    }

    public void SetCurrentCameraIndex(int index)
    {
        currentCameraIndex = index;
    }
}

public class Prefabs
{
    public GameObject fxTrail;
}

public class GameStates
{
    public readonly string menu = "menu";
    public readonly string actionPhase = "actionPhase";
}

public class StateManager
{
    /// <summary>
    /// Null until the first SetState; any string is stored, not only the two in GameStates.
    /// </summary>
    private string currentState;

    public string GetCurrentState()
    {
        return currentState;
    }

    public void SetState(string state)
    {
        currentState = state;
    }
}
