/*
 * Fills a generated maze with random decoration when the game enters its interior-generation
 * state, then moves the game on to PlayerSpawned. Each cell that is neither a stairway nor the
 * target is visited level by level, row by row, column by column. Floor cells may get books or a
 * chest, plus mist, and any cell may get a torch or moss on a side wall. Each kind of decoration
 * keeps a running chance that grows after every miss and drops back to its base value after a hit.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class InteriorSpawner : MonoBehaviour
{
    #region Const

    /// <summary>
    /// Base chances from 0 to 1, compared against Random.Range(0f, 1f); a hit resets the matching
    /// current chance to one of these.
    /// </summary>
    private const float kMistChance = 0.2f;
    private const float kBookChance = 0.15f;
    private const float kMossChance = 0.35f;
    private const float kTorchChance = 0.4f;
    private const float kChestChance = 0.25f;

    #endregion

    #region Public Fields
    
    /// <summary>
    /// Supplies the maze cells and the maze size; it must be assigned before interior generation
    /// starts.
    /// </summary>
    public MazeManager mazeManager;

    public GameObject torch;
    public GameObject torchholder;
    public GameObject mist;
    public GameObject moss;

    public Material[] mossMats;
    public GameObject[] books;
    public GameObject[] treasures;

    #endregion

    #region Private Fields

    /// <summary>
    /// These running chances carry over from cell to cell and from one generation to the next; only
    /// a hit resets one. For example, the book chance of 0.15 grows to about 0.244 after ten misses
    /// in a row (0.15 × 1.05^10).
    /// </summary>
    private float cMistChance; //current chance, gets recalculated each mazeGen
    private float cBookChance;
    private float cMossChance;
    private float cTorchChance;
    private float cChestChance;

    /// <summary>
    /// Growth factor for each miss. Once a chance passes 1 the next roll always hits; the torch
    /// chance of 0.4 gets there after 19 misses in a row.
    /// </summary>
    private float kChanceMultiplier = 1.05f;

    /// <summary>
    /// All books are parented here, so they are grouped under one object at the scene root.
    /// </summary>
    private GameObject interiorContainer; //object holding the child objects of this script (holder system for runtime generated interior objects)

    /// <summary>
    /// Quarter-turn angles; one is picked at random as the moss X rotation, so patches don't all
    /// face the same way.
    /// </summary>
    private float[] nintyDegree = new float[] { 0.0f, 90f, 180f, 270f };

    #endregion

    #region Default MonoMethods

    void Start()
    {
        // Generation runs from this handler, so nothing is spawned unless the game later switches
        // to InteriorGeneration.
        GameManager.Instance.GameStateChanged += OnGameStateChanged;
        interiorContainer = new GameObject();
        interiorContainer.name = "InteriorContainer";
        cMistChance = kMistChance;
        cBookChance = kBookChance;
        cMossChance = kMossChance;
        cTorchChance = kTorchChance;
        cChestChance = kChestChance;
    }

    #endregion

    #region Private Methods

    private void OnGameStateChanged(object sender, EventArgs e)
    {
        // The handler is called on every state change, but it acts only on this one.
        if (GameManager.Instance.CurrentGameState != GameState.InteriorGeneration)
        {
            return;
        }

        var maze = mazeManager.GetMazeCubes();
        int mazeSize = mazeManager.mazeSize;
        // A 2D maze has a single level, so only h = 0 is visited.
        int levelSize = GameSettings.Instance.is3D ? mazeManager.mazeSize : 1;
        for (int h = 0; h < levelSize; h++)
        {
            for (int r = 0; r < mazeSize; r++)
            {
                for (int c = 0; c < mazeSize; c++)
                {
                    // Stairway and target cells get no decoration of any kind, not even torches or
                    // moss.
                    if (maze[h][r][c].HasStairway || maze[h][r][c].IsTarget)
                        continue;

                    //chests and mist only on floors
                    if (maze[h][r][c][WallPosition.Bottom] == WallType.Solid)
                    {
                        //spawn Books on floors
                        if (UnityEngine.Random.Range(0f, 1f) < cBookChance)
                        {
                            cBookChance = kBookChance;

                            // The upper bound of the integer Range is exclusive, so each hit
                            // spawns one or two books.
                            int bookCount = UnityEngine.Random.Range(1, 3);
                            for (int i = 0; i < bookCount; i++)
                            {
                                int randIndex = UnityEngine.Random.Range(0, books.Length);

                                Vector3 pos = maze[h][r][c].transform.position;
                                // The book is lowered by 0.35 of the cell scale and shifted by up
                                // to that much on x and z. With mazeScale 1, it lands 0.35 below
                                // the cell centre and within ±0.35 of it.
                                float offset = GameSettings.Instance.mazeScale * 0.35f;
                                pos.y -= offset;

                                pos.x += UnityEngine.Random.Range(-offset, offset);
                                pos.z += UnityEngine.Random.Range(-offset, offset);

                                // Each book is tilted 9 to 20 degrees around Z, so books don't sit
                                // perfectly flat.
                                var book = Instantiate(books[randIndex], pos, Quaternion.Euler(0, 0, UnityEngine.Random.Range(9f, 20f))) as GameObject;
                                book.transform.localScale = Vector3.one * GameSettings.Instance.mazeScale;
                                book.transform.parent = interiorContainer.transform;
                            }
                        }
                        else
                        {
                            // A chest is rolled only on floor cells where the book roll missed, so
                            // one cell never gets both.
                            cBookChance *= kChanceMultiplier;

                            //spawn treasure chest
                            if (UnityEngine.Random.Range(0f, 1f) < cChestChance)
                            {
                                cChestChance = kChestChance;


                                // The eight corner cells of the cube are left out. In 2D, only
                                // cells with h = 0 are ever visited.
                                int mazeEndIndex = mazeManager.mazeSize - 1;
                                //only spawn on flat walls, chests would be to big for a connecting-corner
                                bool cornerCondition = (r == 0 && h == 0 && c == 0)
                                                        || (r == mazeEndIndex && h == 0 && c == 0)
                                                        || (r == 0 && h == mazeEndIndex && c == 0)
                                                        || (r == mazeEndIndex && h == mazeEndIndex && c == 0)
                                                        || (r == 0 && h == 0 && c == mazeEndIndex)
                                                        || (r == mazeEndIndex && h == 0 && c == mazeEndIndex)
                                                        || (r == 0 && h == mazeEndIndex && c == mazeEndIndex)
                                                        || (r == mazeEndIndex && h == mazeEndIndex && c == mazeEndIndex);

                                // A chest needs exactly five solid walls, which is a cell with a
                                // single opening. It is always the first treasure prefab, placed
                                // at the centre of the floor.
                                if (!cornerCondition && maze[h][r][c].SolidWallCount == 5)
                                {
                                    maze[h][r][c].AttachObjectToWall(WallPosition.Bottom, treasures[0], new Vector2(.5f, .5f), Quaternion.Euler(0, 0, -90), new Vector3(0.4f, 0.4f, 0.4f));
                                }
                            }
                            else
                            {
                                cChestChance *= kChanceMultiplier;
                            }
                        }



                        // mist should not spawn on targets or stairways
                        if (UnityEngine.Random.Range(0f, 1f) < cMistChance)
                        {
                            cMistChance = kMistChance;
                            // Z is left at 0; the two random values keep the mist between 0.2 and
                            // 0.8 on each floor axis, away from the edges.
                            Vector3 randomPos = new Vector3(UnityEngine.Random.Range(0.2f, 0.8f), UnityEngine.Random.Range(0.2f, 0.8f));
                            maze[h][r][c].AttachObjectToWall(WallPosition.Bottom, mist, randomPos, Quaternion.Euler(0, 90, 0), new Vector3(0.2f, 0.2f, 0.2f));
                        }
                        else
                        {
                            cMistChance *= kChanceMultiplier;
                        }
                    }

                    // Torch and moss never go in the same cell: moss is rolled only after the
                    // torch roll misses.
                    bool spawnTorch = false;
                    bool spawnMoss = false;
                    if (UnityEngine.Random.Range(0f, 1f) < cTorchChance)
                    {
                        cTorchChance = kTorchChance;
                        spawnTorch = true;
                    }
                    else
                    {
                        cTorchChance *= kChanceMultiplier;

                        //spawnMoss
                        if (UnityEngine.Random.Range(0f, 1f) < cMossChance)
                        {
                            cMossChance = kMossChance;
                            spawnMoss = true;
                        }
                        else
                        {
                            cMossChance *= kChanceMultiplier;
                        }
                    }

                    //spawns moss or torch with the stuff inside this and after next conditional
                    if (spawnTorch || spawnMoss)
                    {
                        // A hit here still resets the chance even if the cell is skipped for
                        // having fewer than three solid walls.
                        if (maze[h][r][c].SolidWallCount < 3)
                            continue;

                        // Only the four side walls are candidates, never the floor.
                        List<WallPosition> validWallSpawns = new List<WallPosition>();

                        if (maze[h][r][c][WallPosition.Left] == WallType.Solid)
                            validWallSpawns.Add(WallPosition.Left);
                        if (maze[h][r][c][WallPosition.Right] == WallType.Solid)
                            validWallSpawns.Add(WallPosition.Right);
                        if (maze[h][r][c][WallPosition.Back] == WallType.Solid)
                            validWallSpawns.Add(WallPosition.Back);
                        if (maze[h][r][c][WallPosition.Front] == WallType.Solid)
                            validWallSpawns.Add(WallPosition.Front);

                        int rand = UnityEngine.Random.Range(0, validWallSpawns.Count);
                        if (spawnTorch)
                        {
                            GameObject ob = maze[h][r][c].AttachObjectToWall(validWallSpawns[rand], torch, new Vector2(.5f, .5f), Quaternion.Euler(0, 180, 30), new Vector3(0.4f, 0.4f, 0.4f));
                            // In 3D, torches on middle levels have their light switched off; those
                            // on the first and last level keep it.
                            if (GameSettings.Instance.is3D && !(h == 0 || h == levelSize - 1))
                            {
                                ob.GetComponent<Torchelight>().SetActiveState(false);
                            }
                            // The holder goes on the same wall as the torch because rand is
                            // reused.
                            maze[h][r][c].AttachObjectToWall(validWallSpawns[rand], torchholder, new Vector2(.5f, .5f), Quaternion.Euler(0, 90, 0), new Vector3(0.4f, 0.4f, 0.4f));

                        }
                        else if (spawnMoss)
                        {
                            // A random moss material is set on the moss template's first child
                            // before the call below, so the object attached there carries it.
                            moss.transform.GetChild(0).GetComponent<Renderer>().material = mossMats[UnityEngine.Random.Range(0, mossMats.Length)];
                            // The wall is picked again for moss, independently of the roll above.
                            rand = UnityEngine.Random.Range(0, validWallSpawns.Count);
                            maze[h][r][c].AttachObjectToWall(validWallSpawns[rand], moss, new Vector2(.5f, .5f), Quaternion.Euler(nintyDegree[UnityEngine.Random.Range(0, nintyDegree.Length)], 0, -90), Vector3.one);
                        }
                    }
                }
            }
        }

        // Once every cell is done, the game moves on to its next phase.
        GameManager.Instance.CurrentGameState = GameState.PlayerSpawned;
    }

    #endregion

}
