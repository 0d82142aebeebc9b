using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;

/// <summary>
/// Builds the maze of cubes from the game settings when the level starts, lets the blocks spawn in
/// and moves them afterwards: a line shifted by a new cube pushed in, or a layer turned.
/// </summary>
public class MazeManager : MonoBehaviour {
    /// <summary>
    /// Raised once every block has landed and the scramble moves are done
    /// </summary>
    public event EventHandler MazeGenerationFinishedEvent;

    /// <summary>
    /// The prefab every cell of the maze is built from
    /// </summary>
    public GameObject cubePrefab;

    /// <summary>
    /// Cells along one side, and the edge length of one cell
    /// </summary>
    public int mazeSize;
    public float mazeScale;

    /// <summary>
    /// The outer faces of the maze
    /// </summary>
    public float xMin, xMax, yMin, yMax, zMin, zMax;

    /// <summary>
    /// Cell index of the target cube
    /// </summary>
    public Vector3 target;

    // The generator's sides, the cube sides they stand for and the step to the cell beyond each.
    private static readonly MazeGenerator.Wall[] kSides = { MazeGenerator.Wall.LEFT, MazeGenerator.Wall.RIGHT, MazeGenerator.Wall.TOP, MazeGenerator.Wall.BOTTOM };
    private static readonly WallPosition[] kSidePositions = { WallPosition.Left, WallPosition.Right, WallPosition.Front, WallPosition.Back };
    private static readonly int[] kSideX = { -1, 1, 0, 0 };
    private static readonly int[] kSideZ = { 0, 0, -1, 1 };

    // Layers: 1 in 2D, mazeSize in 3D
    private int _mazeHeight;
    // Indexed [y][x][z]
    private Cube[][][] _cubes;
    // Blocks still scaling up (spawn style 4 and up)
    private int _growing;

    public Cube[][][] GetMazeCubes() {
        return _cubes;
    }

    // Cell centres: cell 0 stands at this object's position.
    public float GetXAt(int i) {
        return transform.position.x + i * mazeScale;
    }

    public float GetYAt(int i) {
        return transform.position.y + i * mazeScale;
    }

    public float GetZAt(int i) {
        return transform.position.z + i * mazeScale;
    }

    /// <summary>
    /// The centre of the middle cell, as GameManager's cell formula expects
    /// </summary>
    public Vector3 Center {
        get { return CellCentre(mazeSize / 2, _mazeHeight / 2, mazeSize / 2); }
    }

    private void Start() {
        mazeSize = GameSettings.Instance.mazeSize;
        mazeScale = GameSettings.Instance.mazeScale;
        _mazeHeight = GameSettings.Instance.is3D ? mazeSize : 1;
        xMin = GetXAt(0) - mazeScale * 0.5f;
        xMax = GetXAt(mazeSize - 1) + mazeScale * 0.5f;
        yMin = GetYAt(0) - mazeScale * 0.5f;
        yMax = GetYAt(_mazeHeight - 1) + mazeScale * 0.5f;
        zMin = GetZAt(0) - mazeScale * 0.5f;
        zMax = GetZAt(mazeSize - 1) + mazeScale * 0.5f;
        target = new Vector3(mazeSize / 2, _mazeHeight / 2, mazeSize / 2);

        Generate();
        StartCoroutine(FinishGeneration());
    }

    /// <summary>
    /// One perfect layer per height; in 3D every layer below the top gets a stairway up.
    /// </summary>
    private void Generate() {
        MazeGenerator generator = new MazeGenerator();
        generator.Initialize(GameSettings.Instance.seed);

        _cubes = new Cube[_mazeHeight][][];
        int stairX = -1, stairZ = -1, side = 0;
        for (int y = 0; y < _mazeHeight; ++y) {
            int lowerStairX = stairX, lowerStairZ = stairZ;
            bool hasStairs = y < _mazeHeight - 1;
            MazeGenerator.Wall[][] walls;
            if (hasStairs) {
                // Never in the target's cell, and never in the cell the stairway below leads to.
                do {
                    stairX = Random.Range(0, mazeSize);
                    stairZ = Random.Range(0, mazeSize);
                } while ((stairX == (int)target.x && y == (int)target.y && stairZ == (int)target.z) ||
                         (stairX == lowerStairX && stairZ == lowerStairZ));
                // The stairway is entered from a cell inside the grid.
                do {
                    side = Random.Range(0, kSides.Length);
                } while (!IsInside(stairX + kSideX[side], 0, stairZ + kSideZ[side]));
                walls = generator.GeneratePerfect2DMazeWithStairs(mazeSize, stairX, stairZ, kSides[side]);
            } else {
                walls = generator.GeneratePerfect2DMaze(mazeSize);
            }

            _cubes[y] = new Cube[mazeSize][];
            for (int x = 0; x < mazeSize; ++x) {
                _cubes[y][x] = new Cube[mazeSize];
                for (int z = 0; z < mazeSize; ++z) {
                    Cube cube = CreateCube(CellCentre(x, y, z));
                    // The cell above a stairway has no floor.
                    bool aboveStairs = (x == lowerStairX && z == lowerStairZ);
                    cube.SetLayout(GetWall(walls[x][z], MazeGenerator.Wall.LEFT), GetWall(walls[x][z], MazeGenerator.Wall.RIGHT),
                                   WallType.Solid, aboveStairs ? WallType.None : WallType.Solid,
                                   GetWall(walls[x][z], MazeGenerator.Wall.TOP), GetWall(walls[x][z], MazeGenerator.Wall.BOTTOM));
                    if (hasStairs && x == stairX && z == stairZ) {
                        cube.SetStairway(kSidePositions[side], WallPosition.Top);
                    }
                    _cubes[y][x][z] = cube;
                }
            }
        }
        _cubes[(int)target.y][(int)target.x][(int)target.z].Highlight();

        LinkNeighbours();
        GameManager.Instance.NeighboursSet = true;
        foreach (Cube cube in AllCubes()) {
            cube.ApplyLayout(true);
        }

        if (GameSettings.Instance.useFancySpawn) {
            SpawnBlocks();
        }
    }

    /// <summary>
    /// Hides every block and lets it fall (or grow) in, as GameSettings.spawnStyle describes.
    /// </summary>
    private void SpawnBlocks() {
        int style = GameSettings.Instance.spawnStyle;
        float delay = GameSettings.Instance.styleSpawnDelay;
        float fallHeight = _mazeHeight * mazeScale;

        float[] layerDelays = new float[_mazeHeight];
        for (int y = 0; y < _mazeHeight; ++y) {
            layerDelays[y] = (style == 2) ? y * delay : Random.Range(0, _mazeHeight) * delay;
        }

        int block = 0;
        for (int y = 0; y < _mazeHeight; ++y) {
            foreach (Cube[] row in _cubes[y]) {
                foreach (Cube cube in row) {
                    float blockDelay = (style == 1) ? (block++ * delay / (mazeSize * mazeSize)) : layerDelays[y];
                    cube.RendererEnabled = false;
                    if (style >= 4) {
                        StartCoroutine(GrowBlock(cube, blockDelay, fallHeight / GameSettings.Instance.fallSpeed));
                    } else {
                        Vector3 end = cube.transform.position;
                        cube.transform.position = end + Vector3.up * fallHeight;
                        FancySpawn spawn = cube.gameObject.AddComponent<FancySpawn>();
                        spawn.Initialize(cube.transform.position, end, GameSettings.Instance.fallSpeed, blockDelay);
                        spawn.Trigger();
                    }
                }
            }
        }
    }

    private IEnumerator GrowBlock(Cube cube, float delay, float duration) {
        _growing++;
        yield return new WaitForSeconds(delay);
        cube.RendererEnabled = true;
        for (float progress = Time.deltaTime / duration; progress < 1.0f; progress += Time.deltaTime / duration) {
            cube.transform.localScale = Vector3.one * (mazeScale * progress);
            yield return null;
        }
        cube.transform.localScale = Vector3.one * mazeScale;
        _growing--;
    }

    /// <summary>
    /// Waits for the last block, then scrambles and reports the maze as generated.
    /// </summary>
    private IEnumerator FinishGeneration() {
        // At least one frame passes, so every script has had its Start before the events follow.
        do {
            yield return null;
        } while (_growing > 0 || IsFalling());

        foreach (Cube cube in AllCubes()) {
            cube.RemoveCosmeticWalls();
        }

        int layer = GameSettings.Instance.is3D ? Random.Range(0, mazeSize) : 0;
        yield return GameManager.Instance.ScrambleInsert(layer, GameSettings.Instance.scrambleMoves);

        if (MazeGenerationFinishedEvent != null) {
            MazeGenerationFinishedEvent(this, EventArgs.Empty);
        }
    }

    private bool IsFalling() {
        foreach (Cube cube in AllCubes()) {
            if (cube.GetComponent<FancySpawn>() != null) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A new cube enters at position and pushes its whole line one cell along normal; the cube
    /// at the far end leaves the maze and is destroyed when it has moved out.
    /// </summary>
    public void InsertCube(CubeLayout layout, Vector3 position, Vector3 normal, float duration) {
        Vector3 cell = CellIndex(position);
        int x = (int)cell.x, y = (int)cell.y, z = (int)cell.z;
        int length = (normal.y != 0.0f) ? _mazeHeight : mazeSize;

        Cube pushing = CreateCube(position);
        pushing.SetLayout(layout);
        // Forced, as in Cube.Clone: the visible layout it ends with may equal the one Initialize
        // starts with, and then applying it later would create no walls.
        pushing.ApplyLayout(false, true);
        for (int i = 0; i < length; ++i) {
            x += Mathf.RoundToInt(normal.x);
            y += Mathf.RoundToInt(normal.y);
            z += Mathf.RoundToInt(normal.z);
            Cube pushed = _cubes[y][x][z];
            _cubes[y][x][z] = pushing;
            pushing.StartMoving(normal, mazeScale, duration);
            pushing = pushed;
        }
        pushing.StartMoving(normal, mazeScale, duration, true);

        LinkNeighbours();
    }

    /// <summary>
    /// Turns the layer XZ (y = index), XY (z = index) or YZ (x = index) by steps quarter turns;
    /// a Neg plane turns the same layer the other way.
    /// </summary>
    public void Rotate(int index, Plane plane, float duration, int steps) {
        RotationAxis axis = RotationAxis.X;
        if (plane == Plane.XZ || plane == Plane.NegXZ) {
            axis = RotationAxis.Y;
        } else if (plane == Plane.XY || plane == Plane.NegXY) {
            axis = RotationAxis.Z;
        }
        if (plane == Plane.NegXZ || plane == Plane.NegXY || plane == Plane.NegYZ) {
            steps = -steps;
        }
        Turn(axis, index, duration, steps);
    }

    /// <summary>
    /// Turns the whole maze a quarter around its centre
    /// </summary>
    public void Rotate(RotationAxis axis, float duration) {
        Turn(axis, -1, duration, 1);
    }

    /// <summary>
    /// Starts the cubes of a layer (all cubes for index -1) turning and moves them at once to the
    /// cells where Cube.StartRotating lets them end.
    /// </summary>
    private void Turn(RotationAxis axis, int index, float duration, int steps) {
        Vector3 middle = (CellCentre(0, 0, 0) + CellCentre(mazeSize - 1, _mazeHeight - 1, mazeSize - 1)) * 0.5f;
        Vector3 axisVector = (axis == RotationAxis.X) ? Vector3.right : ((axis == RotationAxis.Y) ? Vector3.up : Vector3.forward);
        Quaternion turn = Quaternion.AngleAxis(-steps * 90.0f, axisVector);

        List<Cube> turned = new List<Cube>();
        List<Vector3> cells = new List<Vector3>();
        for (int y = 0; y < _mazeHeight; ++y) {
            for (int x = 0; x < mazeSize; ++x) {
                for (int z = 0; z < mazeSize; ++z) {
                    int layer = (axis == RotationAxis.X) ? x : ((axis == RotationAxis.Y) ? y : z);
                    if (index >= 0 && layer != index) {
                        continue;
                    }
                    Vector3 end = middle + turn * (CellCentre(x, y, z) - middle);
                    _cubes[y][x][z].StartRotating(axis, middle, duration, false, steps);
                    turned.Add(_cubes[y][x][z]);
                    cells.Add(CellIndex(end));
                }
            }
        }
        for (int i = 0; i < turned.Count; ++i) {
            _cubes[(int)cells[i].y][(int)cells[i].x][(int)cells[i].z] = turned[i];
        }

        LinkNeighbours();
    }

    private Cube CreateCube(Vector3 position) {
        GameObject cubeObject = Instantiate(cubePrefab, position, Quaternion.identity) as GameObject;
        cubeObject.transform.parent = transform;
        cubeObject.transform.localScale = Vector3.one * mazeScale;
        Cube cube = cubeObject.GetComponent<Cube>();
        cube.Initialize();
        return cube;
    }

    /// <summary>
    /// Links every cube to the cubes beside it in the six world directions and keeps target on
    /// the highlighted cube.
    /// </summary>
    private void LinkNeighbours() {
        for (int y = 0; y < _mazeHeight; ++y) {
            for (int x = 0; x < mazeSize; ++x) {
                for (int z = 0; z < mazeSize; ++z) {
                    Cube cube = _cubes[y][x][z];
                    cube.SetNeighbour(WallPosition.Left, GetCube(x - 1, y, z));
                    cube.SetNeighbour(WallPosition.Right, GetCube(x + 1, y, z));
                    cube.SetNeighbour(WallPosition.Top, GetCube(x, y + 1, z));
                    cube.SetNeighbour(WallPosition.Bottom, GetCube(x, y - 1, z));
                    cube.SetNeighbour(WallPosition.Front, GetCube(x, y, z - 1));
                    cube.SetNeighbour(WallPosition.Back, GetCube(x, y, z + 1));
                    if (cube.IsTarget) {
                        target = new Vector3(x, y, z);
                    }
                }
            }
        }
    }

    private Cube GetCube(int x, int y, int z) {
        return IsInside(x, y, z) ? _cubes[y][x][z] : null;
    }

    private bool IsInside(int x, int y, int z) {
        return x >= 0 && x < mazeSize && y >= 0 && y < _mazeHeight && z >= 0 && z < mazeSize;
    }

    /// <summary>
    /// The centre of cell (x, y, z)
    /// </summary>
    public Vector3 CellCentre(int x, int y, int z) {
        return new Vector3(GetXAt(x), GetYAt(y), GetZAt(z));
    }

    // The cell index nearest to a position; one step beyond the grid for the entry of a shift.
    private Vector3 CellIndex(Vector3 position) {
        return new Vector3(Mathf.RoundToInt((position.x - GetXAt(0)) / mazeScale),
                           Mathf.RoundToInt((position.y - GetYAt(0)) / mazeScale),
                           Mathf.RoundToInt((position.z - GetZAt(0)) / mazeScale));
    }

    private static WallType GetWall(MazeGenerator.Wall walls, MazeGenerator.Wall side) {
        return ((walls & side) != 0) ? WallType.Solid : WallType.None;
    }

    private IEnumerable<Cube> AllCubes() {
        foreach (Cube[][] layer in _cubes) {
            foreach (Cube[] row in layer) {
                foreach (Cube cube in row) {
                    yield return cube;
                }
            }
        }
    }
}
