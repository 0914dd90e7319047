/*
 * Bootstraps the free-space editor scene. Awake adds the editor and camera components and swaps
 * the scene background for a plane far below that keeps the same material. It also lists the areas
 * whose Code matches the loaded scene, sorted by title. Setting SelectedLevelIndex loads that
 * level's grid file, or starts a new grid when none exists. Save writes the grid and a names file
 * for the current selection.
 */
using UnityEngine;
using System.Linq;
using System.IO;
using Data;

public class FreeSpaceEditorsManager : MonoBehaviour
{	
	GameObject background;
	Material sceneBackgroundMat;

	/// <summary>
	/// -1 means nothing is selected; Load and Save index Levels with this value, so a valid index
	/// must be set first.
	/// </summary>
	int selectedIndex = -1;

	public FreeSpaceEditorsManager()
	{
		// Assigned in the constructor, so S is available even before Awake runs.
		S = this;
	}

	public static FreeSpaceEditorsManager S { get; private set; }
	public Level[] Levels { get; private set; }
	public int SelectedLevelIndex
	{
		get { return selectedIndex; }
		set
		{
			if (selectedIndex != value)
			{
				selectedIndex = value;
				// The load happens only on a real change; assigning the current index again does
				// not reload.
				Load();
			}
		}
	}
	public bool LoadedLevel { get; set; }

	public struct Level
	{
		public int ID;
		public string Title;

		public Level(int id, string title)
		{
			ID = id;
			Title = title;
		}

		public override string ToString()
		{
			return Title;
		}
	}

	void Awake()
	{
		gameObject.AddComponent(typeof(FreeSpaceEditor));

		Camera.main.gameObject.AddComponent(typeof(FreeSpaceEditorCamera));

		//Destroy background so that it's not visible 
		GameObject bg = gameObject.transform.FindChild("Background").gameObject;
		sceneBackgroundMat = bg.renderer.material;
		Destroy(bg);
		background = (GameObject)Instantiate(Resources.Load("Prefabs/Plane")); //create new one, so that it's not involved by editing the scene
		background.name = "PerpBackground";
		background.transform.parent = this.gameObject.transform;
		
		background.transform.rotation = Quaternion.LookRotation(new Vector3(0,1,0));
		background.transform.rotation = Quaternion.Euler(270, 180, background.transform.rotation.z);
		background.transform.localScale = new Vector3(4000, 4000, 4000);
		// Placed at y = -10000, far below the editor camera at y = 100 looking down, so it renders
		// behind everything.
		background.transform.position = new Vector3(0, -10000, 0);
		background.renderer.material = sceneBackgroundMat;

		new EditorParsedData();
		Levels = EditorParsedData.S.Areas.Values.Where(a => a.Code != null && a.Code == Application.loadedLevelName)
			.Select(a => new Level(a.ID, a.SystemName)).OrderBy(a => a.Title).ToArray();
    }

	void Load()
	{
		int levelIndex = Levels[selectedIndex].ID;

		// The file is named by the area ID rather than the list index; for example, area ID 12
		// reads .../LevelGrids/12.bytes.
		string path = "Assets/Resources/Data/LevelGrids/" + levelIndex + ".bytes";
		if (File.Exists(path))
		{
			using (FileStream file = File.Open(path, FileMode.Open, FileAccess.Read))
			{
				FreeSpaceEditor.S.Load(file);
			}
			background.renderer.material = sceneBackgroundMat;
		}
		else
			FreeSpaceEditor.S.CreateNew();

		// Set on both paths, whether a file was read or a blank grid was created.
		LoadedLevel = true;
	}

	public void Save()
	{
		string path = "Assets/Resources/Data/LevelGrids/" + Levels[selectedIndex].ID + ".bytes";
		// FileMode.Create truncates an existing file, so each save fully replaces the previous
		// grid.
		using (FileStream file = File.Open(path, FileMode.Create, FileAccess.Write))
		{
			FreeSpaceEditor.S.Save(file);
			file.Flush();
		}

		string pathNames = "Assets/Resources/Data/LevelGrids/" + Levels[selectedIndex].ID + ".names.txt";
		using (FileStream file = File.Open(pathNames, FileMode.Create, FileAccess.Write))
		{
			FreeSpaceEditor.S.SaveNames(file);
			file.Flush();
		}
	}
}
