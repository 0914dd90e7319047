/*
 * Draws a link between two galaxy positions with one prefab per state, each created lazily under
 * the root, with only the current one active. SetOrientation stretches the active object along its
 * x axis to the link length, centres it between the ends and turns its x axis onto the link. The
 * endpoints are stored, so SetState without positions reapplies them.
 */
using UnityEngine;

public class GalaxyLinkView
{
	public bool HyperPath = false;
	/// <summary>
	/// None (-1) means no view is shown; NUM_STATES only sizes the states array.
	/// </summary>
	public enum State { None = -1, Normal = 0, PathEnabled, PathDisabled, NUM_STATES }

	Vector3 fromPos;
	Vector3 toPos;

	Transform _root;
	StateData[] states = new StateData[(int)State.NUM_STATES];
	
	State currentState = State.None;

#pragma warning disable 169
	struct StateData
	{
		public GameObject go;
		public Quaternion srcRot;
		public float texScale;
	}
#pragma warning restore  169

	public GalaxyLinkView(Transform root)
	{
		this._root = root;
	}

	public GameObject currentView {
			get
			{
				return (currentState == State.None) ? null : states[(int)currentState].go;
			}
			}

	public void SetOrientation(Vector3 fromPos, Vector3 toPos)
	{
		this.fromPos = fromPos;
		this.toPos = toPos;
		if (currentState == State.None)
			return;

		StateData state = states[(int)currentState];
		if (state.go == null)
			return;
		
		Vector3 len = toPos - fromPos;
		
		if (HyperPath || currentState == State.PathEnabled || currentState == State.PathDisabled)
		{
			// Path and hyper-path materials receive the length through a Distance property; normal
			// links instead rescale their texture tiling.
			state.go.renderer.material.SetFloat("Distance", len.magnitude);
		}
		else
		{
			Vector2 scale = state.go.renderer.material.GetTextureScale("_MainTex");
			// texScale is tiling per unit of length captured at creation, so the texture repeats
			// rather than stretches; for example, texScale 0.5 on a length of 8 gives tiling 4.
			scale.x = len.magnitude * state.texScale;
			state.go.renderer.material.SetTextureScale("_MainTex", scale);
		}

		Vector3 scaleTmp = state.go.transform.localScale;
		scaleTmp.x = len.magnitude;
		state.go.transform.localScale = scaleTmp;

		Vector3 newPos = (toPos + fromPos) * 0.5f;
		state.go.transform.position = newPos;
		// The prefab's original rotation is applied first, then the rotation from the x axis onto
		// the link direction.
		state.go.transform.localRotation = Quaternion.FromToRotation(Vector3.right, len) * state.srcRot;
	}

	public void SetState(State state)
	{
		SetState(state, fromPos, toPos);
	}

	public void SetState(State state, Vector3 fromP, Vector3 toP)
	{
		for (int i = 0; i < (int)State.NUM_STATES; i++)
		{
			if (i == (int)state)
			{
				if (states[i].go == null)
				{
					CreateState(state);
				}
				else if (states[i].go != null)
				{
					// An existing view is reactivated only while GalaxyView's object is active; a
					// freshly created one keeps its prefab's active state.
					if (UITools.IsGameObjectActive(GalaxyView.S.gameObject))
					{
						states[i].go.SetActiveRecursively(true);
					}
				}
			}
			else
			{
				if (states[i].go != null)
				{
					states[i].go.SetActiveRecursively(false);
				}
			}
		}
		currentState = state;
		SetOrientation(fromP, toP);
	}

	public void Reset()
	{
		// Starting at 1 keeps the Normal view (index 0) and destroys only the path views;
		// SetState(None) then deactivates every remaining one.
		for (int i = 1; i < (int)State.NUM_STATES; i++)
		{
			if (states[i].go != null)
			{
				GameObject.Destroy(states[i].go);
				states[i].go = null;
			}
		}
		SetState(State.None);
	}

	void CreateState(State state)
	{
		string prefabPath;
		switch (state)
		{
			case State.Normal:
				prefabPath = HyperPath?"Prefabs/FX/Galaxy/FX_HyperPath":"Prefabs/Galaxy/GalaxyLink";
				break;
			case State.PathDisabled:
				prefabPath = "Prefabs/Galaxy/GalaxyLink_Red";
				break;
			case State.PathEnabled:
				prefabPath = "Prefabs/Galaxy/GalaxyLink_Green";
				break;
		default:
			// None creates nothing, so the SetOrientation call that follows finds no object and
			// returns.
			return;
		}

		GameObject go = GameObject.Instantiate(Resources.Load(prefabPath)) as GameObject;
		go.transform.parent = _root.transform;
		
		StateData data = new StateData();
		
		data.go = go;
		if (!HyperPath && state != State.PathEnabled && state != State.PathDisabled)
		{
			// Stores tiling divided by the prefab's x scale, giving the per-unit value that
			// SetOrientation multiplies by the length.
			data.texScale = go.renderer.material.GetTextureScale("_MainTex").x / go.transform.localScale.x;
		}
		data.srcRot = go.transform.rotation;

		states[(int)state] = data;
	}
}
