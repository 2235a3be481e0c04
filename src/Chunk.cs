/*
 * Controls one segment of the level laid out along world z, bounded by its own collider, and
 * drives the ChunkObject children under it. Initialize, reached from Start or from an earlier
 * outside call, gathers those children, sets this chunk as their Owner, initializes them, and
 * caches and hides the item spawn points. Place moves the chunk so its back edge sits at a given
 * z, then loads its objects and its environment. OnActivate, OnUpdate and OnReset pass on to every
 * child, and OnReset also destroys the chunk. A PlayerCrashed message makes an active chunk switch
 * to constant speeds and hide some obstacles.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Chunk : MonoBehaviour
{
    public bool Active;
    public Transform Transform;
    private bool _intitialized;
    public Collider BoundaryCollider;
    public float Size
    {
        get
        {
            // Returns the depth cached by Initialize. Before that, or if the cached depth is 0, it
            // reads the collider's current z extent on each call.
            return _size > 0 ? _size : BoundaryCollider.bounds.size.z;
        }
    }
    private float _size;
    private Collider _lastObjectCollider;
    public bool SpeedLimit;
    public IntRange SpeedLimitRange = new IntRange();
    public Transform PlayerSpot;
    public bool PoliceBlockage;
    public List<ChunkObject> ChunkObjects = new List<ChunkObject>();
    public int EnvChunkType = 101;
    public float MinZ { get { return BoundaryCollider.bounds.min.z; } }
    public float MaxZ { get { return BoundaryCollider.bounds.max.z; } }
    /// <summary>
    /// This is the far z edge of the object whose pivot lies farthest along z, not the largest
    /// bound among all objects.
    /// </summary>
    public float LastObjectZ { get { return LastObjectCollider().bounds.max.z; } }
    public bool SpecificEnvironment;
    public bool HasCurve;
    public ChunkCurveSetting CurveSetting;
    public int Level;
    public int Variation;
    public float MinObjectsSpeed;
    public bool UseConstantSpeeds;
    public float SpawnItemChance;
    public Transform ItemSpawnPointsRoot;
    private Transform[] _itemSpawnPoints;

    public bool BounusChunk
    {
        get;
        set;
    }

    void OnEnable()
    {
        gameObject.hideFlags = HideFlags.None;
    }

    void Awake()
    {
        // Cached here so MinZ, MaxZ and Size work before Start runs.
        Transform = transform;
        BoundaryCollider = GetComponent<Collider>();
    }

    public void Start()
    {
        Initialize();
        // OnDestroy removes this same handler, so the subscription lasts as long as the chunk.
        Messaging.Game.Register(EventGame.PlayerCrashed, OnCrashHappened);


    }

    private void OnCrashHappened()
    {
        // The loop walks a copy, so changes to ChunkObjects during it cannot break the
        // enumeration.
        var chunkObjects = ChunkObjects.ToList();
        if (Active)
        {
            MinObjectsSpeed = 30;
            UseConstantSpeeds = true;
            foreach (var co in chunkObjects)
            {
                var varOb = co as VariableSpeedObstacle;
                if (varOb != null)
                {
                    // Obstacles with EndZ under 0.1 or marked static are hidden. The others keep
                    // moving under the new minimum speed of 30.
                    if (varOb.EndZ < .1f || varOb.StaticObstacle)
                    {
                        varOb.gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    void OnDestroy()
    {
        Messaging.Game.UnRegister(EventGame.PlayerCrashed, OnCrashHappened);
    }

    public void Initialize()
    {
        // The guard lets Place or a spawner call this before Start without running Init twice on
        // the children.
        if (_intitialized) { return; }

        Transform = transform;
        BoundaryCollider = GetComponent<Collider>();
        _size = BoundaryCollider.bounds.size.z;
        _intitialized = true;
        // Only children on active objects are collected, since includeInactive is not passed.
        ChunkObjects = new List<ChunkObject>(GetComponentsInChildren<ChunkObject>());
        foreach (var o in ChunkObjects)
        {
            o.Owner = this;
            o.Init();
        }
        if (HasSpawnPoint)
        {
            // Index i here matches ItemSpawnPointColliders[i], which SpawnSuperItem relies on.
            _itemSpawnPoints = new Transform[ItemSpawnPointsRoot.childCount];
            for (int i = 0; i < ItemSpawnPointsRoot.childCount; i++)
            {
                var tr = ItemSpawnPointsRoot.GetChild(i);
                _itemSpawnPoints[i] = tr;
            }
            var itemSpawnPointColliders = new Collider[_itemSpawnPoints.Length];
            for (int i = 0; i < _itemSpawnPoints.Length; i++)
            {
                itemSpawnPointColliders[i] = _itemSpawnPoints[i].GetComponent<Collider>();
            }
            ItemSpawnPointColliders = itemSpawnPointColliders;
            for (int i = 0; i < _itemSpawnPoints.Length; i++)
            {
                // Points stay hidden until SpawnSuperItem turns one on.
                _itemSpawnPoints[i].gameObject.SetActive(false);
            }
        }
    }

    private Collider LastObjectCollider()
    {
        // Picks the object farthest along z; with an empty ChunkObjects list farthest stays null
        // and the return line throws.
        var maxZ = float.MinValue;
        ChunkObject farthest = null;
        foreach (var o in ChunkObjects)
        {
            if (o.Transform.position.z > maxZ)
            {
                maxZ = o.Transform.position.z;
                farthest = o;
            }
        }
        return farthest.Colliders[0];
    }

    public void OnActivate()
    {
        Active = true;
        foreach (ChunkObject cObject in ChunkObjects)
        {
            cObject.OnActivate();
        }
    }

    public void OnReset()
    {
        Active = false;
        foreach (ChunkObject cObject in ChunkObjects)
        {
            cObject.OnReset();
        }
        // Unity destroys the object at the end of the frame, so a reset chunk is never reused.
        Destroy(gameObject);
    }

    public void OnUpdate()
    {
        foreach (ChunkObject cObject in ChunkObjects)
        {
            cObject.OnUpdate();
        }
    }

    public void Place(float minZ)
    {
        // The move is relative to the current bounds. If MinZ is 40 and minZ is 100, the chunk
        // moves 60 forward, so its back edge lands at 100.
        transform.position += Vector3.forward * (minZ - MinZ);
        foreach (ChunkObject cObject in ChunkObjects)
        {
            // Objects load after the move, so they see their final positions.
            cObject.OnLoad();
        }
        Singleton<EnvironmentLoader>.Instance.LoadEnvironmentForChunk(this, 0f);
    }

    public void Configure()
    {
    }



    public bool HasSpawnPoint { get { return ItemSpawnPointsRoot != null && ItemSpawnPointsRoot.childCount > 0; } }
    public Collider[] ItemSpawnPointColliders { get; set; }
    public void SpawnSuperItem(SuperItem item)
    {
        // The integer overload leaves out the upper bound, so index runs from 0 to Length-1.
        var index = UnityEngine.Random.Range(0, _itemSpawnPoints.Length);
        Transform tr = _itemSpawnPoints[index];

        var tagStr = "Item" + item.ToString();
        // Tagging the collider with "Item" plus the item name ties that point to the chosen item.
        ItemSpawnPointColliders[index].tag = tagStr;


        tr.gameObject.SetActive(true);


        var itemObject = Instantiate(Game.Settings.SuperItemPrefabTable[item], Vector3.zero, Quaternion.identity);

        var itemTransform = itemObject.transform;
        itemTransform.parent = tr;
        // The pose is zeroed after parenting, so the item sits exactly on the spawn point.
        itemTransform.localPosition = Vector3.zero;
        itemTransform.localRotation = Quaternion.identity;
    }
}
