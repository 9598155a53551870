// Stand-in for the game's screens (Hud, MessageHud, Console, Menu, InventoryGui, Minimap, TextInput, Chat,
// GameCamera, AudioMan): whether each is open (a settable Open flag stands in for the game's windows), the
// messages shown (kept in MessageHud.Record for the host), the camera that follows the local player's eye
// and look, the audio mixer.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class Hud : MonoBehaviour
{
    private static Hud m_instance;

    /// <summary>Stand-in: the build menu's piece selection is open.</summary>
    public static bool PieceSelectionOpen;

    public bool m_userHidden;

    public static Hud instance => m_instance;

    private void Awake() => m_instance = this;
    private void OnDestroy() { if (m_instance == this) m_instance = null; }

    public static bool IsPieceSelectionVisible() => m_instance != null && PieceSelectionOpen;
    public static bool IsUserHidden() => m_instance != null && m_instance.m_userHidden;
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    private static MessageHud m_instance;

    /// <summary>Stand-in: every message shown, localized, for the host to print.</summary>
    public static readonly List<(MessageType Type, string Text)> Record = new List<(MessageType, string)>();

    public static MessageHud instance => m_instance;

    private void Awake() => m_instance = this;
    private void OnDestroy() { if (m_instance == this) m_instance = null; }

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        text = Localization.instance.Localize(text);
        if (amount > 1) text += " x" + amount;
        Record.Add((type, text));
    }
}

public class Console : MonoBehaviour
{
    public static bool Open;
    public static bool IsVisible() => Open;
}

public class Menu : MonoBehaviour
{
    public static bool Open;
    public static bool IsVisible() => Open;
}

public class InventoryGui : MonoBehaviour
{
    public static bool Open;
    public static bool IsVisible() => Open;
}

public class Minimap : MonoBehaviour
{
    public static bool Open;
    public static bool IsOpen() => Open;
}

public class TextInput : MonoBehaviour
{
    public static bool Open;
    public static bool IsVisible() => Open;
}

public class Chat : MonoBehaviour
{
    private static Chat m_instance;
    public static Chat instance => m_instance;

    /// <summary>Stand-in: the chat's input has the keyboard.</summary>
    public bool m_focus;

    private void Awake() => m_instance = this;
    private void OnDestroy() { if (m_instance == this) m_instance = null; }

    public bool HasFocus() => m_focus;
}

/// <summary>The main camera: sits at the local player's eye, looking where the player looks (unless disabled).</summary>
public class GameCamera : MonoBehaviour
{
    private static GameCamera m_instance;
    public static GameCamera instance => m_instance;

    private void Awake() => m_instance = this;
    private void OnDestroy() { if (m_instance == this) m_instance = null; }

    private void LateUpdate()
    {
        if (Player.m_localPlayer != null) Follow(Player.m_localPlayer);
    }

    public void Follow(Character character)
    {
        if (!enabled || character == null) return;
        transform.SetPositionAndRotation(character.GetEyePoint(), Quaternion.LookRotation(character.GetLookDir()));
    }
}

public class AudioMan : MonoBehaviour
{
    private static AudioMan m_instance;
    public static AudioMan instance => m_instance;

    public AudioMixer m_masterMixer;

    private void Awake()
    {
        m_instance = this;
        if (m_masterMixer == null) m_masterMixer = new AudioMixer("Master", "SFX", "Music", "GUI");
    }

    private void OnDestroy() { if (m_instance == this) m_instance = null; }
}
