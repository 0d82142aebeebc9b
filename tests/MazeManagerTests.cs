/*
 * Checks how the maze is built and changed in running games. AssertInPlace is the shared end check
 * on the [y][x][z] cube array. Every cell must hold a visible cube at its centre and full scale,
 * with spawning done, linked to the six cubes beside it and flagged as target only on the target
 * cell. The tests run it after building 2D and 3D mazes, after each spawn style, and after shifts
 * and turns. They also check stairways, seed repeats, shifted lines and scrambled rounds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MazeManagerTests
{
    static void AssertNear(Vector3 expected, Vector3 actual)
    {
        Assert.True((expected - actual).magnitude < 1e-3f, expected + " != " + actual);
    }

    /// <summary>Every cell holds a cube at its centre, linked to the cubes beside it; target is on the highlighted one.</summary>
    static void AssertInPlace()
    {
        Cube[][][] cubes = Play.Maze.GetMazeCubes();
        int size = Play.Maze.mazeSize;
        Cube At(int x, int y, int z)
        {
            // Cells outside the grid give null, so a border cube must have no neighbour on its
            // outer sides. x and z run to mazeSize, and y runs to the layer count, which is 1 in
            // 2D.
            return (x < 0 || y < 0 || z < 0 || x >= size || y >= cubes.Length || z >= size) ? null : cubes[y][x][z];
        }
        for (int y = 0; y < cubes.Length; y++)
        {
            for (int x = 0; x < size; x++)
            {
                for (int z = 0; z < size; z++)
                {
                    Cube cube = cubes[y][x][z];
                    AssertNear(Play.Maze.CellCentre(x, y, z), cube.transform.position);
                    Assert.Equal(Play.Maze.mazeScale, cube.transform.localScale.x, 3);
                    Assert.True(cube.RendererEnabled);
                    // FancySpawn must be gone once spawning ends.
                    Assert.Null(cube.GetComponent<FancySpawn>());
                    Assert.Same(At(x - 1, y, z), cube._neighbours[(int)WallPosition.Left]);
                    Assert.Same(At(x + 1, y, z), cube._neighbours[(int)WallPosition.Right]);
                    // Top is y + 1, and Front is z − 1.
                    Assert.Same(At(x, y + 1, z), cube._neighbours[(int)WallPosition.Top]);
                    Assert.Same(At(x, y - 1, z), cube._neighbours[(int)WallPosition.Bottom]);
                    Assert.Same(At(x, y, z - 1), cube._neighbours[(int)WallPosition.Front]);
                    Assert.Same(At(x, y, z + 1), cube._neighbours[(int)WallPosition.Back]);
                    // target holds cell indices and is compared through the approximate Vector3
                    // ==.
                    Assert.Equal(Play.Maze.target == new Vector3(x, y, z), cube.IsTarget);
                }
            }
        }
    }

    static bool Shows(GameObject wall)
    {
        // Holes and stairs don't count: only an active object whose name starts with Wall shows a
        // wall.
        return wall != null && wall.activeSelf && wall.name.StartsWith("Wall");
    }

    [Fact]
    public void TwoDimensionalMazeIsOneLayerAroundTheTarget()
    {
        Play.Start("custom 2d 5 0 seed 3 keyboard");
        bool landedFirst = false;
        // Runs when generation finishes. By then every layer-0 cube must have lost FancySpawn and
        // stand at exactly the height of the centre of cell (0, 0, 0).
        Play.Maze.MazeGenerationFinishedEvent += (sender, e) => landedFirst = Play.Maze.GetMazeCubes()[0].SelectMany(row => row)
            .All(cube => cube.GetComponent<FancySpawn>() == null && (cube.transform.position - Play.Maze.CellCentre(0, 0, 0)).y == 0f);

        Assert.Contains("PlayerMovement reached", Play.Run("until PlayerMovement 30"));
        Assert.True(landedFirst);
        Assert.Single(Play.Maze.GetMazeCubes());
        // The target is the centre cell of the 5 × 5 layer.
        Assert.Equal(new Vector3(2, 0, 2), Play.Maze.target);
        AssertInPlace();
    }

    [Fact]
    public void ThreeDimensionalMazeHasAStairwayUpInEachLayerButTheTop()
    {
        Play.Start("custom 3d 5 0 seed 3 keyboard", "until PlayerMovement 30");
        Cube[][][] cubes = Play.Maze.GetMazeCubes();
        Assert.Equal(new Vector3(2, 2, 2), Play.Maze.target);
        AssertInPlace();
        // Keeps each cube's layout text, in grid order, to compare with a second run of the same
        // seed.
        string walls = string.Join("|", cubes.SelectMany(layer => layer.SelectMany(row => row)).Select(cube => cube.GetOriginalLayout()));

        for (int y = 0; y < 5; y++)
        {
            var stairs = Enumerable.Range(0, 25).Where(i => cubes[y][i / 5][i % 5].HasStairway).ToList();
            if (y == 4)
            {
                Assert.Empty(stairs);
                continue;
            }
            // Assert.Single also requires exactly one stairway in this layer. Index i is x = i /
            // 5, z = i % 5.
            int x = Assert.Single(stairs) / 5, z = stairs[0] % 5;
            Cube stairway = cubes[y][x][z];
            Assert.True(stairway.GetStairwayDirection(out WallPosition from, out WallPosition to));
            Assert.Equal(WallPosition.Top, to);
            // The stairway's entry side must open onto a real neighbour, with no shown wall on
            // either face between them.
            Assert.NotNull(stairway._neighbours[(int)from]);
            Assert.False(Shows(stairway._walls[(int)from]));
            Assert.False(Shows(stairway._neighbours[(int)from]._walls[(int)CubeLayout.GetOppositeSide(from)]));
            Cube above = cubes[y + 1][x][z];
            // The cube above has no bottom wall, in its layout or in the scene, so the stairs lead
            // through.
            Assert.Equal(WallType.None, above.GetOriginalLayout().BottomWall);
            Assert.False(Shows(above._walls[(int)WallPosition.Bottom]));
        }

        Play.Start("custom 3d 5 0 seed 3 keyboard", "until PlayerMovement 30");
        Assert.Equal(walls, string.Join("|", Play.Maze.GetMazeCubes().SelectMany(layer => layer.SelectMany(row => row)).Select(cube => cube.GetOriginalLayout())));
    }

    [Theory]
    [InlineData(1, true)]
    [InlineData(2, true)]
    [InlineData(3, true)]
    [InlineData(4, true)]
    [InlineData(3, false)]
    public void EverySpawnStyleEndsWithEveryBlockInPlace(int style, bool fancy)
    {
        Play.Start("custom 3d 5 0 seed 4 keyboard");
        // The settings are changed before LoadLevel(1) builds the maze again.
        GameSettings.Instance.spawnStyle = style;
        GameSettings.Instance.useFancySpawn = fancy;
        Host.LoadLevel(1);
        Assert.Contains("PlayerMovement reached", Play.Run("until PlayerMovement 30"));
        AssertInPlace();
    }

    [Theory]
    [InlineData(Plane.XZ, 0, 1, 0)]
    [InlineData(Plane.XY, 0, 0, 1)]
    [InlineData(Plane.YZ, 1, 0, 0)]
    [InlineData(Plane.NegXZ, 0, -1, 0)]
    [InlineData(Plane.NegXY, 0, 0, -1)]
    [InlineData(Plane.NegYZ, -1, 0, 0)]
    public void ShiftPushesTheLineOnAndCarriesThePlayer(Plane plane, int dx, int dy, int dz)
    {
        Play.Start("custom 3d 5 0 seed 6 keyboard", "until PlayerMovement 30", "goto 1 1 1");
        Cube[][][] cubes = Play.Maze.GetMazeCubes();
        var step = new Vector3(dx, dy, dz);
        // The line through cell (1, 1, 1) along the normal, in the order the cubes move.
        var cells = Enumerable.Range(0, 5).Select(i => new Vector3(1, 1, 1) + Vector3.Scale(step, step) * ((dx + dy + dz > 0 ? i : 4 - i) - 1)).ToList();
        Cube[] before = cells.Select(c => cubes[(int)c.y][(int)c.x][(int)c.z]).ToArray();

        GameManager.Instance.InsertCubeAt(1, 1, plane, new CubeLayout());
        Assert.Equal(GameState.MazeChanging, GameManager.Instance.CurrentGameState);
        Cube entered = cubes[(int)cells[0].y][(int)cells[0].x][(int)cells[0].z];
        Assert.DoesNotContain(entered, before);
        for (int i = 1; i < 5; i++)
        {
            // The grid array changes at once, before the animation, with each old cube one cell
            // further on.
            Assert.Same(before[i - 1], cubes[(int)cells[i].y][(int)cells[i].x][(int)cells[i].z]);
        }

        float start = Time.time;
        Assert.Contains("PlayerMovement reached", Play.Run("until PlayerMovement 10"));
        // The change lasts animationDuration, within 0.05 s.
        Assert.InRange(Time.time - start, GameManager.Instance.animationDuration - 0.05f, GameManager.Instance.animationDuration + 0.05f);
        Play.Run("wait 0.1");
        // The pushed-out cube is destroyed shortly after.
        Assert.True(before[4] == null);
        AssertInPlace();
        // The player rides its cube one step along the normal.
        Assert.Equal(new Vector3(1, 1, 1) + step, GameManager.Instance.PlayerInCubeIndex);
        AssertNear(Play.Maze.CellCentre(1 + dx, 1 + dy, 1 + dz), Program.Player().position);
    }

    [Fact]
    public void CubesPushedInByTheScrambleGetTheirOuterWalls()
    {
        // Round 5 of quick start: a 2D maze with three scramble shifts; with seed 2 one pushed-in
        // cube ends closed on every side.
        Play.Start("quick seed 2 keyboard", "until PlayerMovement 30");
        GameSettings.Instance.currentRound = 3;
        Assert.Contains("round 5", Play.Run("goto 2 0 2", "wait 2.2"));
        Play.Run("until PlayerMovement 30");
        foreach (Cube cube in Play.Maze.GetMazeCubes().SelectMany(layer => layer.SelectMany(row => row)))
        {
            for (int side = 0; side < 6; side++)
            {
                // Each side of each cube has a neighbour or a wall object, so cubes pushed in at
                // the border got their outer walls.
                Assert.True(cube._neighbours[side] != null || cube._walls[side] != null, cube.transform.position + " has no " + (WallPosition)side + " wall");
            }
        }
    }

    [Fact]
    public void TurnsMoveTheCubesToTheCellsWhereTheyEnd()
    {
        Play.Start("custom 3d 5 0 seed 8 keyboard", "until PlayerMovement 30");
        Cube[][][] cubes = Play.Maze.GetMazeCubes();
        Cube corner = cubes[0][3][0];
        Cube player = GameManager.Instance.PlayerInCube;

        // Plane NegYZ turns the layer x = 3 a quarter the other way about X: (y 0, z 0) goes to (y 4, z 0).
        GameManager.Instance.Rotate(3, Plane.NegYZ, 1);
        Play.Run("until PlayerMovement 10", "wait 0.1");
        Assert.Same(corner, cubes[4][3][0]);
        AssertInPlace();

        // A count of −2 turns layer y = 1 by two quarters, and only the end positions are checked.
        GameManager.Instance.Rotate(1, Plane.XZ, -2);
        Play.Run("until PlayerMovement 10", "wait 0.1");
        AssertInPlace();

        // The whole maze a quarter about Y: (x 3, z 0) goes to (x 4, z 3).
        corner = cubes[1][3][0];
        GameManager.Instance.RotateEntireMaze(RotationAxis.Y);
        Play.Run("until PlayerMovement 10", "wait 0.1");
        Assert.Same(corner, cubes[1][4][3]);
        // The player stays in the same cube object, carried with the maze.
        Assert.Same(player, GameManager.Instance.PlayerInCube);
        AssertInPlace();
    }
}
