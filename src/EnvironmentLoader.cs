/*
 * Streams scenery ahead of the camera by placing pooled EnvironmentChunk instances end to end
 * along z. Prefabs from the active repository are indexed by first and second half type. Each new
 * chunk is looked up with its first half equal to the previous chunk's second half, so the seams
 * match. Chunks are placed one at a time as the camera nears _lastChunkZ, or in batches sized to a
 * gameplay Chunk through LoadEnvironmentForChunk. Chunks far behind the camera are deactivated and
 * returned to a pool keyed by their prefab's instance ID, and InstantiateChunk draws from that
 * pool before it creates new objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EnvironmentLoader : SingletonMono<EnvironmentLoader>
{
    private const int TrainStartEndChunkType = 100;
    private int _currentEnvChunkIndex;
    public List<int> EnvChunkTypeSequence;

    public Transform NetFinishLine;

    private int _currentEnvIndex;

    public List<EnvironmentChunk> CurrentEnvRepo { get; set; }
    public List<EnvironmentChunk> EnvChunks;
    public List<EnvironmentChunk> EnvChunksB;
    public List<EnvironmentChunk> EnvChunksC;
    public List<EnvironmentChunk> EnvChunksD;
    public List<EnvironmentChunk> EnvChunksE;

    /// <summary>
    /// Maps first half type, then second half type, to a bag of matching prefabs from
    /// CurrentEnvRepo.
    /// </summary>
    private Dictionary<int, Dictionary<int, ShuffleBag<EnvironmentChunk>>> _envChunkTable;
    private EnvironmentChunk _lastEnvChunk;

    public EnvironmentChunk LastEnvChunk
    {
        get
        {
            return _lastEnvChunk;
        }
    }

    private Pool<EnvironmentChunk> _envChunkPool = new Pool<EnvironmentChunk>();

    /// <summary>
    /// Origin z of the most recently placed chunk; the next chunk is placed relative to it.
    /// </summary>
    private float _lastChunkZ = 200;
    public float LastCunkZ
    {
        get
        {
            return _lastChunkZ;
        }
    }

    private float _lastChunkSize = float.MaxValue;
    private List<EnvironmentChunk> _envChunkInstances = new List<EnvironmentChunk>();
    private int _genNumber;

    private int EnvChunkSize
    {
        get
        {
            return Game.Settings.EnvChunkSize;
        }
    }

    void Awake()
    {
        if (!HasInstance)
        {
            Instance = this;
        }

        Init();
        // Generation stays switched on between Awake and Start; Start clears the flag and runs the
        // first UpdateEnvironment.
        GameChunkGenerating = true;
        UpdateEnvRepo();
    }

    public void InitPool()
    {
        var allChunks = new List<EnvironmentChunk>();
        allChunks.AddRange(EnvChunks);
        allChunks.AddRange(EnvChunksB);
        allChunks.AddRange(EnvChunksC);
        allChunks.AddRange(EnvChunksD);
        allChunks.AddRange(EnvChunksE);

        foreach (var chunk in allChunks)
        {
            // Ten instances are pre-created for each prefab and pooled under that prefab's
            // instance ID, which is the same key InstantiateChunk looks up.
            for (var i = 0; i < 10; i++)
            {
                var instance = Instantiate(chunk, Vector3.zero, Quaternion.identity);
                instance.PrefabId = chunk.GetInstanceID();
                PoolChunk(instance);
            }
        }

        var objectPoolTran = ObjectPool.Instance.transform;

        foreach (var list in _envChunkPool.InsntanceTable.Values)
        {
            foreach (var envInstance in list)
            {
                envInstance.Transform.parent = objectPoolTran;
            }
        }
    }

    public void PlaceFinishLine()
    {
        var goalRecord = GameDesignSettings.Instance.CompetetiveGameInfo.GoalRecord;
        var speedPerSec = Game.StatsData.CarState.CarRate * GameDesignSettings.Instance.DistanceScaler;
        // The position is the goal record divided by the car's per-second rate; a goal of 1000
        // with CarRate 10 and DistanceScaler 2 puts the line at z 50.
        var sec = goalRecord / speedPerSec;

        NetFinishLine.position = Vector3.forward * sec;
        NetFinishLine.gameObject.SetActive(true);
    }

    private void UpdateEnvRepo()
    {
        switch (this._currentEnvIndex)
        {
            case 1:
                this.CurrentEnvRepo = EnvChunksB;
                break;
            case 2:
                this.CurrentEnvRepo = EnvChunksC;
                break;
            case 3:
                this.CurrentEnvRepo = EnvChunksD;
                break;
            case 4:
                this.CurrentEnvRepo = EnvChunksE;
                break;

            default:
                this.CurrentEnvRepo = EnvChunks;
                break;
                
        }

        this.PopulateChunkTable();
    }

    private void SetNextEnvIndex()
    {
        var list = new List<int>();

        for (var i = 0; i < 5; i++)
        {
            if (i == this._currentEnvIndex)
            {
                continue;
            }

            list.Add(i);
        }

        // Every index except the current one is listed once, and then 3 and 4 are added again. As
        // a result, 3 or 4 can be picked even when it is the current index, and otherwise each
        // holds two entries in the list the first element is taken from.
        list.Add(3);
        list.Add(4);
        
        this._currentEnvIndex = Utility.Shuffle(Utility.Shuffle(list)).First();
    }

    void Start()
    {
        GameChunkGenerating = false;

        UpdateEnvironment();
    }

    void FixedUpdate()
    {
        if (!Game.Instance.Paused)
        {
            UpdateEnvironment();
        }
    }

    private void Init()
    {
        this.UpdateEnvRepo();
    }

    private void PopulateChunkTable()
    {
        this._envChunkTable = new Dictionary<int, Dictionary<int, ShuffleBag<EnvironmentChunk>>>();

        foreach (var chunk in this.CurrentEnvRepo)
        {
            if (!this._envChunkTable.ContainsKey(chunk.FirstHalfType))
            {
                this._envChunkTable.Add(chunk.FirstHalfType, new Dictionary<int, ShuffleBag<EnvironmentChunk>>());
            }

            var dict = this._envChunkTable[chunk.FirstHalfType];

            if (!dict.ContainsKey(chunk.SecondHalfType))
            {
                dict.Add(chunk.SecondHalfType, new ShuffleBag<EnvironmentChunk>());
            }

            var bag = dict[chunk.SecondHalfType];

            bag.Add(chunk);
        }
    }

    private Maybe<EnvironmentChunk> GetEnvChunk(int firstHalfType, int secondHalfType)
    {
        // An empty Maybe means no prefab joins these two types; callers turn it into null and stop
        // placing.
        if (!this._envChunkTable.ContainsKey(firstHalfType))
        {
            return new Maybe<EnvironmentChunk>();
        }

        var dict = this._envChunkTable[firstHalfType];
        
        if (!dict.ContainsKey(secondHalfType))
        {
            return new Maybe<EnvironmentChunk>();
        }

        return new Maybe<EnvironmentChunk>(dict[secondHalfType].Next());
    }

    public bool GameChunkGenerating { get; set; }
    
    public void UpdateEnvironment()
    {
        PoolPassedChunks();
        
        if (!GameChunkGenerating)
        {
            // One chunk is added per fixed step while the camera is within LoadDistance of the
            // last chunk's z, and only when GameChunkGenerating is off.
            if (Mathf.Abs(CameraController.Instance.Position.z - _lastChunkZ) < Game.Instance.DesignSettings.LoadDistance)
            {
                GenerateEnvironmentNotSync();
            }
        }
    }

    private void PoolPassedChunks()
    {
        // The list is copied and cleared, then chunks still in range are re-added. A chunk is
        // pooled once it lies more than DeactivateDistance behind the camera; for example, with
        // the camera at 500 and a distance of 100, a chunk at 380 is pooled.
        var instances = new List<EnvironmentChunk>(_envChunkInstances);

        _envChunkInstances.Clear();

        foreach (var chunk in instances)
        {
            if (CameraController.Instance.Position.z - chunk.Transform.position.z > Game.Settings.DeactivateDistance)
            {
                chunk.name += "_p";
                PoolChunk(chunk);
            }

            else
            {
                _envChunkInstances.Add(chunk);
            }
        }
    }

    private void PoolChunk(EnvironmentChunk chunk)
    {
        chunk.gameObject.SetActive(false);
        _envChunkPool.AddToPool(chunk.PrefabId.ToString(), chunk);
    }

    private void GenerateEnvironmentNotSync()
    {
        // Reads the type at the current index and then advances, unlike LoadEnvironmentForChunk,
        // which advances first.
        var lastEnvType = EnvChunkTypeSequence[_currentEnvChunkIndex];
        _currentEnvChunkIndex = (_currentEnvChunkIndex + 1) % EnvChunkTypeSequence.Count;

        var prevType = _lastEnvChunk == null ? lastEnvType : _lastEnvChunk.SecondHalfType;

        var prefab = GetEnvChunk(prevType, lastEnvType).DefaultIfEmpty(null).Single();
        
        if (prefab == null)
        {
            return;
        }

        var chunk = InstantiateChunk(prefab);
        chunk.name += "_F";
        chunk.Transform.parent = this.transform;
        // The origin goes one chunk length past the previous origin: with _lastChunkZ at 200 and a
        // size of 50, it lands at 250, which becomes the new _lastChunkZ.
        chunk.Transform.position = (_lastChunkZ + chunk.Size) * Vector3.forward;
        chunk.gameObject.SetActive(true);
        _envChunkInstances.Add(chunk);

        this._lastEnvChunk = chunk;

        _lastChunkZ = _lastEnvChunk.Transform.position.z;
        _lastChunkSize = _lastEnvChunk.Size;
    }

    public void LoadEnvironmentForChunk(Chunk chunk, float chunkZ = 0)
    {
        var size = chunk == null ? EnvChunkSize : chunk.Size;
        var minZ = chunk == null ? chunkZ : chunk.MinZ;
        var maxZ = chunk == null ? minZ + size : chunk.MaxZ;

        // A gameplay chunk that starts before the last placed scenery is already covered, unless
        // no batch has completed yet.
        if (chunk != null && _genNumber > 0 && minZ < _lastChunkZ)
        {
            return;
        }

        // Chunks with a specific environment keep the current sequence slot; all others move on to
        // the next type.
        if (chunk == null || !chunk.SpecificEnvironment)
        {
            _currentEnvChunkIndex = (_currentEnvChunkIndex + 1) % EnvChunkTypeSequence.Count;
        }

        var envType = EnvChunkTypeSequence[_currentEnvChunkIndex];

        var prevType = _lastEnvChunk == null ? envType : _lastEnvChunk.SecondHalfType;
        var currType = chunk != null && chunk.SpecificEnvironment ? chunk.EnvChunkType : envType;
        // A chunk of size 300 with an EnvChunkSize of 100 gets 3 scenery pieces; a chunk with a
        // specific environment gets 1.
        var divisionCount = chunk != null && chunk.SpecificEnvironment ? 1 : Mathf.RoundToInt(size / EnvChunkSize);

        // Bonus chunks are always split by size and start from type 1.
        if (chunk != null && chunk.BounusChunk)
        {
            divisionCount = Mathf.RoundToInt(size / EnvChunkSize);
            prevType = 1;
        }

        for (var i = 0; i < divisionCount; i++)
        {
            var secondHalfType = currType;

            // The last bonus piece ends in type 1, and the repository switches before its lookup,
            // so that piece comes from the new list.
            if (chunk != null && chunk.BounusChunk && i == divisionCount - 1)
            {
                secondHalfType = 1;
                SetNextEnvIndex();
                this.UpdateEnvRepo();
            }
            var prefab = GetEnvChunk(prevType, secondHalfType).DefaultIfEmpty(null).Single();

            if (prefab == null)
            {
                // A missing prefab ends the batch early, and _genNumber is not advanced.
                return;
            }

            var envChunk = InstantiateChunk(prefab);
            // Names record the batch and the piece; for example, _g3n2 is the second piece of
            // batch 3.
            envChunk.name += "_g" + _genNumber + "n" + (i + 1);

            if (chunk == null)
            {
                envChunk.name += "_POLICE";
            }

            envChunk.Transform.parent = this.transform;
            envChunk.Transform.position = (_lastChunkZ + envChunk.Size) * Vector3.forward;
            envChunk.gameObject.SetActive(true);

            _envChunkInstances.Add(envChunk);
            _lastEnvChunk = envChunk;
            _lastChunkZ = _lastEnvChunk.Transform.position.z;
            _lastChunkSize = _lastEnvChunk.Size;

            prevType = envChunk.SecondHalfType;
        }

        _genNumber++;
    }

    private EnvironmentChunk InstantiateChunk(EnvironmentChunk prefab)
    {
        // A pooled instance of the same prefab is reused when one is present; otherwise a new one
        // is made and tagged with the prefab's ID so it pools under that key later.
        var instance = _envChunkPool.GetAndRemoveInstance(prefab.GetInstanceID().ToString()).DefaultIfEmpty(null).Single();

        if (instance != null)
        {
            return instance;
        }

        var newInstance = Instantiate(prefab, Vector3.zero, Quaternion.identity);
        newInstance.PrefabId = prefab.GetInstanceID();
        return newInstance;
    }
}
