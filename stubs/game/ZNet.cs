// Stand-in for the game's ZNet and ZNetScene: this machine is the server and its own only peer; ZNetScene
// holds the network prefabs by name and by name hash and destroys network objects.
using System.Collections.Generic;
using UnityEngine;

public class ZNet : MonoBehaviour
{
    private static ZNet m_instance;
    private static long s_uid = "local machine".GetStableHashCode() & 0x7fffffffL;
    private static bool s_isServer = true;
    private static World s_world;

    public static ZNet instance => m_instance;

    private void Awake() => m_instance = this;
    private void OnDestroy() { if (m_instance == this) m_instance = null; }

    public static long GetUID() => s_uid;
    public bool IsServer() => s_isServer;
    /// <summary>
    /// This is always false in this stub, whereas the game reports whether it runs as a dedicated
    /// server.
    /// </summary>
    public bool IsDedicated() => false;
    public World GetWorld() => s_world;

    public static void SetServer(bool server, bool openServer, bool publicServer, string serverName, string password, World world)
    {
        s_isServer = server;
        s_world = world;
    }

    public static void ResetServerHost() { }
}

public class ZNetScene : MonoBehaviour
{
    private static ZNetScene s_instance;

    public List<GameObject> m_prefabs = new List<GameObject>();
    public List<GameObject> m_nonNetViewPrefabs = new List<GameObject>();
    public readonly Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();

    public static ZNetScene instance => s_instance;

    private void Awake()
    {
        s_instance = this;
        foreach (GameObject p in m_prefabs) if (p != null) m_namedPrefabs[p.name.GetStableHashCode()] = p;
        foreach (GameObject p in m_nonNetViewPrefabs) if (p != null) m_namedPrefabs[p.name.GetStableHashCode()] = p;
    }

    private void OnDestroy() { if (s_instance == this) s_instance = null; }

    /// <summary>Adds a prefab (as Jotunn does for custom ones) so that GetPrefab finds it.</summary>
    public void AddPrefab(GameObject prefab)
    {
        if (prefab == null) return;
        if (!m_prefabs.Contains(prefab)) m_prefabs.Add(prefab);
        m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }

    public GameObject GetPrefab(string name) => GetPrefab(name.GetStableHashCode());
    public GameObject GetPrefab(int hash) => m_namedPrefabs.TryGetValue(hash, out GameObject p) && p != null ? p : null;
    public int GetPrefabHash(GameObject go) => ZNetView.GetPrefabName(go).GetStableHashCode();
    /// <summary>
    /// This is always true in this stub, whereas the game checks that the zones around the point
    /// are loaded.
    /// </summary>
    public bool IsAreaReady(Vector3 point) => true;

    public void Destroy(GameObject go)
    {
        if (go == null) return;
        ZNetView nview = go.GetComponent<ZNetView>();
        if (nview != null) nview.Destroy();
        else UnityEngine.Object.Destroy(go);
    }
}
