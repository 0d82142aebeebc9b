// The example does Unity's part: it takes the main screen's choice from its command line, builds
// the scene's objects with blank placeholder art, reads input from standard input and runs frames.
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    /// <summary>
    /// Fixed step of each simulated frame; RunFrames turns seconds into a count of these, so "wait
    /// 2" runs Math.Round(2 / (1/60)) = 120 frames.
    /// </summary>
    const float kFrame = 1f / 60f;

    /// <summary>
    /// Set by the "editor" choice: Build then makes a single cube and no managers, and Show prints
    /// that cube's layout instead of the maze.
    /// </summary>
    static bool editor;
    /// <summary>
    /// True once level 0, the main screen, has been built; it stops the Main loop, makes Run return
    /// false and cuts RunFrames short.
    /// </summary>
    static bool menu;
    /// <summary>
    /// The cube instance built in editor mode; Show reads it only when editor is true.
    /// </summary>
    static Cube editorCube;

    public static void Main(string[] args)
    {
        Start(args);
        string line;
        // Reading stops at end of input, when Run returns false, or as soon as the main screen is
        // reached, checked before each line.
        while (!menu && (line = Console.ReadLine()) != null && Run(line))
        {
        }
    }

    /// <summary>A fresh start of the program: the main screen's choice, then level 1.</summary>
    public static void Start(string[] args)
    {
        // Sets GameSettings' private static field instance to null through reflection before
        // Instance is read below, so each Start begins from that cleared field rather than from
        // settings an earlier Start left behind.
        typeof(GameSettings).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        // Start is public and can run again, so the editor choice from an earlier run is cleared;
        // menu is cleared later, by Build, for any level above 0.
        editor = false;
        GameSettings settings = GameSettings.Instance;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "quick": settings.SetQuickStart(); break;
                // "custom" takes three more words, e.g. "custom 3d 5 7" gives is3D true and the
                // two numbers 5 and 7, and i += 3 skips them; any word but "3d" means false, and
                // too few words throw IndexOutOfRangeException.
                case "custom": settings.SetCustomMaze(args[i + 1] == "3d", int.Parse(args[i + 2]), int.Parse(args[i + 3])); i += 3; break;
                case "seed": settings.seed = int.Parse(args[++i]); break;
                case "keyboard": settings.useOulusRift = false; break;
                case "editor": editor = true; break;
                // An unknown word throws before any level is loaded.
                default: throw new ArgumentException("unknown choice: " + args[i]);
            }
        }
        // Build is set before the load, so level 1 is built by it.
        Host.LevelBuilder = Build;
        Host.LoadLevel(1);
    }

    /// <summary>Runs one command line; false once the run is over.</summary>
    public static bool Run(string line)
    {
        // RemoveEmptyEntries collapses repeated spaces, so "  wait   1 " gives the two words
        // "wait" and "1".
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with # are skipped and keep the run going.
        if (words.Length == 0 || words[0].StartsWith("#"))
        {
            return true;
        }
        switch (words[0])
        {
            case "wait":
                // Invariant culture makes "0.5" parse the same on any machine; the condition never
                // holds, so only reaching the menu ends the wait early.
                RunFrames(float.Parse(words[1], CultureInfo.InvariantCulture), () => false);
                break;
            case "until":
                var state = Enum.Parse<GameState>(words[1]);
                float start = Time.time;
                // Without a third word the wait is 600 s (36000 frames); "until PlayerMovement 30"
                // waits at most 1800 frames, and Enum.Parse throws on a state name that doesn't
                // exist.
                bool reached = RunFrames(words.Length > 2 ? float.Parse(words[2], CultureInfo.InvariantCulture) : 600f,
                                         () => GameManager.Instance.CurrentGameState == state);
                Console.WriteLine("{0} {1} after {2:F2}s", state, reached ? "reached" : "not reached", Time.time - start);
                break;
            case "key":
                // Each input command is followed by exactly one frame, so that frame sees the
                // input before the next command runs.
                Input.PressKey(Enum.Parse<KeyCode>(words[1]));
                Host.Frame(kFrame);
                break;
            case "button":
                Input.ReleaseButton(words[1]);
                Host.Frame(kFrame);
                break;
            case "axis":
                Input.SetAxis(words[1], float.Parse(words[2], CultureInfo.InvariantCulture));
                Host.Frame(kFrame);
                break;
            case "goto":
                // Moves whichever controller Player picks to the centre of cell x y z, with the
                // words in that order.
                Player().position = GameManager.Instance.mazeManager.CellCentre(int.Parse(words[1]), int.Parse(words[2]), int.Parse(words[3]));
                Host.Frame(kFrame);
                break;
            case "aim":
                Aim(int.Parse(words[1]), int.Parse(words[2]), int.Parse(words[3]));
                Host.Frame(kFrame);
                break;
            case "show":
                // Write, not WriteLine: Show's text already ends in a line break in both of its
                // branches.
                Console.Write(Show());
                break;
            case "quit":
                // Ends the run whatever the menu state.
                return false;
            default:
                // An unknown command is reported and the run goes on.
                Console.WriteLine("unknown command: " + line);
                break;
        }
        // Any command that led to the main screen ends the run.
        return !menu;
    }

    /// <summary>Frames of 1/60 s for at most that many seconds, or until done; whether done.</summary>
    static bool RunFrames(float seconds, Func<bool> done)
    {
        // The count is rounded, so 0.5 s is 30 frames and 0.001 s is 0 frames, leaving only the
        // final check below.
        for (int frame = 0; frame < Math.Round(seconds / kFrame); frame++)
        {
            // The condition is checked before each frame; reaching the menu returns false, so it
            // counts as not done.
            if (menu || done())
            {
                return !menu;
            }
            Host.Frame(kFrame);
        }
        // One last check, so a condition met by the final frame still counts as reached.
        return !menu && done();
    }

    public static Transform Player()
    {
        GameManager manager = GameManager.Instance;
        // If the keyboard controller is not active, the Oculus controller's transform is returned
        // whether or not that one is active.
        return (manager.keyboardController.activeSelf ? manager.keyboardController : manager.oculusRiftController).transform;
    }

    /// <summary>Turns the player to look from where HoloCubeItem casts its ray at a holo cube cell.</summary>
    static void Aim(int x, int y, int z)
    {
        GameObject cell = HoloCell(x, y, z);
        if (cell == null)
        {
            Console.WriteLine("the holo cube shows no cell {0} {1} {2}", x, y, z);
            return;
        }
        // The ray starts selectHeight above the player's position, so the direction is taken from
        // that raised point to the cell's centre.
        Vector3 direction = (cell.transform.position - Player().position
                             - new Vector3(0f, Player().GetComponent<HoloCubeItem>().selectHeight, 0f)).normalized;
        // Pitch is minus the arcsine of the height part and yaw the atan2 of x over z: direction
        // (0, 0, 1) gives (0, 0, 0), (1, 0, 0) gives yaw 90, and straight down (0, -1, 0) gives
        // pitch 90.
        Player().rotation = Quaternion.Euler(-(float)(Math.Asin(direction.y) * 180 / Math.PI),
                                             (float)(Math.Atan2(direction.x, direction.z) * 180 / Math.PI), 0f);
    }

    /// <summary>The holo cube's cell (x, y, z), found where HoloCubeItem places it; null if it shows none.</summary>
    public static GameObject HoloCell(int x, int y, int z)
    {
        // Found by name; null while no object called HoloCube exists.
        GameObject holoCube = GameObject.Find("HoloCube");
        if (holoCube == null)
        {
            return null;
        }
        HoloCubeItem tool = Player().GetComponent<HoloCubeItem>();
        // Centres the grid on the holo cube: with Build's cellScale 0.1 and mazeSize 5, offset =
        // 0.05 - 0.25 = -0.2 and step = 0.1, so cell (2, y, 4) sits at local (0, 0, 0.2) in 2D.
        float offset = (tool.cellScale / 2) - (GameSettings.Instance.mazeSize * tool.cellScale / 2);
        float step = tool.cellScale + tool.cellOffset;
        // In 2D every cell lies at local y 0, so the y argument has no effect there.
        var local = new Vector3(offset + x * step, GameSettings.Instance.is3D ? offset + y * step : 0f, offset + z * step);
        foreach (Transform cell in holoCube.transform)
        {
            // Children are checked in order and the first at exactly that local position is
            // returned.
            if (cell.localPosition == local)
            {
                return cell.gameObject;
            }
        }
        return null;
    }

    public static string Show()
    {
        var text = new StringBuilder();
        if (editor)
        {
            text.AppendLine(editorCube.GetOriginalLayout().ToString());
            text.AppendLine(editorCube.GetStairwayDirection(out WallPosition from, out WallPosition to) ? "stairway " + from + "-" + to : "no stairway");
            return text.ToString();
        }
        GameManager manager = GameManager.Instance;
        MazeManager maze = manager.mazeManager;
        // The player's cell index; its y picks the layer drawn below.
        Vector3 player = manager.PlayerInCubeIndex;
        // The round is shown as currentRound + 1, so a stored 0 prints round 1.
        text.AppendLine(string.Format("state {0}, round {1}, player {2}, target {3}", manager.CurrentGameState,
                                      GameSettings.Instance.currentRound + 1, player, maze.target));
        foreach (string label in GUILayout.Labels)
        {
            text.AppendLine(label);
        }
        // The player's layer from above, +z at the top: walls are the active wall meshes.
        Cube[][] layer = maze.GetMazeCubes()[(int)player.y];
        int size = maze.mazeSize;
        // z runs down to -1 so that size rows get size + 1 border lines: for size 3 the borders
        // come at z = 2, 1, 0 and -1, with the last one built from the Front walls of row 0.
        for (int z = size - 1; z >= -1; z--)
        {
            for (int x = 0; x < size; x++)
            {
                // A border between two rows shows when either cube shows its wall on the shared
                // side.
                bool wall = (z >= 0 && Shown(layer[x][z], WallPosition.Back)) || (z + 1 < size && Shown(layer[x][z + 1], WallPosition.Front));
                text.Append(wall ? "+---" : "+   ");
            }
            text.AppendLine("+");
            if (z < 0)
            {
                break;
            }
            for (int x = 0; x < size; x++)
            {
                Cube cube = layer[x][z];
                // The left edge is the cube's own Left wall or its left neighbour's Right wall;
                // column 0 has only its own.
                bool wall = Shown(cube, WallPosition.Left) || (x > 0 && Shown(layer[x - 1][z], WallPosition.Right));
                // One mark per cell, by priority: player P, then target T, then stairway S.
                char mark = (player.x == x && player.z == z) ? 'P' : (cube.IsTarget ? 'T' : (cube.HasStairway ? 'S' : ' '));
                text.Append(wall ? "| " : "  ").Append(mark).Append(' ');
            }
            // The right edge of the last column has no neighbour, so only its Right wall counts.
            text.AppendLine(Shown(layer[size - 1][z], WallPosition.Right) ? "|" : " ");
        }
        return text.ToString();
    }

    static bool Shown(Cube cube, WallPosition side)
    {
        // Walls are indexed by WallPosition; a side counts only when its object exists, is active
        // and is named with Wall, as the Wall0 to Wall6 prefabs are, while Hole0 to Hole6 are not.
        GameObject wall = cube._walls[(int)side];
        return wall != null && wall.activeSelf && wall.name.StartsWith("Wall");
    }

    /// <summary>Builds a level's scene as Unity's scene and prefabs would hold it; level 0 is the main screen.</summary>
    static void Build(int level)
    {
        GameSettings settings = GameSettings.Instance;
        if (level == 0)
        {
            // Nothing is built for the main screen; setting menu here ends Main's loop and Run.
            Console.WriteLine("menu");
            menu = true;
            return;
        }
        menu = false;
        Console.WriteLine("level {0}: {1} size {2}, scramble moves {3}, rotations {4}, spawn style {5}, round {6}",
                          level, settings.is3D ? "3D" : "2D", settings.mazeSize, settings.scrambleMoves,
                          settings.scrambleRotations, settings.spawnStyle, settings.currentRound + 1);

        // Prefabs live under an inactive object: not part of the scene, but their copies are.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var cube = Part("Cube", prefabs).AddComponent<Cube>();
        cube.gameObject.AddComponent<DestroyOnFall>();
        cube.wallMeshes = new GameObject[7];
        cube.holeMeshes = new GameObject[7];
        for (int i = 0; i < 7; i++)
        {
            // Each of the seven walls gets a child collider tagged Wall, a box only 0.1 thick
            // along x, and a hole mesh with the same index.
            cube.wallMeshes[i] = Part("Wall" + i, prefabs);
            cube.wallMeshes[i].AddComponent<Renderer>();
            Part("WallCollider", cube.wallMeshes[i], "Wall").AddComponent<BoxCollider>().size = new Vector3(0.1f, 1f, 1f);
            cube.holeMeshes[i] = Part("Hole" + i, prefabs);
            cube.holeMeshes[i].AddComponent<Renderer>();
        }
        cube.stairways = new[] { Part("Stairway", prefabs) };
        cube.stairways[0].AddComponent<Renderer>();
        cube.wallMaterials = new[] { new Material("solid"), new Material("stairs"), new Material("hole") };
        cube._generationLight = Part("GenerationLight", prefabs);
        cube._generationLight.AddComponent<Light>();

        if (editor)
        {
            // The editor scene is this one Initialize'd cube with key bindings on; returning here
            // creates no GameManager or MazeManager.
            editorCube = (UnityEngine.Object.Instantiate(cube.gameObject) as GameObject).GetComponent<Cube>();
            editorCube.activateKeybindings = true;
            editorCube.Initialize();
            return;
        }

        // The tags set on these prefabs go with every copy made from them.
        var torch = Part("Torch", prefabs, "Torch");
        torch.AddComponent<Torchelight>();
        Part("Flame", torch).AddComponent<Light>();
        var torchholder = Part("Torchholder", prefabs, "Torchholder");
        torchholder.AddComponent<Renderer>();
        var mist = Part("Mist", prefabs, "Mist");
        mist.AddComponent<ParticleSystem>();
        mist.AddComponent<Renderer>();
        var moss = Part("Moss", prefabs);
        moss.AddComponent<ParentingOnCollision>();
        moss.AddComponent<Rigidbody>();
        moss.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.1f, 0.1f);
        Part("MossMesh", moss).AddComponent<Renderer>();
        var holoCell = Part("HoloCell", prefabs, "HoloCubeCell");
        holoCell.AddComponent<Renderer>();
        holoCell.AddComponent<BoxCollider>();
        var spawner = Part("Spawner", prefabs);
        spawner.AddComponent<Rigidbody>();
        var arrow = Part("Arrow", prefabs);
        arrow.AddComponent<Renderer>();

        var managerObject = new GameObject("GameManager");
        var mazeManager = new GameObject("MazeManager").AddComponent<MazeManager>();
        // MazeManager's Start builds every cell from cubePrefab and sets
        // GameManager.Instance.NeighboursSet, so the prefab and the GameManager added next are
        // both in place within this build.
        mazeManager.cubePrefab = cube.gameObject;
        var manager = managerObject.AddComponent<GameManager>();
        manager.mazeManager = mazeManager;
        // Prints the time of each state change with the new state.
        manager.GameStateChanged += (sender, e) => Console.WriteLine("{0:F2}s state {1}", Time.time, manager.CurrentGameState);
        var interior = managerObject.AddComponent<InteriorSpawner>();
        interior.mazeManager = mazeManager;
        interior.torch = torch;
        interior.torchholder = torchholder;
        interior.mist = mist;
        interior.moss = moss;
        interior.mossMats = new[] { new Material("moss 1"), new Material("moss 2") };
        interior.books = new[] { WithRenderer(Part("Book1", prefabs)), WithRenderer(Part("Book2", prefabs)) };
        interior.treasures = new[] { WithRenderer(Part("Treasure", prefabs)) };
        managerObject.AddComponent<EffectDisabler>();
        managerObject.AddComponent<MapChanger>();

        // GameManager activates one of the two controllers.
        var materials = new[] { new Material("cell"), new Material("player cell"), new Material("selected cell") };
        // Both controllers share the same three materials and the cell, spawner and arrow prefabs.
        manager.keyboardController = Controller("KeyboardController", materials, holoCell, spawner, arrow);
        manager.oculusRiftController = Controller("OculusController", materials, holoCell, spawner, arrow);
    }

    static GameObject Controller(string name, Material[] materials, GameObject cell, GameObject spawner, GameObject arrow)
    {
        var controller = new GameObject(name);
        // Created inactive, so neither controller is in play until one is activated.
        controller.SetActive(false);
        controller.AddComponent<PlayerSpawn>();
        var tool = controller.AddComponent<HoloCubeItem>();
        tool.spawnTime = 1f;
        tool.hoverHeight = 0f;
        // Aim raises its ray start by this 0.6, and HoloCell's spacing uses cellScale 0.1 with
        // cellOffset 0.
        tool.selectHeight = 0.6f;
        tool.cellScale = 0.1f;
        tool.cellOffset = 0f;
        tool.rotationTime = 0.5f;
        tool.spawnerThrowSpeed = 2f;
        tool.spawnerThrowHeight = 0f;
        tool.matCell = materials[0];
        tool.matCellPlayer = materials[1];
        tool.matCellSelected = materials[2];
        tool.prefabCell = cell;
        tool.prefabSpawner = spawner;
        tool.prefabArrow = arrow;
        Part("Camera", controller).AddComponent<CameraShake>();
        return controller;
    }

    /// <summary>
    /// Every part is a child of parent and takes the given tag, "Untagged" when none is passed.
    /// </summary>
    static GameObject Part(string name, GameObject parent, string tag = "Untagged")
    {
        var part = new GameObject(name) { tag = tag };
        part.transform.parent = parent.transform;
        return part;
    }

    /// <summary>
    /// Returns the same object, so a renderer can be added inline where Build fills an array.
    /// </summary>
    static GameObject WithRenderer(GameObject part)
    {
        part.AddComponent<Renderer>();
        return part;
    }
}
