// Stand-in for the game's status effects (StatusEffect, SE_Rested, SEMan): effects are copied from ObjectDB's
// list by name hash; Rested lasts its base time plus a time per comfort level above 1.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class StatusEffect
{
    public string m_name = "";
    public float m_ttl;
    [NonSerialized] public Character m_character;
    [NonSerialized] protected float m_time;

    public int NameHash() => m_name.GetStableHashCode();
    public virtual void Setup(Character character) { m_character = character; }
    public virtual void UpdateStatusEffect(float dt) { m_time += dt; }
    public virtual bool IsDone() => m_ttl > 0f && m_time > m_ttl;
    public void ResetTime() => m_time = 0f;
    public float GetRemaningTime() => m_ttl - m_time;
    public StatusEffect Clone() => (StatusEffect)MemberwiseClone();
}

[Serializable]
public class SE_Rested : StatusEffect
{
    public float m_baseTTL = 300f;
    public float m_TTLPerComfortLevel = 60f;

    public override void Setup(Character character)
    {
        base.Setup(character);
        UpdateTTL();
    }

    /// <summary>Base time plus the time per comfort level above 1 (the comfort read from the player).</summary>
    private void UpdateTTL()
    {
        int comfort = m_character is Player p ? p.GetComfortLevel() : 1;
        float ttl = m_baseTTL + (comfort - 1) * m_TTLPerComfortLevel;
        float left = m_ttl - m_time;
        if (ttl > left) { m_ttl = ttl; m_time = 0f; }
    }

    /// <summary>The game's comfort rule: 1, +1 in shelter, and in shelter the best piece of each comfort group nearby.</summary>
    public static int CalculateComfortLevel(bool inShelter, Vector3 position)
    {
        int comfort = 1;
        if (!inShelter) return comfort;
        comfort++;
        var best = new Dictionary<Piece.ComfortGroup, int>();
        int ungrouped = 0;
        foreach (Piece piece in Piece.GetAllComfortPiecesInRadius(position, 10f))
        {
            if (piece.m_comfortGroup == Piece.ComfortGroup.None) { ungrouped += piece.m_comfort; continue; }
            best.TryGetValue(piece.m_comfortGroup, out int b);
            if (piece.m_comfort > b) best[piece.m_comfortGroup] = piece.m_comfort;
        }
        comfort += ungrouped;
        foreach (int c in best.Values) comfort += c;
        return comfort;
    }
}

public class SEMan
{
    public static readonly int s_statusEffectRested = "Rested".GetStableHashCode();
    public static readonly int s_statusEffectWet = "Wet".GetStableHashCode();

    private readonly Character m_character;
    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    /// <summary>
    /// The view argument is ignored in this stub, so effects stay local to this instance, unlike
    /// the game's manager, which uses it to pass effect changes over the network.
    /// </summary>
    public SEMan(Character character, ZNetView nview) { m_character = character; }

    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f)
    {
        StatusEffect have = GetStatusEffect(nameHash);
        if (have != null)
        {
            if (resetTime) { have.ResetTime(); have.Setup(m_character); }
            return have;
        }
        StatusEffect template = ObjectDB.instance != null ? ObjectDB.instance.GetStatusEffect(nameHash) : null;
        if (template == null) return null;
        StatusEffect se = template.Clone();
        m_statusEffects.Add(se);
        se.Setup(m_character);
        return se;
    }

    public StatusEffect AddStatusEffect(StatusEffect template, bool resetTime = false)
    {
        if (template == null) return null;
        if (HaveStatusEffect(template.NameHash())) return AddStatusEffect(template.NameHash(), resetTime);
        StatusEffect se = template.Clone();
        m_statusEffects.Add(se);
        se.Setup(m_character);
        return se;
    }

    /// <summary>
    /// The quiet flag is ignored in this stub, as are the item and skill levels in AddStatusEffect,
    /// all of which the game uses.
    /// </summary>
    public bool RemoveStatusEffect(int nameHash, bool quiet = false) => m_statusEffects.RemoveAll(se => se.NameHash() == nameHash) > 0;
    public bool HaveStatusEffect(int nameHash) => GetStatusEffect(nameHash) != null;
    public StatusEffect GetStatusEffect(int nameHash) => m_statusEffects.Find(se => se.NameHash() == nameHash);
    public List<StatusEffect> GetStatusEffects() => m_statusEffects;

    public void Update(float dt)
    {
        foreach (StatusEffect se in m_statusEffects.ToArray())
        {
            se.UpdateStatusEffect(dt);
            if (se.IsDone()) m_statusEffects.Remove(se);
        }
    }
}
