// Stand-in for the game's input (ZInput): keys and buttons asked by KeyCode or button name. No device: the
// host presses a key for one frame (Press) or holds it down (Hold/Release).
using System.Collections.Generic;
using UnityEngine;

public static class ZInput
{
    private static readonly Dictionary<KeyCode, int> s_pressedFrame = new Dictionary<KeyCode, int>();
    private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
    private static readonly Dictionary<string, KeyCode> s_buttons = new Dictionary<string, KeyCode>
    {
        ["Use"] = KeyCode.E, ["AltPlace"] = KeyCode.LeftShift,
    };

    /// <summary>Stand-in: the key goes down during the next frame (GetKeyDown and GetKey are true in it).</summary>
    public static void Press(KeyCode key) => s_pressedFrame[key] = Time.frameCount + 1;

    /// <summary>Stand-in: the key stays down until Release.</summary>
    public static void Hold(KeyCode key) => s_held.Add(key);

    public static void Release(KeyCode key) => s_held.Remove(key);

    public static void ReleaseAll() { s_held.Clear(); s_pressedFrame.Clear(); }

    public static bool GetKeyDown(KeyCode key, bool logWarning = true) =>
        s_pressedFrame.TryGetValue(key, out int frame) && frame == Time.frameCount;

    public static bool GetKey(KeyCode key, bool logWarning = true) => s_held.Contains(key) || GetKeyDown(key);

    public static bool GetButtonDown(string name) => s_buttons.TryGetValue(name, out KeyCode key) && GetKeyDown(key);
    public static bool GetButton(string name) => s_buttons.TryGetValue(name, out KeyCode key) && GetKey(key);
}
