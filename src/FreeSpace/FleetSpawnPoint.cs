/*
 * Holds a named 2D spawn position and radius; the constructor sets all three values and their
 * setters are private.
 */
namespace FreeSpace
{
	using UnityEngine;
    
    internal class FleetSpawnPoint
    {
        public FleetSpawnPoint(string name, Vector2 pos, float r)
        {
            Name = name;
            Position = pos;
            Radius = r;
        }

        public string Name { get; private set; }

        public Vector2 Position { get; private set; }

        public float Radius { get; private set; }
    }
}
