/*
 * Starts games through the Play helper and checks what each one sets up. It covers the printed
 * level line for each main-screen choice, which controller is active, and the maze size. It also
 * checks the order of states up to PlayerMovement, where the player spawns and how the player is
 * tracked, the two-second rule for ending a round, and the Tab debug overlay.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void MainScreenChoiceSetsTheLevel()
    {
        // An empty choice gives a 3D size 5 level with spawn style 3, with the Oculus controller
        // active and the keyboard one not.
        string output = Play.Start("");
        Assert.Contains("level 1: 3D size 5, scramble moves 0, rotations 0, spawn style 3, round 1", output);
        Assert.True(GameManager.Instance.oculusRiftController.activeSelf);
        Assert.False(GameManager.Instance.keyboardController.activeSelf);

        // custom takes the dimension, the size and a scramble count, then a seed and the keyboard
        // word. The single 2 sets both scramble moves and rotations.
        output = Play.Start("custom 2d 7 2 seed 5 keyboard", "until PlayerMovement 60");
        Assert.Contains("level 1: 2D size 7, scramble moves 2, rotations 2, spawn style 2, round 1", output);
        Assert.Contains("PlayerMovement reached", output);
        // A second GameManager removes itself and leaves the first in charge.
        GameManager first = GameManager.Instance;
        Object.Instantiate(first.gameObject);
        // The wait lets the copy start up before the singleton is checked. The custom level must
        // survive: its first layer still spans 7 cells.
        Play.Run("wait 0.1");
        Assert.Same(first, GameManager.Instance);
        Assert.True(GameManager.Instance.keyboardController.activeSelf);
        Assert.False(GameManager.Instance.oculusRiftController.activeSelf);
        Assert.Equal(7, Play.Maze.GetMazeCubes()[0].Length);

        // The quick choice starts with an unscrambled 2D size 5 level and turns useMapChanger on.
        // Its second round is the 3D one checked in the round tests.
        output = Play.Start("quick");
        Assert.Contains("level 1: 2D size 5, scramble moves 0, rotations 0", output);
        Assert.True(GameSettings.Instance.useMapChanger);
    }

    [Fact]
    public void PlayerSpawnsInABottomCornerAndIsTracked()
    {
        string output = Play.Start("custom 3d 5 0 seed 2 keyboard", "until PlayerMovement 30");
        // IndexOf returns -1 when a line is missing, hence the check that generated is at least 0.
        // The states must appear in the order InteriorGeneration, PlayerSpawned, PlayerMovement.
        int generated = output.IndexOf("state InteriorGeneration");
        Assert.True(generated >= 0 && generated < output.IndexOf("state PlayerSpawned"));
        Assert.True(output.IndexOf("state PlayerSpawned") < output.IndexOf("state PlayerMovement"));
        Assert.True(Program.Player().GetComponent<PlayerSpawn>().PlayerSpawned);

        // In a size 5 maze, a bottom corner has y 0 and x and z each 0 or 4. PlayerInCube must be
        // the same object as that cell in GetMazeCubes, indexed [y][x][z], and the cell has no
        // stairway.
        Vector3 cell = GameManager.Instance.PlayerInCubeIndex;
        Assert.Equal(0f, cell.y);
        Assert.Contains(cell.x, new[] { 0f, 4f });
        Assert.Contains(cell.z, new[] { 0f, 4f });
        Assert.Same(Play.Maze.GetMazeCubes()[0][(int)cell.x][(int)cell.z], GameManager.Instance.PlayerInCube);
        Assert.False(GameManager.Instance.PlayerInCube.HasStairway);

        // goto takes x, y and z. The tracked index and cube follow it, and show prints the state
        // line with the player and target positions plus a P on the map.
        output = Play.Run("goto 3 1 2", "show");
        Assert.Equal(new Vector3(3, 1, 2), GameManager.Instance.PlayerInCubeIndex);
        Assert.Same(Play.Maze.GetMazeCubes()[1][3][2], GameManager.Instance.PlayerInCube);
        Assert.Contains("state PlayerMovement, round 1, player (3.00, 1.00, 2.00), target (2.00, 2.00, 2.00)", output);
        Assert.Contains(" P ", output);
    }

    [Fact]
    public void TwoSecondsInTheTargetEndTheRound()
    {
        // In the target, 1.9 seconds does not end the round but 0.3 more (2.2 in all) does.
        // currentRound then reads 1 while the level line says round 2.
        string output = Play.Start("quick seed 1 keyboard", "until PlayerMovement 30", "goto 2 0 2", "wait 1.9");
        Assert.DoesNotContain("level 1: 3D", output);
        output = Play.Run("wait 0.3");
        Assert.Contains("level 1: 3D size 5, scramble moves 0, rotations 0, spawn style 3, round 2", output);
        Assert.Equal(1, GameSettings.Instance.currentRound);

        // A won custom game goes to the menu instead of loading another level.
        output = Play.Start("custom 2d 5 0 seed 1 keyboard", "until PlayerMovement 30", "goto 2 0 2", "wait 2.5");
        Assert.Contains("menu", output);
    }

    [Fact]
    public void TabShowsAndHidesTheDebugOverlay()
    {
        // Tab toggles the overlay. Once it is shown, show prints FPS, the game state and the
        // player position, and a second Tab hides it again.
        string output = Play.Start("custom 2d 5 0 seed 1 keyboard", "until PlayerMovement 30", "key Tab", "show");
        Assert.Contains("FPS: ", output);
        Assert.Contains("Game State: PlayerMovement", output);
        Assert.Contains("Player Position: (", output);
        Assert.DoesNotContain("FPS", Play.Run("key Tab", "show"));
    }
}
