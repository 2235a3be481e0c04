public enum GameMode
{
    Endless,
    SPEndless,
    SPLevel,
    Competetive
}

public enum BossfightType
{
    None,
    FrontPolice,
    BackPolice,
    Helicopter
}

/// <summary>
/// Parsed by name from the level CSV.
/// </summary>
public enum LevelEndCondition
{
    Distance,
    Time
}

public enum LevelState
{
    Locked,
    Open,
    Completed
}

public enum TutorialType
{
    SwipeLeft,
    SwipRight,
    SwipeUp,
    Tap,
    End
}

/// <summary>
/// Numbered 0 to 6: Collectible walks the values by number, and the net item basket of the CSV
/// settings holds them as numbers. A pickup's tag is "Item" plus the name.
/// </summary>
public enum SuperItem
{
    Invincibility = 0,
    Nitro = 1,
    DistanceBooster = 2,
    Health = 3,
    PoliceTransform = 4,
    Gem = 5,
    Roller = 6
}

public enum BoosterItem
{
    Coin,
    Distance,
    Health
}

/// <summary>
/// Tags, used by name.
/// </summary>
public enum TagNames
{
    Cars,
    BlockCollider,
    Coin_Small,
    Coin_Big,
    ItemInvincibility,
    ItemPoliceTransform,
    JumpPlatform,
    JumpSwipe
}

public enum AudioTypeName
{
    Achievement,
    BackPolice,
    BackPoliceHitStart,
    BodyKitSelect,
    BossfightStart,
    ColorSelect,
    ContinueChance,
    EndGame,
    EngineLoop,
    EngineStart,
    GarageToMain,
    GetStar,
    HeliDrop,
    Helicopter,
    HitWithPoliceItem,
    PoliceBreak,
    PoliceLevelChange,
    Street,
    WheelSelect,
    WingSelect
}

/// <summary>
/// The name is also the folder of the language's fonts and the suffix of its sprites.
/// </summary>
public enum Language
{
    Fa,
    En
}

public enum LanguageDirection
{
    LTR,
    RTL
}

public enum GameLocale
{
    Persian,
    Foreign
}

public enum ExtendedEventType
{
    ActivateEvent
}

public enum Condition
{
    Less,
    LessOrEqual,
    Equal,
    GreaterOrEqual,
    Greater
}

public enum GiftType
{
    None,
    Bazaar
}

public enum GameStat
{
    PlayCount,
    BestRecord,
    TotalRecord,
    SoftCrashCount,
    HardCrashCount,
    OvertakeCount,
    MissionsCompleted,
    JumpCount,
    NitroUseCount,
    BustedCount,
    ItemUseCount,
    PassUnderKameonCount,
    PoliceItemCount,
    PoliceItemCarHitCount,
    InvincItemCount,
    InvincItemCarHitCount,
    CarPurchaseCount,
    BodyPurchaseCount,
    WheelPurchaseCount,
    SpoilerPurchaseCount
}

/// <summary>
/// The name is the store SKU. The numbers 1001 to 1008 are the PlayPhone item ids
/// (PlayPhoneManager buys a product by its number).
/// </summary>
public enum InAppProduct
{
    None = 0,
    Unknown = 1,
    Custom = 2,

    TGMW2_2xLife = 1001,
    TGMW2_2xSkill = 1002,
    TGMW2_2xRecord = 1003,
    TGMW2_Pack1 = 1004,
    TGMW2_Pack2 = 1005,
    TGMW2_Pack3 = 1006,
    TGMW2_Pack4 = 1007,
    TGMW2_Pack6 = 1008,

    TGMW2_Pack5,
    TGMW2_2xCoin,
    TGMW2_AllItems,
    TGMW2_Pack1_Discount,
    TGMW2_Pack2_Discount,
    TGMW2_Pack3_Discount,
    TGMW2_Pack4_Discount,
    TGMW2_Pack5_Discount,
    TGMW2_Pack6_Discount,
    TGMW2_2xRecord_Discount,
    TGMW2_2xLife_Discount,
    TGMW2_2xCoin_Discount,
    TGMW2_2xSkill_Discount,
    TGMW2_AllItems_Discount,
    TGMW2_Pack1_Spec1,
    TGMW2_Pack1_Spec2,
    TGMW2_Pack1_Spec3,
    TGMW2_Fans_Pack1,
    UpgradeDistanceBooster,
    UpgradeInvincibility,
    UpgradeNitro,
    UpgradePoliceTransform,
    UpgradeRoller
}

public enum PurchaseType
{
    Bill,
    Cash,
    Gold
}

/// <summary>
/// Sent by name as a purchase event's state.
/// </summary>
public enum PurchaseResult
{
    PurchaseSuccess,
    PurchaseCancel,
    PurchaseFailed,
    ConsumeSuccess,
    ConsumeFailed
}

/// <summary>
/// The number is the Vector3 index.
/// </summary>
public enum Axis
{
    X,
    Y,
    Z
}
