// Stand-in for the game's single bed (Bed) and its interfaces (Hoverable, Interactable): the owner and the
// owner's name live in the ZDO; using the bed claims it (spawn point set), sets the spawn point again, or lies
// down to sleep after the checks (night, enemies, exposure, fire, wet). The mod's patches take over these
// methods for its double beds, so the patched ones are kept separate methods (NoInlining).
using System.Runtime.CompilerServices;
using UnityEngine;

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public class Bed : MonoBehaviour, Hoverable, Interactable
{
    public Transform m_spawnPoint;
    public float m_monsterCheckRadius = 20f;
    public Vector3 m_hoverOffset = Vector3.zero;

    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || m_nview.GetZDO() == null) return;
        m_nview.Register<long, string>("SetOwner", RPC_SetOwner);
    }

    public long GetOwner() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetLong(ZDOVars.s_owner, 0L) : 0L;

    public string GetOwnerName() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetString(ZDOVars.s_ownerName, "") : "";

    private bool IsMine() => Game.instance != null && GetOwner() == Game.instance.GetPlayerProfile().GetPlayerID();

    private void RPC_SetOwner(long sender, long uid, string name)
    {
        if (!m_nview.IsOwner()) return;
        m_nview.GetZDO().Set(ZDOVars.s_owner, uid);
        m_nview.GetZDO().Set(ZDOVars.s_ownerName, name);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        string owner = GetOwnerName();
        if (owner == "") return Localization.instance.Localize("$piece_bed_unclaimed\n[<color=yellow><b>$KEY_Use</b></color>] $piece_bed_claim");
        string text = owner + "'s $piece_bed";
        if (!IsMine()) return Localization.instance.Localize(text);
        text += IsCurrent()
            ? "\n[<color=yellow><b>$KEY_Use</b></color>] $piece_bed_sleep"
            : "\n[<color=yellow><b>$KEY_Use</b></color>] $piece_bed_setspawn";
        return Localization.instance.Localize(text);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverName() => Localization.instance.Localize("$piece_bed");

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid human, bool repeat, bool alt)
    {
        if (repeat || m_nview == null || !m_nview.IsValid() || Game.instance == null) return false;
        PlayerProfile profile = Game.instance.GetPlayerProfile();
        Player player = human as Player;
        if (GetOwner() == 0L)
        {
            if (!CheckExposure(player)) return false;
            m_nview.InvokeRPC("SetOwner", profile.GetPlayerID(), profile.GetName());
            profile.SetCustomSpawnPoint(GetSpawnPoint());
            human.Message(MessageHud.MessageType.Center, "$msg_spawnpointset");
            return true;
        }
        if (!IsMine()) return false;
        if (IsCurrent())
        {
            if (!EnvMan.CanSleep())
            {
                human.Message(MessageHud.MessageType.Center, "$msg_cantsleep");
                return false;
            }
            if (!CheckEnemies(player) || !CheckExposure(player) || !CheckFire(player) || !CheckWet(player)) return false;
            human.AttachStart(m_spawnPoint, gameObject, true, true, false, "attach_bed", new Vector3(0f, 0.5f, 0f));
            return false;
        }
        if (!CheckExposure(player)) return false;
        profile.SetCustomSpawnPoint(GetSpawnPoint());
        human.Message(MessageHud.MessageType.Center, "$msg_spawnpointset");
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;

    public bool CheckEnemies(Player human)
    {
        if (human == null || !human.IsSensed()) return true;
        human.Message(MessageHud.MessageType.Center, "$msg_bedenemiesnearby");
        return false;
    }

    public bool CheckExposure(Player human)
    {
        if (human == null) return false;
        Cover.GetCoverForPoint(GetSpawnPoint(), out float cover, out bool underRoof);
        if (!underRoof)
        {
            human.Message(MessageHud.MessageType.Center, "$msg_bedneedroof");
            return false;
        }
        if (cover < 0.8f)
        {
            human.Message(MessageHud.MessageType.Center, "$msg_bedtooexposed");
            return false;
        }
        return true;
    }

    public bool CheckFire(Player human)
    {
        if (EffectArea.IsPointInsideArea(transform.position, EffectArea.Type.Heat, 0f) != null) return true;
        human?.Message(MessageHud.MessageType.Center, "$msg_bednofire");
        return false;
    }

    public bool CheckWet(Player human)
    {
        if (human == null || !human.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectWet)) return true;
        human.Message(MessageHud.MessageType.Center, "$msg_bedwet");
        return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsCurrent()
    {
        if (!IsMine() || Game.instance == null) return false;
        PlayerProfile profile = Game.instance.GetPlayerProfile();
        return profile.HaveCustomSpawnPoint() && Vector3.Distance(GetSpawnPoint(), profile.GetCustomSpawnPoint()) < 1f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Vector3 GetSpawnPoint() => m_spawnPoint != null ? m_spawnPoint.position : transform.position;
}
