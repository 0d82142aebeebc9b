// EffectDisabler script controls the emission of fog and light from fire-effects
using UnityEngine;

/// <summary>
/// Switches torch, torch holder and mist effects in a 3D maze layer by layer, so that the player's
/// layer and layers reachable by nearby stairways keep them. The state handler must see
/// PlayerMovement before the stair scan can run, since it fetches the cube arrays and the player's
/// cube index. On the first such event it switches off the layer farthest from the player; later
/// events and each cube-to-cube move recompute which layers stay lit. In 2D the handler and
/// FixedUpdate return at once.
/// </summary>
public class EffectDisabler : MonoBehaviour {

	int mazeSize;
	/// <summary>
	/// Switched-on flag per layer index y; allocated only in 3D mode.
	/// </summary>
	bool[] enabledLayer;
	/// <summary>
	/// Indexed [y][x][z], as in setEffect.
	/// </summary>
	Cube[][][] mazeCubes;
	bool initialPlayerSpawn;
	/// <summary>
	/// Cube index last handled; FixedUpdate acts only when the player's index differs from it.
	/// </summary>
	Vector3 lastPlayerPosition;

    void Start() {
        GameManager.Instance.GameStateChanged += OnGameStateChanged;
        mazeSize = GameSettings.Instance.mazeSize;     
        initialPlayerSpawn = true;

        if (GameSettings.Instance.is3D) {
            enabledLayer = new bool[mazeSize];
            for (int i = 0; i < mazeSize; i++)
                enabledLayer[i] = false;
        }
    }

    void OnGameStateChanged(object sender, System.EventArgs e) {
        if (!GameSettings.Instance.is3D) {
            return;
        }

		if (GameManager.Instance.CurrentGameState == GameState.PlayerMovement) {
			//Gets reference to all cubes in the maze
			mazeCubes = GameManager.Instance.mazeManager.GetMazeCubes();

			//Gets cube location of player
			lastPlayerPosition = GameManager.Instance.PlayerInCubeIndex;
			int currentLayer = (int)lastPlayerPosition.y;
            
			if (initialPlayerSpawn) {
				initialPlayerSpawn = false;

                // With five layers, a player on layer 0 darkens layer 4; on any other layer, layer
                // 0 is darkened.
                int targetIdx = (currentLayer == 0) ? mazeSize - 1 : 0;

                for (int x = 0; x < mazeSize; x++) for (int z = 0; z < mazeSize; z++) {
                    setEffect(targetIdx, x, z, false);
                }
				// Marks the layer without switching any effect on.
				enabledLayer[currentLayer] = true;
			} else {
				
                Vector3 playerPosition = GameManager.Instance.PlayerInCubeIndex;				
				int[] neighbouringStairs = CheckForNeighbouringStairs((int)playerPosition.x, (int)playerPosition.y, (int)playerPosition.z);

				//Switch on lights
				for (int i = 0; i < mazeSize; i++) {
					// Player on layer 2 with a stairway on that layer gives stairs {3, -1}, so
					// layers 2 and 3 are wanted on and the rest off; -1 never matches an index.
					bool newLayerState = (i == currentLayer || i == neighbouringStairs[0] || i == neighbouringStairs[1]);
					// Only layers whose flag differs are rewritten, sparing the mazeSize² cube
					// walk for unchanged ones.
					if (enabledLayer[i] != newLayerState) {
						enabledLayer[i] = newLayerState;
						for (int j = 0; j < mazeSize; j++) {
							for (int k = 0; k < mazeSize; k++) {
                                setEffect(i, j, k, newLayerState);
							}
						}
					}
				}
			}
		}
	}
	
	void FixedUpdate() {
        if (!GameSettings.Instance.is3D) {
            return;
        }

		Vector3 currentPlayerPosition = GameManager.Instance.PlayerInCubeIndex;

		if (currentPlayerPosition != lastPlayerPosition) {

			int[] neighbouringStairs = CheckForNeighbouringStairs((int)currentPlayerPosition.x, (int)currentPlayerPosition.y, (int)currentPlayerPosition.z);

            // An unused slot holds -1.
            for (int i = 0; i < 2; i++) {
                if (neighbouringStairs[i] == -1) {
                    continue;
                }

                // A layer already flagged on is not walked again.
                if (!enabledLayer[neighbouringStairs[i]]) {
                    for (int x = 0; x < mazeSize; x++)
                        for (int z = 0; z < mazeSize; z++) {
                            setEffect(neighbouringStairs[i], x, z, true);
                        }
                    
                    enabledLayer[neighbouringStairs[i]] = true;
                }
            }                        

            for (int i = 0; i < mazeSize; i++) {
                // Example: player on layer 2 gives delta 0 for layer 2 and 1 for layers 1 and 3.
                int delta = (int)Mathf.Abs(currentPlayerPosition.y - i);
                // Kept are the player's layer, plus an adjacent layer only if the stair scan
                // reported it; every other layer is switched off whatever its flag.
                if (delta <= 1 && (delta <= 0 || neighbouringStairs[0] == i || neighbouringStairs[1] == i)) {
                    continue;
                }

                for (int x = 0; x < mazeSize; x++) {
                    for (int z = 0; z < mazeSize; z++) {
                        setEffect(i, x, z, false);
                    }
                }
                enabledLayer[i] = false;
            }

			lastPlayerPosition = currentPlayerPosition;
		}
	}

	/// <summary>
	/// Scans the player's layer and the one below within two cells horizontally, clamped to the
	/// maze. A stairway on the own layer means the layer above is reachable (slot 0; none above the
	/// top layer); one below means the layer below is (slot 1). Unused slots stay -1.
	/// </summary>
	int[] CheckForNeighbouringStairs(int x, int y, int z) {
        int[] neighbouringStairs = { -1, -1 };

		for (int i = Mathf.Max(0,y-1); i <= y; i++) {
			// Player at x = 0 in a size-5 maze scans j from 0 to 2.
			for (int j = Mathf.Max(0, x-2); j <= Mathf.Min(mazeSize - 1, x +2); j++) {
				for (int k = Mathf.Max(0,z-2); k <= Mathf.Min(mazeSize - 1, z+2); k++) {
					if (mazeCubes[i][j][k].HasStairway && (i < y || y + 1 < mazeSize)) {
                        // Each hit writes the same value into its slot, so several stairways on
                        // one layer give one entry.
                        neighbouringStairs[(i == y) ? 0 : 1] = (i == y) ? y + 1 : y - 1;
					}
				}
			}
		}

		return neighbouringStairs;
	}

    // sets particle effect on or off at x,y,z in maze with respect to toggle
    void setEffect(int y, int x, int z, bool toggle) {       
        // Only the cube's grandchildren are inspected, matched by tag; other tags are ignored.
        foreach (Transform t in mazeCubes[y][x][z].transform) {            
            foreach (Transform t2 in t) {
                switch (t2.tag) {
                    case "Torch":
                        t2.GetComponent<Torchelight>().SetActiveState(toggle);
                        break;

                    case "Mist":
                        t2.GetComponent<ParticleSystem>().enableEmission = toggle;
                        t2.GetComponent<ParticleSystem>().GetComponent<Renderer>().enabled = toggle;
                        break;

                    case "Torchholder":
                        t2.GetComponent<Renderer>().enabled = toggle;
                        break;

                    default:
                        break;
                }
            }
        }
    }
}
