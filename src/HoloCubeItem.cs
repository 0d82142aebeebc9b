/*
 * Drives a throwable hologram of the maze, which the player aims at to pick a cell or a ring of
 * cells and then change the maze through GameManager. A throw input launches a spawner. When a
 * countdown runs out, a shell of cell objects, a player marker and an arrow appear on it. After
 * that, a forward raycast each frame picks the aimed cell. The mode, the face and the cell index
 * are worked out from that cell and the cube's rotation, checked against the player's and target's
 * positions, and turned into an insert or a ring rotation. View turns of the hologram are slerped
 * over rotationTime, and ResetHoloCubeItem hides and unrotates everything after each use or
 * cancel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class HoloCubeItem : MonoBehaviour
{
    [Header("Settings")]
    public float spawnTime;
    /// <summary>
    /// Base local height of the hologram above the spawner; Start shifts it by whole cells for the
    /// maze size before CreateHoloCube reads it.
    /// </summary>
    public float hoverHeight;
    /// <summary>
    /// Height above this object from which the selection raycast starts.
    /// </summary>
    public float selectHeight;
    /// <summary>
    /// Edge length of one hologram cell; cellScale plus cellOffset is the spacing between cell
    /// centres.
    /// </summary>
    public float cellScale;
    public float cellOffset;
    public float rotationTime;
    /// <summary>
    /// Launch speed along this object's forward direction and the extra height the spawner starts
    /// at when thrown.
    /// </summary>
    public float spawnerThrowSpeed;
    public float spawnerThrowHeight;

    [Header("Resources")]
    public Material matCell;
    public Material matCellPlayer;
    public Material matCellSelected;

    public GameObject prefabCell;
    public GameObject prefabSpawner;
    public GameObject prefabArrow;

    /// <summary>
    /// True from a throw until a cancel or a confirmed action; FixedUpdate and the hover logic in
    /// Update run only while it is set.
    /// </summary>
    private bool isActive = false;
    private bool isWaitingForSpawn = false;

    /// <summary>
    /// mazeHeight is the number of layers: mazeSize in 3D and 1 in 2D, so every layer loop runs
    /// once in a 2D maze.
    /// </summary>
    private int mazeSize;
    private int mazeHeight;
    /// <summary>
    /// Both offsets use the same formula: the coordinate of cell index 0's centre.
    /// calculateCellPosition subtracts mazeCellOffset and the placement code adds holoCellOffset,
    /// so the two must stay equal.
    /// </summary>
    private float mazeCellOffset;
    private float holoCellOffset;
    private float currentSpawnTime;

    private SelectMode selectedMode;
    /// <summary>
    /// Set by axis input in ring and cube modes and read by ProcessRingRotation; ResetHoloCubeItem
    /// puts it back to CLOCKWISE.
    /// </summary>
    private RotationDirection rotationDirection;

    /// <summary>
    /// Centre of mass read from the spawner's Rigidbody when it is created, reassigned when the
    /// hologram appears.
    /// </summary>
    private Vector3 spawnerCenterOfMass;
    /// <summary>
    /// World forward direction of this object in the last hover frame; calculateCellPlane derives
    /// the face from this aim direction, not from the hit point.
    /// </summary>
    private Vector3 selectedCellDirection;
    /// <summary>
    /// Cell currently aimed at, or null; the mode switch and the action branch do nothing while it
    /// is null.
    /// </summary>
    private GameObject selectedCell;

    /// <summary>
    /// Indexed [layer][x][z]. Only shell slots hold objects and interior slots stay null, so every
    /// highlight loop indexes only cells on a slice's border.
    /// </summary>
    private GameObject[][][] cubeCells;

    /// <summary>
    /// Cells painted by a ring or cube highlight, so that ClearModifiedCells can restore them in
    /// one pass.
    /// </summary>
    private List<GameObject> modifiedCells;

    // Object Hierarchies
    private GameObject holoCubeItem;
    /// <summary>
    /// holoCube holds every cell and the player marker, so rotating or hiding it moves or hides
    /// them together. The cube and the arrow are both children of the thrown spawner.
    /// </summary>
    private GameObject holoCube;
    private GameObject holoCellPlayer;
    private GameObject holoCubeSpawner;
    private GameObject holoPositionArrow;

    // Rotation Related Vars
    private float rotationTimer = 0f;
    /// <summary>
    /// areaSelected is set by ring or cube axis input in the hover step and consumed by the next
    /// frame's action branch as if Confirm had been released.
    /// </summary>
    private bool rotating = false;
    private bool areaSelected = false;
    /// <summary>
    /// Start and end of the current view turn, slerped by rotationTimer / rotationTime.
    /// </summary>
    private Quaternion newRotation;
    private Quaternion currentRotation;

    /// <summary>
    /// Reads the maze settings, allocates the grid and builds the hidden hologram. CreateHoloCube
    /// needs cubeCells, mazeHeight, holoCellOffset and the shifted hoverHeight, so these are set
    /// first. The hoverHeight shift uses integer division: mazeSize 9 adds 2 * cellScale, mazeSize
    /// 10 adds 1 * cellScale, and mazeSize 15 subtracts 1 * cellScale.
    /// </summary>
    private void Start()
    {
        isActive = false;
        isWaitingForSpawn = false;
        currentSpawnTime = spawnTime;
        selectedMode = SelectMode.CELL;
        rotationDirection = RotationDirection.CLOCKWISE;

        mazeSize = GameSettings.Instance.mazeSize;
        mazeHeight = (GameSettings.Instance.is3D) ? mazeSize : 1;

        // Example: cellScale 1 and mazeSize 5 give 0.5 - 2.5 = -2, so with no cellOffset the cell
        // centres are at -2, -1, 0, 1 and 2.
        mazeCellOffset = (cellScale / 2) + ((mazeSize * cellScale) / -2);
        holoCellOffset = (cellScale / 2) + ((mazeSize * cellScale) / -2);

        // Ensure the HoloCube is at the correct height.
        hoverHeight = hoverHeight + ((13 - GameSettings.Instance.mazeSize) / 2) * cellScale;

        // Every slot is allocated, but CreateHoloCube fills only shell positions.
        cubeCells = new GameObject[mazeHeight][][];
        for (int i = 0; i < mazeHeight; ++i)
        {
            cubeCells[i] = new GameObject[mazeSize][];
            for (int j = 0; j < mazeSize; ++j)
            {
                cubeCells[i][j] = new GameObject[mazeSize];
            }
        }

        modifiedCells = new List<GameObject>();

        CreateHoloCubeItem();
    }

    /// <summary>
    /// Runs at most one input branch per frame (throw, switch or action), then the spawn countdown,
    /// then aiming, axis input, the highlight refresh and view rotation. The early returns in the
    /// switch and action branches skip the rest of the frame, including the countdown and any
    /// running slerp.
    /// </summary>
    private void Update()
    {
        // Set by a mode switch or a newly aimed cell; triggers the highlight refresh later in this
        // frame.
        bool selectedCellChanged = false;

        // Outside player movement nothing advances, not even the countdown or a turn already in
        // progress.
        if(GameManager.Instance.CurrentGameState != GameState.PlayerMovement)
        {
            return;
        }

        // Toggle behavior
        if (Input.GetButtonUp("ThrowItem"))
        {
            // Releasing the throw button either launches the item or cancels it.
            isActive = !isActive;
            if(isActive)
            {
                // The spawner starts one unit ahead along this object's forward direction,
                // spawnerThrowHeight higher, and flies forward at spawnerThrowSpeed. The hologram
                // stays hidden until the countdown below runs out.
                Vector3 forward = transform.rotation * Vector3.forward;
                Vector3 finalVelocity = forward * spawnerThrowSpeed;
                holoCubeSpawner.transform.position = new Vector3(transform.position.x + forward.x, transform.position.y + forward.y + spawnerThrowHeight, transform.position.z + forward.z);
                holoCubeSpawner.GetComponent<Rigidbody>().velocity = finalVelocity;
                isWaitingForSpawn = true;
            }
            else
            {
                // A second throw press cancels: everything is hidden and reset and the maze is not
                // changed.
                ResetHoloCubeItem();
            }

            holoCubeSpawner.SetActive(isActive);
        }

        // Switch behavior
        else if (Input.GetButtonUp("SwitchMode"))
        {
            // Switching needs an active, aimed hologram and a 3D maze, so a 2D maze always stays
            // in CELL mode.
            if(!isActive || (selectedCell == null) || !GameSettings.Instance.is3D)
            {
                return;
            }

            int selectModeIndex = (int)selectedMode;
            // Advances by enum value and wraps after RING_VERTICAL, giving CELL, RING_HORIZONTAL,
            // RING_VERTICAL, then CELL again; this cycle never selects CUBE.
            selectModeIndex = (selectModeIndex + 1 > (int)SelectMode.RING_VERTICAL) ? (int)SelectMode.CELL : selectModeIndex + 1;
            selectedMode = (SelectMode)selectModeIndex;
            // Forces the refresh below so the new mode's highlight appears in the same frame.
            selectedCellChanged = true;
        }

        // Action behavior
        else if (Input.GetButtonUp("Confirm") || areaSelected)
        {
            // Reached by a Confirm release or by areaSelected set on the previous frame. In CELL
            // mode only Confirm gets here, because CELL axis input turns the view instead.
            if (!isActive || (selectedCell == null))
            {
                return;
            }

            // The same plane and index feed both the permission check and the chosen operation.
            Plane selectedPlane = calculateCellPlane();
            Vector3 cellPosition = calculateCellPosition();

            // Ensure the player can make the change
            if (!CanPlayerChangeCube(selectedPlane, cellPosition))
            {
                // A refused turn input is dropped, so aiming goes on.
                areaSelected = false;
                return;
            }

            // Each confirmed action ends the item's use; ResetHoloCubeItem below hides it, so
            // another change needs a new throw.
            isActive = false;
            areaSelected = false;

            switch (selectedMode)
            {
                case SelectMode.CELL:
                    ProcessCellOperation(selectedPlane, cellPosition);
                    break;
                case SelectMode.RING_HORIZONTAL:
                case SelectMode.RING_VERTICAL:
                    ProcessRingRotation(selectedPlane, cellPosition);
                    break;
                case SelectMode.CUBE:
                    ProcessCubeRotation();
                    break;
            }

            ResetHoloCubeItem();
        }

        if(isWaitingForSpawn)
        {
            currentSpawnTime -= Time.deltaTime;
            if(currentSpawnTime < 0)
            {
                // Update the player position with the cube...
                Vector3 playerCellIndex = GameManager.Instance.PlayerInCubeIndex;
                // Places the marker in holoCube local space at the player's index times the cell
                // spacing, starting from holoCellOffset. In 2D y is 0, matching the single layer
                // CreateHoloCube builds at height 0. Example: cellScale 1, cellOffset 0.1,
                // mazeSize 5 and index x 3 give -2 + 3 * 1.1 = 1.3.
                float playerCellOffset = (GameSettings.Instance.is3D) ? holoCellOffset + playerCellIndex.y * (cellScale + cellOffset) : 0.0f;
                holoCellPlayer.transform.localPosition = new Vector3(holoCellOffset + playerCellIndex.x * (cellScale + cellOffset),
                                                                          playerCellOffset,
                                                                          holoCellOffset + playerCellIndex.z * (cellScale + cellOffset));

                holoCellPlayer.GetComponent<Renderer>().enabled = true;
                holoPositionArrow.GetComponent<Renderer>().enabled = true;
                holoCube.SetActive(true);
                // Reassigns the centre of mass saved in CreateHoloCubeItem.
                holoCubeSpawner.GetComponent<Rigidbody>().centerOfMass = spawnerCenterOfMass;
                isWaitingForSpawn = false;
            }
        }

        if (isActive && !isWaitingForSpawn)
        // If our HoloCube item is in "hover" mode
        {
            // Saved for calculateCellPlane, which converts this world direction into the cube's
            // frame.
            selectedCellDirection = (transform.rotation * Vector3.forward);
            // The ray runs up to 10 units along the facing direction. Only colliders tagged
            // HoloCubeCell count, and a miss keeps the previous selection.
            Vector3 raycastOrigin = new Vector3(transform.position.x, transform.position.y + selectHeight, transform.position.z);
            RaycastHit hitInfo;

            // Shoot our raycast to test for a valid current selected cell...
            if(Physics.Raycast(raycastOrigin, selectedCellDirection, out hitInfo, 10.0f))
            {
                if(hitInfo.collider.gameObject.tag == "HoloCubeCell")
                {
                    // Yes we found an iteractable cell...
                    if ((selectedCell == null) || (!hitInfo.collider.gameObject.GetInstanceID().Equals(selectedCell.gameObject.GetInstanceID())))
                    {
                        // Only CELL mode paints the single aimed cell; ring and cube highlights
                        // are redone by the refresh below.
                        if(selectedMode == SelectMode.CELL && selectedCell != null)
                        {
                            selectedCell.GetComponent<Renderer>().material = matCell;
                        }
                        selectedCell = hitInfo.collider.gameObject;
                        selectedCellChanged = true;

                        if (selectedMode == SelectMode.CELL)
                        {
                            selectedCell.GetComponent<Renderer>().material = matCellSelected;
                        }
                    }
                }
            }

            // -1 means no CELL-mode turn this frame. A CELL turn sets one angle to plus or minus
            // 90 and the other to 0, so both leave -1 together.
            float xRot = -1.0f;
            float yRot = -1.0f;
            // Only one axis branch runs per frame, with left/right checked before up/down.
            // RING_HORIZONTAL reacts only to left/right, RING_VERTICAL only to up/down, and CUBE
            // to both.
            if (Input.GetAxis("ActionLeftRight") > 0.0f)
            {
                switch (selectedMode)
                {
                    case SelectMode.CELL:
                        yRot = -90.0f;
                        xRot = 0.0f;
                        break;
                    case SelectMode.RING_HORIZONTAL:
                        rotationDirection = RotationDirection.COUNTERCLOCKWISE;
                        areaSelected = true;
                        break;
                    case SelectMode.CUBE:
                        rotationDirection = RotationDirection.COUNTERCLOCKWISE;
                        areaSelected = true;
                        break;
                }
            }
            else if (Input.GetAxis("ActionLeftRight") < 0.0f)
            {
                switch(selectedMode)
                {
                    case SelectMode.CELL:
                        yRot = 90.0f;
                        xRot = 0.0f;
                        break;
                    case SelectMode.RING_HORIZONTAL:
                        rotationDirection = RotationDirection.CLOCKWISE;
                        areaSelected = true;
                        break;
                    case SelectMode.CUBE:
                        rotationDirection = RotationDirection.CLOCKWISE;
                        areaSelected = true;
                        break;
                }
            }
            else if (Input.GetAxis("ActionUpDown") < 0.0f)
            {
                switch(selectedMode)
                {
                    case SelectMode.CELL:
                        xRot = -90.0f;
                        yRot = 0.0f;
                        break;
                    case SelectMode.RING_VERTICAL:
                        rotationDirection = RotationDirection.CLOCKWISE;
                        areaSelected = true;
                        break;
                    case SelectMode.CUBE:
                        rotationDirection = RotationDirection.CLOCKWISE;
                        areaSelected = true;
                        break;
                }
            }
            else if (Input.GetAxis("ActionUpDown") > 0.0f)
            {
                switch (selectedMode)
                {
                    case SelectMode.CELL:
                        xRot = 90.0f;
                        yRot = 0.0f;
                        break;
                    case SelectMode.RING_VERTICAL:
                        rotationDirection = RotationDirection.COUNTERCLOCKWISE;
                        areaSelected = true;
                        break;
                    case SelectMode.CUBE:
                        rotationDirection = RotationDirection.COUNTERCLOCKWISE;
                        areaSelected = true;
                        break;
                }
            }

            // If the cell has changed, make some modifications...
            if (selectedCellChanged)
            {
                // Restore the previous ring or cube highlight before painting the new one.
                ClearModifiedCells();
                Plane selectedPlane = calculateCellPlane();
                Vector3 cellPosition = calculateCellPosition();

                // calculateCellPosition returns whole numbers from Mathf.Round, so these casts are
                // exact.
                int x = (int)cellPosition.x;
                int y = (int)cellPosition.y;
                int z = (int)cellPosition.z;

                switch (selectedMode)
                {
                    // Single cell modifications
                    case SelectMode.CELL:

                        if(selectedCell != null)
                        {
                            selectedCell.GetComponent<Renderer>().material = matCellSelected;
                        }
                        break;

                    // Ring mode modifications
                    case SelectMode.RING_HORIZONTAL:
                        // Fixed layer y with every x and z on the slice edge gives the ring around
                        // that horizontal layer; for mazeSize 3 that is 8 of the 9 slots.
                        if(selectedPlane == Plane.YZ || selectedPlane == Plane.NegYZ)
                        {
                            for(int i = 0; i < mazeSize; ++i)
                            {
                                for(int j = 0; j < mazeSize; ++j)
                                {
                                    if(i == 0 || i == mazeSize-1 || j == 0 || j == mazeSize-1)
                                    {
                                        cubeCells[y][i][j].GetComponent<Renderer>().material = matCellSelected;
                                        modifiedCells.Add(cubeCells[y][i][j]);
                                    }
                                }
                            }
                        }
                        else if(selectedPlane == Plane.XZ || selectedPlane == Plane.NegXZ)
                        {
                            // Fixed z across every layer and x; the cells on the edge of that
                            // slice form the ring.
                            for (int i = 0; i < mazeSize; ++i)
                            {
                                for (int j = 0; j < mazeHeight; ++j)
                                {
                                    if(i == 0 || i == mazeSize-1 || j == 0 || j == mazeHeight-1)
                                    {
                                        cubeCells[j][i][z].GetComponent<Renderer>().material = matCellSelected;
                                        modifiedCells.Add(cubeCells[j][i][z]);
                                    }
                                }
                            }
                        }
                        else if(selectedPlane == Plane.XY || selectedPlane == Plane.NegXY)
                        {
                            // Same layer-y ring as the YZ case.
                            for (int i = 0; i < mazeSize; ++i)
                            {
                                for (int j = 0; j < mazeSize; ++j)
                                {
                                    if (i == 0 || i == mazeSize-1 || j == 0 || j == mazeSize-1)
                                    {
                                        cubeCells[y][i][j].GetComponent<Renderer>().material = matCellSelected;
                                        modifiedCells.Add(cubeCells[y][i][j]);
                                    }
                                }
                            }
                        }
                        break;

                    case SelectMode.RING_VERTICAL:
                        // Fixed z across every layer and x, the same slice the horizontal XZ case
                        // lights.
                        if (selectedPlane == Plane.YZ || selectedPlane == Plane.NegYZ)
                        {
                            for (int i = 0; i < mazeHeight; ++i)
                            {
                                for (int j = 0; j < mazeSize; ++j)
                                {
                                    if(i == 0 || i == mazeHeight-1 || j == 0 || j == mazeSize-1)
                                    {
                                        cubeCells[i][j][z].GetComponent<Renderer>().material = matCellSelected;
                                        modifiedCells.Add(cubeCells[i][j][z]);
                                    }
                                }
                            }
                        }
                        else if (selectedPlane == Plane.XZ || selectedPlane == Plane.NegXZ)
                        {
                            // Fixed x across every layer and z.
                            for (int i = 0; i < mazeHeight; ++i)
                            {
                                for (int j = 0; j < mazeSize; ++j)
                                {
                                    if(i == 0 || i == mazeHeight-1 || j == 0 || j == mazeSize-1)
                                    {
                                        cubeCells[i][x][j].GetComponent<Renderer>().material = matCellSelected;
                                        modifiedCells.Add(cubeCells[i][x][j]);
                                    }
                                }
                            }
                        }
                        else if (selectedPlane == Plane.XY || selectedPlane == Plane.NegXY)
                        {
                            // Same fixed-x slice as the XZ case.
                            for (int i = 0; i < mazeHeight; ++i)
                            {
                                for (int j = 0; j < mazeSize; ++j)
                                {
                                    if(i == 0 || i == mazeHeight-1 || j == 0 || j == mazeSize-1)
                                    {
                                        cubeCells[i][x][j].GetComponent<Renderer>().material = matCellSelected;
                                        modifiedCells.Add(cubeCells[i][x][j]);
                                    }
                                }
                            }
                        }
                        break;

                    // Cube mode modifications
                    case SelectMode.CUBE:
                        
                        // Select only cells on the outer skin of the cube...
                        for(int i = 0; i < mazeHeight; ++i)
                        {
                            // The shell condition matches the one in CreateHoloCube, so every slot
                            // painted here holds a cell.
                            for(int j = 0; j < mazeSize; ++j)
                            {
                                for(int k = 0; k < mazeSize; ++k)
                                {
                                    if (j == 0 || k == 0 || i == 0 || j == mazeSize-1 || k == mazeSize-1 || i == mazeHeight-1)
                                    {
                                        cubeCells[i][j][k].GetComponent<Renderer>().material = matCellSelected;
                                        modifiedCells.Add(cubeCells[i][j][k]);
                                    }
                                }
                            }
                        }
                        break;
                }
            }

            // A running turn blocks new CELL-mode turns until it ends. The final frame snaps to
            // newRotation so the angle lands exactly, and holding the axis starts another turn on
            // a later frame.
            if (rotating)
            {
                rotationTimer += Time.deltaTime;
                if (rotationTimer >= rotationTime)
                {
                    holoCube.transform.rotation = newRotation;
                    holoPositionArrow.transform.rotation = newRotation;
                    rotating = false;
                }
                else
                {
                    // Example: rotationTime 0.5 with 0.2 seconds elapsed gives a ratio of 0.4.
                    float lerpRatio = rotationTimer / rotationTime;
                    holoCube.transform.rotation = Quaternion.Slerp(currentRotation, newRotation, lerpRatio);
                    holoPositionArrow.transform.rotation = Quaternion.Slerp(currentRotation, newRotation, lerpRatio);
                }
            }
            else if (xRot != -1.0f && yRot != -1.0f)
            {
                // Camera-relative up and right are moved into the cube's frame and snapped to one
                // axis each, so every turn is exactly 90 degrees about one of the cube's own axes,
                // whichever way it faces now.
                Vector3 upVector = transform.TransformDirection(Vector3.up);
                upVector = holoCube.transform.InverseTransformDirection(upVector);
                Vector3 rightVector = transform.TransformDirection(Vector3.right);
                rightVector = holoCube.transform.InverseTransformDirection(rightVector);

                Vector3 stepRightVector = GetMostSignificantComponentVector(rightVector);
                Vector3 stepUpVector = GetMostSignificantComponentVector(upVector);

                rotationTimer = 0.0f;
                rotating = true;
                currentRotation = holoCube.transform.rotation;
                // Composed in cube-local space: yRot about the snapped up axis, then xRot about
                // the snapped right axis. One of the two angles is always 0 here.
                newRotation = (holoCube.transform.rotation * Quaternion.AngleAxis(yRot, stepUpVector)) * Quaternion.AngleAxis(xRot, stepRightVector);
            }
        }
    }

    /// <summary>
    /// While the item is active, keeps the player marker on the player's current maze index every
    /// physics step, including during the spawn wait while the marker is still hidden.
    /// </summary>
    private void FixedUpdate()
    {
        if(!isActive)
        {
            return;
        }

        Vector3 playerCellIndex = GameManager.Instance.PlayerInCubeIndex;
        float playerYCellOffset = (GameSettings.Instance.is3D) ? holoCellOffset + playerCellIndex.y * (cellScale + cellOffset) : 0.0f;
        holoCellPlayer.transform.localPosition = new Vector3(holoCellOffset + playerCellIndex.x * (cellScale + cellOffset),
                                                             playerYCellOffset,
                                                             holoCellOffset + playerCellIndex.z * (cellScale + cellOffset));
    }

    #region Helper Functions

    /// <summary>
    /// Clears the list of modified cells. Only call when other cells need to be reset.
    /// </summary>
    void ClearModifiedCells()
    {
        // selectedCell is painted separately and is restored here only if it is also in the list.
        int numModifiedCells = modifiedCells.Count;
        for (int i = 0; i < numModifiedCells; ++i)
        {
            modifiedCells[i].GetComponent<Renderer>().material = matCell;
        }

        modifiedCells.Clear();
    }

    /// <summary>
    /// Returns a transform vector that has been stripped
    /// down to only the most significant component. Used for
    /// stepping rotations.
    /// </summary>
    /// <param name="vector">The vector to process.</param>
    Vector3 GetMostSignificantComponentVector(Vector3 vector)
    {
        // Returns a unit vector along the axis with the largest magnitude, keeping that
        // component's sign. Ties fall to y: (0.7, -0.7, 0) gives (0, -1, 0), and a zero vector
        // gives (0, 1, 0) because Mathf.Sign(0) is 1.
        Vector3 significantVector = new Vector3(0.0f, 0.0f, 0.0f);

        float xAbs = Mathf.Abs(vector.x);
        float yAbs = Mathf.Abs(vector.y);
        float zAbs = Mathf.Abs(vector.z);

        if ((xAbs > yAbs) && (xAbs > zAbs))
        {
            significantVector.x = 1.0f * Mathf.Sign(vector.x);
        }
        else if ((zAbs > xAbs) && (zAbs > yAbs))
        {
            significantVector.z = 1.0f * Mathf.Sign(vector.z);
        }
        else
        {
            significantVector.y = 1.0f * Mathf.Sign(vector.y);
        }

        return significantVector;
    }

    /// <summary>
    /// Determines if a player can make any changes with 
    /// the currently selected plane and cell positions
    /// </summary>
    /// <param name="cellPlane">The plane selected.</param>
    /// <param name="cellPosition">The position of the selected cell.</param>
    bool CanPlayerChangeCube(Plane cellPlane, Vector3 cellPosition)
    {
        // In 2D the target's y is set to 0 to match the layer 0 that calculateCellPosition
        // reports.
        Vector3 targetCellPosition = GameManager.Instance.mazeManager.target;
        targetCellPosition = new Vector3(targetCellPosition.x, (GameSettings.Instance.is3D) ? targetCellPosition.y : 0.0f, targetCellPosition.z);

        Vector3 playerCellPosition = GameManager.Instance.PlayerInCubeIndex;

        // Refuses a move that would shift the player's cell, and in CELL mode also one that would
        // shift the target's cell. CUBE mode has no case and is always allowed.
        switch (selectedMode)
        {
            case SelectMode.CELL:

                switch (cellPlane)
                {
                    case Plane.YZ:
                    case Plane.NegYZ:
                        
                        // A YZ move uses the (y, z) pair, the same pair ProcessCellOperation
                        // passes on. Example: cell (2, 1, 3) is refused when the target is at (0,
                        // 1, 3).
                        if((int)targetCellPosition.y == (int)cellPosition.y && (int)targetCellPosition.z == (int)cellPosition.z)
                        {
                            return false;
                        }
                        if ((int)playerCellPosition.y == (int)cellPosition.y && (int)playerCellPosition.z == (int)cellPosition.z)
                        {
                            return false;
                        }

                        break;

                    case Plane.XY:
                    case Plane.NegXY:

                        // XY moves compare the (x, y) pair.
                        if ((int)targetCellPosition.x == (int)cellPosition.x && (int)targetCellPosition.y == (int)cellPosition.y)
                        {
                            return false;
                        }
                        if ((int)playerCellPosition.x == (int)cellPosition.x && (int)playerCellPosition.y == (int)cellPosition.y)
                        {
                            return false;
                        }
                        break;

                    case Plane.XZ:
                    case Plane.NegXZ:

                        // XZ moves compare the (x, z) pair.
                        if ((int)targetCellPosition.x == (int)cellPosition.x && (int)targetCellPosition.z == (int)cellPosition.z)
                        {
                            return false;
                        }
                        if ((int)playerCellPosition.x == (int)cellPosition.x && (int)playerCellPosition.z == (int)cellPosition.z)
                        {
                            return false;
                        }

                        // In 2D a move through an XZ face, chosen when the aim runs mostly along
                        // the cube's y axis, is always refused.
                        if (!GameSettings.Instance.is3D)
                        {
                            return false;
                        }
                        break;
                }
                break;

            case SelectMode.RING_HORIZONTAL:

                switch (cellPlane)
                {
                    case Plane.YZ:
                    case Plane.NegYZ:

                        // Ring checks look only at the player and refuse when the player is in the
                        // layer ProcessRingRotation would turn; horizontal YZ and XY turn layer y.
                        if ((int)playerCellPosition.y == (int)cellPosition.y)
                        {
                            return false;
                        }
                        break;

                    case Plane.XY:
                    case Plane.NegXY:

                        if ((int)playerCellPosition.y == (int)cellPosition.y)
                        {
                            return false;
                        }
                        break;

                    case Plane.XZ:
                    case Plane.NegXZ:

                        // A horizontal ring through XZ turns the fixed-z slice.
                        if ((int)playerCellPosition.z == (int)cellPosition.z)
                        {
                            return false;
                        }

                        break;
                }
                break;

            case SelectMode.RING_VERTICAL:
                switch (cellPlane)
                {
                    case Plane.YZ:
                    case Plane.NegYZ:

                        // A vertical ring through YZ turns the fixed-z slice.
                        if ((int)playerCellPosition.z == (int)cellPosition.z)
                        {
                            return false;
                        }
                        break;

                    case Plane.XZ:
                    case Plane.NegXZ:

                        // Vertical rings through XZ or XY turn the fixed-x slice.
                        if ((int)playerCellPosition.x == (int)cellPosition.x)
                        {
                            return false;
                        }
                        break;

                    case Plane.XY:
                    case Plane.NegXY:

                        if ((int)playerCellPosition.x == (int)cellPosition.x)
                        {
                            return false;
                        }
                        break;

                }
                break;
        }

        return true;
    }

    /// <summary>
    /// Calculates the cell position in the maze using the current position of the selectedCell. Must be a valid selection.
    /// </summary>
    Vector3 calculateCellPosition()
    {
        // The cell's offset from its parent, holoCube, is un-rotated and divided by the cube's
        // world scale to get its local coordinate, then rounded to an index. Example: cellScale 1,
        // cellOffset 0.1, mazeSize 5 and local x 1.3 give (1.3 + 2) / 1.1 = 3.
        Vector3 offsetPosition = (selectedCell.transform.position - selectedCell.transform.parent.position);
        Quaternion quat = Quaternion.Inverse(holoCube.transform.rotation);
        offsetPosition = quat * offsetPosition / holoCube.transform.lossyScale.x;

        float yDirection = Mathf.Round((offsetPosition.y - mazeCellOffset) / (cellScale + cellOffset));
        // A 2D maze always reports layer 0.
        yDirection = (GameSettings.Instance.is3D) ? yDirection : 0.0f;

        return new Vector3(Mathf.Round((offsetPosition.x - mazeCellOffset) / (cellScale + cellOffset)),
                           yDirection,
                           Mathf.Round((offsetPosition.z - mazeCellOffset) / (cellScale + cellOffset)));
    }

    /// <summary>
    /// Calculates what plane we are on using the current position of the selectedCell. Must be a valid selection.
    /// </summary>
    Plane calculateCellPlane()
    {
        // The saved aim direction is moved into cube-local space, and its dominant axis names the
        // face being looked through: x gives YZ, z gives XY, and anything else gives XZ. The Neg
        // variant is used when that component is zero or less. Example: (0.2, 0.3, -0.9) gives
        // NegXY.
        Vector3 direction = Quaternion.Inverse(holoCube.transform.rotation) * selectedCellDirection;
        float xAbs = Mathf.Abs(direction.x);
        float yAbs = Mathf.Abs(direction.y);
        float zAbs = Mathf.Abs(direction.z);

        if ((xAbs > yAbs) && (xAbs > zAbs))
        {
            return ((direction.x > 0) ? Plane.YZ : Plane.NegYZ);
        }
        else if ((zAbs > xAbs) && (zAbs > yAbs))
        {
            return ((direction.z > 0) ? Plane.XY : Plane.NegXY);
        }

        return ((direction.y > 0) ? Plane.XZ : Plane.NegXZ);
    }

    /// <summary>
    /// Called after usage to reset the HoloCube to its default position/rotation so it is ready for next use.
    /// </summary>
    void ResetHoloCubeItem()
    {
        // Highlights are cleared first, while modifiedCells still lists them.
        ClearModifiedCells();
        areaSelected = false;
        isWaitingForSpawn = false;
        rotating = false;
        currentSpawnTime = spawnTime;
        selectedMode = SelectMode.CELL;
        rotationDirection = RotationDirection.CLOCKWISE;

        // The spawner's velocity, spin and rotation are zeroed before it is hidden, so the next
        // throw starts from rest and upright.
        holoCubeSpawner.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 0);
        holoCubeSpawner.GetComponent<Rigidbody>().angularVelocity = new Vector3(0, 0, 0);
        holoCubeSpawner.transform.rotation = Quaternion.identity;
        holoCubeSpawner.SetActive(false);

        holoCellPlayer.GetComponent<Renderer>().enabled = false;
        // Clearing selectedCell makes the first hit after the next throw count as a new selection,
        // which triggers a refresh.
        if (selectedCell != null)
        {
            selectedCell.GetComponent<Renderer>().material = matCell;
            selectedCell = null;
        }

        // The arrow and the cube go back to the rotations they were created with, undoing any view
        // turns.
        holoPositionArrow.transform.rotation = Quaternion.Euler(0.0f, 90.0f, 0.0f);
        holoPositionArrow.GetComponent<Renderer>().enabled = false;
        holoCube.transform.rotation = Quaternion.identity;
        holoCube.SetActive(false);
    }

    /// <summary>
    /// Creates the holo cube item that is used as our tool for changing the position of cells
    /// </summary>
    void CreateHoloCubeItem()
    {
        // Here we construct the overall parent holo cube item object. This object is what gets equipped into the player seat.
        holoCubeItem = new GameObject("HoloCubeItem");

        // After the overall parent is constructed, we construct the holo cube spawner so it can be thrown/drop
        // by the player to activate the cube.
        holoCubeSpawner = Instantiate(prefabSpawner, transform.position, Quaternion.identity) as GameObject;
        // The spawner must exist before CreateHoloCube, which parents the cube to it.
        holoCubeSpawner.transform.parent = holoCubeItem.transform;
        holoCubeSpawner.SetActive(false);
        spawnerCenterOfMass = holoCubeSpawner.GetComponent<Rigidbody>().centerOfMass;

        // Construct the actual cube itself using the cell prefab to align the cell.
        CreateHoloCube();

        // Construct the position arrow object
        holoPositionArrow = Instantiate(prefabArrow, transform.position, Quaternion.Euler(0.0f, 90.0f, 0.0f)) as GameObject;
        // The arrow is built after the cube because its height below uses holoCube's local y.
        holoPositionArrow.AddComponent<HoloCubeHover>();
        holoPositionArrow.transform.parent = holoCubeSpawner.transform;
        holoPositionArrow.transform.localScale = new Vector3(cellScale * GameSettings.Instance.mazeScale, cellScale * GameSettings.Instance.mazeScale, cellScale * GameSettings.Instance.mazeScale);
        // Halfway between the cube's local height and half of holoCellOffset. Example: a shifted
        // hoverHeight of 3 and holoCellOffset -2 put the cube at 5 and the arrow at (5 - 1) / 2 =
        // 2.
        holoPositionArrow.transform.localPosition = new Vector3(0.0f, (holoCube.transform.localPosition.y + holoCellOffset / 2.0f) / 2.0f, 0.0f);
        holoPositionArrow.GetComponent<Renderer>().enabled = false;

        // Construct a blue cell that lives on the cube to identify the player
        holoCellPlayer = Instantiate(prefabCell, transform.position, Quaternion.identity) as GameObject;
        holoCellPlayer.GetComponent<Renderer>().material = matCellPlayer;
        holoCellPlayer.transform.localScale = new Vector3(cellScale/2.0f, cellScale/2.0f, cellScale/2.0f);

        // Parent our cell to the holoCube so it always moves with the cube
        holoCellPlayer.transform.parent = holoCube.transform;
        // Assigning parent keeps the world transform, so the marker keeps its world size even
        // though the cube is already scaled. Its local position is set when the countdown ends and
        // in FixedUpdate.
        holoCellPlayer.GetComponent<Renderer>().enabled = false;
    }

    /// <summary>
    /// Creates the holo cube itself that includes only the cell corners and edges. Also alters the transform to give the holo cube hover effect
    /// </summary>
    void CreateHoloCube()
    {
        // Construct our holo cube
        holoCube = new GameObject("HoloCube");
        holoCube.AddComponent<HoloCubeHover>();

        // Layers start at holoCellOffset in 3D and at 0 in 2D, the same y the player marker uses.
        float currentYOffset = (GameSettings.Instance.is3D) ? holoCellOffset : 0.0f;
        for (int k = 0; k < mazeHeight; ++k)
        {
            float currentXOffset = holoCellOffset;
            for (int i = 0; i < mazeSize; ++i)
            {
                float currentZOffset = holoCellOffset;
                for (int j = 0; j < mazeSize; ++j)
                {
                    // Builds only the shell: a cell is made when any index is first or last on its
                    // axis. In 2D mazeHeight is 1, so k is both and the whole layer is built. For
                    // mazeSize 3 in 3D, 26 of the 27 slots are filled.
                    if (i == 0 || j == 0 || k == 0 || i == mazeSize - 1 || j == mazeSize - 1 || k == mazeHeight - 1)
                    {
                        Vector3 holoCellPosition = new Vector3(currentXOffset, currentYOffset, currentZOffset);
                        // holoCube is still at the origin with no rotation and unit scale, so
                        // after parenting each cell's local position and scale equal the values
                        // set here.
                        GameObject cell = Instantiate(prefabCell, holoCellPosition, Quaternion.identity) as GameObject;
                        cell.transform.localScale = new Vector3(cellScale, cellScale, cellScale);
                        cell.transform.parent = holoCube.transform;
                        cubeCells[k][i][j] = cell;
                    }

                    currentZOffset += cellScale + cellOffset;
                }
                currentXOffset += cellScale + cellOffset;
            }
            currentYOffset += cellScale + cellOffset;
        }

        // Parenting keeps the world pose, so localPosition is set directly afterwards, raised by
        // hoverHeight minus holoCellOffset; holoCellOffset is negative for any grid wider than one
        // cell.
        holoCube.transform.parent = holoCubeSpawner.transform;
        holoCube.transform.localPosition = new Vector3(0.0f, hoverHeight - holoCellOffset, 0.0f);

        // Scaling comes after the cells are placed, so the cells and their spacing shrink or grow
        // together.
        holoCube.transform.localScale = new Vector3((GameSettings.Instance.mazeScale / 5.0f), (GameSettings.Instance.mazeScale / 5.0f), (GameSettings.Instance.mazeScale / 5.0f));
        holoCube.SetActive(false);
    }

    /// <summary>
    /// Moves a cube cell at the current selection in the maze
    /// </summary>
    /// <param name="cellPlane">The cube cell plane the user selected</param>
    /// <param name="cellPosition">The cube cell position the user selected</param>
    void ProcessCellOperation(Plane cellPlane, Vector3 cellPosition)
    {
        // Reduces the 3D index to the two coordinates lying in the chosen face: YZ gives (y, z),
        // XY gives (x, y) and XZ gives (x, z). The Neg faces use the same pairs, and the plane
        // itself is passed on unchanged.
        int cellXPos = -1;
        int cellYPos = -1;
        CubeLayout cubeLayout = new CubeLayout();

        switch (cellPlane)
        {
            case Plane.YZ:
            case Plane.NegYZ:
                cellXPos = (int)cellPosition.y;
                cellYPos = (int)cellPosition.z;
                break;

            case Plane.XY:
            case Plane.NegXY:
                cellXPos = (int)cellPosition.x;
                cellYPos = (int)cellPosition.y;
                break;

            case Plane.XZ:
            case Plane.NegXZ:
                cellXPos = (int)cellPosition.x;
                cellYPos = (int)cellPosition.z;
                break;

        }

        // Perform the insert...
        GameManager.Instance.InsertCubeAt(cellXPos, cellYPos, cellPlane, cubeLayout, false);
    }

    /// <summary>
    /// Rotates a cube along a select ring section in the maze
    /// </summary>
    /// <param name="cellPlane">The cube layer the user selected</param>
    /// <param name="cellPosition">The cube cell position the user selected</param>
    void ProcessRingRotation(Plane cellPlane, Vector3 cellPosition)
    {
        // Maps the aimed face and the mode to a rotation plane and to the layer that turns.
        // Example: RING_VERTICAL aimed through XY at cell (2, 0, 4) turns plane YZ at layer x = 2.
        int layerAxis = -1;
        // CLOCKWISE gives +1 and COUNTERCLOCKWISE gives -1.
        int rotationScalar = (rotationDirection == RotationDirection.CLOCKWISE) ? 1 : -1;

        switch(selectedMode)
        {
            case SelectMode.RING_HORIZONTAL:
                switch(cellPlane)
                {
                    case Plane.YZ:
                    case Plane.NegYZ:
                        cellPlane = Plane.XZ;
                        layerAxis = (int)cellPosition.y;
                        break;

                    case Plane.XY:
                    case Plane.NegXY:
                        cellPlane = Plane.XZ;
                        layerAxis = (int)cellPosition.y;
                        break;

                    case Plane.XZ:
                    case Plane.NegXZ:
                        cellPlane = Plane.XY;
                        layerAxis = (int)cellPosition.z;
                        break;
                }
                break;

            case SelectMode.RING_VERTICAL:
                switch (cellPlane)
                {
                    case Plane.YZ:
                    case Plane.NegYZ:
                        cellPlane = Plane.XY;
                        layerAxis = (int)cellPosition.z;
                        break;

                    case Plane.XY:
                    case Plane.NegXY:
                        cellPlane = Plane.YZ;
                        layerAxis = (int)cellPosition.x;
                        break;

                    case Plane.XZ:
                    case Plane.NegXZ:
                        cellPlane = Plane.YZ;
                        layerAxis = (int)cellPosition.x;
                        break;
                }
                break;

            default:
                break;
        }

        GameManager.Instance.Rotate(layerAxis, cellPlane, rotationScalar, false);
    }

    /// <summary>
    /// Rotate the cube in the cube selction mode
    /// </summary>
    void ProcessCubeRotation()
    {
    }
	#endregion

	/// <summary>
	/// Chosen by axis input in ring and cube modes.
	/// </summary>
	public enum RotationDirection
    {
        CLOCKWISE,
        COUNTERCLOCKWISE
    }

    /// <summary>
    /// The mode switch advances by integer value and wraps after RING_VERTICAL, so the order of
    /// these members sets the switching cycle.
    /// </summary>
    public enum SelectMode
    {
        CELL,
        RING_HORIZONTAL,
        RING_VERTICAL,
        CUBE
    }
}
