namespace DoubleBeds.Core
{
    /// <summary>What a press of E on a bed side means.</summary>
    public enum SideAction
    {
        /// <summary>No side, or the side belongs to someone else: nothing to do.</summary>
        None,
        /// <summary>Unowned: claim that side of the bed.</summary>
        Claim,
        /// <summary>Yours but not the one you spawn at: make it your spawn point.</summary>
        SetSpawn,
        /// <summary>Yours, and already your spawn: lie down to sleep.</summary>
        Sleep
    }
}
