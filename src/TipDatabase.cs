/*
 * Loading-screen tips and loading texts, kept as separate regular and network sets. Init must run
 * before any bag is read, because every bag is null until then. The Current properties always
 * return the regular bags, never the network ones.
 */
using UnityEngine;

public class TipDatabase : ScriptableObject
{
    [System.Serializable]
    public class TipContent
    {
        public string Text;
        public string SpriteName;
    }

    [System.Serializable]
    public class TipGroup
    {
        public int Probability;
        public string Title;
        public TipContent[] Tips;

        /// <summary>
        /// Null until Init, which fills it only for groups in TipGroups; NetTipGroups entries keep
        /// a null bag.
        /// </summary>
        public ShuffleBag<TipContent> TipBag { get; set; }
    }

    public TipGroup[] TipGroups;
    public string FirstPlayTitle;
    public TipContent FirstPlayTip;
    public string[] LoadingTexts;

    public TipGroup[] NetTipGroups;
    public string[] NetLoadingTexts;

    public float MinTipDisplayDuration = 3.0f;
    public ShuffleBag<TipGroup> TipGroupBag { get; set; }
    public ShuffleBag<string> LoadingTextBag {get;set;}

    public ShuffleBag<TipGroup> NetTipGroupBag { get; set; }
    public ShuffleBag<string> NetLoadingTextBag { get; set; }

    public ShuffleBag<string> CurrentLoadingTextBag {
        get {
            return LoadingTextBag;
        }
    }
    public ShuffleBag<TipGroup> CurrentTipGroupBag {
        get
        {
            return TipGroupBag;
        }
    }

	public void Init() {
        foreach (var tipGroup in TipGroups)
        {
            // Each group's tips are shuffled before being placed in its bag.
            tipGroup.TipBag = new ShuffleBag<TipContent>(Utility.Shuffle(tipGroup.Tips));
        }

        // Groups go into the bag weighted by their Probability value.
        TipGroupBag = new ShuffleBag<TipGroup>();
        foreach (var tipGroup in TipGroups)
        {
            TipGroupBag.AddEntity(tipGroup, tipGroup.Probability);
        }

        // Loading texts are shuffled once, then wrapped in their own bag.
        LoadingTextBag = new ShuffleBag<string>(Utility.Shuffle(LoadingTexts));

        // The network groups get a separate weighted bag, built the same way.
        NetTipGroupBag = new ShuffleBag<TipGroup>();
        foreach(var tipGroup in NetTipGroups)
        {
            NetTipGroupBag.AddEntity(tipGroup, tipGroup.Probability);
        }

        NetLoadingTextBag = new ShuffleBag<string>(Utility.Shuffle(NetLoadingTexts));
    }
}
