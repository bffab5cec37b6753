// Stand-in for the game's dungeon (namespace Dungeonator): a dungeon of rectangular rooms that the host
// lays out. A room's active enemies are the living, non-companion actors standing in it.
using System.Collections.Generic;
using UnityEngine;

namespace Dungeonator
{
    public class Dungeon
    {
        public static bool IsGenerating { get; internal set; }

        public TileIndices tileIndices = new TileIndices();
        public SharedDungeonSettings sharedSettingsPrefab;
        public readonly List<RoomHandler> rooms = new List<RoomHandler>();
    }

    public class TileIndices
    {
        public GlobalDungeonData.ValidTilesets tilesetId;
    }

    public class RoomHandler
    {
        public Vector2 basePosition;
        public Vector2 dimensions;

        public RoomHandler(Vector2 basePosition, Vector2 dimensions)
        {
            this.basePosition = basePosition;
            this.dimensions = dimensions;
        }

        public bool Contains(Vector2 position)
        {
            return position.x >= basePosition.x && position.y >= basePosition.y
                && position.x < basePosition.x + dimensions.x && position.y < basePosition.y + dimensions.y;
        }

        public List<AIActor> GetActiveEnemies(ActiveEnemyType type)
        {
            List<AIActor> enemies = new List<AIActor>();
            foreach (AIActor actor in Object.FindObjectsOfType<AIActor>())
            {
                // Enemies are found by searching the whole scene on every call and testing each
                // actor's position, while the game's rooms keep a list of the enemies registered
                // to them.
                if (!actor.CompanionOwner && !actor.m_destroyPending && (!actor.healthHaver || actor.healthHaver.IsAlive) && Contains(actor.Position))
                {
                    enemies.Add(actor);
                }
            }
            return enemies;
        }

        public enum ActiveEnemyType
        {
            All,
        }
    }
}
