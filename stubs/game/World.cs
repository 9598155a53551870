// Stand-in for the game's world systems the mod's self test touches (ZoneSystem, WorldGenerator, Heightmap,
// ClutterSystem) and the world's objects it clears away (BaseAI, TreeBase, TreeLog, Destructible, MineRock,
// MineRock5, Pickable, Raven): the ground height by a ray down on the terrain, one biome, no clutter.
using UnityEngine;

public class ZoneSystem : MonoBehaviour
{
    private static ZoneSystem m_instance;
    public static ZoneSystem instance => m_instance;

    public float m_waterLevel = 30f;

    private void Awake() => m_instance = this;
    private void OnDestroy() { if (m_instance == this) m_instance = null; }

    /// <summary>The height of the terrain under the point (0 where there is none).</summary>
    public float GetGroundHeight(Vector3 p)
    {
        Vector3 from = new Vector3(p.x, 10000f, p.z);
        return Physics.Raycast(from, Vector3.down, out RaycastHit hit, 20000f, LayerMask.GetMask("terrain"), QueryTriggerInteraction.Ignore)
            ? hit.point.y : 0f;
    }
}

public class WorldGenerator
{
    private static WorldGenerator m_instance;
    public static WorldGenerator instance => m_instance ?? (m_instance = new WorldGenerator());

    public Heightmap.Biome GetBiome(Vector3 point) => Heightmap.Biome.Meadows;
}

public class Heightmap : MonoBehaviour
{
    [System.Flags]
    public enum Biome { None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512 }
}

public class ClutterSystem : MonoBehaviour
{
    private static ClutterSystem m_instance;
    public static ClutterSystem instance => m_instance;

    public float m_amountScale = 1f;

    private void Awake() => m_instance = this;
    private void OnDestroy() { if (m_instance == this) m_instance = null; }

    public void ClearAll() { }
}

public class BaseAI : MonoBehaviour { }
public class TreeBase : MonoBehaviour { }
public class TreeLog : MonoBehaviour { }
public class Destructible : MonoBehaviour { }
public class MineRock : MonoBehaviour { }
public class MineRock5 : MonoBehaviour { }
public class Pickable : MonoBehaviour { }
public class Raven : MonoBehaviour { }
