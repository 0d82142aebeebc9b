/*
 * Runs the sequence of maze rounds and the return to the menu. On each frame, Update checks three
 * things: Escape returns to the menu with default settings, Return recenters the VR pose when the
 * headset option is on, and the player must stay in a target cube during movement for _changeDelay
 * seconds. Once that wait is met, the current round in the shared GameSettings singleton is
 * advanced, or the menu is loaded. An advance only sets _hasChanged, and later in the same Update
 * the round number picks the settings to write into GameSettings before scene 1 is loaded.
 */
using UnityEngine;

public class MapChanger : MonoBehaviour
{
	// Use this for initialization
	void Start ()
    {
        _hasChanged = false;
        _timeInTarget = 0.0f;
        // The player must stay in the target for two seconds, counted by adding up frame times.
        _changeDelay = 2.0f;
	}

    void ResetAndLoadMenu()
    {
        GameSettings.Instance.is3D = false;
        GameSettings.Instance.mazeSize = 5;
        GameSettings.Instance.scrambleMoves = 0;
        GameSettings.Instance.scrambleRotations = 0;
        // The integer Random.Range leaves out its upper bound, so 2D layouts get spawnStyle 1 or
        // 2, while the 3D rounds below use 3.
        GameSettings.Instance.spawnStyle = Random.Range(1, 3);

        Application.LoadLevel(0);
    }
	
	// Update is called once per frame
    void Update()
    {

        if (Input.GetKey(KeyCode.Escape))
        {
            ResetAndLoadMenu();
        }

        if (Input.GetKeyDown(KeyCode.Return) && GameSettings.Instance.useOulusRift)
        {
            OVRManager.display.RecenterPose();
        }

        // Any frame where one of these conditions fails resets the timer, so leaving the target
        // restarts the two-second count.
        if (GameManager.Instance.CurrentGameState == GameState.PlayerMovement && GameManager.Instance.PlayerInCube != null && GameManager.Instance.PlayerInCube.IsTarget)
        {
            _timeInTarget += Time.deltaTime;

            if (_changeDelay <= _timeInTarget)
            {
                if (GameSettings.Instance.useMapChanger)
                {
                    GameSettings.Instance.currentRound++;
                    // Example: if currentRound is 5 when the target is held, it becomes 6, which
                    // is greater than 5, so the menu is loaded; values from 1 to 5 set _hasChanged
                    // instead.
                    if (GameSettings.Instance.currentRound > 5)
                    {
                        ResetAndLoadMenu();
                    }
                    else
                    {
                        _hasChanged = true;
                    }
                }
                else
                {
                    // With the map changer off, reaching the target once ends the session.
                    ResetAndLoadMenu();
                }
            }
        }
        else
        {
            _timeInTarget = 0.0f;
        }

        if (_hasChanged)
        {
            // The flag is cleared before loading so that the switch acts only once for each
            // advance.
            _hasChanged = false;

            switch (GameSettings.Instance.currentRound)
            {
                //Round 1 - 2D, 5x5
                case 0:
                    GameSettings.Instance.is3D = false;
                    GameSettings.Instance.mazeSize = 5;
                    GameSettings.Instance.scrambleMoves = 0;
                    GameSettings.Instance.scrambleRotations = 0;
                    GameSettings.Instance.spawnStyle = Random.Range(1, 3);
                    Application.LoadLevel(1);
                    break;

                //Round 2 - 3D, 5x5
                case 1:
                    GameSettings.Instance.is3D = true;
                    GameSettings.Instance.mazeSize = 5;
                    GameSettings.Instance.scrambleMoves = 0;
                    GameSettings.Instance.scrambleRotations = 0;
                    GameSettings.Instance.spawnStyle = 3;
                    Application.LoadLevel(1);
                    break;

                //Round 3 - 2D, 7x7
                case 2:
                    GameSettings.Instance.is3D = false;
                    GameSettings.Instance.mazeSize = 7;
                    GameSettings.Instance.scrambleMoves = 0;
                    GameSettings.Instance.scrambleRotations = 0;
                    GameSettings.Instance.spawnStyle = Random.Range(1, 3); ;
                    Application.LoadLevel(1);
                    break;

                //Round 4 - 3D, 7x7
                case 3:
                    GameSettings.Instance.is3D = true;
                    GameSettings.Instance.mazeSize = 7;
                    GameSettings.Instance.scrambleMoves = 0;
                    GameSettings.Instance.scrambleRotations = 0;
                    GameSettings.Instance.spawnStyle = 3;
                    Application.LoadLevel(1);
                    break;

                //Round 5 - 2D, 5x5, scramble 3
                case 4:
                    GameSettings.Instance.is3D = false;
                    GameSettings.Instance.mazeSize = 5;
                    GameSettings.Instance.scrambleMoves = 3;
                    GameSettings.Instance.scrambleRotations = 0;
                    GameSettings.Instance.spawnStyle = Random.Range(1, 3); ;
                    Application.LoadLevel(1);
                    break;

                //Round 6 - 3D, 5x5, scramble 2,2
                case 5:
                    GameSettings.Instance.is3D = true;
                    GameSettings.Instance.mazeSize = 5;
                    GameSettings.Instance.scrambleMoves = 2;
                    GameSettings.Instance.scrambleRotations = 2;
                    GameSettings.Instance.spawnStyle = 3;
                    Application.LoadLevel(1);
                    break;

                // Any round number outside 0 to 5 leaves the settings and the scene unchanged.
                default:
                    break;
            }
        }
    }

    public Material _inputGUI;

    private bool _hasChanged;
    private float _changeDelay;
    /// <summary>
    /// Seconds spent in the target so far.
    /// </summary>
    private float _timeInTarget;
    
}
