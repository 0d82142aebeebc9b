using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;

/// <summary>
/// Builds square mazes as [x][z] arrays of Wall flags, where a set flag means that side of the cell
/// is closed. Cells are numbered x + z * size.
/// </summary>
public class MazeGenerator
{
    public MazeGenerator()
    { }

    public void Initialize(int seed)
    {
        // A seed of zero asks for a fresh seed from a new Guid, so each call gives a different
        // maze; any other seed repeats the same maze.
        if (seed == 0)
        {
            Random.seed = Guid.NewGuid().GetHashCode();
        }
        else
        {
            Random.seed = seed;
        }
    }

    public Wall[][] InitializeMaze(int size, Wall type)
    {
        Wall[][] maze = new Wall[size][];

        for (int i = 0; i < size; i++)
        {
            maze[i] = new Wall[size];
            for (int j = 0; j < size; j++)
            {
                maze[i][j] = type;
            }
        }

        return maze;
    }

    public Wall[][] GenerateRandomMaze(int size)
    {
        Wall[][] maze = InitializeMaze(size, Wall.NONE);

        for (int i = 0; i < size; i++)
        {
            for (int j = 0; j < size; j++)
            {
                // The upper bound is exclusive, so each cell gets a value from 0 to 15, meaning
                // any mix of the four walls.
                maze[i][j] = (Wall)Random.Range(0x00, 0x10);
            }
        }

        return maze;
    }

    /// <summary>
    /// Carves a perfect maze with a recursive backtracker that starts from the stairs cell and
    /// opens stairOpening. The first step is forced into the cell beyond that opening.
    /// </summary>
    public Wall[][] GeneratePerfect2DMazeWithStairs(int size, int stairsX, int stairsZ, Wall stairOpening)
    {
        bool firstSelect = true;

        Wall[][] maze = InitializeMaze(size, (Wall.TOP | Wall.RIGHT | Wall.BOTTOM | Wall.LEFT));

        int numberOfCells = size * size;

        Stack<int> cells = new Stack<int>();

        // Example: with size 5, stairs at x=2, z=3 give cell 2 + 3*5 = 17.
        int currentCell = stairsX + (stairsZ * size);

        maze[stairsX][stairsZ] &= ~(stairOpening);

        int stairExit = 0;

        // The exit cell must lie inside the grid. If stairOpening is not a single side, stairExit
        // stays 0 and the first step goes to cell 0.
        switch (stairOpening)
        {
            case Wall.TOP:
                stairExit = stairsX + ((stairsZ - 1) * size);
                break;

            case Wall.RIGHT:
                stairExit = (stairsX + 1) + (stairsZ * size);
                break;

            case Wall.BOTTOM:
                stairExit = stairsX + ((stairsZ + 1) * size);
                break;

            case Wall.LEFT:
                stairExit = (stairsX - 1) + (stairsZ * size);
                break;

            default:
                break;
        }

        // The counter i only goes up when a new cell is carved, so the loop ends once all
        // size*size cells have been joined. If no cell is left to carve and the stack is empty, it
        // never ends.
        for (int i = 1; i < numberOfCells; )
        {
            List<int> availableNeighbours;

            if (firstSelect)
            {
                firstSelect = false;
                availableNeighbours = new List<int>();
                availableNeighbours.Add(stairExit);
            }
            else
            {
                availableNeighbours = find2DNeighbourCells(maze, currentCell);
            }

            if (availableNeighbours.Count > 0)
            {
                //Select a random neighbout cell from those available
                int randomCell = Random.Range(0, availableNeighbours.Count);
                //Get the selected cell from the list
                int cell = availableNeighbours[randomCell];
                //Find the cells x and z
                int cellX = cell % size;
                int cellZ = cell / size;
                //Find the current cells x and z
                int currentX = currentCell % size;
                int currentZ = currentCell / size;
                //Knock down adjacent sides
                if (cellX < currentX) //New cell is left
                {
                    maze[cellX][cellZ] &= ~(Wall.RIGHT);
                    maze[currentX][currentZ] &= ~(Wall.LEFT);
                }
                if (cellX > currentX) //New cell is right
                {
                    maze[cellX][cellZ] &= ~(Wall.LEFT);
                    maze[currentX][currentZ] &= ~(Wall.RIGHT);
                }
                if (cellZ < currentZ) //New cell is below
                {
                    maze[cellX][cellZ] &= ~(Wall.BOTTOM);
                    maze[currentX][currentZ] &= ~(Wall.TOP);
                }
                if (cellZ > currentZ) //New cell is above
                {
                    maze[cellX][cellZ] &= ~(Wall.TOP);
                    maze[currentX][currentZ] &= ~(Wall.BOTTOM);
                }

                //Add the current cell to the stack to come back to
                if (!firstSelect)
                {
                    cells.Push(currentCell);
                }
                //Current cell is now the one we just selected as an open available neighbout
                currentCell = cell;
                i++;
            }
            else //No avilable neighbour cells, pop from the stack
            {
                if (cells.Count > 0)
                {
                    currentCell = cells.Pop();
                }
            }
        }
        return maze;
    }

    /// <summary>
    /// This is the same backtracker, but it starts from a random cell and has no forced first step.
    /// A size of 0 or less makes Random.Range return 0, and then the array index fails.
    /// </summary>
    public Wall[][] GeneratePerfect2DMaze(int size)
    {
        Wall[][] maze = InitializeMaze(size, (Wall.TOP | Wall.RIGHT | Wall.BOTTOM | Wall.LEFT));

        int numberOfCells = size * size;

        Stack<int> cells = new Stack<int>();

        int currentCellX = Random.Range(0, size);
        int currentCellZ = Random.Range(0, size);

        int currentCell = currentCellX + (currentCellZ * size);

        for (int i = 1; i < numberOfCells; )
        {
            List<int> availableNeighbours = find2DNeighbourCells(maze, currentCell);

            if (availableNeighbours.Count > 0)
            {
                //Select a random neighbout cell from those available
                int randomCell = Random.Range(0, availableNeighbours.Count);
                //Get the selected cell from the list
                int cell = availableNeighbours[randomCell];
                //Find the cells x and z
                int cellX = cell % size;
                int cellZ = cell / size;
                //Find the current cells x and z
                int currentX = currentCell % size;
                int currentZ = currentCell / size;
                //Knock down adjacent sides
                if (cellX < currentX) //New cell is left
                {
                    maze[cellX][cellZ] &= ~(Wall.RIGHT);
                    maze[currentX][currentZ] &= ~(Wall.LEFT);
                }
                if (cellX > currentX) //New cell is right
                {
                    maze[cellX][cellZ] &= ~(Wall.LEFT);
                    maze[currentX][currentZ] &= ~(Wall.RIGHT);
                }
                if (cellZ < currentZ) //New cell is below
                {
                    maze[cellX][cellZ] &= ~(Wall.BOTTOM);
                    maze[currentX][currentZ] &= ~(Wall.TOP);
                }
                if (cellZ > currentZ) //New cell is above
                {
                    maze[cellX][cellZ] &= ~(Wall.TOP);
                    maze[currentX][currentZ] &= ~(Wall.BOTTOM);
                }

                //Add the current cell to the stack to come back to
                cells.Push(currentCell);
                //Current cell is now the one we just selected as an open available neighbout
                currentCell = cell;
                i++;
            }
            else //No avilable neighbour cells, pop from the stack
            {
                if (cells.Count > 0)
                {
                    currentCell = cells.Pop();
                }
            }
        }

        return maze;
    }

    private List<int> find2DNeighbourCells(Wall[][] maze, int currentCell)
    {
        // This treats the maze as square and uses the outer length for both axes.
        int size = maze.Length;

        //Get list of available cells
        List<int> availableNeighbours = new List<int>();
        //Find the current cells x and z
        int cellX = currentCell % size;
        int cellZ = currentCell / size;

        if (is2DCellSolid(maze, cellX - 1, cellZ))
        {
            availableNeighbours.Add((cellX - 1) + (cellZ * size));
        }
        if (is2DCellSolid(maze, cellX + 1, cellZ))
        {
            availableNeighbours.Add((cellX + 1) + (cellZ * size));
        }
        if (is2DCellSolid(maze, cellX, cellZ - 1))
        {
            availableNeighbours.Add((cellX) + ((cellZ - 1) * size));
        }
        if (is2DCellSolid(maze, cellX, cellZ + 1))
        {
            availableNeighbours.Add((cellX) + ((cellZ + 1) * size));
        }

        return availableNeighbours;
    }

    /// <summary>
    /// A cell counts as unvisited only while all four walls are still closed. Coordinates outside
    /// the grid return false, which keeps neighbours off the grid.
    /// </summary>
    private bool is2DCellSolid(Wall[][] maze, int x, int z)
    {
        int size = maze.Length;

        if (x >= 0 && x < size && z >= 0 && z < size)
        {
            return (
                ((maze[x][z] & Wall.TOP) == Wall.TOP) &&
                ((maze[x][z] & Wall.RIGHT) == Wall.RIGHT) &&
                ((maze[x][z] & Wall.BOTTOM) == Wall.BOTTOM) &&
                ((maze[x][z] & Wall.LEFT) == Wall.LEFT)
            );
        }
        return false;
    }

    /// <summary>
    /// These are bit flags, so walls combine with | and are removed with &amp;= ~flag.
    /// </summary>
    public enum Wall : ushort
    {
        NONE = 0x0,
        TOP = 0x1,
        RIGHT = 0x2,
        BOTTOM = 0x4,
        LEFT = 0x8,
    }
}
