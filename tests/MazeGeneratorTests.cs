/*
 * Checks MazeGenerator's 2D grids, arrays of Wall flags indexed [x][z] in which a set flag closes
 * that side. Perfect mazes must join every cell through a tree of openings, and the stairs variant
 * opens its edge cell on one side only. A seed must repeat its maze, and the random maze must mix
 * flags. Reachable tests each grid by breadth-first search and Openings by counting open sides.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Wall = MazeGenerator.Wall;

public class MazeGeneratorTests
{
    const Wall kAll = Wall.TOP | Wall.RIGHT | Wall.BOTTOM | Wall.LEFT;

    // As the carving joins cells: LEFT -x, RIGHT +x, TOP toward z-1, BOTTOM toward z+1.
    static readonly (Wall side, Wall facing, int dx, int dz)[] kSides =
    {
        (Wall.LEFT, Wall.RIGHT, -1, 0), (Wall.RIGHT, Wall.LEFT, 1, 0), (Wall.TOP, Wall.BOTTOM, 0, -1), (Wall.BOTTOM, Wall.TOP, 0, 1)
    };

    /// <summary>
    /// A step needs the side clear on both cells. maze.Length bounds both axes, so the grid must be
    /// square.
    /// </summary>
    static int Reachable(Wall[][] maze, int x, int z)
    {
        var seen = new HashSet<(int, int)> { (x, z) };
        var open = new Queue<(int, int)>(seen);
        while (open.Count > 0)
        {
            var (cx, cz) = open.Dequeue();
            foreach (var (side, facing, dx, dz) in kSides)
            {
                int nx = cx + dx, nz = cz + dz;
                if (nx >= 0 && nz >= 0 && nx < maze.Length && nz < maze.Length &&
                    (maze[cx][cz] & side) == 0 && (maze[nx][nz] & facing) == 0 && seen.Add((nx, nz)))
                {
                    open.Enqueue((nx, nz));
                }
            }
        }
        return seen.Count;
    }

    static int Openings(Wall[][] maze)
    {
        // Open sides on the border count too, so an exact total also shows that no outer side is
        // open.
        return maze.SelectMany(column => column).Sum(cell => kSides.Count(s => (cell & s.side) == 0));
    }

    [Fact]
    public void PerfectMazeJoinsEveryCellOnce()
    {
        var generator = new MazeGenerator();
        for (int seed = 1; seed <= 20; seed++)
        {
            generator.Initialize(seed);
            Wall[][] maze = generator.GeneratePerfect2DMaze(6);
            // All 36 cells are reached through 35 joins, one fewer than the cells, so each pair of
            // cells is linked by exactly one path.
            Assert.Equal(36, Reachable(maze, 0, 0));
            // Each of the 35 joins opens one side of each of its two cells.
            Assert.Equal(2 * 35, Openings(maze));
        }
    }

    [Fact]
    public void SameSeedGivesSameMaze()
    {
        var generator = new MazeGenerator();
        generator.Initialize(42);
        Wall[][] first = generator.GeneratePerfect2DMaze(7);
        generator.Initialize(42);
        // xUnit compares the jagged arrays element by element.
        Assert.Equal(first, generator.GeneratePerfect2DMaze(7));
    }

    [Fact]
    public void StairsCellIsJoinedOnlyToTheCellBeyondItsOpening()
    {
        var generator = new MazeGenerator();
        // Each stairs cell stands at the edge where only its opening leads into the grid.
        var cells = new[] { (4, 2), (0, 2), (2, 4), (2, 0) };
        for (int i = 0; i < kSides.Length; i++)
        {
            var (side, facing, dx, dz) = kSides[i];
            var (x, z) = cells[i];
            for (int seed = 1; seed <= 10; seed++)
            {
                generator.Initialize(seed);
                Wall[][] maze = generator.GeneratePerfect2DMazeWithStairs(5, x, z, side);
                // For LEFT at (4, 2), the cell keeps TOP, RIGHT and BOTTOM, and (3, 2) has RIGHT
                // clear.
                Assert.Equal(kAll & ~side, maze[x][z]);
                Assert.Equal(Wall.NONE, maze[x + dx][z + dz] & facing);
                // All 25 cells are reached through 24 joins, so the stairs cell adds no second
                // path.
                Assert.Equal(25, Reachable(maze, x, z));
                Assert.Equal(2 * 24, Openings(maze));
            }
        }
    }

    [Fact]
    public void RandomMazeGivesEachCellAMixOfTheFourWalls()
    {
        var generator = new MazeGenerator();
        generator.Initialize(9);
        Wall[][] maze = generator.GenerateRandomMaze(4);
        generator.Initialize(9);
        Assert.Equal(maze, generator.GenerateRandomMaze(4));
        Assert.Equal(4, maze.Length);
        Assert.All(maze, column => Assert.Equal(4, column.Length));
        Assert.All(maze.SelectMany(column => column), cell => Assert.Equal(cell, cell & kAll));
        // There is more than one distinct cell value, so the grid is not one repeated value.
        Assert.True(maze.SelectMany(column => column).Distinct().Count() > 1);
    }
}
