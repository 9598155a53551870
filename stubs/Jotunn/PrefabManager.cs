// Stand-in for Jotunn's PrefabManager (Jotunn.Managers): OnVanillaPrefabsAvailable (raised by the host start
// through RaiseVanillaPrefabsAvailable, where Jotunn hooks the game's scene start), GetPrefab finding the mod's
// own prefabs and the game's (ZNetScene, ObjectDB), and clones kept under an inactive holder so their
// components do not run as scene objects.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        private static PrefabManager _instance;
        public static PrefabManager Instance => _instance ?? (_instance = new PrefabManager());

        public static event Action OnVanillaPrefabsAvailable;
        public static event Action OnPrefabsRegistered;

        private readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
        private GameObject _container;

        static PrefabManager() => EngineLoop.Reset += () => _instance = null;

        /// <summary>Stand-in: the host raises this once the game's prefabs exist, as Jotunn does then.</summary>
        public static void RaiseVanillaPrefabsAvailable()
        {
            OnVanillaPrefabsAvailable?.Invoke();
            OnPrefabsRegistered?.Invoke();
        }

        /// <summary>The inactive holder of the mod prefabs.</summary>
        public GameObject PrefabContainer
        {
            get
            {
                if (_container == null)
                {
                    _container = new GameObject("_JotunnPrefabContainer");
                    _container.SetActive(false);
                    UnityEngine.Object.DontDestroyOnLoad(_container);
                }
                return _container;
            }
        }

        /// <summary>A copy of the named prefab under a new name, or null (with a warning) when there is no such prefab.</summary>
        public GameObject CreateClonedPrefab(string name, string baseName)
        {
            GameObject original = GetPrefab(baseName);
            if (original == null)
            {
                Logger.LogWarning($"Failed to clone prefab {name}: base prefab {baseName} not found");
                return null;
            }
            GameObject clone = UnityEngine.Object.Instantiate(original, PrefabContainer.transform);
            clone.name = name;
            AddPrefab(clone);
            return clone;
        }

        public void AddPrefab(GameObject prefab)
        {
            if (prefab == null) return;
            _prefabs[prefab.name] = prefab;
        }

        /// <summary>The mod prefabs first, then the game's network prefabs and items.</summary>
        public GameObject GetPrefab(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (_prefabs.TryGetValue(name, out GameObject own) && own != null) return own;
            GameObject found = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(name) : null;
            if (found == null && ObjectDB.instance != null) found = ObjectDB.instance.GetItemPrefab(name);
            return found;
        }

        public void RemovePrefab(string name)
        {
            if (_prefabs.TryGetValue(name, out GameObject p) && p != null) UnityEngine.Object.Destroy(p);
            _prefabs.Remove(name);
        }
    }
}
