using UnityEngine;

/// <summary>
/// All these setting values should be readonly, they are set on the main screen
/// </summary>
public class GameSettings {
	/// <summary>
	/// The singleton instance of this class
	/// </summary>
	private static GameSettings instance;

	/// <summary>
	/// Hides the explicit default constructor
	/// </summary>
	private GameSettings() {
		// These repeat the field initialisers, so both paths give the same defaults.
		seed = 0;
		is3D = true;
		mazeSize = 5;
		mazeScale = 3.8f;
		useOulusRift = true;
		useFancySpawn = true;
		spawnStyle = 3;
		styleSpawnDelay = 0.3f;
		fallSpeed = 40f;

		scrambleMoves = 0;
		scrambleRotations = 0;

		useMapChanger = false;
	}

	/// <summary>
	/// Seed for the random number generator
	/// </summary>
	public int seed = 0;

	/// <summary>
	/// Indicates whether a simple 2D or a fancy 3D maze generation should be performed
	/// </summary>
	public bool is3D = true;

	/// <summary>
	/// Amount of fragments with which each line/layer is built
	/// </summary>
	public int mazeSize = 5;

	/// <summary>
	/// Defines the actual size of the whole maze including all generation spaces and layers etc.
	/// </summary>
	public float mazeScale = 3.8f;

	/// <summary>
	/// Whether to use the occulus rift playercontroller or the keyboard one
	/// </summary>
	public bool useOulusRift = true;

	/// <summary>
	/// Whether to use a fancy spawn effect or not
	/// </summary>
	public bool useFancySpawn = true;

	/// <summary>
	/// Specifies the spawn style
	/// 0     - N/A
	/// 1     - All blocks of maze fall at slightly different times
	/// 2     - Each layer falls at one time
	/// 3     - Random layers fall at random time
	/// 4-inf - same as 3 but blocks do not fall in at once but are instead scaled up to their original size
	/// </summary>
	public int spawnStyle = 3;

	/// <summary>
	/// The interval in which the blocks spawn - used in "Switch(2)"
	/// </summary>
	public float styleSpawnDelay = 0.3f;

	/// <summary>
	/// Defines the factor how fast the blocks fall in - used in "Switch(4)"
	/// </summary>
	public float fallSpeed = 40f;

	public int currentRound;

	/// <summary>
	/// Provides access to the singleton instance of this class
	/// </summary>
	public static GameSettings Instance {
		get {
			// Created on first access and kept in a static field, so values set on the main screen
			// survive scene loads.
			if (instance == null) {
				instance = new GameSettings();
			}

			return instance;
		}
	}

	public int scrambleMoves;

	public int scrambleRotations;

	public void SetCustomMaze(bool is3D, int size, int difficulty) {
		this.is3D = is3D;
		mazeSize = size;
		// 3D mazes use style 3, random layers falling at random times; 2D mazes use style 2, one
		// layer at a time.
		spawnStyle = is3D ? 3 : 2;

		switch (difficulty) {
			// An unknown difficulty falls through to case 0, so it adds no scrambling. Moves and
			// rotations rise together.
			default:
			case 0:
				scrambleMoves = 0;
				scrambleRotations = 0;
				break;

			case 1:
				scrambleMoves = 1;
				scrambleRotations = 1;
				break;

			case 2:
				scrambleMoves = 2;
				scrambleRotations = 2;
				break;
		}

		useMapChanger = false;
	}

	/// <summary>
	/// Quick start leaves spawnStyle and the controller choice unchanged.
	/// </summary>
	public void SetQuickStart() {
		currentRound = 0;
		is3D = false;
		mazeSize = 5;
		scrambleMoves = 0;
		scrambleRotations = 0;
		useMapChanger = true;
	}

	public bool useMapChanger;
}
