// Stand-in for the game's surroundings (Cover, EffectArea, PrivateArea, EnvMan): cover by rays against the
// colliders; heat and base areas as trigger spheres; wards refusing strangers; the time of day and when one
// may sleep.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Cover
{
    private const float Range = 30f;
    private static Vector3[] s_rays;
    private static int s_mask;

    /// <summary>
    /// Casts a fixed set of rays in all directions from the point (each started offset along its direction):
    /// the share that hits something within range is the cover; under a roof when the ray straight up hits
    /// something not tagged "leaky".
    /// </summary>
    public static void GetCoverForPoint(Vector3 startPos, out float coverPercentage, out bool underRoof, float offset = 0.5f)
    {
        Setup();
        int hits = 0;
        foreach (Vector3 dir in s_rays)
            if (Physics.Raycast(startPos + dir * offset, dir, out RaycastHit _, Range - offset, s_mask, QueryTriggerInteraction.Ignore)) hits++;
        coverPercentage = hits / (float)s_rays.Length;
        underRoof = IsUnderRoof(startPos);
    }

    public static bool IsUnderRoof(Vector3 startPos)
    {
        Setup();
        RaycastHit[] hits = Physics.RaycastAll(startPos, Vector3.up, 100f, s_mask, QueryTriggerInteraction.Ignore);
        float best = float.MaxValue;
        Collider nearest = null;
        foreach (RaycastHit h in hits)
            if (h.collider != null && h.distance < best) { best = h.distance; nearest = h.collider; }
        return nearest != null && !nearest.gameObject.CompareTag("leaky");
    }

    private static void Setup()
    {
        if (s_rays != null) return;
        s_mask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain", "vehicle");
        // Evenly spread directions over the sphere (a Fibonacci lattice).
        const int n = 64;
        s_rays = new Vector3[n];
        float golden = Mathf.PI * (3f - Mathf.Sqrt(5f));
        for (int i = 0; i < n; i++)
        {
            float y = 1f - (i + 0.5f) * 2f / n;
            float r = Mathf.Sqrt(1f - y * y);
            s_rays[i] = new Vector3(Mathf.Cos(golden * i) * r, y, Mathf.Sin(golden * i) * r);
        }
    }
}

public class EffectArea : MonoBehaviour
{
    [Flags]
    public enum Type { None = 0, Heat = 1, Fire = 2, PlayerBase = 4, Burning = 8, Teleport = 16, NoMonsters = 32, WarmCozyArea = 64, PrivateProperty = 128 }

    private static readonly List<EffectArea> s_allAreas = new List<EffectArea>();

    public Type m_type = Type.None;

    private Collider m_collider;

    private void Awake()
    {
        m_collider = GetComponent<Collider>();
        s_allAreas.Add(this);
    }

    private void OnDestroy() => s_allAreas.Remove(this);

    public float GetRadius() => m_collider is SphereCollider s ? s.radius * MaxScale(transform.lossyScale) : 0f;

    /// <summary>A live area of one of the types whose sphere reaches within radius of the point, or null.</summary>
    public static EffectArea IsPointInsideArea(Vector3 point, Type type, float radius = 0f)
    {
        foreach (EffectArea area in s_allAreas)
        {
            if (area == null || !area.isActiveAndEnabled || (area.m_type & type) == 0) continue;
            if (!(area.m_collider is SphereCollider sphere) || !sphere.enabled) continue;
            Vector3 center = area.transform.TransformPoint(sphere.center);
            if (Vector3.Distance(center, point) <= area.GetRadius() + radius) return area;
        }
        return null;
    }

    private static float MaxScale(Vector3 s) => Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
}

/// <summary>A ward: inside its radius only its creator and the permitted players have access.</summary>
public class PrivateArea : MonoBehaviour
{
    private static readonly List<PrivateArea> s_allAreas = new List<PrivateArea>();

    public float m_radius = 32f;
    public bool m_enabledByDefault = true;
    public List<long> m_permitted = new List<long>();

    private ZNetView m_nview;
    private Piece m_piece;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_piece = GetComponent<Piece>();
        if (m_nview == null || m_nview.GetZDO() == null) return;
        s_allAreas.Add(this);
    }

    private void OnDestroy() => s_allAreas.Remove(this);

    public bool IsEnabled() => m_nview != null && m_nview.IsValid() && m_nview.GetZDO().GetBool(ZDOVars.s_enabled, m_enabledByDefault);
    public void SetEnabled(bool enabled) { if (m_nview != null && m_nview.IsValid()) m_nview.GetZDO().Set(ZDOVars.s_enabled, enabled); }

    public bool IsPermitted(long playerID) => (m_piece != null && m_piece.GetCreator() == playerID) || m_permitted.Contains(playerID);

    public bool IsInside(Vector3 point, float radius) => Utils.DistanceXZ(transform.position, point) < m_radius + radius;

    /// <summary>True when no enabled ward covers the point, or every ward covering it permits the local player.</summary>
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        long me = Game.instance != null ? Game.instance.GetPlayerProfile().GetPlayerID() : 0L;
        foreach (PrivateArea area in s_allAreas)
            if (area != null && area.IsEnabled() && area.IsInside(point, radius) && !area.IsPermitted(me)) return false;
        return true;
    }
}

/// <summary>The time of day. A day is m_dayLengthSec long; night is before 0.25 and after 0.75 of it.</summary>
public class EnvMan : MonoBehaviour
{
    private static EnvMan s_instance;

    public long m_dayLengthSec = 1800;
    public bool m_debugTimeOfDay;
    public float m_debugTime = 0.5f;
    public string m_debugEnv = "";
    public float m_sleepSkipSeconds = 3f;

    private double m_totalSeconds;
    private float m_skipLeft = -1f;

    public static EnvMan instance => s_instance;

    private void Awake()
    {
        s_instance = this;
        m_totalSeconds = m_dayLengthSec * 0.3;    // a new world starts in the morning
    }

    private void OnDestroy() { if (s_instance == this) s_instance = null; }

    private void Update()
    {
        if (m_skipLeft >= 0f)
        {
            m_skipLeft -= Time.deltaTime;
            if (m_skipLeft < 0f) SetMorning();
            return;
        }
        m_totalSeconds += Time.deltaTime;
    }

    public float GetDayFraction() => m_debugTimeOfDay ? m_debugTime : (float)(m_totalSeconds % m_dayLengthSec / m_dayLengthSec);

    /// <summary>Sets the time of day (0..1) of the current day.</summary>
    public void SetTimeOfDay(float fraction)
    {
        double day = Math.Floor(m_totalSeconds / m_dayLengthSec);
        m_totalSeconds = (day + Mathf.Repeat(fraction, 1f)) * m_dayLengthSec;
        if (m_debugTimeOfDay) m_debugTime = Mathf.Repeat(fraction, 1f);
    }

    public bool IsNight() { float f = GetDayFraction(); return f < 0.25f || f > 0.75f; }
    public bool IsDay() => !IsNight();
    public bool IsAfternoon() { float f = GetDayFraction(); return f >= 0.7f && f <= 0.75f; }
    public bool IsTimeSkipping() => m_skipLeft >= 0f;

    public static bool CanSleep() => s_instance != null && !s_instance.IsTimeSkipping() && (s_instance.IsAfternoon() || s_instance.IsNight());

    /// <summary>Sleep: the time runs on to the next morning over m_sleepSkipSeconds.</summary>
    public void SkipToMorning() => m_skipLeft = m_sleepSkipSeconds;

    private void SetMorning()
    {
        m_skipLeft = -1f;
        double day = Math.Floor(m_totalSeconds / m_dayLengthSec);
        if (m_totalSeconds % m_dayLengthSec > m_dayLengthSec * 0.26) day += 1;
        m_totalSeconds = (day + 0.26) * m_dayLengthSec;
        if (m_debugTimeOfDay) m_debugTime = 0.26f;
    }
}
