// Stand-in for the game's ZNetView: links a GameObject to its ZDO (made in Awake unless m_forceDisableInit,
// as for placement ghosts) and routes RPCs: InvokeRPC calls the handler registered under the name at once,
// with this machine's id as the sender (one machine, no network).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class ZNetView : MonoBehaviour
{
    public const long Everybody = 0L;

    /// <summary>Set while a ghost is instantiated, so it gets no ZDO.</summary>
    public static bool m_forceDisableInit;

    public bool m_persistent = true;

    private ZDO m_zdo;
    private readonly Dictionary<int, Delegate> m_functions = new Dictionary<int, Delegate>();

    private void Awake()
    {
        if (m_forceDisableInit) return;
        m_zdo = ZDOMan.CreateNewZDO(transform.position, GetPrefabName(gameObject).GetStableHashCode());
        m_zdo.SetRotation(transform.rotation);
    }

    public static string GetPrefabName(GameObject go)
    {
        string n = go.name;
        int clone = n.IndexOf("(Clone)", StringComparison.Ordinal);
        return clone >= 0 ? n.Substring(0, clone) : n;
    }

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null && m_zdo.IsValid();
    public bool IsOwner() => IsValid() && m_zdo.IsOwner();
    public bool HasOwner() => IsValid() && m_zdo.HasOwner();
    public void ClaimOwnership() { if (IsValid()) m_zdo.SetOwner(ZDOMan.GetSessionID()); }
    public string GetPrefabName() => GetPrefabName(gameObject);

    public void Register(string name, Action<long> f) => m_functions[name.GetStableHashCode()] = f;
    public void Register<T>(string name, Action<long, T> f) => m_functions[name.GetStableHashCode()] = f;
    public void Register<T, U>(string name, Action<long, T, U> f) => m_functions[name.GetStableHashCode()] = f;
    public void Register<T, U, V>(string name, Action<long, T, U, V> f) => m_functions[name.GetStableHashCode()] = f;
    public void Register<T, U, V, B>(string name, Action<long, T, U, V, B> f) => m_functions[name.GetStableHashCode()] = f;
    public void Unregister(string name) => m_functions.Remove(name.GetStableHashCode());

    /// <summary>Sends the call to the ZDO's owner, which is this machine.</summary>
    public void InvokeRPC(string method, params object[] parameters) => InvokeRPC(Everybody, method, parameters);

    public void InvokeRPC(long targetID, string method, params object[] parameters)
    {
        if (!IsValid()) { Debug.LogWarning("InvokeRPC " + method + " on an invalid ZNetView " + name); return; }
        if (!m_functions.TryGetValue(method.GetStableHashCode(), out Delegate f)) return;
        var args = new object[(parameters?.Length ?? 0) + 1];
        args[0] = ZDOMan.GetSessionID();
        if (parameters != null) Array.Copy(parameters, 0, args, 1, parameters.Length);
        try { f.DynamicInvoke(args); }
        catch (TargetInvocationException e) { Debug.LogError("RPC " + method + ": " + (e.InnerException ?? e)); }
        catch (ArgumentException e) { Debug.LogError("RPC " + method + ": wrong parameters: " + e.Message); }
    }

    /// <summary>Removes the object from the world.</summary>
    public void Destroy()
    {
        m_zdo = null;
        UnityEngine.Object.Destroy(gameObject);
    }
}
