/*
 * Copies an animatable Alpha field into the sibling UIBasePanel each LateUpdate, so a clip can
 * drive the panel fade; -1 leaves the panel alone.
 */
using UnityEngine;

[RequireComponent(typeof(UIBasePanel))]
[ExecuteInEditMode]
[AddComponentMenu("NGUI/Animation/Base Panel Animation")]
public class UIBasePanelAlphaAnimator : MonoBehaviour
{
    private UIBasePanel panel;
    public float Alpha = -1.0f;

    // Use this for initialization
    void Start()
    {
        panel = GetComponent<UIBasePanel>();
        if (panel == null)
        {
            Debug.Log("Invalid animation script usage!");
        }
    }

    public void LateUpdate()
    {
        if (panel != null && Alpha != -1.0f && panel.Alpha != Alpha)
        {
            // Resetting the panel's applied value makes its next Update repaint the hierarchy.
            panel.ForceAlphaUpdate();
            panel.Alpha = Alpha;
        }
    }
}
