/*
 * One corner piece of a frame, which restarts any named animation clip on request.
 */
using UnityEngine;


/// <summary>
/// Кадр
/// </summary>
public class UIFrame : MonoBehaviour
{
    #region MonoBehaviour functions

    private void Start()
    {
	}

    private void Update()
    {
	}

	public void playAnim (string anim) {
		this.animation.Stop();
		this.animation.Play (anim);
	}

	#endregion //MonoBehaviour functions

	private void OnDestroy()
	{
	}
}
