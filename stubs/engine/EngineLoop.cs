// NOT a Unity type: the stand-in's own runner for the host start (examples/Host, tests). Unity's player loop
// is replaced by explicit frames so runs are deterministic.
//   RunFrame(dt): Time advances by dt; Start for components not yet started; Update; Invoke and coroutines
//                 (null / WaitForSeconds / WaitForSecondsRealtime / nested); LateUpdate; WaitForEndOfFrame
//                 coroutines; then the Destroy calls that are due.
//   DestroyAll(): destroys every live object at once (OnDisable/OnDestroy run), clears coroutines, resets Time,
//                 Random's seed and the stand-in records (AudioSource.Played), for a fresh start.
using System;

namespace UnityEngine
{
    public static class EngineLoop
    {
        // Raised by DestroyAll after the objects are gone, for other stand-ins to clear their static state.
        public static event Action Reset;

        public static void RunFrame(float dt) => Lifecycle.RunFrame(dt);

        public static void RunFrames(int count, float dt)
        {
            for (int i = 0; i < count; i++) Lifecycle.RunFrame(dt);
        }

        // Runs frames of dt until at least that much (unscaled) time has passed.
        public static void RunSeconds(float seconds, float dt = 1f / 30f)
        {
            double end = Time.s_unscaledTime + seconds;
            while (Time.s_unscaledTime < end - 1e-9) Lifecycle.RunFrame(dt);
        }

        public static void DestroyAll()
        {
            Lifecycle.DestroyAll();
            Time.ResetAll();
            Random.InitState(0);
            AudioSource.Played.Clear();
            RenderTexture.active = null;
            Application.ResetQuit();
            Reset?.Invoke();
        }
    }
}
