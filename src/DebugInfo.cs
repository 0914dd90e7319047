/*
 * Draws a draggable debug window that counts loaded objects by runtime type and lists the counts,
 * largest first, whenever the window is open. Instance finds the scene's component or creates one
 * on a new game object. Setting IsOpen also sets a static flag that makes the next window draw log
 * the main texture name and size of each material, then clears it.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugInfo : MonoBehaviour {    
    #region Variables & Objects
    private List<KeyValuePair<string, int>> myList;
    #endregion
    #region Statement
    private static DebugInfo _instance;

    /// <summary>
    /// Static and raised together with IsOpen; MainWindow lowers it at its end, so textures are
    /// logged only on the first window draw after IsOpen is set true.
    /// </summary>
    private static bool isFirst =  false;
    private bool _isOpen;
	
	public static bool IsOpen {
		get { 
			return Instance._isOpen; 
		} 
		set { 
			Instance._isOpen = value;
            isFirst = value;
		}
	}
	
	public static DebugInfo Instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType(typeof(DebugInfo)) as DebugInfo;
				if (_instance == null) {
					GameObject go = new GameObject();
					go.AddComponent("DebugInfo");
					go.name = "Debug Info";
					// The second search finds the component just added.
					_instance = FindObjectOfType(typeof(DebugInfo)) as DebugInfo;
				}
			}
			return _instance;
		}
	}

	private void Awake() {
		_instance = this;
        _windowRect = new Rect(530, 120, 300, 450);
	}
	#endregion
	#region GUI 
	
    private Rect _windowRect;
    private void OnGUI() {

        if (_isOpen) {
            // The same id, -404, is passed to BringWindowToFront.
            _windowRect = GUI.Window(-404, _windowRect, MainWindow, "Debug Info");
            GUI.BringWindowToFront(-404);
        }
	}
	#endregion
    #region Update

    private void Update()
    {
        if (!_isOpen)
            return;
    }

    #endregion

    #region Window

    private void MainWindow(int windowID) {
        
        // Every call rescans all loaded objects, so the counts reflect the objects loaded at each
        // draw.
        Object[] objects = FindObjectsOfType(typeof(Object));
        Dictionary<string, int> pairs = new Dictionary<string, int>();
        Dictionary<string, string> usedTextureDict = new Dictionary<string, string>();

        foreach (Object obj in objects) {
            string label = obj.GetType().ToString(); ;
            if (pairs.ContainsKey(label))
                pairs[label] ++;
            else
                pairs[label] = 1;

            


            // Keyed on texture name plus material name, so a pair seen twice in one pass is logged
            // once.
            if (isFirst && obj.GetType() == typeof(Material) && ((Material)obj).mainTexture != null 
                    && !usedTextureDict.ContainsKey(((Material)obj).mainTexture.name + ((Material)obj).name))
            {
                Log.Print(((Material)obj).name + ", texture: " + ((Material)obj).mainTexture.name + ", w:h - " + ((Material)obj).mainTexture.width + ":" + ((Material)obj).mainTexture.height);
                usedTextureDict.Add(((Material)obj).mainTexture.name + ((Material)obj).name, string.Empty);
            }
                
        }
        myList = new List<KeyValuePair<string, int>>(pairs);
        myList.Sort(
            delegate(KeyValuePair<string, int> firstPair, KeyValuePair<string, int> nextPair) {
                // Comparing the second value to the first sorts descending, so counts 3 and 7 list
                // 7 first.
                return nextPair.Value.CompareTo(firstPair.Value);
            }
        );

        
        foreach (KeyValuePair<string, int> pair in myList)
            GUILayout.Label(pair.Key + ": " + pair.Value);

        GUI.DragWindow();
        isFirst = false;
        usedTextureDict.Clear();
    }

    #endregion
}
