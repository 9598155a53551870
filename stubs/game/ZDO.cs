// Stand-in for the game's network data (ZDO, ZDOMan, ZDOVars, StringExtensionMethods): a ZDO holds values by
// hashed key and an owner; this machine's session id owns what it creates. No network: one machine.
using System.Collections.Generic;
using UnityEngine;

public static class StringExtensionMethods
{
    /// <summary>The game's stable 32-bit string hash (the same on every machine and run).</summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            int a = 5381, b = a;
            for (int i = 0; i < str.Length && str[i] != '\0'; i += 2)
            {
                a = ((a << 5) + a) ^ str[i];
                if (i == str.Length - 1 || str[i + 1] == '\0') break;
                b = ((b << 5) + b) ^ str[i + 1];
            }
            return a + b * 1566083941;
        }
    }
}

/// <summary>Hashes of the ZDO keys the game uses.</summary>
public static class ZDOVars
{
    public static readonly int s_owner = "owner".GetStableHashCode();
    public static readonly int s_ownerName = "ownerName".GetStableHashCode();
    public static readonly int s_playerID = "playerID".GetStableHashCode();
    public static readonly int s_playerName = "playerName".GetStableHashCode();
    public static readonly int s_inBed = "inBed".GetStableHashCode();
    public static readonly int s_wakeup = "wakeup".GetStableHashCode();
    public static readonly int s_creator = "creator".GetStableHashCode();
    public static readonly int s_health = "health".GetStableHashCode();
    public static readonly int s_enabled = "enabled".GetStableHashCode();
}

public class ZDOMan
{
    private static long s_nextId = 1;

    /// <summary>This machine's id: it owns every ZDO it creates.</summary>
    public static long GetSessionID() => ZNet.GetUID();

    public static ZDO CreateNewZDO(Vector3 position, int prefabHash)
    {
        var zdo = new ZDO(s_nextId++) { m_prefab = prefabHash };
        zdo.SetPosition(position);
        zdo.SetOwner(GetSessionID());
        return zdo;
    }
}

public class ZDO
{
    /// <summary>
    /// Ids here are a plain counter from 1, whereas the game's ZDO ids are ZDOID values that pair a
    /// user id with a counter.
    /// </summary>
    public readonly long m_uid;
    internal int m_prefab;
    private long m_owner;
    private Vector3 m_position;
    private Quaternion m_rotation = Quaternion.identity;
    private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
    private readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
    private readonly Dictionary<int, long> m_longs = new Dictionary<int, long>();
    private readonly Dictionary<int, string> m_strings = new Dictionary<int, string>();
    private readonly Dictionary<int, Vector3> m_vec3 = new Dictionary<int, Vector3>();
    private readonly Dictionary<int, Quaternion> m_quats = new Dictionary<int, Quaternion>();

    public ZDO(long uid) { m_uid = uid; }

    /// <summary>
    /// This is always true in this stub, whereas the game's ZDO stops being valid once it is
    /// released. Only ZNetView.Destroy, by dropping its ZDO, makes a view invalid here.
    /// </summary>
    public bool IsValid() => true;
    public int GetPrefab() => m_prefab;
    public long GetOwner() => m_owner;
    public void SetOwner(long uid) => m_owner = uid;
    public bool HasOwner() => m_owner != 0L;
    public bool IsOwner() => m_owner == ZDOMan.GetSessionID();
    public Vector3 GetPosition() => m_position;
    public void SetPosition(Vector3 pos) => m_position = pos;
    public Quaternion GetRotation() => m_rotation;
    public void SetRotation(Quaternion rot) => m_rotation = rot;

    public void Set(int hash, float value) => m_floats[hash] = value;
    public void Set(int hash, int value, bool persistent = true) => m_ints[hash] = value;
    public void Set(int hash, long value) => m_longs[hash] = value;
    public void Set(int hash, string value) => m_strings[hash] = value;
    public void Set(int hash, bool value) => m_ints[hash] = value ? 1 : 0;
    public void Set(int hash, Vector3 value) => m_vec3[hash] = value;
    public void Set(int hash, Quaternion value) => m_quats[hash] = value;
    public void Set(string name, float value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, int value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, long value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, string value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, bool value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, Vector3 value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, Quaternion value) => Set(name.GetStableHashCode(), value);

    public float GetFloat(int hash, float defaultValue = 0f) => m_floats.TryGetValue(hash, out var v) ? v : defaultValue;
    public int GetInt(int hash, int defaultValue = 0) => m_ints.TryGetValue(hash, out var v) ? v : defaultValue;
    public long GetLong(int hash, long defaultValue = 0L) => m_longs.TryGetValue(hash, out var v) ? v : defaultValue;
    public string GetString(int hash, string defaultValue = "") => m_strings.TryGetValue(hash, out var v) ? v : defaultValue;
    public bool GetBool(int hash, bool defaultValue = false) => m_ints.TryGetValue(hash, out var v) ? v != 0 : defaultValue;
    public Vector3 GetVec3(int hash, Vector3 defaultValue) => m_vec3.TryGetValue(hash, out var v) ? v : defaultValue;
    public Quaternion GetQuaternion(int hash, Quaternion defaultValue) => m_quats.TryGetValue(hash, out var v) ? v : defaultValue;
    public float GetFloat(string name, float defaultValue = 0f) => GetFloat(name.GetStableHashCode(), defaultValue);
    public int GetInt(string name, int defaultValue = 0) => GetInt(name.GetStableHashCode(), defaultValue);
    public long GetLong(string name, long defaultValue = 0L) => GetLong(name.GetStableHashCode(), defaultValue);
    public string GetString(string name, string defaultValue = "") => GetString(name.GetStableHashCode(), defaultValue);
    public bool GetBool(string name, bool defaultValue = false) => GetBool(name.GetStableHashCode(), defaultValue);
    public Vector3 GetVec3(string name, Vector3 defaultValue) => GetVec3(name.GetStableHashCode(), defaultValue);
    public Quaternion GetQuaternion(string name, Quaternion defaultValue) => GetQuaternion(name.GetStableHashCode(), defaultValue);
}
