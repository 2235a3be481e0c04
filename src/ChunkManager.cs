/*
 * Streams level chunks along the z axis ahead of the camera and retires them once they fall
 * behind. Each frame Update runs UpdateChunkStates: active chunks are ticked, a new chunk is
 * instantiated when the last chunk's end is within LoadDistance, and loaded chunks move into
 * ActiveChunks once within ActiveDistance. FixedUpdate removes passed chunks. Chunks come from an
 * enumerator over a chunk set (ordered or shuffled levels, or a fixed competitive path), with a
 * one-shot picked prefab taking priority. When a set runs out, flags queue a boss fight or bonus
 * chunk before the next set is generated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Action = System.Action;

public class ChunkManager : SingletonMono<ChunkManager>
{
    #region Nested types
    /// <summary>
    /// Pairs a prefab with its position in the level's Variations array, so the picked variation
    /// index survives shuffling.
    /// </summary>
    private class ChunkVariation
    {
        public GameObject Prefab;
        public int Index;
    }
    public class ChunkPrefabInfo
    {
        public GameObject Prefab;
        /// <summary>
        /// Defaults to a coin flip per instance; competitive paths overwrite it with the recorded
        /// choice.
        /// </summary>
        public bool Mirror = UnityEngine.Random.value > .5f;
        public ChunkPrefabInfo(GameObject prefab)
        {
            Prefab = prefab;
        }
        /// <summary>
        /// Copied onto the instantiated Chunk's BounusChunk in GetNextChunk.
        /// </summary>
        public bool BonusChunk { get; set; }
        
    }
    /// <summary>
    /// One step of a competitive path: level index, variation index within that level, and whether
    /// to mirror.
    /// </summary>
    [Serializable]
    public class ChunkSelectionInfo
    {
        public int Level;
        public int Varitaion;
        public bool Mirror;
    }
    /// <summary>
    /// Index into DesignChunkSets of the set GetNextChunkSet returns next; it stops growing at the
    /// last set.
    /// </summary>
    private int _nextChunkSetIndex;
    #endregion
    #region Public Members
    public int TunnelChunkType;
    #endregion
    #region Private Members
    /// <summary>
    /// Yields prefabs for the current chunk set or competitive path; null before the first set is
    /// generated.
    /// </summary>
    private IEnumerator<ChunkPrefabInfo> _currentChunkGroup;
    List<Collider> _activeChunkColliders;
    #endregion
    #region Manager's members
    private bool _firstChunk = true;
    private Chunk _lastChunk;
    private float _lastChunkZ;
    
    #endregion
    /// <summary>
    /// Chunks already placed but still beyond ActiveDistance; ActivateProperChunks moves them into
    /// ActiveChunks.
    /// </summary>
    private List<Chunk> LoadedChunks = new List<Chunk>();
    private bool _loadingChunk;
    /// <summary>
    /// Set from the current set's HasBossFightAfter when its list is generated; LoadChunk turns it
    /// into _startBossFight once the set is exhausted.
    /// </summary>
    private bool _hadBossFightAfterChunkSet;
    private bool _startBossFight;
    private bool _hadBonusChunkAfter;
    /// <summary>
    /// Consumed by Update on the next frame, which queues the bonus prefab as the next picked
    /// chunk.
    /// </summary>
    private bool _startBonusChunk;
    private int _bonusChunkSetNumber;
    private int _previousChunkSetIndex = -1;
    /// <summary>
    /// One-shot prefab choice that GetNextChunk uses before the group enumerator, then clears.
    /// </summary>
    private ChunkPrefabInfo _pickdPrefabInfo;
    private ShuffleBag<BossfightType> _bossfightBag;
    private float _lastItemSpawnTime;


    public int ChunkNumber { get; set; }
    private DesignChunkSettings _chunkDesign { get { return Game.Settings.CurrentChunkDesign; } }
    private PrefabChunkStorage _trafficChunkStorage { get { return Game.Settings.ChunkStorage; } }

    public List<Chunk> ActiveChunks { get; set; }
    public bool ActiveColliderChanged { get; set; }

    /// <summary>
    /// Rebuilt only when ActiveColliderChanged is set or on first use, from every ChunkObject
    /// collider plus item spawn point colliders of chunks that have spawn points; callers get a
    /// fresh copy, so changing the returned list leaves the cache intact.
    /// </summary>
    public List<Collider> ActiveChunkColliders
    {
        get
        {
            if (ActiveColliderChanged || _activeChunkColliders == null)
            {
                ActiveColliderChanged = false;
                if (_activeChunkColliders == null)
                {
                    _activeChunkColliders = new List<Collider>(200);
                }
                else
                {
                    _activeChunkColliders.Clear();
                }
                for (int i = 0; i < ActiveChunks.Count; i++)
                {
                    Chunk activeChunk = ActiveChunks[i];
                    for (int j = 0; j < activeChunk.ChunkObjects.Count; j++)
                    {
                        ChunkObject chunkObject = activeChunk.ChunkObjects[j];
                        for (int k = 0; k < chunkObject.Colliders.Length; k++)
                        {
                            _activeChunkColliders.Add(chunkObject.Colliders[k]);
                        }
                    }
                }
                for (int i = 0; i < ActiveChunks.Count; i++)
                {
                    Chunk activeChunk = ActiveChunks[i];
                    if (activeChunk.HasSpawnPoint)
                    {
                        for (int k = 0; k < activeChunk.ItemSpawnPointColliders.Length; k++)
                        {
                            _activeChunkColliders.Add(activeChunk.ItemSpawnPointColliders[k]);
                        }
                    }
                }
            }
            var result = new List<Collider>(_activeChunkColliders.Capacity);
            result.AddRange(_activeChunkColliders);
            return result;
        }
    }

    /// <summary>
    /// Reads the design of the set most recently taken by GetNextChunkSet, unlike the field of
    /// similar name, which is cleared once the boss fight is queued; returns false before any set
    /// has been taken.
    /// </summary>
    bool HadBossFightAfterChunkSet
    {
        get
        {
            if (_previousChunkSetIndex < 0)
                return false;
            return _chunkDesign.DesignChunkSets[_previousChunkSetIndex].HasBossFightAfter;
        }
    }
    bool HadBonusChunkAfterChunkSet
    {
        get
        {
            if (_previousChunkSetIndex < 0)
                return false;
            return _chunkDesign.DesignChunkSets[_previousChunkSetIndex].HasBonusChunk;
        }
    }
    #region Manager's methods
    void Awake()
    {
        // Registers this instance with both singleton holders so callers using either one find it.
        Singleton<ChunkManager>.Instance = SingletonMono<ChunkManager>.Instance = this;

        ActiveChunks = new List<Chunk>();

        // Picks an endless design by player level only if none is set yet; Init selects again
        // regardless.
        if (Game.Settings.CurrentChunkDesign == null)
        {
            SelectEndlessChunk();

        }




        // These handlers run on messages from elsewhere; OnBossFightFinished is what turns a
        // pending bonus chunk into _startBonusChunk after a boss fight.
        Messaging.Game.Register(EventGame.BossFightFinished, OnBossFightFinished);
        Messaging.Game.Register(EventGame.PlayerCrashed, OnPlayerCrashed);
        Messaging.Game.Register(EventGame.GameStarted, OnGameStart);
    }

    /// <summary>
    /// Takes the endless design with the smallest MaxLevel that is still at least the player's
    /// level. Example: level 7 with MaxLevel values 5, 10 and 20 gives the 10 design. If the level
    /// exceeds every MaxLevel, the last entry of Game.Settings.EndlessChunkDesigns is used.
    /// </summary>
    public static void SelectEndlessChunk()
    {
        GameDesignSettings.LevelChunkDesign foundDesign = null;
        foreach (var levelChunkDesign in GameDesignSettings.Instance.EndlessChunkDesigns)
        {
            if (Game.StatsData.Level <= levelChunkDesign.MaxLevel)
            {
                if (foundDesign == null)
                {
                    foundDesign = levelChunkDesign;
                }
                else
                {
                    if (levelChunkDesign.MaxLevel < foundDesign.MaxLevel)
                    {
                        foundDesign = levelChunkDesign;
                    }
                }
            }
        }
        if (foundDesign == null)
        {
            foundDesign = Game.Settings.EndlessChunkDesigns.Last();
        }


        Game.Settings.CurrentChunkDesign = foundDesign.ChunkSettings;
    }
    private void OnGameStart()
    {
        if (SingletonMono<Game>.Instance.DesignSettings.GameMode == GameMode.Competetive)
        {
            GetCompetetiveChunks();
        }
    }
    /// <summary>
    /// During a boss fight LoadChunk returns before clearing _hadBonusChunkAfter, so the bonus
    /// chunk from that set is started here once the fight ends.
    /// </summary>
    void OnBossFightFinished()
    {
        _startBossFight = false;
        SingletonMono<Game>.Instance.BossFightRunning = false;
        if (_hadBonusChunkAfter)
        {
            _hadBonusChunkAfter = false;
            _startBonusChunk = true;
        }
    }

    void OnPlayerCrashed()
    {

    }

    void OnDestroy()
    {
        Singleton<ChunkManager>.Instance = null;
    }

    /// <summary>
    /// Stamps each stored prefab's Chunk with its level and variation indices, then builds the
    /// shuffled bag that GetNextChunk's boss fights draw their type from.
    /// </summary>
    public void Init()
    {
        SelectEndlessChunk();
        _chunkDesign.Initialize();


        for (int i = 0; i < _trafficChunkStorage.ChunkVariations.Length; i++)
        {
            var variation = _trafficChunkStorage.ChunkVariations[i];
            if (variation == null) continue;
            for (int j = 0; j < variation.Variations.Length; j++)
            {
                Chunk chunk = variation.Variations[j].GetComponent<Chunk>();
                chunk.Level = i;
                chunk.Variation = j;
            }
        }
        _bossfightBag = new ShuffleBag<BossfightType>(GameDesignSettings.Instance.BossfightTypes.Shuffle());
    }

    /// <summary>
    /// Order matters: states are updated first, so a boss fight starts only after
    /// RemovePassedChunks (FixedUpdate) and activation have emptied both chunk lists.
    /// </summary>
    void Update()
    {
        if (SingletonMono<Game>.Instance.Paused) return;
        if (!SingletonMono<Game>.Instance.GameStarted) return;

        UpdateChunkStates();
        if (!SingletonMono<Game>.Instance.BossFightRunning)
        {
            // Waiting for both lists to be empty lets the player clear the remaining traffic
            // before the fight begins.
            if (_startBossFight && ActiveChunks.Count + LoadedChunks.Count == 0)
            {
                StartBossFight();
            }
        }
        if (_startBonusChunk)
        {
            StartBonusChunk();
        }
    }

    /// <summary>
    /// Sets the picked prefab instead of loading directly; the next LoadChunk call places it via
    /// GetNextChunk ahead of the group enumerator.
    /// </summary>
    void StartBonusChunk()
    {
        _startBonusChunk = false;
        _pickdPrefabInfo = new ChunkPrefabInfo(GetTrafficChunkPrefabFromLevel(_bonusChunkSetNumber, 1).First());
        _pickdPrefabInfo.BonusChunk = true;
    }

    public void LoadTutorialChunk()
    {
        _pickdPrefabInfo = new ChunkPrefabInfo(GetTrafficChunkPrefabFromLevel(_chunkDesign.TutorialChunkNumber, 1).First());
    }

    /// <summary>
    /// While the game is stopping, chunk generation is switched off; after a crash all chunks slide
    /// forward instead of being ticked, and no chunks are loaded or activated.
    /// </summary>
    private void UpdateChunkStates()
    {
        if (SingletonMono<Game>.Instance.InTransitionToStopState)
        {
            Singleton<EnvironmentLoader>.Instance.GameChunkGenerating = false;
            if(Player.Instance.Crashed)
                MoveOutLoadedChunks();
            else
                TickActiveChunks();
        }
        else
        {
            TickActiveChunks();
            LoadNextChunk();
            ActivateProperChunks();
        }

    }

    void FixedUpdate()
    {
        RemovePassedChunks();
    }

    private void TickActiveChunks()
    {
        foreach (Chunk activeChunk in ActiveChunks)
        {
            activeChunk.OnUpdate();
        }
    }

    /// <summary>
    /// GameChunkGenerating stays true only when none of the stop conditions below apply; every
    /// early return clears it.
    /// </summary>
    private void LoadNextChunk()
    {
        Singleton<EnvironmentLoader>.Instance.GameChunkGenerating = true;

        if (!SingletonMono<Game>.Instance.GameStarted)
        {
            Singleton<EnvironmentLoader>.Instance.GameChunkGenerating = false;
            return;
        }
        if(SingletonMono<Game>.Instance.BossFightRunning || _startBossFight || Singleton<Game>.Instance.InTransitionToStopState)
        {
            Singleton<EnvironmentLoader>.Instance.GameChunkGenerating = false;
            return;
        }
        // Loads one chunk per frame while the gap between the last chunk's end and the camera is
        // under LoadDistance. Example: end at 300, camera at 150, LoadDistance 200 gives a gap of
        // 150, so a chunk loads.
        if (Singleton<EnvironmentLoader>.Instance.LastCunkZ - CameraController.Instance.Transform.position.z < Game.Settings.LoadDistance)
        {
            LoadChunk();
        }
    }

    /// <summary>
    /// Advances the group and stores its current entry as the picked prefab, so GetNextChunk uses
    /// it directly.
    /// </summary>
    bool PickChunkGroupFront()
    {
        bool canMoveNext = _currentChunkGroup.MoveNext();
        if (canMoveNext)
        {
            _pickdPrefabInfo = _currentChunkGroup.Current;
        }
        return canMoveNext;
    }

    /// <summary>
    /// The very first chunk skips the group check and goes straight to GetNextChunk, which builds
    /// the first set.
    /// </summary>
    private void LoadChunk()
    {
        _loadingChunk = true;

        if (!_firstChunk)
        {
            if (_currentChunkGroup == null || !PickChunkGroupFront())
            {
                // An exhausted set with a boss fight loads nothing; LoadNextChunk then stops
                // loading because _startBossFight is set, and Update waits for the lists to drain.
                if (_hadBossFightAfterChunkSet)
                {
                    _startBossFight = true;
                    _hadBossFightAfterChunkSet = false;
                    return;
                }
                if (_hadBonusChunkAfter)
                {
                    _hadBonusChunkAfter = false;
                    // The bonus chunk is queued when the previous set had no boss fight or the
                    // player passed the last one; otherwise the flag is dropped and the next set
                    // loads.
                    if (!HadBossFightAfterChunkSet || Player.Instance.LastBossFightPassed)
                    {
                        _startBonusChunk = true;
                        return;
                    }
                }

                // Load next chunk set
            } 
        }

        Chunk chunk = GetNextChunk();
        if (chunk != null)
        {
            chunk.Initialize();
            _lastChunk = chunk;
            // Placed at EnvironmentLoader's last chunk end, after Initialize has run on the new
            // instance.
            chunk.Place(Singleton<EnvironmentLoader>.Instance.LastCunkZ);
            LoadedChunks.Add(chunk);
            _lastChunkZ = _lastChunk.MaxZ;
        }

        _loadingChunk = false;

        _firstChunk = false;

    }

    public void StartBossFight()
    {
        SingletonMono<Game>.Instance.BossFightRunning = true;
        AudioManager.Instance.PlayFx(SingletonScriptable<AudioDataBase>.Instance.GetClip(AudioTypeName.BossfightStart), false);

        Player.Instance.StopAllItems();
        StartCoroutine(StartBossFightContinueCo());

    }

    /// <summary>
    /// The one-second delay follows the start sound; the type is drawn from the shuffle bag, and
    /// the pending boss flags are cleared before the matching Police fight starts and
    /// BossFightStarted is fired.
    /// </summary>
    IEnumerator StartBossFightContinueCo()
    {
        yield return new WaitForSeconds(1);
        SingletonMono<Game>.Instance.BossFightStartTime = Game.time;
        SingletonMono<Game>.Instance.BossFightType = _bossfightBag.Next();
        _startBossFight = false;
        _hadBossFightAfterChunkSet = false;


        switch (SingletonMono<Game>.Instance.BossFightType)
        {
            case BossfightType.Helicopter:
                Police.Instance.HelicopterBossFight.StartBossFightEvent();
                break;
            case BossfightType.FrontPolice:
                Police.Instance.StartFrontPoliceBossFight();
                break;
            case BossfightType.BackPolice:
                Police.Instance.StartBackPoliceBossFight();
                break;
        }

        Messaging.Game.Fire(EventGame.BossFightStarted);
    }

    private void ActivateProperChunks()
    {
        // Iterates a copy because chunks are removed from LoadedChunks inside the loop.
        List<Chunk> loadedList = new List<Chunk>(LoadedChunks);
        foreach (Chunk chunk in loadedList)
        {
            // Activates once the chunk's near edge is within ActiveDistance of the camera;
            // Configure runs before it joins ActiveChunks and OnActivate after.
            if (chunk.MinZ - CameraController.Instance.Transform.position.z < Game.Settings.ActiveDistance)
            {
                LoadedChunks.Remove(chunk);
                chunk.Configure();
                ActiveChunks.Add(chunk);
                SingletonMono<ChunkManager>.Instance.ActiveColliderChanged = true;
                chunk.OnActivate();
            }
        }
    }

    /// <summary>
    /// Rate-limited: only after SuperItemSpawnInterval has passed since the last spawn does the
    /// chunk's SpawnItemChance roll, and only a successful roll resets the timer.
    /// </summary>
    private void CheckForSuperItemSpawn(Chunk chunk)
    {
        if (Game.time - _lastItemSpawnTime > Game.Settings.UpgradeDefinition.ItemLevelSetting.SuperItemSpawnInterval)
        {
            bool spawn = UnityEngine.Random.value < chunk.SpawnItemChance;
            if (spawn)
            {
                chunk.SpawnSuperItem(Collectible.GetRandomSuperItem());
                _lastItemSpawnTime = Game.time;
            }
        }
    }

    /// <summary>
    /// Removes at most one chunk per physics step: the active chunk with the smallest z, once the
    /// camera is DeactivateDistance past the later of its last object and its MaxZ.
    /// </summary>
    private void RemovePassedChunks()
    {

        Chunk firstChunk = GetFirstChunk();
        if (firstChunk == null) return;

        if (CameraController.Instance.Transform.position.z - Mathf.Max(firstChunk.LastObjectZ, firstChunk.MaxZ) > Game.Settings.DeactivateDistance)
        {
            ActiveChunks.Remove(firstChunk);
            SingletonMono<ChunkManager>.Instance.ActiveColliderChanged = true;
            firstChunk.OnReset();
        }
    }

    /// <summary>
    /// Pushes every active and loaded chunk forward at the crash speed, scaled from 1x to 1.5x by
    /// GameFollowWeight (0.5 gives 1.25x).
    /// </summary>
    void MoveOutLoadedChunks()
    {
        List<Chunk> allLoadedChunks = new List<Chunk>(ActiveChunks);
        allLoadedChunks.AddRange(LoadedChunks);
        foreach (Chunk chunk in allLoadedChunks)
        {
            chunk.Transform.position +=
                (Time.deltaTime * Player.Instance.OnCrashSpeed * Vector3.forward * Mathf.Lerp(1f, 1.5f, SingletonMono<Game>.Instance.GameFollowWeight));
        }
    }

    /// <summary>
    /// Rebuilds the fixed competitive path from the design settings; the returned enumerator sits
    /// before its first element, so callers must MoveNext before reading Current.
    /// </summary>
    public void GetCompetetiveChunks()
    {
        var curChunkInfos = new List<ChunkPrefabInfo>();

        var path = SingletonMono<Game>.Instance.DesignSettings.CompetetiveGameInfo.Path;
        foreach (var chunkSelectionInfo in path)
        {
            curChunkInfos.Add(new ChunkPrefabInfo(_trafficChunkStorage.ChunkVariations[chunkSelectionInfo.Level].Variations[chunkSelectionInfo.Varitaion]) { Mirror = chunkSelectionInfo.Mirror });
        }
        _currentChunkGroup = curChunkInfos.GetEnumerator();
    }

    /// <summary>
    /// Picks the picked prefab if set, else the group's current entry, starting a new set or path
    /// when none is left, then instantiates it 1000 units back, parents it to Game, and mirrors it
    /// if flagged.
    /// </summary>
    public Chunk GetNextChunk()
    {

        if (NoChunkLeft)
        {
            // Get next chunk group
            if (GameDesignSettings.Instance.GameMode == GameMode.Competetive)
            {
                GetCompetetiveChunks();
                _currentChunkGroup.MoveNext();
            }
            else
            {
                _currentChunkGroup = GenerateNextChunkList(GetNextChunkSet()).GetEnumerator();

                _currentChunkGroup.MoveNext();
            }


        }

        var prefabInfo = _pickdPrefabInfo ?? _currentChunkGroup.Current;
        _pickdPrefabInfo = null;

        GameObject gameObject = Instantiate(prefabInfo.Prefab, Vector3.back * 1000f, Quaternion.identity);
        gameObject.transform.parent = SingletonMono<Game>.Instance.Transform;
        // Prefixes the running chunk count with two digits; ChunkNumber 7 becomes "08" followed by
        // the prefab name.
        gameObject.name = (++ChunkNumber).ToString("D2") + gameObject.name;
        Chunk chunk = gameObject.GetComponent<Chunk>();
        chunk.BounusChunk = prefabInfo.BonusChunk;

        if (prefabInfo.Mirror)
        {
            MirrorChunk(chunk);
        }


        return chunk;
    }

    /// <summary>
    /// Reading this advances the group enumerator when no prefab is picked, so when it returns
    /// false, Current already holds the next entry.
    /// </summary>
    private bool NoChunkLeft
    {
        get { return _pickdPrefabInfo == null && (_currentChunkGroup == null || !_currentChunkGroup.MoveNext()); }
    }


    /// <summary>
    /// Returns the set at _nextChunkSetIndex and records it as previous; the index stops at the
    /// last set, so with three sets the order is 0, 1, 2, 2, 2.
    /// </summary>
    private DesignChunkSet GetNextChunkSet()
    {
        var nextSet = _chunkDesign.DesignChunkSets[_nextChunkSetIndex];
        _previousChunkSetIndex = _nextChunkSetIndex;
        _nextChunkSetIndex++;
        if (_nextChunkSetIndex > _chunkDesign.DesignChunkSets.Length - 1)
            _nextChunkSetIndex = _chunkDesign.DesignChunkSets.Length - 1;

        return nextSet;
    }
    /// <summary>
    /// Builds a random path from one shuffled set: a variation per level and a mirror flag that is
    /// true when both random values fall on the same side of 0.5 (0.7 and 0.9 give 0.2 × 0.4 &gt;
    /// 0). A goal record of zero or less becomes 300.
    /// </summary>
    public CompetetiveGameInfo CreateCompetetiveGameInfo()
    {
        var path = new List<ChunkSelectionInfo>();

        var chunkSet = _chunkDesign.DesignChunkSets.Shuffle().First();
        var levelNumbers = chunkSet.RandomLevel ? GetRandomLevelNumberList(chunkSet) : GetSequentialLevelNumberList(chunkSet);

        foreach (var level in levelNumbers)
        {
            path.Add(new ChunkSelectionInfo() { Level = level, Varitaion = UnityEngine.Random.Range(0, _trafficChunkStorage.ChunkVariations[level].Variations.Length), Mirror = ((UnityEngine.Random.value - .5f) * (UnityEngine.Random.value - .5f)) > 0 });
        }

        return new CompetetiveGameInfo() { Path = path, GoalRecord = chunkSet.CompetitiveGoalRecord > 0? chunkSet.CompetitiveGoalRecord : 300 };
    }

    /// <summary>
    /// Records this set's boss and bonus settings when enumeration begins, then yields one prefab
    /// per level number, each picked lazily as LoadChunk advances.
    /// </summary>
    private IEnumerable<ChunkPrefabInfo> GenerateNextChunkList(DesignChunkSet chunkSet)
    {
        _hadBossFightAfterChunkSet = chunkSet.HasBossFightAfter;
        _hadBonusChunkAfter = chunkSet.HasBonusChunk;
        _bonusChunkSetNumber = chunkSet.BonusChunkType;
        var levelList = chunkSet.RandomLevel ? GetRandomLevelNumberList(chunkSet) : GetSequentialLevelNumberList(chunkSet);
        
        foreach (int level in levelList)
        {
            var chunkPrefabs = GetTrafficChunkPrefabFromLevel(level, 1);
            foreach (var chunkPrefab in chunkPrefabs)
            {
                yield return new ChunkPrefabInfo(chunkPrefab);
            }
        }


        yield break;
    }

    /// <summary>
    /// Deals level numbers round-robin, one from each entry with count left per pass, while the
    /// size is above zero. Example: (level 2, count 2) and (level 5, count 1) with size 3 gives 2,
    /// 5, 2.
    /// </summary>
    List<int> GetSequentialLevelNumberList(DesignChunkSet chunkSet)
    {
        var result = new List<int>();
        // The tuple here is mutable, so decrementing y tracks how much of each entry remains.
        var levelCounter = chunkSet.ChunkSetSettings.Select(setElement => new Tuple<int>(setElement.Level, setElement.Count)).ToList();
        int size = chunkSet.Size;
        while (size > 0)
        {
            foreach (var tuple in levelCounter)
            {
                if (tuple.y > 0)
                {
                    result.Add(tuple.x);
                    tuple.y--;
                    size--;
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Merges the counts of entries that share a level, then passes each level with its summed
    /// count into a shuffle bag and draws Size level numbers from it.
    /// </summary>
    List<int> GetRandomLevelNumberList(DesignChunkSet chunkSet)
    {
        var counterTable = new Dictionary<int, int>(chunkSet.ChunkSetSettings.Length);
        foreach (var setElement in chunkSet.ChunkSetSettings)
        {
            if (counterTable.ContainsKey(setElement.Level))
                counterTable[setElement.Level] += setElement.Count;
            else counterTable[setElement.Level] = setElement.Count;
        }

        var result = new List<int>();
        int maxLevel = counterTable.Keys.Max();

        var distributeTable = new ShuffleBag<int>(counterTable.Count);
        foreach (var kvp in counterTable)
        {
            distributeTable.AddEntity(kvp.Key, kvp.Value);
        }
        distributeTable.ShuffleEntities();

        for (int i = 0; i < chunkSet.Size; i++)
        {
            result.Add(distributeTable.Next());
        }


        return result;
    }

    /// <summary>
    /// Left untouched while the tutorial runs. Negates the local x of direct children (except
    /// variable-speed obstacles) and of item spawn points, then handles variable-speed obstacles
    /// separately.
    /// </summary>
    private void MirrorChunk(Chunk chunk)
    {
        if (SingletonMono<Game>.Instance.TutorialRunning) return;
        chunk.name = chunk.name + "_Mirrored";

        Transform chunkTrans = chunk.Transform;
        for (int i = 0; i < chunkTrans.childCount; i++)
        {
            Transform chunkObject = chunkTrans.GetChild(i);
            if (chunkObject.GetComponent<VariableSpeedObstacle>())
                continue;
            chunkObject.localPosition = chunkObject.localPosition.SetAxisValue(0, -chunkObject.localPosition.x);
        }
        if (chunk.HasSpawnPoint)
        {
            foreach (Transform spawnPoint in chunk.ItemSpawnPointsRoot)
            {
                spawnPoint.localPosition = spawnPoint.localPosition.SetAxisValue(0, -spawnPoint.localPosition.x);
            }
        }

        VariableSpeedObstacle[] variableSpeedObstacles = chunk.GetComponentsInChildren<VariableSpeedObstacle>();
        foreach (var variableSpeedObstacle in variableSpeedObstacles)
        {
            if (!variableSpeedObstacle.StaticObstacle)
            {
                // Moving obstacles are turned around when EndZ is about zero or they move
                // sideways.
                if (Mathf.Approximately(variableSpeedObstacle.EndZ, 0) || Mathf.Abs(variableSpeedObstacle.MovementDirection.x) > 0)
                {
                    variableSpeedObstacle.Transform.Rotate(0, 180, 0);
                }
            }
            variableSpeedObstacle.MovementDirection.Scale(Vector3.left);
            variableSpeedObstacle.Transform.localPosition = variableSpeedObstacle.Transform.localPosition.SetAxisValue(0, -variableSpeedObstacle.Transform.localPosition.x);

            // Negating the x scale flips the model itself for obstacles that opt in.
            if (variableSpeedObstacle.OnMirrorInvertModel)
                variableSpeedObstacle.Transform.localScale = variableSpeedObstacle.Transform.localScale.SetAxisValue(0, -variableSpeedObstacle.Transform.localScale.x);
        }
       

    }

    /// <summary>
    /// Yields nothing for an out-of-range level. For each of count picks, draws up to
    /// Variations.Length times from a shuffled bag for one with no speed limit or whose range
    /// contains the player's raw speed, otherwise taking one more draw as is.
    /// </summary>
    private IEnumerable<GameObject> GetTrafficChunkPrefabFromLevel(int level, int count)
    {
        var storage = _trafficChunkStorage;
        if (level < 0 || level >= storage.ChunkVariations.Length) yield break;

        PrefabChunkVariation chunkLevel = storage.ChunkVariations[level];

        for (int i = 0; i < count; i++)
        {
            ShuffleBag<ChunkVariation> chunkVariationBag = new ShuffleBag<ChunkVariation>(chunkLevel.Variations.Select((p, index) => new ChunkVariation() { Prefab = p, Index = index }).Shuffle());
            GameObject chunkPrefab = null;
            int j = 0;
            while (chunkPrefab == null && j < chunkLevel.Variations.Length)
            {
                var variation = chunkVariationBag.Next();
                var prefab = variation.Prefab;
                Chunk chunk = prefab.GetComponent<Chunk>();
                // Writes the level and variation onto the prefab's Chunk, so instances created
                // from it carry them.
                chunk.Level = level;
                chunk.Variation = variation.Index;
                if (chunk.SpeedLimit)
                {
                    if (chunk.SpeedLimitRange.Min <= Player.Instance.SpeedRaw && Player.Instance.SpeedRaw <= chunk.SpeedLimitRange.Max)
                    {
                        chunkPrefab = prefab;
                    }
                }
                else
                {
                    chunkPrefab = prefab;
                }
                j++;
            }
            if (chunkPrefab == null)
            {
                var variation = chunkVariationBag.Next();
                var prefab = variation.Prefab;
                Chunk chunk = prefab.GetComponent<Chunk>();
                chunk.Level = level;
                chunk.Variation = variation.Index;
                chunkPrefab = prefab;
            }
            yield return chunkPrefab;
        }
        yield break;
    }

    /// <summary>
    /// Picks the active chunk with the smallest z position; returns null when none are active.
    /// </summary>
    private Chunk GetFirstChunk()
    {
        Chunk result = null;
        float minZ = float.MaxValue;
        foreach (Chunk chunk in ActiveChunks)
        {
            if (chunk.Transform.position.z < minZ)
            {
                minZ = chunk.Transform.position.z;
                result = chunk;
            }
        }

        return result;
    }
    /// <summary>
    /// Resets and clears both active and loaded chunks and flags the collider cache for rebuild.
    /// </summary>
    public void CleanResetChunks()
    {
        _lastChunk = null;
        foreach (Chunk chunk in ActiveChunks)
        {
            if (chunk == _lastChunk) continue;
            chunk.OnReset();
        }
        ActiveChunks.Clear();
        SingletonMono<ChunkManager>.Instance.ActiveColliderChanged = true;

        foreach (Chunk chunk in LoadedChunks)
        {
            chunk.OnReset();
        }
        LoadedChunks.Clear();
    }

    #endregion
}
