using UnityEngine;
using System;

/// <summary>
/// One unit cell (cube) of our little maze universe.
/// </summary>
public class Cube : MonoBehaviour {

    // ======
    // Fields
    // ======

    #region --Fields--

    private const byte kWallCount = 6;

    // Used in layout editor. Don't rely on its state in release versions.
    public bool activateKeybindings;

    public GameObject[] wallMeshes; // 7 models for the walls of the cube.
    public GameObject[] holeMeshes; // 7 models for the holes in the cube.
    public GameObject[] stairways;  // 1 model for the stairs (includes corresponding holes).

    public Material[] wallMaterials; // 3 materials: Solid, Stairs, and Hole.

    // Holds the stairway if this cube has one
    private GameObject _stairway = null;
    // if _stairway != null, the wall it's coming from
    private WallPosition _stairwayFrom;
    // if _stairway != null, the wall it's going to
    private WallPosition _stairwayTo;

    public GameObject _generationLight; // The pointlight which will create light in the tunnels once the maze is solved.
    private GameObject _pointlight;

    private CubeLayout _originalLayout = new CubeLayout(); // Which wallSides are solid?
    private CubeLayout _visibleLayout = new CubeLayout(); // How does the cube look to outside observer?
    // Did the layout change during the last frame update?
    private bool _layoutChanged = false;
    // Is the ceiling (top wall) disabled?
    private bool _ceilingDisabled = false;
    // Is this a highlighted cube?
    private bool _highlighted = false;
    // Prohibit the graphics to be rendered.
    private bool _rendererEnabled;
    // The wall gameobjects (maximum 6)
    public GameObject[] _walls = new GameObject[kWallCount];
    // The neighbour cubes (not gameObjects!)
    public Cube[] _neighbours = new Cube[kWallCount];

    // Index of the stairway rotation, -1 if there is no stairway.
    private sbyte _stairwayConfiguration;

    // Animation attributes
    private bool _updatePosition;
    private bool _updateRotation;
    private bool _destroyWhenFinished;
    private bool _rotateNeighbours;
    private bool _applyLayout;
    private float _animationDuration;
    private float _animationProgress;
    private Vector3 _startPosition;
    private Quaternion _startRotation;
    private Vector3 _movementDirection;
    private Vector3 _rotationCenter;
    private Vector3 _rotationAxisVector;
    private RotationAxis _rotationAxis;
    private float _animationSpeed;
    private float _travelDistance;
    private int _clockwise;

    // Relative positions of the walls
    private static Vector3[] kRelativePositions = new Vector3[] {
        new Vector3(-0.45f, 0.0f, 0.0f),
        new Vector3(0.45f, 0.0f, 0.0f),
        new Vector3(0.0f, 0.45f, 0.0f),
        new Vector3(0.0f, -0.45f, 0.0f),
        new Vector3(0.0f, 0.0f, -0.45f),
        new Vector3(0.0f, 0.0f, 0.45f),
    };

    // Relative rotations of the walls
    private static Quaternion[] kRotations = new Quaternion[] {
        Quaternion.Euler(0.0f, 0.0f, 0.0f),
        Quaternion.Euler(0.0f, 180.0f, 0.0f),
        Quaternion.Euler(0.0f, 180.0f, 270.0f),
        Quaternion.Euler(0.0f, 180.0f, 90.0f),
        Quaternion.Euler(0.0f, 270.0f, 0.0f),
        Quaternion.Euler(0.0f, 90.0f, 0.0f)
    };

    // Relative rotations of the stairway
    private static Quaternion[] kStairwayRotations = new Quaternion[] {
        Quaternion.Euler(0.0f, 0.0f, 0.0f),
        Quaternion.Euler(180.0f, 0.0f, 0.0f),
        Quaternion.Euler(270.0f, 0.0f, 0.0f),
        Quaternion.Euler(90.0f, 0.0f, 0.0f),
        Quaternion.Euler(0.0f, 270.0f, 0.0f),
        Quaternion.Euler(0.0f, 90.0f, 0.0f)
    };

    // Rotation permutations. Indicates which wall goes where.
    // The first three are used for positive steps, the last three for negative steps.
    private static Permutation[] kRotationPermutations = new Permutation[] {
        new Permutation(new int[] {0, 1, 5, 4, 2, 3}),
        new Permutation(new int[] {5, 4, 2, 3, 0, 1}),
        new Permutation(new int[] {2, 3, 1, 0, 4, 5}),
        new Permutation(new int[] {0, 1, 4, 5, 3, 2}),
        new Permutation(new int[] {4, 5, 2, 3, 1, 0}),
        new Permutation(new int[] {3, 2, 0, 1, 4, 5})
    };

    // local scaling is unity for each channel axis
    private static Vector3 kLocalScale = Vector3.one;

    public WallType this[int index] {
        get { return _originalLayout[(byte)index]; }
        set { _originalLayout[(byte)index] = value; }
    }

    public WallType this[WallPosition index] {
        get { return _originalLayout[(byte)index]; }
        set { _originalLayout[(byte)index] = value; }
    }

    public bool HasStairway {
        get { return _originalLayout.HasStairway; }
    }

    public bool RendererEnabled {
        get { return _rendererEnabled; }
        set {
            // Walls are rebuilt only when the setter actually flips the flag, and assigning the
            // same value is a no-op.
            bool wasEnabled = _rendererEnabled;
            _rendererEnabled = value;
            // Only apply wall update when value has changed.
            if (wasEnabled != _rendererEnabled) {
                CreateVisibleWalls();
            }
        }
    }

    public CubeLayout GetOriginalLayout()
    {
        return _originalLayout;
    }

    public bool IsTarget {
        get { return _highlighted; }
    }

    public byte SolidWallCount {
        get { return _originalLayout.SolidWallCount; }
    }

    #endregion FIelds

    // ==============
    // Public Methods
    // ==============

    #region --Public Methods--

    void Update () {

        if (activateKeybindings) {
            KeyControl();
            return;
        }

        // A pending layout application takes precedence over animation for this frame. The layout
        // waits, without being lost, until neighbours are set.
        if (_applyLayout && GameManager.Instance.NeighboursSet) {
            _applyLayout = false;
            ApplyLayout(true);
        } else if (_updatePosition || _updateRotation) {
            // Progress is the fraction of the duration elapsed, so it reaches 1 after duration
            // seconds regardless of frame rate; for example 0.5 s at 60 fps is about 30 frames.
            _animationProgress += Time.deltaTime / _animationDuration;
            if (_updatePosition) {
                if (_animationProgress < 1.0f) {
                    transform.Translate(_movementDirection * _animationSpeed * Time.deltaTime);
                } else {
                    // On the last frame, snap to the exact target instead of adding one more frame
                    // step. Otherwise the accumulated per-frame translations would overshoot or
                    // undershoot the distance.
                    transform.position = _startPosition + _movementDirection * _travelDistance;
                }
            } else if (_updateRotation) {
                if (_animationProgress < 1.0f) {
                    // Rotate the gameObject.
                    transform.RotateAround(
                        _rotationCenter,
                        _rotationAxisVector,
                        _animationSpeed*Time.deltaTime
                    );
                } else {
                    // Restore the start pose and apply exactly _clockwise*90 degrees in one step.
                    // This discards the drift from summed per-frame rotations, so the cube lands
                    // on an exact quarter turn.
                    transform.position = _startPosition;
                    transform.rotation = _startRotation;
                    transform.RotateAround(
                        _rotationCenter,
                        _rotationAxisVector,
                        _clockwise*90
                    );
                    // Rotate the logical layout. The permutations for X and Y turn the other way
                    // round their axis than the one for Z.
                    RotateLayout(_rotationAxis, (_rotationAxis == RotationAxis.Z) ? -_clockwise : _clockwise, _rotateNeighbours);
                }
            }

            // Finish animation
            if (_animationProgress >= 1.0f) {
                _updatePosition = _updateRotation = false;
                _animationProgress = 0.0f;
                // Visible walls are rebuilt on a later frame, and only once GameManager reports
                // NeighboursSet, because neighbour masks are needed to decide which walls show.
                _applyLayout = true;
                if (_destroyWhenFinished) {
                    // The layout flag is still set here, but the destroyed object will not get the
                    // later Update that would apply it.
                    Destroy(gameObject);
                }
            }
        }
    }

    public void Initialize() {
        _originalLayout = new CubeLayout();
        _visibleLayout = new CubeLayout();
        _layoutChanged = false;
        _highlighted = false;
        // A fresh cube starts with the ceiling hidden. Each call also replaces the point light
        // under this cube with a new one.
        _ceilingDisabled = true;
        _rendererEnabled = true;
        // Initialize the walls with null
        if (_walls == null) {
            _walls = new GameObject[kWallCount];
        }
        // Destroy the stairway
        if (_stairway != null) {
            Destroy(_stairway);
        }
        _stairway = null;
        _stairwayConfiguration = -1;
        _neighbours = new Cube[kWallCount];
        for (int i = 0; i < kWallCount; ++i) {
            if (_walls[i] != null) {
                Destroy(_walls[i]);
                _walls[i] = null;
            }
            _originalLayout[(byte)i] = WallType.Solid;
            _visibleLayout[(byte)i] = WallType.Solid;
            _neighbours[i] = null;
        }

        if (_pointlight != null) {
            Destroy(_pointlight);
        }
        _pointlight = Instantiate(_generationLight) as GameObject;
        _pointlight.transform.parent = transform;
        _pointlight.transform.localPosition = Vector3.zero;
    }

    // Clone because memberwise clone is unsafe! (concerns the stairway)
    public void Clone(Cube clone) {
        clone._applyLayout = _applyLayout;
        clone._ceilingDisabled = _ceilingDisabled;
        clone._highlighted = _highlighted;
        clone._layoutChanged = _layoutChanged;
        // The clone gets its own copy of the neighbour array, so a later SetNeighbour on either one
        // leaves the other's neighbours alone.
        clone._neighbours = (Cube[])_neighbours.Clone();
        clone._originalLayout = new CubeLayout(_originalLayout);
        clone._visibleLayout = new CubeLayout(_visibleLayout);
        clone._rendererEnabled = _rendererEnabled;
        clone._stairwayConfiguration = _stairwayConfiguration;
        if (_pointlight != null && _ceilingDisabled) {
            // The clone's light is taken from the clone's own children rather than copied from
            // this cube. The clone is expected to already contain a Light child when this cube
            // kept its light with the ceiling off.
            clone._pointlight = clone.transform.GetComponentInChildren<Light>().gameObject;
            clone._pointlight.transform.parent = clone.transform;
            clone._pointlight.transform.localPosition = Vector3.zero;
        } else {
            clone._pointlight = null;
        }
        if (_stairwayConfiguration >= 0) {
            // The stairway is rebuilt through SetStairway instead of copying the GameObject, so
            // the clone gets its own instance and its own configuration index.
            clone.SetStairway(_stairwayFrom, _stairwayTo);
        } else {
            clone._stairway = null;
        }
        // Creation is forced without neighbour matching so the clone always gets meshes, even if
        // its visible layout equals the copied one.
        clone.ApplyLayout(false, true);
    }

    public bool GetStairwayDirection(out WallPosition from, out WallPosition to) {
        from = WallPosition.Left;
        to = WallPosition.Right;
        if (!HasStairway) {
            return false;
        }
        from = _stairwayFrom;
        to = _stairwayTo;
        return true;
    }

    // Used by Agent. The animation is played on the gameobject of this cube.
    public void StartMoving(Vector3 direction, float distance, float duration, bool destroyWhenFinished = false) {
        _startPosition = transform.position;
        _movementDirection = direction;
        _travelDistance = distance;
        // units per second
        _animationDuration = duration;
        // This is the speed in units per second. For example, distance 2 over duration 0.5 gives 4
        // units/s, and the final frame snaps to start + direction*distance.
        _animationSpeed = distance/duration;
        _animationProgress = 0.0f;
        _destroyWhenFinished = destroyWhenFinished;
        _updatePosition = true;
        // This cancels any pending layout application so it cannot run mid-animation. Update sets
        // the flag again when the move ends.
        _applyLayout = false;
    }

    public void StartRotating(RotationAxis rotationAxis, Vector3 aroundPoint, float duration, bool rotateNeighbours = false, int steps = 1) {
        _startPosition = transform.position;
        _startRotation = transform.rotation;
        _rotationAxisVector = (rotationAxis == RotationAxis.X) ? Vector3.right : ((rotationAxis == RotationAxis.Y) ? Vector3.up : Vector3.forward);
        _rotationAxis = rotationAxis;
        _rotationCenter = aroundPoint;
        // counter clockwise
        // angles per second
        _animationDuration = duration;
        // The speed is negative so that positive steps turn the opposite way to the axis vector.
        // For example, steps 1 and duration 0.5 give -180 degrees per second and a final turn of
        // -90.
        _animationSpeed = -steps*90.0f/duration;
        _animationProgress = 0.0f;
        _rotateNeighbours = rotateNeighbours;
        // This stores the sign-flipped step count, which is used both for the final exact snap
        // and for the logical rotation (negated again for Z).
        _clockwise = -steps;
        _updateRotation = true;
        _applyLayout = false;
    }

    public void SetNeighbour(WallPosition pos, Cube other)
    {
        _neighbours[(int)pos] = other;
    }

    /// <summary>
    /// Sets a staircase in this cube that connects sides i and j. Also removes the appropriate walls.
    /// </summary>
    public void SetStairway(WallPosition from, WallPosition to)
    {
        // Only adjacent sides can be linked. The same side or the opposite side has no stairway
        // rotation.
        if (from == CubeLayout.GetOppositeSide(to) || from == to) {
            throw new ArgumentException("\"to\" must not be the same or the opposite side of \"from\"");
        }
        // Left-Top
        if ((from == WallPosition.Left && to == WallPosition.Top) ||
            (from == WallPosition.Top && to == WallPosition.Left) ||
            (from == WallPosition.Right && to == WallPosition.Bottom) ||
            (from == WallPosition.Bottom && to == WallPosition.Right)) {
            // Opposite pairs share one rotation: Left-Top and Right-Bottom, in either order, both
            // use index 0 of kStairwayRotations. The same holds for the other five indices.
            _stairwayConfiguration = 0;
        // Left-Bottom
        } else if ((from == WallPosition.Left && to == WallPosition.Bottom) ||
                   (from == WallPosition.Bottom && to == WallPosition.Left) ||
                   (from == WallPosition.Right && to == WallPosition.Top) ||
                   (from == WallPosition.Top && to == WallPosition.Right)) {
            _stairwayConfiguration = 1;
        // Left-Back
        } else if ((from == WallPosition.Left && to == WallPosition.Back) ||
                   (from == WallPosition.Back && to == WallPosition.Left) ||
                   (from == WallPosition.Right && to == WallPosition.Front) ||
                   (from == WallPosition.Front && to == WallPosition.Right)) {
            _stairwayConfiguration = 2;
        // Left-Front
        } else if ((from == WallPosition.Left && to == WallPosition.Front) ||
                   (from == WallPosition.Front && to == WallPosition.Left) ||
                   (from == WallPosition.Right && to == WallPosition.Back) ||
                   (from == WallPosition.Back && to == WallPosition.Right)) {
            _stairwayConfiguration = 3;
        // Front-Top
        } else if ((from == WallPosition.Front && to == WallPosition.Top) ||
                   (from == WallPosition.Top && to == WallPosition.Front) ||
                   (from == WallPosition.Back && to == WallPosition.Bottom) ||
                   (from == WallPosition.Bottom && to == WallPosition.Back)) {
            _stairwayConfiguration = 4;
        // Front-Bottom
        } else if ((from == WallPosition.Front && to == WallPosition.Bottom) ||
                   (from == WallPosition.Bottom && to == WallPosition.Front) ||
                   (from == WallPosition.Back && to == WallPosition.Top) ||
                   (from == WallPosition.Top && to == WallPosition.Back)) {
            _stairwayConfiguration = 5;
        } else {
           throw new IndexOutOfRangeException("No suitable stairway rotation found!");
        }
        _stairwayFrom = from;
        _stairwayTo = to;
        // Update Layout
        _originalLayout.PlaceStairway(from, to);

        // Move pointlight.
        if (_pointlight != null) {
            // From the cube's centre, the light is raised by 0.7*mazeScale and pulled
            // 0.25*mazeScale toward the "from" side. For example, with mazeScale 2 and from Left,
            // it moves up 1.4 and left 0.5.
            _pointlight.transform.localPosition = Vector3.zero;
            _pointlight.transform.position += GameSettings.Instance.mazeScale*0.7f*Vector3.up;
            bool left  = from == WallPosition.Left || from == WallPosition.Right;
            bool front = from == WallPosition.Front || from == WallPosition.Back;
            if (left) {
                _pointlight.transform.position += GameSettings.Instance.mazeScale*0.25f*((from == WallPosition.Left) ? Vector3.left : Vector3.right);
            }
            if (front) {
                _pointlight.transform.position += GameSettings.Instance.mazeScale*0.25f*((from == WallPosition.Front) ? Vector3.back : Vector3.forward);
            }
            _pointlight.GetComponentInChildren<Light>().intensity = 6.0f;
        }
    }

    public void SetLayout(WallType left, WallType right, WallType top, WallType bottom, WallType front, WallType back)
    {
        _originalLayout = new CubeLayout(left, right, top, bottom, front, back);
        if (!HasStairway) {
            _stairwayConfiguration = -1;
        }
    }

    public void SetLayout(CubeLayout layout)
    {
        _originalLayout = new CubeLayout(layout);
        if (!HasStairway) {
            _stairwayConfiguration = -1;
        }
    }

    /// <summary>
    /// Determines in which direction you have to go to access the stairway from the player position.
    /// </summary>
    public WallPosition GetStairDirection(Vector3 playerPosition)
    {
        // Front is returned both when there is no stairway and when none of the checks below
        // match.
        if (_stairway == null) {
            return WallPosition.Front;
        }
        Vector3 direction = _stairway.transform.position - playerPosition;
        float absX = Mathf.Abs(direction.x);
        float absZ = Mathf.Abs(direction.z);

        // west or east
        if (absX > absZ) {
            // east
            if (direction.x > 0.0f) {
                // If the stair touches the side the player walks toward, the answer is its other
                // end. If it touches the opposite side, the answer is the opposite of its other
                // end.
                if (_stairwayFrom == WallPosition.Right) {
                    return _stairwayTo;
                } else if (_stairwayTo == WallPosition.Right) {
                    return _stairwayFrom;
                } else if (_stairwayFrom == WallPosition.Left) {
                    return CubeLayout.GetOppositeSide(_stairwayTo);
                } else if (_stairwayTo == WallPosition.Left) {
                    return CubeLayout.GetOppositeSide(_stairwayFrom);
                }
            // west
            } else {
                if (_stairwayFrom == WallPosition.Left) {
                    return _stairwayTo;
                } else if (_stairwayTo == WallPosition.Left) {
                    return _stairwayFrom;
                } else if (_stairwayFrom == WallPosition.Right) {
                    return CubeLayout.GetOppositeSide(_stairwayTo);
                } else if (_stairwayTo == WallPosition.Right) {
                    return CubeLayout.GetOppositeSide(_stairwayFrom);
                }
            }
        // north or south
        } else {
            // north
            if (direction.z > 0.0f) {
                if (_stairwayFrom == WallPosition.Back) {
                    return _stairwayTo;
                } else if (_stairwayTo == WallPosition.Back) {
                    return _stairwayFrom;
                } else if (_stairwayFrom == WallPosition.Front) {
                    return CubeLayout.GetOppositeSide(_stairwayTo);
                } else if (_stairwayTo == WallPosition.Front) {
                    return CubeLayout.GetOppositeSide(_stairwayFrom);
                }
            // south
            } else {
                if (_stairwayFrom == WallPosition.Front) {
                    return _stairwayTo;
                } else if (_stairwayTo == WallPosition.Front) {
                    return _stairwayFrom;
                } else if (_stairwayFrom == WallPosition.Back) {
                    return CubeLayout.GetOppositeSide(_stairwayTo);
                } else if (_stairwayTo == WallPosition.Back) {
                    return CubeLayout.GetOppositeSide(_stairwayFrom);
                }
            }
        }
        return WallPosition.Front;
    }

    public void ToggleCeiling()
    {
        _ceilingDisabled = !_ceilingDisabled;
        // Only a solid top with an existing mesh is toggled. Holes and empty sides have no ceiling
        // to hide.
        if ((_originalLayout[WallPosition.Top] & WallType.Solid) != 0 && _walls[(byte)WallPosition.Top] != null) {
            _walls[(byte)WallPosition.Top].SetActive(!_ceilingDisabled);
        }
        // The light only makes sense while looking in from above, so it is destroyed for good when
        // the ceiling is re-enabled.
        if (!_ceilingDisabled && _pointlight != null) {
            Destroy(_pointlight);
            _pointlight = null;
        }
    }

    /// <summary>
    /// Applies the permutation for the given rotation axis to this cube.
    /// </summary>
    public void RotateLayout(RotationAxis axis, int steps = 1, bool rotateNeighbours = false)
    {
        CubeLayout newLayout = new CubeLayout(_originalLayout);
        // Neighbours are left in place unless requested. The surrounding grid does not turn with
        // the cube, so normally only the cube's own walls change slots.
        Cube[] newNeighbours = (rotateNeighbours) ? new Cube[kWallCount] : null;
        GameObject[] newWalls = new GameObject[kWallCount];
        // Permutations 0..2 are the positive turns for the X, Y and Z axes, and 3..5 are their
        // inverses. A negative step count selects the inverse and is made positive before
        // stepping.
        int index = (int)axis;
        // 0, 1, 2
        if (steps < 0) {
            // 3, 4, 5
            index += 3;
            steps = -steps;
        }
        WallPosition stairwayFrom = _stairwayFrom, stairwayTo = _stairwayTo;
        for (byte i = 0; i < kWallCount; ++i) {
            kRotationPermutations[index].SetIndex(i);
            int next = kRotationPermutations[index].GetNext(steps);
            // Wall i moves to position next. Walls, optionally neighbours, and the wall
            // GameObjects are permuted together so that meshes stay attached to the sides they
            // represent.
            newLayout[(byte)next] = _originalLayout[i];
            if (rotateNeighbours) {
                newNeighbours[next] = _neighbours[i];
            }
            newWalls[next] = _walls[i];
            // The stairway endpoints are permuted along with the walls, each once, so
            // GetStairwayDirection and GetStairDirection report the rotated sides.
            if (i == (byte)stairwayFrom) {
                _stairwayFrom = (WallPosition)next;
            }
            if (i == (byte)stairwayTo) {
                _stairwayTo = (WallPosition)next;
            }
        }
        _originalLayout = newLayout;
        if (rotateNeighbours) {
            _neighbours = newNeighbours;
        }
        _walls = newWalls;
    }

    #endregion --Public Methods--

    // ===============
    // Private Methods
    // ===============

    #region --Private Methods--

    /// <summary>
    /// Updates which walls should appear on the visible layout.
    /// </summary>
    void UpdateVisibleWalls(bool considerNeighbourhood)
    {
        CubeLayout oldLayout = new CubeLayout();
        for (byte i = 0; i < kWallCount; ++i) {
            // Use the old settings and update manually.
            oldLayout[i] = _visibleLayout[i];
            // Each pass starts from the cube's own layout, so neighbour-derived changes from an
            // earlier call never accumulate.
            _visibleLayout[i] = _originalLayout[i];
            if (!considerNeighbourhood) {
                continue;
            }
            // Remove the bit indicating a wall if we have a neighbour
            if (_neighbours[i] != null) {
                WallType mask = WallType.None;
                // If the neighbour's facing side yields a mask, this side keeps only the bits both
                // allow. Otherwise the neighbour's wall value is taken over unless this side has a
                // hole.
                if (_neighbours[i].GetWallMask(CubeLayout.GetOppositeSide(i), out mask)) {
                    _visibleLayout[i] &= mask;
                } else {
                    // Take over the neighbour's wall unless this side has a hole.
                    if ((_originalLayout[i] & WallType.Hole) == 0) {
                        _visibleLayout[i] = mask;
                    }
                }
                // Update the other cube!
                bool isMask = _visibleLayout.GetBitMaskForWallType((WallPosition)i, out mask);
                // The neighbour is pushed its facing side at once so both sides of the shared face
                // agree without waiting for its own update.
                _neighbours[i].UpdateWallFromNeighbour(CubeLayout.GetOppositeSide(i), mask, isMask);
            } else {
                // A side with no neighbour is always shown solid, so the maze's outer hull stays
                // closed.
                _visibleLayout[i] = WallType.Solid;
            }

        }
        // The comparison against the previous visible layout lets ApplyLayout skip rebuilding
        // meshes when nothing changed.
        _layoutChanged = !oldLayout.Equals(_visibleLayout);
    }

    public void UpdateWallFromNeighbour(byte wallPos, WallType mask, bool isMask)
    {
        WallType oldWall = _visibleLayout[wallPos];
        // Mask provided
        if (isMask) {
            _visibleLayout[wallPos] = _originalLayout[wallPos] & mask;
        // Filled wall provided and no knowledge
        } else if (_originalLayout[wallPos] != WallType.Stairs) {
            _visibleLayout[wallPos] = mask;
        }
        if (oldWall != _visibleLayout[wallPos]) {
            // Meshes are rebuilt only if this side's visible value really changed.
            CreateVisibleWalls();
        }
    }

    /// <summary>
    /// Apply logical layout (_visibleLayout) by creating the corresponding 3D models
    /// and toggling the _visibleLayout bits.
    /// </summary>
    public void ApplyLayout(bool considerNeighbourhood = false, bool enforceCreation = false)
    {
        UpdateVisibleWalls(considerNeighbourhood);
        if (_layoutChanged || enforceCreation) {
            CreateVisibleWalls();
        }
    }

    public void Highlight()
    {
        _highlighted = true;
        for (byte i = 0; i < kWallCount; ++i) {
            if (_walls[i] != null && (_visibleLayout[i] & WallType.Stairs) == 0) {
                bool active = _walls[i].activeSelf;
                Destroy(_walls[i]);
                // Every existing wall but a stairway's hole is swapped for model 0, shown or
                // hidden as before. GetRandomWall also returns model 0 while highlighted, so walls
                // created later match.
                _walls[i] = Instantiate(wallMeshes[0]) as GameObject;
                _walls[i].SetActive(active);
                _walls[i].transform.parent = transform;
                _walls[i].transform.localPosition = kRelativePositions[i];
                _walls[i].transform.localRotation = kRotations[i];
                _walls[i].transform.localScale = kLocalScale;
            }
        }
        if (_walls[(byte)WallPosition.Top] != null) {
            _walls[(byte)WallPosition.Top].SetActive(!_ceilingDisabled);
        }
    }

    private void CreateVisibleWalls()
    {
        // Create stairway
        if (_stairwayConfiguration >= 0 && _stairway == null) {
            // The stairway is instantiated once. Later calls reuse it, and its rotation comes from
            // the configuration index set in SetStairway.
            _stairway = Instantiate(GetRandomStairway()) as GameObject;
            _stairway.transform.parent = transform;
            _stairway.transform.localPosition = Vector3.zero;
            _stairway.transform.localScale = Vector3.one;
            _stairway.transform.rotation = kStairwayRotations[_stairwayConfiguration];
        }
        // Set walls.
        for (byte i = 0; i < kWallCount; ++i) {
            if ((_visibleLayout[i] & WallType.Solid) != 0 && _walls[i] != null) {
                if (!_walls[i].activeSelf) {
                    _walls[i].SetActive(true);
                }
            } else {
                // If one of those walls completely vanished and has still a wall, delete the wall and obtain the model
                // you need for the changed state.
                if (_visibleLayout[i] == WallType.None || (_visibleLayout[i] & WallType.Hole) != 0) {
                    if (_walls[i] != null) {
                        // Only destroy, if the wall comes from a neighbour. Otherwise, deactivate GameObject.
                        if (_originalLayout[i] == WallType.None || (_originalLayout[i] & WallType.Hole) != 0) {
                            Destroy(_walls[i]);
                            _walls[i] = null;
                        } else {
                            _walls[i].SetActive(false);
                        }
                    }
                } else {
                    // Walls vanished and walls became holes.
                    if ((_visibleLayout[i] & WallType.Solid) == 0 && _walls[i] != null)
                    {
                        // Only destroy, if the wall comes from a neighbour. Otherwise, deactivate GameObject.
                        if (_originalLayout[i] == WallType.None || (_originalLayout[i] & WallType.Solid) == 0) {
                            Destroy(_walls[i]);
                            _walls[i] = null;
                        } else {
                            _walls[i].SetActive(false);
                        }
                    }
                    // A side showing stairs always gets a fresh hole mesh, replacing whatever
                    // model was there.
                    if ((_visibleLayout[i] & WallType.Stairs) != 0) {
                        if (_walls[i] != null) {
                            Destroy(_walls[i]);
                        }
                        _walls[i] = Instantiate(holeMeshes[0]) as GameObject;
                    }
                    if (_walls[i] == null) {
                        _walls[i] = Instantiate(GetRandomWall()) as GameObject;
                    }
                    // Reused and new walls are both re-placed so that models permuted by
                    // RotateLayout end up at their new side's position and rotation; the cube's
                    // own turn is undone, since slot i names a side of the grid.
                    _walls[i].transform.parent = transform;
                    _walls[i].transform.localPosition = Quaternion.Inverse(transform.localRotation) * kRelativePositions[i];
                    _walls[i].transform.localRotation = Quaternion.Inverse(transform.localRotation) * kRotations[i];
                    _walls[i].transform.localScale = kLocalScale;
                }
            }
        }
        // Set material renderers
        foreach (var renderer in GetComponentsInChildren<Renderer>()) {
            renderer.enabled = _rendererEnabled;
        }
        // Disable ceiling
        if (_walls[(byte)WallPosition.Top] != null) {
            _walls[(byte)WallPosition.Top].SetActive(!_ceilingDisabled);
        }
    }

    private bool GetWallMask(byte side, out WallType mask)
    {
        return _originalLayout.GetBitMaskForWallType((WallPosition)side, out mask);
    }

    // ============
    // Layout Tools
    // ============
    #region --Layout Tools--

    bool ceilingToggled = false; // used by key control
    void KeyControl() {
        if (!activateKeybindings) {
            return;
        }

        // The ceiling is toggled once on the first key-control frame, which shows the top wall of
        // a freshly initialised cube.
        if (!ceilingToggled) {
            // Initial call
            ToggleCeiling();
            ceilingToggled = true;
        }

        // Open Stairway
        if (Input.GetKeyDown(KeyCode.Insert)) {
            placeStairs = true;
            directionSet = -1;
        }

        // unset
        if (Input.GetKeyDown(KeyCode.Delete)) {
            // Initialize also spawns a new point light on each press.
            Initialize();
            placeStairs = false;
            directionSet = -1;
        }

        // Choose stairway direction
        if (placeStairs) {
            if (Input.GetKeyDown(KeyCode.W)) {
                // directionSet counts chosen ends from -1. The second key press (index 1)
                // completes the pair and places the stairway.
                stairDirection[++directionSet] = WallPosition.Top;
            }
            if (Input.GetKeyDown(KeyCode.S)) {
                stairDirection[++directionSet] = WallPosition.Bottom;
            }
            if (Input.GetKeyDown(KeyCode.A)) {
                stairDirection[++directionSet] = WallPosition.Left;
            }
            if (Input.GetKeyDown(KeyCode.D)) {
                stairDirection[++directionSet] = WallPosition.Right;
            }
            if (Input.GetKeyDown(KeyCode.Q)) {
                stairDirection[++directionSet] = WallPosition.Back;
            }
            if (Input.GetKeyDown(KeyCode.E)) {
                stairDirection[++directionSet] = WallPosition.Front;
            }
            if (directionSet == 1) {
                // Placing ends first, so a refused pair of sides ends it too.
                placeStairs = false;
                SetStairway(stairDirection[0], stairDirection[1]);
            }
            ApplyLayout();
            return;
        }

        // Modify walls
        if (Input.GetKeyDown(KeyCode.W)) {
            // XOR flips only the Solid bit, so other bits on that side survive the toggle.
            _originalLayout[WallPosition.Top] ^= WallType.Solid;
        }
        if (Input.GetKeyDown(KeyCode.S)) {
            _originalLayout[WallPosition.Bottom] ^= WallType.Solid;
        }
        if (Input.GetKeyDown(KeyCode.A)) {
            _originalLayout[WallPosition.Left] ^= WallType.Solid;
        }
        if (Input.GetKeyDown(KeyCode.D)) {
            _originalLayout[WallPosition.Right] ^= WallType.Solid;
        }
        if (Input.GetKeyDown(KeyCode.Q)) {
            _originalLayout[WallPosition.Back] ^= WallType.Solid;
        }
        if (Input.GetKeyDown(KeyCode.E)) {
            _originalLayout[WallPosition.Front] ^= WallType.Solid;
        }

        // Rotate
        if (Input.GetKeyDown(KeyCode.UpArrow)) {
            transform.Rotate(Vector3.right, -90.0f);
            RotateLayout(RotationAxis.X,-1);
        }
        if (Input.GetKeyDown(KeyCode.DownArrow)) {
            transform.Rotate(Vector3.right, 90.0f);
            RotateLayout(RotationAxis.X,1);
        }
        if (Input.GetKeyDown(KeyCode.LeftArrow)) {
            transform.Rotate(Vector3.up, -90.0f);
            RotateLayout(RotationAxis.Y,-1);
        }
        if (Input.GetKeyDown(KeyCode.RightArrow)) {
            transform.Rotate(Vector3.up, 90.0f);
            RotateLayout(RotationAxis.Y,1);
        }
        if (Input.GetKeyDown(KeyCode.PageUp)) {
            transform.Rotate(Vector3.back, -90.0f);
            RotateLayout(RotationAxis.Z,-1);
        }
        if (Input.GetKeyDown(KeyCode.PageDown)) {
            transform.Rotate(Vector3.back, 90.0f);
            RotateLayout(RotationAxis.Z,1);
        }
        // Meshes are force-rebuilt every key-control frame, ignoring neighbours.
        ApplyLayout(false, true);

    }

    // Removes cosmetic walls for better performance as used by GameManager
    // after the maze is constructed.
    public void RemoveCosmeticWalls() {
        for (byte i = 0; i < kWallCount; ++i) {
            // Cosmetic wall
            if ((_originalLayout[i] & WallType.Solid) == 0 && _neighbours[i] != null && _walls[i] != null) {
                Destroy(_walls[i]);
                _walls[i] = null;
            }
        }
    }

    bool placeStairs = false;
    WallPosition[] stairDirection = new WallPosition[2];
    int directionSet = -1;

    #endregion

    private GameObject GetRandomWall() {
        if (_highlighted) {
            return wallMeshes[0];
        }
        // The int overload of Random.Range excludes the upper bound, so only models 1 to Length-1
        // are used. Model 0 is reserved for highlighting.
        return wallMeshes[UnityEngine.Random.Range(1,wallMeshes.Length)];
    }

    private GameObject GetRandomStairway() {
        return stairways[0];
    }

    public GameObject AttachObjectToWall(WallPosition wallPos, GameObject obj, Vector2 normalizedCoord,
                                         Quaternion rotation, Vector3 localScale)
    {
        // No object can be attached to a side without a wall mesh, and null is returned in that
        // case.
        if (_walls[(byte)wallPos] == null) {
            return null;
        }
        GameObject newObj = Instantiate(obj) as GameObject;
        newObj.transform.parent = _walls[(byte)wallPos].transform;
        newObj.transform.localScale = localScale;
        // The coordinate is centred on the wall: (0.5, 0.5) maps to local (0.05, 0, 0). Coordinate
        // x drives local z and y drives local y.
        newObj.transform.localPosition = new Vector3(0.05f, normalizedCoord.y - 0.5f, normalizedCoord.x - 0.5f);
        newObj.transform.localRotation = rotation;
        return newObj;
    }
    #endregion
}
