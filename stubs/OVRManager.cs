// Stand-in for the Oculus SDK's OVRManager (a device that can't be had here): RecenterPose
// recentres the view, which without a headset only says so.
using UnityEngine;

public class OVRManager
{
    public static OVRDisplay display = new OVRDisplay();

    public class OVRDisplay
    {
        public void RecenterPose()
        {
            Debug.Log("OVR: view recentred");
        }
    }
}
