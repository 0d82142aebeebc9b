using System.Linq;
using UnityEngine;
using Xunit;

public class HoloCubeItemTests
{
    static HoloCubeItem Tool { get { return Program.Player().GetComponent<HoloCubeItem>(); } }

    static GameState State { get { return GameManager.Instance.CurrentGameState; } }

    static Material MaterialOf(GameObject cell)
    {
        return cell.GetComponent<Renderer>().material;
    }

    [Fact]
    public void ThrowAimRefuseAndShiftInTwoDimensions()
    {
        Play.Start("custom 2d 5 0 seed 4 keyboard", "until PlayerMovement 30", "goto 3 0 1", "button ThrowItem", "wait 0.9");
        Assert.Null(GameObject.Find("HoloCube"));
        Play.Run("wait 0.2");
        GameObject holo = GameObject.Find("HoloCube");
        Assert.NotNull(holo);
        GameObject marker = holo.transform.Cast<Transform>().Single(cell => MaterialOf(cell.gameObject) == Tool.matCellPlayer).gameObject;
        Assert.True(marker.GetComponent<Renderer>().enabled);
        Assert.True(marker.transform.localPosition == Program.HoloCell(3, 0, 1).transform.localPosition);

        // The holo cube bobs.
        float height = holo.transform.localPosition.y;
        Play.Run("wait 1.25");
        Assert.NotEqual(height, holo.transform.localPosition.y);
        Assert.InRange(holo.transform.localPosition.y, height - 0.1f, height + 0.1f);

        // Moves of the target's and the player's line are refused.
        Cube[][][] cubes = Play.Maze.GetMazeCubes();
        Play.Run("aim 2 0 0");
        Assert.Same(Tool.matCellSelected, MaterialOf(Program.HoloCell(2, 0, 0)));
        Play.Run("button Confirm", "aim 3 0 0", "button Confirm");
        Assert.Equal(GameState.PlayerMovement, State);

        // A quarter turn up makes the aim vertical, which 2D refuses.
        Play.Run("axis ActionUpDown 1", "wait 0.6");
        Assert.InRange((holo.transform.rotation * Vector3.up).y, -0.01f, 0.01f);
        Play.Run("aim 1 0 1", "button Confirm");
        Assert.Same(Tool.matCellSelected, MaterialOf(Program.HoloCell(1, 0, 1)));
        Assert.Equal(GameState.PlayerMovement, State);

        // Throwing again hides and resets the tool.
        Play.Run("button ThrowItem");
        Assert.Null(GameObject.Find("HoloCube"));

        Cube first = cubes[0][0][0];
        Play.Run("button ThrowItem", "wait 1.1", "aim 0 0 0", "button Confirm");
        Assert.Equal(GameState.MazeChanging, State);
        Assert.Same(first, cubes[0][0][1]);
        Assert.Null(GameObject.Find("HoloCube"));
    }

    [Fact]
    public void ModesAndRingTurnsInThreeDimensions()
    {
        Play.Start("custom 3d 5 0 seed 4 keyboard", "until PlayerMovement 30", "button ThrowItem", "wait 1.1", "aim 2 4 0");
        Assert.Same(Tool.matCellSelected, MaterialOf(Program.HoloCell(2, 4, 0)));
        GameObject holo = GameObject.Find("HoloCube");
        int Selected()
        {
            return holo.transform.Cast<Transform>().Count(cell => MaterialOf(cell.gameObject) == Tool.matCellSelected);
        }

        // Horizontal ring: the border of layer 4; vertical ring: the border of column x = 2; then cells again.
        Play.Run("button SwitchMode");
        Assert.Equal(16, Selected());
        Assert.Same(Tool.matCellSelected, MaterialOf(Program.HoloCell(0, 4, 3)));
        Play.Run("button SwitchMode");
        Assert.Equal(16, Selected());
        Assert.Same(Tool.matCellSelected, MaterialOf(Program.HoloCell(2, 2, 4)));
        Play.Run("button SwitchMode");
        Assert.Equal(1, Selected());

        // A cell-mode turn of the holo cube takes rotationTime.
        Play.Run("axis ActionLeftRight 1", "wait 0.6");
        Assert.InRange(Mathf.Abs((holo.transform.rotation * Vector3.forward).x), 0.99f, 1.01f);

        // A ring turn of layer 4 turns that layer; of the player's layer it is refused.
        Cube[][][] cubes = Play.Maze.GetMazeCubes();
        Cube corner = cubes[4][0][0];
        Play.Run("button ThrowItem", "button ThrowItem", "wait 1.1", "aim 2 4 0", "button SwitchMode", "axis ActionLeftRight 1", "wait 0.1");
        Assert.Equal(GameState.MazeChanging, State);
        Assert.NotSame(corner, cubes[4][0][0]);
        Assert.Contains(corner, cubes[4].SelectMany(row => row));

        Play.Run("until PlayerMovement 10", "button ThrowItem", "wait 1.1", "aim 2 0 0", "button SwitchMode", "axis ActionLeftRight 1", "wait 0.1");
        Assert.Equal(GameState.PlayerMovement, State);

        // The refused turn is dropped: aiming goes on. Neither a turn input whose tool is hidden at
        // once nor a Confirm before the holo cube is out again acts on the old selection.
        Play.Run("aim 2 4 0");
        Assert.Same(Tool.matCellSelected, MaterialOf(Program.HoloCell(2, 4, 0)));
        Assert.DoesNotContain("MazeChanging", Play.Run("axis ActionLeftRight 1", "button ThrowItem", "button ThrowItem", "button Confirm", "wait 1.5"));
        Assert.NotNull(GameObject.Find("HoloCube"));
    }

    [Fact]
    public void AimingAtAnOuterCellOfASevenMazeSelectsThatCellsLine()
    {
        Play.Start("custom 2d 7 0 seed 4 keyboard", "until PlayerMovement 30", "goto 5 0 1", "button ThrowItem", "wait 1.1", "aim 0 0 0");
        Cube first = Play.Maze.GetMazeCubes()[0][0][0];
        Play.Run("button Confirm");
        Assert.Equal(GameState.MazeChanging, State);
        Assert.Same(first, Play.Maze.GetMazeCubes()[0][0][1]);
    }
}
