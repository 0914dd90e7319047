/*
 * Holds one point placed on a level: its kind, an optional name, an ID and a 2D position that
 * stays null until it is set. Name builds the displayed label from these; the player spawn ignores
 * the stored name.
 */
using UnityEngine;

//набор данных для СО рисовыания точком на игровой окантовке или FSE

public class FreeSpaceEditorLevelPoint
{
	public enum Types { PlayerSpawn, Station, Planet, SpaceObject }
	
	private string name;

	public FreeSpaceEditorLevelPoint(Types type, string name = "", int id = 0)
	{
		Type = type;
		this.name = name;
		this.ID = id;
	}

	public int ID { get; private set; }
	public Types Type { get; private set; }
    public string Name
	{
		get
		{
			string name = "";
			switch(Type)
			{
				case Types.PlayerSpawn: name = "[Точка спавна игрока]"; break;
				case Types.Station: name = "Станция: " + this.name; break;
				case Types.Planet: name = "Планета: " + this.name; break;
				case Types.SpaceObject: name = "Объект: " + this.name; break;
				default: name = Type.ToString() + ": " + this.name; break;
			}
            // Every label gets the ID in braces first; for example, ID 2 on a player spawn gives
            // "{2} " followed by the fixed spawn text.
            name = "{" + ID + "} " + name;
			return name;
		}
	}
    public Vector2? Position { get; set; }
}
