using UnityEngine;

/// <summary>
/// Destroys a gameobject once the gameobjects height drops out of view
/// </summary>
public class DestroyOnFall : MonoBehaviour {

	private float minHeight; // Minimum Y-value the gameobject can reach before destruction

	void Start() {
		if (GameManager.Instance != null) {
			// Blocks are removed once they drop one cell below the lowest maze layer.
			minHeight = GameManager.Instance.mazeManager.yMin - GameSettings.Instance.mazeScale;
		} else {
			minHeight = -GameSettings.Instance.mazeScale;	// In prerender scene there is no GameManager, so yMin is not defined!
		}
	}

	private void Update() {
		if (transform.position.y < minHeight) {
			Destroy(gameObject);
		}
	}
}
