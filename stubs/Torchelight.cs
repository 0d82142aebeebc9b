// Stand-in for the Torchelight torch effect script from an asset store, which no registry serves:
// SetActiveState switches the torch's lights and particle emission on or off.
using UnityEngine;

public class Torchelight : MonoBehaviour
{
    public void SetActiveState(bool active)
    {
        foreach (var light in GetComponentsInChildren<Light>())
        {
            light.enabled = active;
        }
        foreach (var particles in GetComponentsInChildren<ParticleSystem>())
        {
            particles.enableEmission = active;
        }
    }
}
