/*
 * Reports whether the package in ServiceManager.CurrentEshantion can still be claimed, and raises
 * EshantionAvailable when ServiceManager holds one. Awake checks once at once, then checks again
 * on each ServiceManager.EshantionChecked event.
 */
#region

using System;

#endregion

[Serializable]
public class EshantionInfo
{
    public bool CoinType;
    public int Amount;
    public int Code;
    public string ProductSku;
}

public class Eshantion : SingletonMono<Eshantion>
{
    public static class PropNames
    {
        public const string CoinType = "CoinType";
        public const string CoinTypeCoin = "Coin";
        public const string Amount = "Amount";
        public const string Code = "Code";
        public const string Eshantion = "Eshantion";
    }

    public event Action EshantionAvailable;

    public bool Available
    {
        // A package counts as available only when one exists and its Code isn't yet a key in
        // EshantionsReceivedTable.
        get { return PackageInfo != null && !Game.StatsData.EshantionsReceivedTable.ContainsKey(PackageInfo.Code); }
    }

    public EshantionInfo PackageInfo
    {
        get { return SingletonMono<ServiceManager>.Instance.CurrentEshantion; }
    }

    private void Awake()
    {
        CheckForPackage();
        SingletonMono<ServiceManager>.Instance.EshantionChecked += CheckForPackage;
    }

    public void CheckForPackage()
    {
        // The event fires whenever a package exists, even one already received, so listeners
        // should also check Available.
        if (SingletonMono<ServiceManager>.Instance.CurrentEshantion != null)
        {
            OnEshantionAvailable();
        }
    }

    protected virtual void OnEshantionAvailable()
    {
        if (EshantionAvailable != null)
        {
            EshantionAvailable();
        }
    }
}
