/*
 * Abstract base for named pathing data that subclasses save and load as binary, clear, and paint
 * into a 2D editor cell grid.
 */
using UnityEngine;
using System.IO;

public abstract class FreeSpacePathing
{	
	public abstract void Save(BinaryWriter writer);
	public abstract void Load(BinaryReader reader);
	
	public abstract void FillGrid(FreeSpaceEditorCell[,] grid);
	public abstract void Clear();
	
	public FreeSpacePathing(string name) {

		Name = name;
	}
	
	public string Name {
		get;
		set;
	}
}
