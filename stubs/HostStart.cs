// Stand-in for the host's start (neither a game nor a BepInEx type): the sequence by which BepInEx, Jotunn and
// the game bring a plugin up, shared by examples/Host and the tests. BepInEx's loader adds each plugin to its own
// GameObject; the game's scene holds its managers, its main menu (FejdStartup) and the vanilla prefabs the mod
// and its self test name (the two beds, the crafting stations, a ward, a campfire, the items of the default recipes,
// the Hammer and its piece table, the player, a dwarf NPC, the Rested effect); Jotunn's OnVanillaPrefabsAvailable
// is raised once; entering the world from the menu runs Game.Start, which spawns the local player, stocked with
// the recipe items and holding the Hammer. Frames then run through UnityEngine.EngineLoop.
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using Jotunn.Managers;
using UnityEngine;
using Object = UnityEngine.Object;

public static class HostStart
{
    public const float FrameTime = 1f / 30f;

    private static readonly string[] Items =
    {
        "Wood", "DeerHide", "LeatherScraps", "FineWood", "BronzeNails", "TrollHide", "WolfPelt", "Silver", "LinenThread",
        "LoxPelt", "Tar", "IronNails", "BlackMarble", "YggdrasilWood", "Copper", "Eitr", "Grausten", "FlametalNew",
        "AskHide", "SurtlingCore",
    };

    /// <summary>Starts the plugins with their .cfg files under root, enters the world as the player and returns them.</summary>
    public static Player Run(string root, string player, params Type[] plugins)
    {
        Load(root, plugins);
        return Enter(player);
    }

    /// <summary>Starts the plugins with their .cfg files under root, up to the game's main menu (FejdStartup).</summary>
    public static void Load(string root, params Type[] plugins)
    {
        EngineLoop.DestroyAll();
        Paths.ConfigPath = Path.Combine(root, "BepInEx", "config");
        Directory.CreateDirectory(Paths.ConfigPath);
        foreach (Type plugin in plugins) new GameObject(plugin.Name).AddComponent(plugin);

        var holder = new GameObject("_VanillaPrefabs");
        holder.SetActive(false);
        var scene = new GameObject("_GameMain");
        scene.SetActive(false);
        scene.AddComponent<ZNet>();
        var znetScene = scene.AddComponent<ZNetScene>();
        var objectDb = scene.AddComponent<ObjectDB>();
        foreach (Type t in new[] { typeof(EnvMan), typeof(ZoneSystem), typeof(Hud), typeof(MessageHud), typeof(AudioMan), typeof(Chat) })
            scene.AddComponent(t);
        objectDb.m_StatusEffects.Add(new SE_Rested { m_name = "Rested", m_baseTTL = 480f }); // the game's: 8 minutes at comfort 1
        foreach (string item in Items) objectDb.m_items.Add(Item(holder, item, ItemDrop.ItemType.Material, null));
        var table = Prefab(holder, "_HammerPieceTable").AddComponent<PieceTable>();
        objectDb.m_items.Add(Item(holder, "Hammer", ItemDrop.ItemType.Tool, table));
        table.m_pieces.Add(Bed(holder, "bed"));
        table.m_pieces.Add(Bed(holder, "piece_bed02"));
        table.m_pieces.Add(Station(holder, "piece_workbench", "$piece_workbench"));
        table.m_pieces.Add(Station(holder, "piece_stonecutter", "$piece_stonecutter"));
        GameObject ward = Piece(holder, "guard_stone", "$piece_guardstone", global::Piece.PieceCategory.Misc);
        ward.AddComponent<PrivateArea>();
        table.m_pieces.Add(ward);
        GameObject fire = Piece(holder, "fire_pit", "$piece_firepit", global::Piece.PieceCategory.Misc);
        Area(fire, "heat", EffectArea.Type.Heat | EffectArea.Type.Fire, 3.5f);
        table.m_pieces.Add(fire);
        znetScene.m_prefabs.AddRange(table.m_pieces);
        znetScene.m_prefabs.Add(PlayerPrefab(holder));
        znetScene.m_prefabs.Add(Dverger(holder));
        scene.SetActive(true);

        var ground = new GameObject("terrain", typeof(BoxCollider)) { layer = LayerMask.NameToLayer("terrain") };
        ground.GetComponent<BoxCollider>().center = new Vector3(0f, -0.5f, 0f);
        ground.GetComponent<BoxCollider>().size = new Vector3(2000f, 1f, 2000f);
        var camera = new GameObject("Main Camera", typeof(Camera), typeof(GameCamera)) { tag = "MainCamera" };

        new GameObject("_Menu", typeof(FejdStartup));
        PrefabManager.RaiseVanillaPrefabsAvailable();
    }

    /// <summary>From the main menu, enters the world as the player and returns them, stocked and equipped.</summary>
    public static Player Enter(string player)
    {
        Game.SetProfile(player, FileHelpers.FileSource.Local);
        FejdStartup.instance.TransitionToMainScene();
        Game.instance.GetPlayerProfile().Save();
        EngineLoop.RunFrame(FrameTime);
        return Equip(Player.m_localPlayer);
    }

    /// <summary>Plays as another character: theirs if they are in the world, else they spawn, stocked and equipped.</summary>
    public static Player UsePlayer(string name)
    {
        PlayerProfile profile = PlayerProfile.Load(name, FileHelpers.FileSource.Local) ?? new PlayerProfile(name, FileHelpers.FileSource.Local);
        profile.Save();
        bool present = Player.GetAllPlayers().Exists(p => p.GetPlayerID() == profile.GetPlayerID());
        Player player = Game.instance.UseProfile(profile);
        return present ? player : Equip(player);
    }

    /// <summary>Selects the piece of that prefab in the player's build table; false when it has none.</summary>
    public static bool Select(Player player, string prefab)
    {
        GameObject source = player.m_buildPieces?.m_pieces.Find(p => p.name == prefab);
        return source != null && player.SetSelectedPiece(source.GetComponent<Piece>());
    }

    /// <summary>Selects the Hammer's piece of that prefab and places it at the point; the placed object, or null.</summary>
    public static GameObject Place(Player player, string prefab, Vector3 pos, float yaw = 0f)
    {
        if (!Select(player, prefab)) return null;
        var before = new HashSet<Piece>(Object.FindObjectsOfType<Piece>());
        if (!player.PlacePieceAt(pos, Quaternion.Euler(0f, yaw, 0f))) return null;
        Piece placed = Array.Find(Object.FindObjectsOfType<Piece>(), p => !before.Contains(p) && p.gameObject != player.m_placementGhost);
        return placed != null ? placed.gameObject : null;
    }

    /// <summary>Moves the player to the point when one is given, and turns them to look at the other point.</summary>
    public static void StandAndLook(Player player, Vector3? stand, Vector3 look)
    {
        if (stand.HasValue) player.transform.position = stand.Value;
        player.SetLookDir((look - player.GetEyePoint()).normalized);
    }

    /// <summary>Puts up a closed hut (walls and roof on the piece layer) around the point, or takes it away.</summary>
    public static void Roof(Vector3 center, bool up)
    {
        GameObject old = GameObject.Find("_Hut");
        if (old != null) Object.Destroy(old);
        if (!up) return;
        var hut = new GameObject("_Hut") { layer = LayerMask.NameToLayer("piece") };
        hut.transform.position = center;
        Vector3[] sides = { new Vector3(4f, 0f, 0f), new Vector3(-4f, 0f, 0f), new Vector3(0f, 0f, 4f), new Vector3(0f, 0f, -4f) };
        foreach (Vector3 side in sides)
        {
            var wall = hut.AddComponent<BoxCollider>();
            wall.center = side + Vector3.up * 2f;
            wall.size = side.x != 0f ? new Vector3(0.2f, 4f, 8.2f) : new Vector3(8.2f, 4f, 0.2f);
        }
        var roof = hut.AddComponent<BoxCollider>();
        roof.center = Vector3.up * 4f;
        roof.size = new Vector3(8.4f, 0.2f, 8.4f);
    }

    private static Player Equip(Player player)
    {
        if (player == null) return null;
        foreach (string item in Items) player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab(item), 9999);
        player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("Hammer"), 1);
        player.EquipItem(player.GetInventory().GetAllItems().Find(i => i.m_shared.m_buildPieces != null));
        return player;
    }

    private static GameObject Prefab(GameObject holder, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(holder.transform, false);
        return go;
    }

    private static GameObject Item(GameObject holder, string name, ItemDrop.ItemType type, PieceTable pieces)
    {
        GameObject go = Prefab(holder, name);
        ItemDrop.SharedData shared = go.AddComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_name = "$item_" + name.ToLowerInvariant();
        shared.m_itemType = type;
        shared.m_maxStackSize = 9999;
        shared.m_buildPieces = pieces;
        return go;
    }

    private static GameObject Piece(GameObject holder, string name, string token, Piece.PieceCategory category)
    {
        GameObject go = Prefab(holder, name);
        go.layer = LayerMask.NameToLayer("piece");
        go.AddComponent<ZNetView>();
        var piece = go.AddComponent<Piece>();
        piece.m_name = token;
        piece.m_category = category;
        go.AddComponent<WearNTear>();
        var box = go.AddComponent<BoxCollider>();
        box.center = Vector3.up * 0.5f;
        box.size = Vector3.one;
        return go;
    }

    private static GameObject Station(GameObject holder, string name, string token)
    {
        GameObject go = Piece(holder, name, token, global::Piece.PieceCategory.Crafting);
        go.AddComponent<CraftingStation>().m_name = token;
        return go;
    }

    // A vanilla bed (the game's first and second bed): its spawn point and the base area around it.
    private static GameObject Bed(GameObject holder, string name)
    {
        GameObject go = Piece(holder, name, "$piece_bed", global::Piece.PieceCategory.Furniture);
        var piece = go.GetComponent<Piece>();
        piece.m_comfort = 1;
        piece.m_comfortGroup = global::Piece.ComfortGroup.Bed;
        go.AddComponent<Bed>().m_spawnPoint = Child(go, "spawn", 0.5f);
        Area(go, "PlayerBase", EffectArea.Type.PlayerBase, 10f);
        return go;
    }

    private static void Area(GameObject piece, string name, EffectArea.Type type, float radius)
    {
        var area = new GameObject(name) { layer = LayerMask.NameToLayer("character_trigger") };
        area.transform.SetParent(piece.transform, false);
        area.AddComponent<SphereCollider>().radius = radius;
        area.GetComponent<SphereCollider>().isTrigger = true;
        area.AddComponent<EffectArea>().m_type = type;
    }

    private static GameObject PlayerPrefab(GameObject holder)
    {
        GameObject go = Creature(holder, "Player");
        go.AddComponent<ZSyncAnimation>();
        Player player = go.AddComponent<Player>();
        player.m_eye = Child(go, "EyePos", 1.6f);
        player.m_head = Child(go, "Head", 1.7f);
        return go;
    }

    // The dwarf NPC: a character with its AI.
    private static GameObject Dverger(GameObject holder)
    {
        GameObject go = Creature(holder, "Dverger");
        go.AddComponent<BaseAI>();
        go.AddComponent<Character>().m_name = "$enemy_dverger";
        return go;
    }

    // A character's body: network view, capsule collider and rigid body.
    private static GameObject Creature(GameObject holder, string name)
    {
        GameObject go = Prefab(holder, name);
        go.layer = LayerMask.NameToLayer("character");
        go.AddComponent<ZNetView>();
        var body = go.AddComponent<CapsuleCollider>();
        body.center = Vector3.up;
        body.radius = 0.4f;
        body.height = 2f;
        go.AddComponent<Rigidbody>();
        return go;
    }

    private static Transform Child(GameObject go, string name, float height)
    {
        var child = new GameObject(name);
        child.transform.SetParent(go.transform, false);
        child.transform.localPosition = Vector3.up * height;
        return child.transform;
    }
}
