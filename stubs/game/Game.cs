// Stand-in for the game's session (Game, PlayerProfile, World, FejdStartup, FileHelpers, Utils,
// CensorShittyWords): the profile in play with its id, name and custom spawn point; entering a world spawns
// the local player at its bed or at the world's start; sleeping when every player lies in bed. Host-only
// entry (not in the game): UseProfile, to play another character on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Game : MonoBehaviour
{
    private static Game s_instance;
    private static string s_profileFilename = "";
    private static FileHelpers.FileSource s_profileFileSource = FileHelpers.FileSource.Local;

    public GameObject m_playerPrefab;
    public float m_sleepDelay = 1f;

    private PlayerProfile m_playerProfile;
    private bool m_sleeping;
    private float m_allInBedTime;

    public static Game instance => s_instance;

    private void Awake()
    {
        s_instance = this;
        m_playerProfile = PlayerProfile.Load(s_profileFilename, s_profileFileSource)
                          ?? new PlayerProfile(s_profileFilename.Length > 0 ? s_profileFilename : "player", s_profileFileSource);
    }

    private void OnDestroy() { if (s_instance == this) s_instance = null; }

    /// <summary>Enters the world: the local player appears at the profile's bed, or at the world's start.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        if (m_playerPrefab == null && ZNetScene.instance != null) m_playerPrefab = ZNetScene.instance.GetPrefab("Player");
        if (Player.m_localPlayer == null && m_playerPrefab != null) SpawnPlayer(FindSpawnPoint());
    }

    private void Update() => UpdateSleeping();

    /// <summary>Selects the profile to play with the next time the game starts (by its file name).</summary>
    public static void SetProfile(string filename, FileHelpers.FileSource fileSource)
    {
        s_profileFilename = filename ?? "";
        s_profileFileSource = fileSource;
    }

    public PlayerProfile GetPlayerProfile() => m_playerProfile;

    /// <summary>Host entry (not in the game): plays as that profile; its player is selected, or spawned.</summary>
    public Player UseProfile(PlayerProfile profile)
    {
        m_playerProfile = profile;
        foreach (Player p in Player.GetAllPlayers())
            if (p != null && p.GetPlayerID() == profile.GetPlayerID()) { p.SetLocalPlayer(); return p; }
        return SpawnPlayer(FindSpawnPoint());
    }

    public Player SpawnPlayer(Vector3 spawnPoint)
    {
        if (m_playerPrefab == null && ZNetScene.instance != null) m_playerPrefab = ZNetScene.instance.GetPrefab("Player");
        if (m_playerPrefab == null) return null;
        GameObject go = Instantiate(m_playerPrefab, spawnPoint, Quaternion.identity);
        Player player = go.GetComponent<Player>();
        player.SetLocalPlayer();
        player.SetPlayerID(m_playerProfile.GetPlayerID(), m_playerProfile.GetName());
        if (GameCamera.instance != null) GameCamera.instance.Follow(player);
        return player;
    }

    /// <summary>The bed at the custom spawn point (its spawn point), else the point itself, else the world's start.</summary>
    public Vector3 FindSpawnPoint()
    {
        if (m_playerProfile.HaveCustomSpawnPoint())
        {
            Vector3 point = m_playerProfile.GetCustomSpawnPoint();
            Bed bed = FindBedNearby(point, 1f);
            return bed != null ? bed.GetSpawnPoint() : point;
        }
        Vector3 start = Vector3.zero;
        if (ZoneSystem.instance != null) start.y = ZoneSystem.instance.GetGroundHeight(start);
        return start;
    }

    public Bed FindBedNearby(Vector3 point, float maxDistance)
    {
        Bed best = null;
        float bestDistance = maxDistance;
        foreach (Bed bed in FindObjectsByType<Bed>(FindObjectsSortMode.None))
        {
            ZNetView nview = bed.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid()) continue;
            float d = Vector3.Distance(bed.GetSpawnPoint(), point);
            if (d < bestDistance) { best = bed; bestDistance = d; }
        }
        return best;
    }

    /// <summary>When every player lies in bed at night the time skips to morning; then they all wake up.</summary>
    private void UpdateSleeping()
    {
        EnvMan env = EnvMan.instance;
        if (env == null) return;
        if (m_sleeping)
        {
            if (env.IsTimeSkipping()) return;
            m_sleeping = false;
            foreach (Player p in Player.GetAllPlayers().ToArray()) if (p != null) p.SetSleeping(false);
            return;
        }
        if (!EverybodyIsTryingToSleep() || !EnvMan.CanSleep()) { m_allInBedTime = 0f; return; }
        m_allInBedTime += Time.deltaTime;
        if (m_allInBedTime < m_sleepDelay) return;
        m_allInBedTime = 0f;
        m_sleeping = true;
        env.SkipToMorning();
        foreach (Player p in Player.GetAllPlayers().ToArray()) if (p != null) p.SetSleeping(true);
    }

    public bool EverybodyIsTryingToSleep()
    {
        List<Player> players = Player.GetAllPlayers();
        if (players.Count == 0) return false;
        foreach (Player p in players) if (p == null || !p.InBed()) return false;
        return true;
    }

    public bool IsSleeping() => m_sleeping;
}

public class PlayerProfile
{
    private static readonly Dictionary<string, PlayerProfile> s_saved = new Dictionary<string, PlayerProfile>();

    public bool m_firstSpawn = true;

    private readonly string m_filename;
    private readonly FileHelpers.FileSource m_fileSource;
    private string m_playerName;
    private readonly long m_playerID;
    private bool m_haveCustomSpawnPoint;
    private Vector3 m_customSpawnPoint;

    /// <summary>A new character; its id is derived from the file name, so it is the same on every run.</summary>
    public PlayerProfile(string filename = null, FileHelpers.FileSource fileSource = FileHelpers.FileSource.Auto)
    {
        m_filename = filename ?? "";
        m_fileSource = fileSource;
        m_playerName = m_filename;
        m_playerID = (("player:" + m_filename).GetStableHashCode() & 0x7fffffffL) + 1L;
    }

    public string GetFilename() => m_filename;
    public string GetName() => m_playerName;
    public void SetName(string name) => m_playerName = name;
    public long GetPlayerID() => m_playerID;

    public void SetCustomSpawnPoint(Vector3 point) { m_haveCustomSpawnPoint = true; m_customSpawnPoint = point; }
    public Vector3 GetCustomSpawnPoint() => m_customSpawnPoint;
    public bool HaveCustomSpawnPoint() => m_haveCustomSpawnPoint;
    public void ClearCustomSpawnPoint() => m_haveCustomSpawnPoint = false;

    /// <summary>Keeps the profile for this run (no file is written).</summary>
    public bool Save()
    {
        s_saved[m_filename] = this;
        return true;
    }

    public static PlayerProfile Load(string filename, FileHelpers.FileSource fileSource) =>
        filename != null && s_saved.TryGetValue(filename, out PlayerProfile p) ? p : null;
}

public static class FileHelpers
{
    public enum FileSource { Auto, Local, Legacy, Cloud }
}

public class World
{
    public string m_name = "";
    public string m_seedName = "";
    public int m_seed;
    public FileHelpers.FileSource m_fileSource = FileHelpers.FileSource.Local;

    public World() { }

    public World(string name, string seed)
    {
        m_name = name;
        m_seedName = seed;
        m_seed = seed.GetStableHashCode();
    }

    /// <summary>The game writes the world's metadata file; the stand-in keeps nothing.</summary>
    public void SaveWorldFWLData(DateTime backupTimestamp) { }
}

/// <summary>The main menu; TransitionToMainScene enters the world with the profile selected by Game.SetProfile.</summary>
public class FejdStartup : MonoBehaviour
{
    private static FejdStartup s_instance;

    public World m_world;
    public bool m_startingWorld;

    public static FejdStartup instance => s_instance;

    private void Awake() => s_instance = this;
    private void OnDestroy() { if (s_instance == this) s_instance = null; }

    /// <summary>The menu gives way to the world: Game's Awake loads the selected profile, its Start spawns the player.</summary>
    public void TransitionToMainScene()
    {
        new GameObject("_Game", typeof(Game));
        Destroy(gameObject);
    }
}

public static class Utils
{
    private static string s_saveDataPath;

    public static float DistanceXZ(Vector3 v0, Vector3 v1)
    {
        float dx = v1.x - v0.x, dz = v1.z - v0.z;
        return Mathf.Sqrt(dx * dx + dz * dz);
    }

    public static Camera GetMainCamera() => Camera.main;

    public static void SetSaveDataPath(string path) => s_saveDataPath = path;

    public static string GetSaveDataPath(FileHelpers.FileSource fileSource) =>
        s_saveDataPath ?? Path.Combine(Directory.GetCurrentDirectory(), "save");
}

public enum UGCType { Text, CharacterName, ServerName, WorldName }

public static class CensorShittyWords
{
    /// <summary>The game filters words of others on some platforms; the stand-in returns the text as it is.</summary>
    public static string FilterUGC(string text, UGCType type, long playerId = 0L) => text;
}
