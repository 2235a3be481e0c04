/// <summary>
/// Events of the Messaging.Game bus.
/// </summary>
public enum EventGame
{
    GameStarted,
    GamePaused,
    GameOver,
    /// <summary>
    /// Fired by Player.ChangeToTrack with 1 toward higher track numbers and -1 toward lower ones; a
    /// change to the same track fires nothing.
    /// </summary>
    PlayerChangedTrack,
    PlayerJumped,
    PlayerNitroFinished,
    PlayerCrashed,
    /// <summary>
    /// Carries true when the item starts and false when it stops.
    /// </summary>
    PoliceTransform,
    BossFightStarted,
    /// <summary>
    /// Player counts only the first one after BossFightStarted; CameraController blends back to the
    /// normal view on each one.
    /// </summary>
    BossFightFinished,
    PoliceBossFightFinished,
    CoinChange,
    GemChange,
    EnergyChange,
    XPChange,
    LevelChange,
    PaidAnItem,
    CarPartRepaired
}

/// <summary>
/// Events of the Messaging.Stats bus, counted by missions (StatsCounter).
/// </summary>
public enum EventStatChange
{
    CoinCollect,
    /// <summary>
    /// Carries a MessageItemStatsCounter holding the pickup's tag, e.g. "ItemNitro".
    /// </summary>
    ItemCollected,
    AnyItemCollected,
    AssetBought,
    Jump,
    NitroUsed,
    SoftHit,
    HardHit,
    PlayerHit,
    PlayerCrashed,
    Busted,
    TakeoverCompleted,
    PassUnderKameon,
    /// <summary>
    /// Carries the run's rounded record and is fired only when that whole number changes.
    /// </summary>
    DistanceCovered,
    /// <summary>
    /// Carries the saved total plus this run's rounded record.
    /// </summary>
    DistanceCoveredTotal,
    DistanceCoveredWithoutHit,
    DistanceCoveredWithoutHitTotal,
    BossFightPassed,
    BossFightPassedBackPolice,
    BossFightPassedFrontPolice,
    BossFightPassedHelicopter,
    PoliceTakeover,
    PoliceTakeoverNitro,
    PoliceMadeToCrash,
    PoliceBlockageTakenOver,
    InvincItemCarHit,
    PoliceItemCarHit,
    RollerItemHit,
    /// <summary>
    /// Carries the whole boosted record of the run so far.
    /// </summary>
    ScoreBoostRecord,
    LevelChange,
    SongChange,
    InfoScreen,
    SettingScreen,
    MissionScreen,
    StoreScreen
}

/// <summary>
/// Events of the Messaging.Analytic bus.
/// </summary>
public enum EventAnalytic
{
    SessionStart,
    GCMRegistered,
    CoinCollect,
    SoftCrash,
    /// <summary>
    /// Carries the name of the hit chunk object's owner.
    /// </summary>
    ChunkDamage,
    /// <summary>
    /// Carries the current BossfightType.
    /// </summary>
    BossFightDamage,
    ContinueUse,
    VirtualPurchase
}
