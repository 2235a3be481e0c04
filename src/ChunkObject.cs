/*
 * Manages one obstacle in a chunk. Awake gathers and retags its colliders, and Init does one-time
 * setup: collider sizing, choosing whether collectibles spawn, and adding a tutorial trigger.
 * OnLoad picks a random pooled model with its damage values. OnReset hands that model and the
 * collectibles back, so it depends on GetCarModel having run.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ChunkObject : MovableMono
{

    [System.Serializable]
    public class ObjectTypeListElement
    {
        public ObjectType ObjectType;
    }

    public int HardDamage { get; set; }

    public int SoftDamage { get; set; }

    public bool ChangeColliderSizeCenter = true;

    public ObjectTypeListElement[] PossibleTypes;

    private string _objectTypeName;

    public Transform ModelRoot;

    private GameObject _model;

    public Transform Transform;

    protected Vector3 _startLocalPosition;

    public Chunk Owner;

    private void Awake()
    {
        Transform = transform;

        // Keeps child colliders on the Cars or Overtake layers. GetComponentsInChildren also
        // searches this object itself.
        var colliders = GetComponentsInChildren<Collider>()
            .Where(col => col.gameObject.layer == LayerMask.NameToLayer("Cars") || col.gameObject.layer == LayerMask.NameToLayer("Overtake"))
            .ToList();
        // The object's own collider is added whatever its layer. The Contains check stops it being
        // listed twice when it already passed the filter.
        var extraCollider = GetComponent<Collider>();
        if (extraCollider != null && !colliders.Contains(extraCollider))
            colliders.Add(extraCollider);
        Colliders = colliders.ToArray();

        ChunkManager.Instance.ActiveColliderChanged = true;
        foreach (var col in Colliders)
        {
            // Untagged or Cars-tagged colliders become BlockCollider, and any other tag is kept.
            if (col.CompareTag("Untagged") || col.CompareTag(TagNames.Cars.ToString()))
                col.gameObject.tag = TagNames.BlockCollider.ToString();

        }

        gameObject.layer = LayerMask.NameToLayer("Cars");
    }

    private bool _intitialized;
    public Collider[] Colliders;
    public Collectible[] Collectibles;

    public TutorialPoint TutorialPoint;


    private void InitCollectibles()
    {
        if (Collectibles == null || Collectibles.Length == 0)
            return;

        for (var i = 0; i < Collectibles.Length; i++)
        {
            // In competitive mode, coins are hidden instead of being initialised.
            if (GameDesignSettings.Instance.GameMode == GameMode.Competetive && Collectibles[i].Type == Collectible.CollectibleType.Coin)
            {
                Collectibles[i].gameObject.SetActive(false);
                continue;
            }

            Collectibles[i].Init();
        }
    }

    private void GetCollectibles()
    {
        var items = GetComponentsInChildren<Collectible>();
        var len = items.Length;
        Collectibles = new Collectible[len];
        for (var i = 0; i < len; i++)
        {
            Collectibles[i] = items[i];
        }
    }

    public virtual void OnCrashInChunk()
    {
    }

    public virtual void Init()
    {
        // Runs once per instance, so the tutorial collider below is appended only once.
        if (_intitialized)
            return;

        Transform = transform;
        _startLocalPosition = Transform.localPosition;
        _intitialized = true;

        // Change car wide and center offset.
        if (ChangeColliderSizeCenter && Colliders.Length == 1)
        {
            // Only a lone BoxCollider gets the design's traffic car center and size.
            var boxCollider = Colliders[0] as BoxCollider;
            if (boxCollider != null)
            {
                boxCollider.center = Game.Instance.DesignSettings.TrafficCarColliderCenter;
                boxCollider.size = Game.Instance.DesignSettings.TrafficCarColliderSize;
            }
        }

        // Bonus chunks always get collectibles. Otherwise they appear with
        // ChunkCollectibleProbability, so 0.3 gives about a 30% chance per object.
        var init = Owner.BounusChunk || Random.value < Game.Settings.ChunkCollectibleProbability;
        if (init)
        {
            if (Collectibles == null || Collectibles.Length == 0)
                GetCollectibles();


            InitCollectibles();
        }
        else
            for (var c = 0; c < Collectibles.Length; c++)
                Collectibles[c].gameObject.SetActive(false);

        if (TutorialPoint != null)
        {
            TutorialPoint.Init();
            // Appended after the single-collider test, so the tutorial trigger does not stop the
            // resize.
            var cols = new List<Collider>(Colliders);
            cols.Add(TutorialPoint.Collider);
            Colliders = cols.ToArray();
        }
    }

    public virtual void OnActivate()
    {
        Configure();
    }

    public virtual void OnReset()
    {
        // Restores the parent and the local position saved in Init, so Init must have run first.
        Transform.parent = Owner.Transform;
        Transform.localPosition = _startLocalPosition;

        ModelRoot.localScale = Vector3.one;
        ModelRoot.localPosition = Vector3.zero;
        // Returns the model under the type name chosen in GetCarModel, then releases each
        // collectible's model.
        ObjectPool.Instance.AddModelToPool(_model, _objectTypeName);
        foreach (var item in Collectibles)
            item.OnRelease();
        _model = null;
    }

    public virtual void OnUpdate()
    {

    }

    public bool StaticObstacle;
    public int GroundLevel;

    public virtual void Configure()
    {
    }

    public virtual void OnLoad()
    {
        GetCarModel();
    }

    public bool OnMirrorInvertModel;

    internal void GetCarModel()
    {
        var currentObjectType = PossibleTypes.Shuffle().First().ObjectType;

        _objectTypeName = currentObjectType.TypeName;

        var objectDamages = Game.Settings.ObjectTypeDefinition.ObjectTypeEnumNames.SubTypeNames[currentObjectType.CategoryValue].DamageAmounts;

        // Per-subtype damage is used only when the category has at least one damage entry per
        // subtype name. For example, 4 subtype names with 3 entries falls back to the defaults.
        if (objectDamages.Length == 0 || objectDamages.Length < Game.Settings.ObjectTypeDefinition.ObjectTypeEnumNames.SubTypeNames[currentObjectType.CategoryValue].SubTypeNames.Length)
        {
            HardDamage = Game.Settings.DefaultHardDamage;
            SoftDamage = Game.Settings.DefaultSoftDamage;
        }
        else
        {
            HardDamage = objectDamages[currentObjectType.SubTypeValue].HardDamage;
            SoftDamage = objectDamages[currentObjectType.SubTypeValue].SoftDamage;
        }


        _model = ObjectPool.Instance.GetCarModel(_objectTypeName);
        var modelTfm = _model.transform;
        modelTfm.parent = ModelRoot;
        modelTfm.localPosition = Vector3.zero;
        modelTfm.localRotation = Quaternion.identity;
    }
}
