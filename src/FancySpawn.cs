using UnityEngine;

public class FancySpawn : MonoBehaviour {

	private bool isFinished = false; // Has, in term, finished its "animation" meaning block reached the end point
	private bool canTrigger = false; // Can actually process changes since it is initialized
	private bool wasTriggered = false; // Is the object at the start point and got "Trigger()" called?
	private bool canFall = false;	// The object is triggered and the initial delay finished
	
	private Vector3 start, end;
	private float startDelay, startTime, distance, speed;
	
	/// <summary>
	/// canTrigger is set last, so Trigger calls before Initialize are ignored.
	/// </summary>
	public void Initialize(Vector3 start, Vector3 end, float speed, float startDelay) {
		this.start = start;
		this.end = end;
		this.speed = speed;
		this.startDelay = startDelay;

		isFinished = false;
		canTrigger = false;
		wasTriggered = false;
		canFall = false;

		distance = Vector3.Distance(start, end);
		canTrigger = true;
	}

	public void Trigger() {
		if (!canTrigger) {
			return;
		}

		wasTriggered = true;
	}

	// Update is called once per frame
	void Update () {
		if (wasTriggered) {
			// Do process if triggered
			if (!canFall) {
				// The delay counts down only after Trigger. The block is shown when the delay runs
				// out and falling begins.
				startDelay -= Time.deltaTime;
				canFall = (startDelay < 0);

				if (canFall) {
					gameObject.GetComponent<Cube> ().RendererEnabled = true;
					startTime = Time.time;
				}
			} else {
				// Actually fall
				float covered = ((Time.time - startTime) * speed);
				float fraction = covered / distance;
				transform.position = Vector3.Lerp (start, end, fraction);
				// Vector3.Lerp clamps the fraction to 1, so the position lands exactly on end.
				isFinished = (transform.position == end);

				if (isFinished) {
					// Only this component is destroyed; the block itself stays.
					Destroy (this); // Let me die :D
				}
			}			
		}
	}
}
