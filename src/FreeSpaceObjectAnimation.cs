/*
 * Plays a random animation clip on child objects at random moments, each child rolling its own
 * chance every frame. When ToggleRender is set, Start adds a RenderController to every child, and
 * each started clip has rendering enabled for its length.
 */
using UnityEngine;

public class FreeSpaceObjectAnimation : MonoBehaviour 
{
	public float ProbabilityInSecond = 3f;	//probability in percent that an animation will start in 1 second
    public float widthZone = 14000;
    public float heightZone = 14000;
    public float minScale = 100;
    public float maxScale = 500;

    public float closeScaleMult = 1;
    public float farScaleMult = 5;

    public float closeDistance = 1000;
    public float farDistance = 9000;

    public bool ToggleRender = true;
    
    void Start() 
	{
	    if (ToggleRender)
	    {
            // Only children present at Start receive a RenderController.
            int num = transform.childCount;
	        for (var i = 0; i < num; i++)
	        {
	            GameObject child = transform.GetChild(i).gameObject;
                child.AddComponent<RenderController>();
	        }
	    }
    }
	
	void Update() 
	{
		int num = transform.childCount;
		// Turns a percent-per-second chance into a per-frame chance, e.g. 3 with deltaTime 0.02
		// gives 0.0006.
		float normalizedProb = (ProbabilityInSecond * SpaceTime.deltaTime) / 100;
		for(int i = 0; i < num; i++)
		{
			if(Random.value < normalizedProb)
			{
				GameObject child = transform.GetChild(i).gameObject;
				Animation childAnimation = child.GetComponent<Animation>();
                RenderController childRenderController = null;
                if (ToggleRender)
                {
                    childRenderController = child.GetComponent<RenderController>();
                }

			    if (childAnimation != null)
			    {
                    // A child that is still playing is never interrupted; a new clip starts only
                    // once it is idle.
                    if (!childAnimation.isPlaying)
                    {
                        // Picks a random index in 0..clipCount-1, then walks the clip states until
                        // it reaches that index.
                        int num1 = Random.Range(0, childAnimation.GetClipCount());
                        int j = 0;

                        foreach (AnimationState clip in childAnimation)
                        {
                            if (j == num1)
                            {
                                childAnimation.clip = clip.clip;
                                childAnimation.Play(clip.name);
                                if (ToggleRender)
                                {
                                    childRenderController.EnableRender(clip.clip.length);
                                }
                                break;
                            }
                            j++;
                        }
                    }
                }
			}
		}
	} 
}
