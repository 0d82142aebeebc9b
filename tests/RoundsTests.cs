/*
 * Plays rounds through the Play helper and checks how a series ends. Reaching the target in the
 * last round, or pressing Escape, returns to the menu. Return prints an OVR recentre line only
 * when the keyboard word is left out. A quick start made after the menu begins again at round one.
 */
using UnityEngine.SceneManagement;
using Xunit;

public class RoundsTests
{
    [Fact]
    public void RoundSixEndsAtTheMenu()
    {
        Play.Start("quick seed 1 keyboard", "until PlayerMovement 30");
        // currentRound counts finished rounds, so setting it to 5 puts the player in round six.
        // Reaching the target and waiting past two seconds must then end at the menu instead of
        // loading another level.
        GameSettings.Instance.currentRound = 5;
        string output = Play.Run("goto 2 0 2", "wait 2.2");
        Assert.Contains("menu", output);
        Assert.DoesNotContain("level 1", output);
    }

    [Fact]
    public void EscapeGoesToTheMenuWithTheFirstRoundsSettings()
    {
        // After Escape, the settings no longer hold the custom 3D size 7 choice. They read 2D,
        // size 5, no scramble moves or rotations, and a spawn style of 1 or 2.
        string output = Play.Start("custom 3d 7 2 seed 1 keyboard", "key Escape");
        Assert.Contains("menu", output);
        Assert.False(GameSettings.Instance.is3D);
        Assert.Equal(5, GameSettings.Instance.mazeSize);
        Assert.Equal(0, GameSettings.Instance.scrambleMoves + GameSettings.Instance.scrambleRotations);
        Assert.InRange(GameSettings.Instance.spawnStyle, 1, 2);
    }

    [Fact]
    public void ReturnRecentresTheOculusView()
    {
        // Without the keyboard word the Oculus controller is the active one, so Return prints the
        // recentre line; with it, nothing from OVR is printed.
        Assert.Contains("OVR: view recentred", Play.Start("custom 2d 5 0 seed 1", "key Return"));
        Assert.DoesNotContain("OVR", Play.Start("custom 2d 5 0 seed 1 keyboard", "key Return"));
    }

    [Fact]
    public void NewQuickStartRunsFromTheFirstRound()
    {
        const string roundTwo = "level 1: 3D size 5, scramble moves 0, rotations 0, spawn style 3, round 2";
        // After a finished series, the main screen's quick start in the same run of the program.
        Play.Start("quick seed 1 keyboard", "until PlayerMovement 30");
        GameSettings.Instance.currentRound = 5;
        Assert.Contains("menu", Play.Run("goto 2 0 2", "wait 2.2"));
        // SetQuickStart followed by LoadLevel(1) repeats the main screen's quick start. Winning
        // that level must print round 2, which shows the series restarted at round one instead of
        // going on from round six.
        GameSettings.Instance.SetQuickStart();
        Host.LoadLevel(1);
        Assert.Contains(roundTwo, Play.Run("until PlayerMovement 30", "goto 2 0 2", "wait 2.2"));

        // After Escape in round two.
        Assert.Contains("menu", Play.Run("key Escape"));
        // The same check, after leaving round two with Escape.
        GameSettings.Instance.SetQuickStart();
        Host.LoadLevel(1);
        Assert.Contains(roundTwo, Play.Run("until PlayerMovement 30", "goto 2 0 2", "wait 2.2"));
    }
}
