using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class CameraShake : MonoBehaviour {

	private Vector3 originPosition;
    private bool shake = false;
    private float shakeIntensity = 0.05f;

    void Start() {
        GameManager.Instance.GameStateChanged += OnGameStateChange;
    }
    
    void Update() {
	     if (shake) {
                // The offset is taken from the stored origin each frame, so the jitter does not
                // drift.
                transform.localPosition = originPosition + Random.insideUnitSphere * shakeIntensity;
                // Quaternion components are nudged directly, by at most 0.05 × 0.2 = 0.01, from the
                // rest rotation that stopping restores, so the tilt does not drift either.
                transform.localRotation = new Quaternion(
                    Quaternion.identity.x + Random.Range(-shakeIntensity, shakeIntensity) * .2f,
                    Quaternion.identity.y,
                    Quaternion.identity.z,
                    Quaternion.identity.w + Random.Range(-shakeIntensity, shakeIntensity) * .2f);
            }
	}

    void OnGameStateChange(object sender, EventArgs e) {
        // Generation and player movement always stop the shake and put the camera back.
        if (GameManager.Instance.CurrentGameState == GameState.MazeGeneration ||
            GameManager.Instance.CurrentGameState == GameState.PlayerMovement)
        {
            if (shake) {
                transform.localPosition = originPosition;
                transform.localRotation = Quaternion.identity;
            }
            shake = false;
            return;
        }

        if (GameManager.Instance.CurrentGameState == GameState.MazeChanging) {
            shake = !shake;

            if (shake) {
                // The origin is captured when shaking starts so that stopping can restore it.
                originPosition = transform.localPosition;
            }
            else {
                transform.localPosition = originPosition;
                transform.localRotation = Quaternion.identity;
            }
        }
    }
}
