/*
 * Checks the maze's visual effects in running games. These are the camera shake while the maze
 * changes and which cubes get decorations. They also include how torches, holders and mist switch
 * with the player's layer and nearby stairways, moss staying parented to its cube, and removal of
 * blocks that fall below the maze. Decorations are found as children of a cube's wall objects that
 * are not tagged Wall, and are grouped by layer, the first index of GetMazeCubes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class EffectsTests
{
    static IEnumerable<(Cube cube, int layer)> Cubes()
    {
        Cube[][][] cubes = Play.Maze.GetMazeCubes();
        // Pairs each cube with its layer index y.
        return Enumerable.Range(0, cubes.Length).SelectMany(y => cubes[y].SelectMany(row => row).Select(cube => (cube, y)));
    }

    /// <summary>What is attached to a cube's walls, as EffectDisabler finds it.</summary>
    static IEnumerable<Transform> Attached(Cube cube)
    {
        // Goes exactly two levels down, from cube to wall to decoration, so a deeper child such as
        // a torch's light is reached only through its decoration.
        return cube.transform.Cast<Transform>().SelectMany(wall => wall.Cast<Transform>()).Where(t => t.tag != "Wall");
    }

    static IEnumerable<Transform> Tagged(int layer, string tag)
    {
        return Cubes().Where(c => c.layer == layer).SelectMany(c => Attached(c.cube)).Where(t => t.tag == tag);
    }

    static bool Lit(Transform torch)
    {
        return torch.GetComponentInChildren<Light>().enabled;
    }

    [Fact]
    public void CameraShakesWhileTheMazeChanges()
    {
        Play.Start("custom 2d 5 0 seed 2 keyboard", "until PlayerMovement 30", "goto 1 0 1");
        Transform camera = Program.Player().GetChild(0);
        Vector3 origin = camera.localPosition;
        GameManager.Instance.InsertCubeAt(0, 0, Plane.XY, new CubeLayout());
        Play.Run("wait 1");
        // One second into the change, the camera has left its rest position.
        Assert.True(camera.localPosition != origin);
        // The tilt jitters by at most 0.01 around the rest rotation.
        Assert.InRange(camera.localRotation.x, -0.01f, 0.01f);
        Assert.InRange(camera.localRotation.w, 0.99f, 1.01f);
        // Once play resumes, position and rotation are back at rest. Half a second later they
        // still are, so the shake does not go on after the change.
        Play.Run("until PlayerMovement 10");
        Assert.True(camera.localPosition == origin);
        Assert.Equal(Quaternion.identity.w, camera.localRotation.w, 5);
        Play.Run("wait 0.5");
        Assert.True(camera.localPosition == origin);
    }

    [Fact]
    public void InteriorDecoratesWallsByItsRules()
    {
        Play.Start("custom 3d 5 0 seed 5 keyboard");
        var lit = new List<(int layer, bool lit)>();
        // Records every torch's lit state, per layer, at the moment PlayerSpawned is entered.
        GameManager.Instance.GameStateChanged += (sender, e) =>
        {
            if (GameManager.Instance.CurrentGameState == GameState.PlayerSpawned)
            {
                lit.AddRange(Enumerable.Range(0, 5).SelectMany(layer => Tagged(layer, "Torch").Select(torch => (layer, Lit(torch)))));
            }
        };
        Play.Run("until PlayerMovement 30");
        var all = Cubes().SelectMany(c => Attached(c.cube)).ToList();
        foreach (string tag in new[] { "Torch", "Torchholder", "Mist" })
        {
            Assert.Contains(all, t => t.tag == tag);
        }
        Assert.Equal(all.Count(t => t.tag == "Torch"), all.Count(t => t.tag == "Torchholder"));
        Assert.Contains(all, t => t.name.StartsWith("Treasure"));
        Assert.Contains(Cubes(), c => c.cube.GetComponentInChildren<ParentingOnCollision>() != null);
        Transform books = GameObject.Find("InteriorContainer").transform;
        Assert.NotEmpty(books.Cast<Transform>());

        // Stairway and target cubes stay bare: no decorations, no moss, and no book within half a
        // cell (mazeScale / 2) of their centre.
        foreach (var (cube, layer) in Cubes().Where(c => c.cube.HasStairway || c.cube.IsTarget))
        {
            Assert.Empty(Attached(cube));
            Assert.Empty(cube.GetComponentsInChildren<ParentingOnCollision>());
            Assert.DoesNotContain(books.Cast<Transform>(), book => (book.position - cube.transform.position).magnitude < Play.Maze.mazeScale / 2);
        }
        // In 3D only the bottom and top layers' torches are lit when the interior is done.
        Assert.Contains(lit, torch => torch.layer == 2);
        // Assert.Equal(expected, actual): a torch is lit exactly when its layer is 0 or 4.
        Assert.All(lit, torch => Assert.Equal(torch.layer == 0 || torch.layer == 4, torch.lit));
    }

    [Fact]
    public void LayerEffectsFollowThePlayerAndNearbyStairways()
    {
        Play.Start("custom 3d 5 0 seed 5 keyboard", "until PlayerMovement 30");
        Assert.Equal(0f, GameManager.Instance.PlayerInCubeIndex.y);
        // The player starts on layer 0, so on layer 4 the torches are off, the holders are not
        // rendered and the mist does not emit.
        Assert.All(Tagged(4, "Torch"), torch => Assert.False(Lit(torch)));
        Assert.All(Tagged(4, "Torchholder"), holder => Assert.False(holder.GetComponent<Renderer>().enabled));
        Assert.All(Tagged(4, "Mist"), mist => Assert.False(mist.GetComponent<ParticleSystem>().enableEmission));
        // Layer 1 must have torches, or the All checks below would pass on nothing.
        Assert.NotEmpty(Tagged(1, "Torch"));

        Cube[][] bottom = Play.Maze.GetMazeCubes()[0];
        // Index i of the bottom layer's 25 cells is x = i / 5, z = i % 5, and exactly one of them
        // must hold a stairway.
        int stairs = Enumerable.Range(0, 25).Single(i => bottom[i / 5][i % 5].HasStairway);
        Play.Run("goto " + stairs / 5 + " 0 " + stairs % 5);
        Assert.All(Tagged(1, "Torch"), torch => Assert.True(Lit(torch)));

        // Takes the far end of each axis: stairs at index 8, that is (1, 3), give (4, 0), three
        // cells away. Stairs at x 2 and z 2 would leave it only two away, which the next assert
        // rejects.
        int farX = stairs / 5 < 2 ? 4 : 0, farZ = stairs % 5 < 2 ? 4 : 0;
        Assert.True(System.Math.Max(System.Math.Abs(farX - stairs / 5), System.Math.Abs(farZ - stairs % 5)) > 2);
        Play.Run("goto " + farX + " 0 " + farZ);
        Assert.All(Tagged(1, "Torch"), torch => Assert.False(Lit(torch)));
        Assert.All(Tagged(1, "Torchholder"), holder => Assert.False(holder.GetComponent<Renderer>().enabled));

        // The turn brings three stairways into reach of the top layer, one of them on it.
        GameManager.Instance.Rotate(1, Plane.XY, 1);
        Play.Run("until PlayerMovement 10");
        Assert.DoesNotContain("Exception", Play.Run("goto 2 4 2", "wait 0.1"));
        Assert.All(Tagged(3, "Torch"), torch => Assert.True(Lit(torch)));
        Assert.All(Tagged(1, "Torch"), torch => Assert.False(Lit(torch)));
    }

    [Fact]
    public void MossSticksToItsWallsCube()
    {
        Play.Start("custom 3d 5 0 seed 5 keyboard", "until PlayerMovement 30", "wait 0.1");
        var moss = Cubes().SelectMany(c => c.cube.GetComponentsInChildren<ParentingOnCollision>()).ToList();
        Assert.NotEmpty(moss);
        // Each moss piece has found a wall and hangs directly under a cube.
        Assert.All(moss, m => Assert.True(m._hasWallParent && m.transform.parent.GetComponent<Cube>() != null));
        var places = moss.Select(m => (m.transform.parent, m.transform.localPosition, m.transform.position)).ToList();

        GameManager.Instance.RotateEntireMaze(RotationAxis.Y);
        Play.Run("until PlayerMovement 10");
        for (int i = 0; i < moss.Count; i++)
        {
            Assert.Same(places[i].parent, moss[i].transform.parent);
            Assert.True(places[i].localPosition == moss[i].transform.localPosition);
            // Same parent and local position but a new world position, so the moss turned with its
            // cube.
            Assert.False(places[i].position == moss[i].transform.position);
        }
    }

    [Fact]
    public void BlocksFallenBelowTheMazeAreRemoved()
    {
        Play.Start("custom 2d 5 0 seed 5 keyboard", "until PlayerMovement 30");
        // One maze scale below yMin. The two blocks sit 0.1 below and 0.1 above this line.
        float lowest = Play.Maze.yMin - Play.Maze.mazeScale;
        var fallen = Object.Instantiate(Play.Maze.cubePrefab, new Vector3(0, lowest - 0.1f, 0), Quaternion.identity);
        var falling = Object.Instantiate(Play.Maze.cubePrefab, new Vector3(0, lowest + 0.1f, 0), Quaternion.identity);
        Play.Run("wait 0.1");
        // A destroyed object compares equal to null through Unity's Object ==, so only the lower
        // block was removed.
        Assert.True(fallen == null);
        Assert.False(falling == null);
    }
}
