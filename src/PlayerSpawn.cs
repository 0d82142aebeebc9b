using UnityEngine;
using System;

/// <summary>
/// Puts the player into the maze once the interior is generated, then hands over to player
/// movement.
/// </summary>
public class PlayerSpawn : MonoBehaviour {
    /// <summary>
    /// Whether the player stands in the maze yet
    /// </summary>
    public bool PlayerSpawned { get; private set; }

    private void Start() {
        GameManager.Instance.GameStateChanged += OnGameStateChanged;
    }

    /// <summary>
    /// The player starts at the centre of the first corner cell of the bottom layer that holds no
    /// stairway.
    /// </summary>
    private void OnGameStateChanged(object sender, EventArgs e) {
        if (GameManager.Instance.CurrentGameState != GameState.PlayerSpawned) {
            return;
        }

        MazeManager mazeManager = GameManager.Instance.mazeManager;
        Cube[][] bottomLayer = mazeManager.GetMazeCubes()[0];
        int last = mazeManager.mazeSize - 1;
        int[] corners = { 0, 0, last, 0, 0, last, last, last };
        for (int i = 0; i < corners.Length; i += 2) {
            if (!bottomLayer[corners[i]][corners[i + 1]].HasStairway) {
                transform.position = mazeManager.CellCentre(corners[i], 0, corners[i + 1]);
                break;
            }
        }

        PlayerSpawned = true;
        GameManager.Instance.CurrentGameState = GameState.PlayerMovement;
    }
}
