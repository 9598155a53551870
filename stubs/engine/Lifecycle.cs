// Stand-in machinery for Unity's player loop (not a Unity type): runs the MonoBehaviour messages found by name
// through reflection (private and inherited ones too), coroutines, Invoke and deferred Destroy. Driven by
// EngineLoop.RunFrame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<(Object obj, double due)> s_pendingDestroy = new List<(Object, double)>();
        static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        internal static int s_suspend;    // > 0 while Instantiate builds a copy: no messages yet
        static bool s_inEndOfFrame;

        sealed class InvokeEntry { public MonoBehaviour owner; public string method; public double due; public float rate; public bool cancelled; }

        internal static void Track(MonoBehaviour mb) => s_behaviours.Add(mb);
        static bool Alive(Component c) => !c.m_destroyed && !c.m_destroying;

        // ---- messages
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (s_methods.TryGetValue((type, name), out MethodInfo m)) return m;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
            s_methods[(type, name)] = m;
            return m;
        }

        internal static object Call(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(mb, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); }
            return null;
        }

        // Brings a component's Awake / OnEnable / OnDisable state in line with its GameObject and enabled flag.
        internal static void Refresh(Component c)
        {
            if (s_suspend > 0 || !(c is MonoBehaviour mb) || !Alive(mb)) return;
            GameObject go = mb.m_gameObject;
            if (go == null || go.m_destroyed) return;
            bool active = go.activeInHierarchy;
            if (active && !mb.m_awoken)
            {
                mb.m_awoken = true;
                Call(mb, "Awake");
                if (!Alive(mb)) return;
                active = go.activeInHierarchy;
            }
            bool want = active && mb.enabled;
            if (want && !mb.m_enableCalled) { mb.m_enableCalled = true; Call(mb, "OnEnable"); }
            else if (!want && mb.m_enableCalled) { mb.m_enableCalled = false; Call(mb, "OnDisable"); }
            if (!go.activeInHierarchy) StopAllCoroutines(mb);
        }

        internal static void RefreshTree(GameObject go)
        {
            if (s_suspend > 0 || go == null || go.m_destroyed) return;
            foreach (Component c in go.m_components.ToArray()) Refresh(c);
            foreach (Transform t in go.m_transform.m_children.ToArray()) RefreshTree(t.m_gameObject);
        }

        // ---- destroy
        internal static void ScheduleDestroy(Object obj, float delay) => s_pendingDestroy.Add((obj, Time.s_time + Math.Max(0f, delay)));

        internal static void DestroyNow(Object o)
        {
            if (o is null || o.m_destroyed || o.m_destroying) return;
            switch (o)
            {
                case GameObject go:
                    go.m_destroying = true;
                    DisableTree(go);
                    DestroyTree(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                default:
                    o.m_destroying = true;
                    o.MarkDestroyed();
                    break;
            }
        }

        static void DisableTree(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
                if (c is MonoBehaviour mb && mb.m_enableCalled && !mb.m_destroyed) { mb.m_enableCalled = false; Call(mb, "OnDisable"); }
            foreach (Transform t in go.m_transform.m_children.ToArray()) DisableTree(t.m_gameObject);
        }

        static void DestroyTree(GameObject go)
        {
            go.m_destroying = true;
            foreach (Component c in go.m_components.ToArray())
                if (!(c is Transform)) DestroyComponent(c);
            foreach (Transform t in go.m_transform.m_children.ToArray()) DestroyTree(t.m_gameObject);
            go.m_transform.SetParentRaw(null);
            go.m_transform.MarkDestroyed();
            go.MarkDestroyed();
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_destroyed || c.m_destroying) return;
            c.m_destroying = true;
            if (c is MonoBehaviour mb)
            {
                if (mb.m_enableCalled) { mb.m_enableCalled = false; Call(mb, "OnDisable"); }
                StopAllCoroutines(mb);
                CancelInvoke(mb, null);
                if (mb.m_awoken) Call(mb, "OnDestroy");
            }
            c.m_gameObject?.m_components.Remove(c);
            c.MarkDestroyed();
        }

        static void ProcessDestroys()
        {
            if (s_pendingDestroy.Count == 0) return;
            var due = s_pendingDestroy.FindAll(p => p.due <= Time.s_time);
            s_pendingDestroy.RemoveAll(p => p.due <= Time.s_time);
            foreach (var p in due) DestroyNow(p.obj);
        }

        // ---- coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (mb.m_gameObject == null || !mb.m_gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{mb.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = mb, routine = routine };
            co.stack.Push(routine);
            s_coroutines.Add(co);
            Step(co);
            return co;
        }

        // Runs the coroutine until its next wait; a yielded IEnumerator runs nested, at once.
        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, co.owner); Finish(co); return; }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitFrame = Time.s_frameCount;
                co.waitFor = null;
                switch (y)
                {
                    case WaitForSeconds w: co.waitKind = 1; co.waitUntil = Time.s_time + w.m_Seconds; break;
                    case WaitForEndOfFrame _: co.waitKind = 2; co.waitFrame = s_inEndOfFrame ? Time.s_frameCount + 1 : Time.s_frameCount; break;
                    case Coroutine c when !c.done && c != co: co.waitKind = 3; co.waitFor = c; break;
                    // Any other yielded object resumes on the next frame, just as null does,
                    // whereas Unity gives objects such as WaitForFixedUpdate their own timing.
                    default: co.waitKind = 0; break;
                }
                return;
            }
        }

        static void Finish(Coroutine co)
        {
            if (co.done) return;
            co.done = true;
            ResumeWaiters(co);
        }

        static void ResumeWaiters(Coroutine finished)
        {
            foreach (Coroutine w in s_coroutines.ToArray())
                if (!w.done && w.waitKind == 3 && w.waitFor == finished) Step(w);
        }

        internal static void StopCoroutine(MonoBehaviour mb, Coroutine co)
        {
            if (co != null && co.owner == mb) Finish(co);
        }

        internal static void StopCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            Coroutine co = s_coroutines.Find(c => !c.done && c.owner == mb && c.routine == routine);
            if (co != null) Finish(co);
        }

        internal static void StopAllCoroutines(MonoBehaviour mb)
        {
            var stopped = s_coroutines.FindAll(c => !c.done && c.owner == mb);
            foreach (Coroutine c in stopped) c.done = true;
            foreach (Coroutine c in stopped) ResumeWaiters(c);
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.done) continue;
                if (!Alive(co.owner)) { Finish(co); continue; }
                bool ready = co.waitKind switch
                {
                    0 => Time.s_frameCount > co.waitFrame,
                    1 => Time.s_frameCount > co.waitFrame && Time.s_time >= co.waitUntil,
                    3 => co.waitFor.done,
                    _ => false
                };
                if (ready) Step(co);
            }
            s_coroutines.RemoveAll(c => c.done);
        }

        static void RunEndOfFrame()
        {
            s_inEndOfFrame = true;
            try
            {
                foreach (Coroutine co in s_coroutines.ToArray())
                    if (!co.done && co.waitKind == 2 && Time.s_frameCount >= co.waitFrame)
                    {
                        if (Alive(co.owner)) Step(co); else Finish(co);
                    }
            }
            finally { s_inEndOfFrame = false; }
            s_coroutines.RemoveAll(c => c.done);
        }

        // ---- Invoke
        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float rate) =>
            s_invokes.Add(new InvokeEntry { owner = mb, method = method, due = Time.s_time + time, rate = rate });

        internal static void CancelInvoke(MonoBehaviour mb, string method)
        {
            foreach (InvokeEntry e in s_invokes)
                if (e.owner == mb && (method == null || e.method == method)) e.cancelled = true;
            s_invokes.RemoveAll(e => e.cancelled);
        }

        internal static bool IsInvoking(MonoBehaviour mb, string method) =>
            s_invokes.Exists(e => !e.cancelled && e.owner == mb && (method == null || e.method == method));

        static void RunInvokes()
        {
            foreach (InvokeEntry e in s_invokes.ToArray())
            {
                if (e.cancelled || e.due > Time.s_time) continue;
                if (!Alive(e.owner)) { e.cancelled = true; continue; }
                if (e.rate > 0f) e.due += e.rate; else e.cancelled = true;
                if (FindMethod(e.owner.GetType(), e.method) == null)
                    Debug.LogError($"Trying to Invoke method: {e.owner.GetType().Name}.{e.method} couldn't be called.");
                else Call(e.owner, e.method);
            }
            s_invokes.RemoveAll(e => e.cancelled);
        }

        // ---- one frame
        internal static void RunFrame(float dt)
        {
            Time.Advance(dt);
            MonoBehaviour[] all = s_behaviours.ToArray();
            foreach (MonoBehaviour mb in all)
                if (Alive(mb) && mb.m_enableCalled && !mb.m_started)
                {
                    mb.m_started = true;
                    if (Call(mb, "Start") is IEnumerator e && mb.m_gameObject.activeInHierarchy) StartCoroutine(mb, e);
                }
            foreach (MonoBehaviour mb in all)
                if (Alive(mb) && mb.m_started && mb.m_enableCalled) Call(mb, "Update");
            RunInvokes();
            RunCoroutines();
            foreach (MonoBehaviour mb in all)
                if (Alive(mb) && mb.m_started && mb.m_enableCalled) Call(mb, "LateUpdate");
            RunEndOfFrame();
            ProcessDestroys();
            s_behaviours.RemoveAll(b => b.m_destroyed);
        }

        internal static void DestroyAll()
        {
            s_pendingDestroy.Clear();
            foreach (Object o in new List<Object>(Object.Live()))
                if (o is GameObject g && g.m_transform.m_parent == null) DestroyNow(g);
            // Assets kept from unloading survive, as they survive a scene change, with the caches that hold them.
            foreach (Object o in new List<Object>(Object.Live()))
                if (!(o is Transform) && (o.hideFlags & HideFlags.DontUnloadUnusedAsset) == 0) DestroyNow(o);
            s_coroutines.Clear();
            s_invokes.Clear();
            s_pendingDestroy.Clear();
            s_behaviours.Clear();
            s_suspend = 0;
        }
    }
}
