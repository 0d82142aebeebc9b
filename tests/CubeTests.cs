/*
 * Drives the game through the Play harness, whose Start and Run take command strings and return
 * text that the checks search. Covers the layout editor's printout after toggles, turns and
 * stairway placement, and where wall objects stand after ring turns and shifts. Also covers stair
 * direction from the player's side, highlighting and cloning, on cubes that NewCube makes from the
 * maze's prefab.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class CubeTests
{
    /// <summary>
    /// Unit directions in side-index order, so kSides[i] is the world side of WallPosition i. Index
    /// 4 is Vector3.back (z − 1), the side the maze tests link as Front.
    /// </summary>
    static readonly Vector3[] kSides = { Vector3.left, Vector3.right, Vector3.up, Vector3.down, Vector3.back, Vector3.forward };

    static Cube NewCube()
    {
        var cube = ((GameObject)Object.Instantiate(Play.Maze.cubePrefab)).GetComponent<Cube>();
        cube.Initialize();
        return cube;
    }

    [Fact]
    public void LayoutEditorTogglesPlacesTurnsAndResets()
    {
        string output = Play.Start("editor", "show");
        Assert.Contains("Left={Solid}, Right={Solid}\nTop={Solid}, Bottom={Solid}\nFront={Solid}, Back={Solid}", output);
        Assert.Contains("no stairway", output);

        // Together W, A and E open Left, Top and Front, while their opposites stay solid.
        output = Play.Run("key W", "key A", "key E", "show");
        Assert.Contains("Left={None}, Right={Solid}\nTop={None}, Bottom={Solid}\nFront={None}, Back={Solid}", output);

        // A quarter turn about up takes Left to Back and Front to Left.
        output = Play.Run("key RightArrow", "show");
        Assert.Contains("Left={None}, Right={Solid}\nTop={None}, Bottom={Solid}\nFront={Solid}, Back={None}", output);

        // Delete first restores all-solid walls. Insert then D and S place a Right-Bottom
        // stairway, which puts stairs on both the Left/Right and the Top/Bottom axis.
        output = Play.Run("key Delete", "key Insert", "key D", "key S", "show");
        Assert.Contains("Left={Stairs}, Right={Stairs}\nTop={Stairs}, Bottom={Stairs}\nFront={Solid}, Back={Solid}", output);
        Assert.Contains("stairway Right-Bottom", output);

        output = Play.Run("key Delete", "show");
        Assert.Contains("Left={Solid}, Right={Solid}\nTop={Solid}, Bottom={Solid}\nFront={Solid}, Back={Solid}", output);
        Assert.Contains("no stairway", output);
    }

    [Fact]
    public void TurnedStairwayNamesTheSidesItsStairsWentTo()
    {
        // By the other test, A picks Left and W picks Top. The quarter turn about up takes Left to
        // Back and keeps Top, so the Left/Right stairs now lie on Front/Back and the stairway is
        // named Back-Top.
        string output = Play.Start("editor", "key Insert", "key A", "key W", "key RightArrow", "show");
        Assert.Contains("stairway Back-Top", output);
        Assert.Contains("Left={Solid}, Right={Solid}\nTop={Stairs}, Bottom={Stairs}\nFront={Stairs}, Back={Stairs}", output);
    }

    /// <summary>Each wall object stands on the world side its slot names, facing into its cube.</summary>
    static void AssertWallsOnTheirSides(IEnumerable<Cube> cubes)
    {
        foreach (Cube cube in cubes)
        {
            for (int side = 0; side < 6; side++)
            {
                // Sides with no wall object are skipped.
                if (cube._walls[side] != null)
                {
                    Transform wall = cube._walls[side].transform;
                    // Vector3 == allows a squared error below about 1e-10, so float drift from the
                    // turn passes, but a wall on another side fails.
                    Vector3 direction = (wall.position - cube.transform.position).normalized;
                    Assert.True(direction == kSides[side], cube.transform.position + ": " + (WallPosition)side + " wall stands at " + direction);
                    // Local right, rotated into world space, must point inward, opposite the
                    // wall's side.
                    Assert.True(wall.rotation * Vector3.right == -kSides[side], cube.transform.position + ": " + (WallPosition)side + " wall faces " + wall.rotation * Vector3.right);
                }
            }
        }
    }

    [Theory]
    [InlineData(Plane.YZ)]
    [InlineData(Plane.XZ)]
    public void RingTurnLeavesEachWallMeshOnTheSideItsLayoutNames(Plane plane)
    {
        Play.Start("custom 3d 5 0 seed 3 keyboard", "until PlayerMovement 30");
        GameManager.Instance.Rotate(3, plane, 1);
        Play.Run("until PlayerMovement 10");
        Cube[][][] cubes = Play.Maze.GetMazeCubes();
        // Picks the 25 cubes of the turned layer, with the grid indexed [y][x][z]: x = 3 for YZ
        // and y = 3 for XZ. i / 5 and i % 5 walk its other two axes.
        AssertWallsOnTheirSides(Enumerable.Range(0, 25).Select(i => plane == Plane.YZ ? cubes[i / 5][3][i % 5] : cubes[3][i / 5][i % 5]));
    }

    [Fact]
    public void WallsMadeForATurnedCubeStandOnTheirSides()
    {
        // A shift through the turned layer x 3 makes and re-places walls in its turned cubes.
        Play.Start("custom 3d 5 0 seed 6 keyboard", "until PlayerMovement 30");
        GameManager.Instance.Rotate(3, Plane.YZ, 1);
        Play.Run("until PlayerMovement 10");
        GameManager.Instance.InsertCubeAt(1, 2, Plane.YZ, new CubeLayout());
        Play.Run("until PlayerMovement 10");
        AssertWallsOnTheirSides(Play.Maze.GetMazeCubes().SelectMany(layer => layer.SelectMany(row => row)));
    }

    [Fact]
    public void StairDirectionDependsOnWhereThePlayerStands()
    {
        Play.Start("custom 2d 5 0 seed 1 keyboard", "until PlayerMovement 30");
        Cube cube = NewCube();
        Assert.Equal(WallPosition.Front, cube.GetStairDirection(Vector3.zero));
        cube.SetStairway(WallPosition.Left, WallPosition.Top);
        cube.ApplyLayout();
        Vector3 stairs = cube.transform.position;
        // With a Left-Top stairway, standing on the +x side gives Top and on the −x side gives
        // Bottom. From z − 1, off both stair axes, the default Front comes back.
        Assert.Equal(WallPosition.Top, cube.GetStairDirection(stairs + Vector3.right));
        Assert.Equal(WallPosition.Bottom, cube.GetStairDirection(stairs + Vector3.left));
        Assert.Equal(WallPosition.Front, cube.GetStairDirection(stairs + Vector3.back));

        // Highlighting keeps the stairway's holes, and a wall hidden by its neighbour stays hidden.
        Cube open = NewCube();
        open.ApplyLayout(false, true);
        open.SetNeighbour(WallPosition.Right, cube);
        open.ApplyLayout(true);
        cube.Highlight();
        open.Highlight();
        Assert.StartsWith("Hole", cube._walls[(int)WallPosition.Left].name);
        Assert.False(open._walls[(int)WallPosition.Right].activeSelf);
    }

    [Fact]
    public void CloneGetsItsOwnLayoutAndStairway()
    {
        Play.Start("custom 2d 5 0 seed 1 keyboard", "until PlayerMovement 30");
        Cube original = NewCube();
        original.SetStairway(WallPosition.Front, WallPosition.Top);
        original.ApplyLayout();
        Cube copy = NewCube();
        original.Clone(copy);

        Assert.Equal(original.GetOriginalLayout().ToString(), copy.GetOriginalLayout().ToString());
        Assert.True(copy.GetStairwayDirection(out WallPosition from, out WallPosition to));
        Assert.Equal((WallPosition.Front, WallPosition.Top), (from, to));
        Transform stairway = copy.transform.Cast<Transform>().Single(child => child.name.StartsWith("Stairway"));
        // The copy's stairway is a new object, not a child shared with the original.
        Assert.DoesNotContain(original.transform.Cast<Transform>(), child => ReferenceEquals(child, stairway));

        original[WallPosition.Left] = WallType.None;
        // Changing the original's wall leaves the copy's layout as it was, so the two do not share
        // a layout.
        Assert.Equal(WallType.Solid, copy.GetOriginalLayout().LeftWall);
        copy.SetNeighbour(WallPosition.Left, original);
        // If the clone had kept the original's neighbour array, linking the copy's Left would
        // appear in the original's Left slot.
        Assert.Null(original._neighbours[(int)WallPosition.Left]);
    }
}
