using UnityEngine;

/// <summary>
/// Script to have the genrated cubes hover a little bit. I'm sure there is a better way though.
/// </summary>
public class HoloCubeHover : MonoBehaviour
{
    private float yPos = 0;
    private float upPos = 0;
    private float downPos = 0;

    public float upRange = 0.05f;
    public float downRange = 0.05f;
    public float speed = 0.2f;

    void Start()
    {
        // The resting height is captured once and used as the centre of the bob.
        yPos = transform.localPosition.y;
    }

    void FixedUpdate()
    {
        upPos = yPos + upRange;
        downPos = yPos - downRange;

        // fLerp stays between 0 and 1 with a period of 1/speed seconds; the default 0.2 gives 5 s.
        // At time 0 the cube is at upPos.
        float fLerp = Mathf.Cos(Time.time * speed * 2f * Mathf.PI) * 0.5f + 0.5f;

        transform.localPosition = new Vector3(transform.localPosition.x, (upPos * fLerp) + (downPos * (1 - fLerp)), transform.localPosition.z);
    }

}
