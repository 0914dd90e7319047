/*
 * Shows the object's renderer for a given duration on SpaceTime and hides it in Update once that
 * time is reached; hidden from Start.
 */
using UnityEngine;

public class RenderController : MonoBehaviour {

    private float timeDisable = 0f;
    private bool bEnable = false;

    void Start () {
        bEnable = false;
        renderer.enabled = false;
    }
	
	void Update () {
	    if(bEnable == true && timeDisable <= SpaceTime.time)
        {
            bEnable = false;
            renderer.enabled = false;
        }
	}

    public void EnableRender(float duration)
    {
        this.timeDisable = SpaceTime.time + duration;
        bEnable = true;
        renderer.enabled = true;
    }
}
