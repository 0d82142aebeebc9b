using UnityEngine;
using System;
using System.Collections;
using Random = UnityEngine.Random;

/// <summary>
/// The game manager is used to control the game, basically it is the root for all code-related stuff that is not
/// related to maze generation itself
/// </summary>
public class GameManager : MonoBehaviour {
	/// <summary>
	/// The singleton instance of this class
	/// </summary>
	private static GameManager instance = null;

	/// <summary>
	/// Provides access to the singleton instance of this class
	/// </summary>
	public static GameManager Instance {
		get { return instance; }
	}

	/// <summary>
	/// Raised whenever the game state changes
	/// </summary>
	public event EventHandler<EventArgs> GameStateChanged;

	/// <summary>
	/// Used to check if this maze has already been "fused"
	/// </summary>
	public bool NeighboursSet { get; set; }

	/// <summary>
	/// Whether the player may move or not
	/// </summary>
	public bool PlayerMovementEnabled { get; private set; }

	/// <summary>
	/// Define how long the process of inserting or rotating a wall takes
	/// </summary>
	public float animationDuration = 5.0f;

	/// <summary>
	/// Provides access to the singleton instance of the maze manager
	/// </summary>
	public MazeManager mazeManager;

	/// <summary>
	/// Used to quickly differentiate between keyboard and oculus rift
	/// player controller. Only one of these gets activated, depending
	/// on the game settings
	/// </summary>
	public GameObject keyboardController, oculusRiftController;

	/// <summary>
	/// Progress of the current maze change animation
	/// </summary>
	private float _animationProgress;

	/// <summary>
	/// Every game keeps track of it's state
	/// </summary>
	private GameState _currentGameState;

	/// <summary>
	/// The root transform of the player
	/// </summary>
	private Transform _playerTransform;

	/// <summary>
	/// If the game state is "MazeChanging" the local position of the player
	/// is saved
	/// </summary>
	private Vector3 _lockedLocalPosition;

	/// <summary>
	/// Provides access to the spawner linked to the player
	/// </summary>
	private PlayerSpawn _spawner;

	/// <summary>
	/// Determines whether to show the debug GUI of not
	/// </summary>
	private bool _showDebugGUI;
	
	/// <summary>
	/// Awake runs before any Start, so other scripts can read Instance in their Start, as
	/// CameraShake and EffectDisabler do.
	/// </summary>
	private void Awake() {
		if (instance != null) {
			Debug.LogError("There is a second GameManager active. I just go kill myself.");
			Destroy(gameObject);
			return;
		}
		instance = this;

		Initialize();
	}

	/// <summary>
	/// Sets this classes in a pregame state
	/// </summary>
	private void Initialize() {
		// The scramble coroutine is started only from this handler, so the subscription must exist
		// before generation finishes.
		mazeManager.MazeGenerationFinishedEvent += OnMazeGenerationFinished;

		PlayerMovementEnabled = false;
		_animationProgress = 0.0f;

		_currentGameState = GameState.MazeGeneration;

		// Exactly one controller is active, and _playerTransform is picked by the same flag, so it
		// always refers to the active one.
		keyboardController.SetActive(!GameSettings.Instance.useOulusRift);
		oculusRiftController.SetActive(GameSettings.Instance.useOulusRift);

		if (GameSettings.Instance.useOulusRift) {
			_playerTransform = oculusRiftController.transform;
		} else {
			_playerTransform = keyboardController.transform;
		}

		// FixedUpdate reads this every physics step, so the active controller must carry a
		// PlayerSpawn component.
		_spawner = _playerTransform.gameObject.GetComponent<PlayerSpawn>();

		PlayerInCubeIndex = Vector3.zero;

		_showDebugGUI = false;
	}

	/// <summary>
	/// Returns the reference to the game state
	/// </summary>
	/// <value>Provides access to the game state</value>
	public GameState CurrentGameState {
		get { return _currentGameState; }
		set {
			// Compared before assigning, so listeners and the position refresh run only on a real
			// change.
			bool stateChanged = (_currentGameState != value);

			_currentGameState = value;
			PlayerMovementEnabled = (_currentGameState == GameState.PlayerMovement);

			// One time update, if player is still, but maze changed
			if (stateChanged && (_currentGameState == GameState.PlayerMovement)) {
				// Called directly so PlayerInCubeIndex is current before listeners run, since
				// EffectDisabler reads it in its handler.
				FixedUpdate();
			}
			
			// Notify other scripts
			if (stateChanged && (GameStateChanged != null)) {
				GameStateChanged(this, EventArgs.Empty);
			}
		}
	}

	/// <summary>
	/// Returns the world position of the player
	/// </summary>
	/// <returns>World position of the player</returns>
	public Vector3 PlayerPosition {
		get { return _playerTransform.position; }
	}

	/// <summary>
	/// Gets the cube index of the cube the player is currently within
	/// </summary>
	/// <value>Cube index is always integer</value>
	public Vector3 PlayerInCubeIndex { get; private set; }

	/// <summary>
	/// Returns the cube the player is currently within unless the maze is still being generated
	/// Otherwise null is returned
	/// </summary>
	/// <value>Cube the player is within and "null" during maze generation</value>
	public Cube PlayerInCube {
		get {
			if (_currentGameState == GameState.MazeGeneration) {
				return null;
			}

			try {
				// Cubes are indexed [y][x][z]. An index outside the maze throws and is returned as
				// null.
				return mazeManager.GetMazeCubes()[(int)PlayerInCubeIndex.y][(int)PlayerInCubeIndex.x][(int)PlayerInCubeIndex.z];
			} catch {
				return null;
			}
		}
	}

	/// <summary>
	/// Called on initialization
	/// </summary>
	private void Start() {
		RenderSettings.ambientLight = new Color(0.282f, 0.282f, 0.282f, 1.0f);
		Screen.lockCursor = true;
		Cursor.visible = false;
	}
	
	/// <summary>
	/// Used to insert a cube at a given place in the maze
	/// </summary>
	public void InsertCubeAt(int x1, int x2, Plane plane, CubeLayout layout, bool isScramble = false) {
		// Find out where we want our cube to be inserted
		Vector3 normal = Vector3.zero;
		Vector3 position = Vector3.zero;

		// Scramble moves skip StartMazeChanging, so they neither attach the player to a cube nor
		// change the game state.
		if (!isScramble) {
			StartMazeChanging();
		}

		switch (plane) {
		// The new cube starts half a cell beyond the minimum face and moves inward along the
		// normal, e.g. 1.9 below yMin for a scale of 3.8. For XZ, x1 is x and x2 is z; for XY, x2
		// is y; for YZ, x1 is y.
		case Plane.XZ:		normal = Vector3.up;	position = new Vector3(mazeManager.GetXAt(x1), mazeManager.yMin - (mazeManager.mazeScale * 0.5f), mazeManager.GetZAt(x2)); break;
		case Plane.XY:		normal = Vector3.forward; position = new Vector3(mazeManager.GetXAt(x1), mazeManager.GetYAt(x2), mazeManager.zMin - (mazeManager.mazeScale * 0.5f)); break;
		case Plane.YZ:		normal = Vector3.right;	position = new Vector3(mazeManager.xMin - (mazeManager.mazeScale * 0.5f), mazeManager.GetYAt(x1), mazeManager.GetZAt(x2)); break;
		
		// The negative planes mirror the case above: they start half a cell beyond the maximum
		// face and point back inward.
		case Plane.NegXZ:	normal = Vector3.down;	position = new Vector3(mazeManager.GetXAt(x1), mazeManager.yMax + (mazeManager.mazeScale * 0.5f), mazeManager.GetZAt(x2)); break;
		case Plane.NegXY:	normal = Vector3.back;	position = new Vector3(mazeManager.GetXAt(x1), mazeManager.GetYAt(x2), mazeManager.zMax + (mazeManager.mazeScale * 0.5f)); break;
		case Plane.NegYZ:	normal = Vector3.left;	position = new Vector3(mazeManager.xMax + (mazeManager.mazeScale * 0.5f), mazeManager.GetYAt(x1), mazeManager.GetZAt(x2)); break;
		// An unknown plane leaves both the position and the normal at zero.
		default: break;
		}

		// Insert new cube at specified location
		mazeManager.InsertCube(layout, position, normal, animationDuration);
	}

	/// <summary>
	/// Used to scramble the maze by inserting random walls at specific locations
	/// </summary>
	/// <param name="moves">Number of walls randomly inserted. Each insertion is followed by a pause</param>
	public IEnumerator ScrambleInsert(int layer, int moves = 1) {
		// mazeSizeHalf uses integer division, so it is the middle column, e.g. 2 for a size of 5.
		int mazeSizeHalf = GameSettings.Instance.mazeSize / 2;
		int targetLayer = GameSettings.Instance.is3D ? (GameSettings.Instance.mazeSize / 2) : 0;

		int y = layer;
		while (moves-- > 0) {
			// Choose x & z
			int x = Random.Range(0, mazeManager.mazeSize);
			int z = Random.Range(0, mazeManager.mazeSize);
			CubeLayout emptyLayout = new CubeLayout();
			// The upper bound of the integer Random.Range is exclusive, so all six planes 0 to 5
			// can be drawn.
			Plane plane = (Plane)Random.Range(0, 6);

			// XZ not allowed
			// also NegXZ not allowed
			while (plane == Plane.XZ || plane == Plane.NegXZ) {
				plane = (Plane)Random.Range(0, 6);
			}

			if (plane == Plane.XY || plane == Plane.NegXY) {
				// The middle cell of the target layer never gets a wall; it is the middle layer in
				// 3D and layer 0 in 2D.
				while (x == mazeSizeHalf && y == targetLayer) {
					x = Random.Range(0, mazeManager.mazeSize);
				}

				InsertCubeAt(x, y, plane, emptyLayout, true);
			} else {
				while (z == mazeSizeHalf && y == targetLayer) {
					z = Random.Range(0, mazeManager.mazeSize);
				}

				InsertCubeAt(y, z, plane, emptyLayout, true);
			}

			// Waits 15% longer than one animation so moves never overlap, e.g. 5.75 s for a
			// duration of 5.
			yield return new WaitForSeconds(animationDuration * 1.15f);
		}
	}

	/// <summary>
	/// Used for debugging purposes only. It simply draws some debug GUI
	/// </summary>
	private void OnGUI() {
		if (!_showDebugGUI) {
			return;
		}

		GUILayout.Label("FPS: " + 1 / Time.deltaTime);
		GUILayout.Label("Game State: " + CurrentGameState);
		GUILayout.Label("Player Position: " + PlayerInCubeIndex);
	}

	/// <summary>
	/// Used to rotate the entire maze around the player (located at the origin) by 90 degrees around the specified axis
	/// </summary>
	public void RotateEntireMaze(RotationAxis axis) {
		// Change game state accordingly
		StartMazeChanging();

		// Actually start maze rotation
		mazeManager.Rotate(axis, animationDuration);
	}

	/// <summary>
	/// Used to rotate a layer, row or column by a given amound (steps - must be in [1, 3]) by 90 degrees
	/// </summary>
	/// <param name="index">Index of the layer, row or column to rotate (depends in the plane)</param>
	/// <param name="plane">Determines which layer (XZ), row (XY) or column (YZ) will be rotated</param>
	/// <param name="steps">By how many multiples of 90 degrees will the layer, row or column be rotated. Must be in [1, 3]</param>
	public void Rotate(int index, Plane plane, int steps, bool isScramble = false) {
		// Change game state accordingly
		if (!isScramble) {
			StartMazeChanging();
		}

		// Actually start rotation
		mazeManager.Rotate(index, plane, animationDuration, steps);
	}

	/// <summary>
	/// Called once per physics step
	/// </summary>
	private void FixedUpdate() {
		// The index is frozen during maze changes and before the player has spawned.
		if (_playerTransform == null || !_spawner.PlayerSpawned || _currentGameState != GameState.PlayerMovement) {
			return;
		}

		// Converts world position to a cell: offset from the centre over the scale plus half the
		// size. E.g. size 5, scale 3.8, x 3.8 right of the centre gives 1 + 2 = 3. In 2D, y stays
		// 0.
		PlayerInCubeIndex = new Vector3(
			Mathf.RoundToInt(((_playerTransform.position.x -mazeManager.Center.x) / mazeManager.mazeScale) + (mazeManager.mazeSize / 2)),
			GameSettings.Instance.is3D ? Mathf.RoundToInt(((_playerTransform.position.y - mazeManager.Center.y) / mazeManager.mazeScale) + (mazeManager.mazeSize / 2)) : 0.0f, 
			Mathf.RoundToInt(((_playerTransform.position.z - mazeManager.Center.z) / mazeManager.mazeScale) + (mazeManager.mazeSize / 2))
		);
	}

	/// <summary>
	/// Called once per frame by Unity3D
	/// </summary>
	private void Update() {
		if (Input.GetKeyDown(KeyCode.Tab)) {
			_showDebugGUI = !_showDebugGUI;
		}

		if (CurrentGameState == GameState.MazeChanging) {
			_animationProgress += Time.deltaTime / animationDuration;

			// Reapplying the saved local position each frame keeps the player fixed inside the
			// moving parent cube.
			_playerTransform.localPosition = _lockedLocalPosition;

			if (_animationProgress >= 1) {
				_animationProgress = 0;
				// The state is set first, so the index is recomputed while the player is still
				// parented. Reparenting afterwards keeps the world position.
				CurrentGameState = GameState.PlayerMovement;
				_playerTransform.parent = gameObject.transform;
				PlayerMovementEnabled = true;
			}
		}
	}

	/// <summary>
	/// Performed on every state change from playermovement to mazerotation
	/// </summary>
	private void StartMazeChanging() {
		// The state changes first so listeners, such as the camera shake, start. Then the player
		// is parented to the current cube, which must exist, and its local offset is saved.
		CurrentGameState = GameState.MazeChanging;
		_animationProgress = 0;
		PlayerMovementEnabled = false;
		_playerTransform.parent = PlayerInCube.gameObject.transform;
		_lockedLocalPosition = _playerTransform.localPosition;
	}

	/// <summary>
	/// Called after the maze generation is finished
	/// Starts scrambling the maze by random rotations
	/// </summary>
	private void OnMazeGenerationFinished(object sender, EventArgs e) {
		StartCoroutine(ScrambleRotation(GameSettings.Instance.scrambleRotations));
	}

	/// <summary>
	/// A 2D maze gets no rotations but still moves on to InteriorGeneration.
	/// </summary>
	private IEnumerator ScrambleRotation(int rotations) {
		if (GameSettings.Instance.is3D) {
			while (rotations-- > 0) {
				// Any of the six planes may be drawn, so horizontal layers are rotated as well,
				// always by a single 90 degree step.
				Plane plane = (Plane)Random.Range(0, 6);
				int index = Random.Range(0, mazeManager.mazeSize);

				Rotate(index, plane, 1, true);
				yield return new WaitForSeconds(animationDuration * 1.15f);
			}
		}

		CurrentGameState = GameState.InteriorGeneration;
	}
}
