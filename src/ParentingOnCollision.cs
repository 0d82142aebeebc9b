using UnityEngine;

/// <summary>
/// Special scrip for moss that works 3D to have an object collide with the parent of a wall
/// </summary>
public class ParentingOnCollision : MonoBehaviour
{
    public Vector3 _relativePosition;
    public GameState _previousGameState;
    public bool _hasWallParent;

    void Update()
    {
        if (!_hasWallParent)
        {
            return;
        }

        if (GameManager.Instance.CurrentGameState == GameState.MazeChanging)
        {
            if (_previousGameState == GameState.PlayerMovement)
            {
                // The local position is captured on the first MazeChanging frame after
                // PlayerMovement, then reapplied every frame while the maze changes.
                _relativePosition = transform.localPosition;
            }

            transform.localPosition = _relativePosition;
        }

        // This is recorded after the check so the next frame can detect the transition.
        _previousGameState = GameManager.Instance.CurrentGameState;
    }

    void OnCollisionEnter(Collision other)
    {
        if (other.gameObject.tag == "Wall")
        {
            // The object is parented to the wall's grandparent so it moves with that object.
            transform.parent = other.gameObject.transform.parent.parent;
            _hasWallParent = true;
        }
    }

}
