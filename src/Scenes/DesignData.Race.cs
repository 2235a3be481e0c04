/*
 * FillRace first registers a builder for every race prefab under its path, then fills
 * GameDesignSettings from those paths through Asset, so registration has to come before any
 * lookup. The static tables TrafficTypes, EnvTypes and SuperItems drive both the registration and
 * the lookups, so a name added to one side is found on the other. Road chunks are built from small
 * helpers: RoadChunk makes the chunk and its boundary, Obstacle places a traffic object in a lane,
 * and Coins, OvertakePoints and TutorialPointAt hang collectibles, overtake triggers and tutorial
 * stops under an obstacle. BuildChunkStorage reads the chunks back by level and variation, in the
 * counts registered.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// The race's design data and prefabs in their plainest working form: road chunks with traffic
/// (obstacle classes), coins, super items, overtake points, jump platforms and tutorial points; the
/// chunk storage and designs (endless, online), object types and damages, the overtake sprites, the
/// traffic car models the ObjectPool keeps, the scenery chunks, the boss fights' platform and block,
/// the health line, the race's AudioManager and the online race's NetworkPlayerReplica. (Police settings, super item levels, booster prices and the
/// end screen's offers and map points are in DesignData.cs.)
/// </summary>
public static partial class DesignData
{
    public const string RacePrefabs = "Prefabs/Race/";
    public const string AudioManagerPath = RacePrefabs + "AudioManager";
    public const string HealthLinePath = RacePrefabs + "HealthLine";
    public const string HeliPlatformPath = RacePrefabs + "HeliPlatform";
    public const string HeliBlockPath = RacePrefabs + "HeliBlock";
    /// <summary>
    /// Unlike the other paths, the replica's path has no RacePrefabs prefix.
    /// </summary>
    public const string NetworkPlayerReplicaPath = "NetworkPlayerReplica";

    /// <summary>Length of a scenery chunk; the CSV settings' EnvChunkSize must match it.</summary>
    public const float EnvPieceLength = 30f;
    /// <summary>The scenery type every road chunk asks for (Chunk.EnvChunkType's default) and the type
    /// bonus chunks start and end on.</summary>
    public const int RoadEnvType = 101, BonusEnvType = 1;

    /// <summary>The scenery pieces by their first and second half types.</summary>
    static readonly int[][] EnvTypes =
    {
        new[] { RoadEnvType, RoadEnvType }, new[] { BonusEnvType, RoadEnvType },
        new[] { RoadEnvType, BonusEnvType }, new[] { BonusEnvType, BonusEnvType }
    };

    /// <summary>
    /// The traffic collider box is 1.5 high with its centre at 0.75, so it stands on the road from
    /// y 0 to 1.5; the overtake and tutorial triggers reuse its centre and height.
    /// </summary>
    static readonly Vector3 CarColliderCenter = new Vector3(0f, 0.75f, 0f);
    static readonly Vector3 CarColliderSize = new Vector3(1.8f, 1.5f, 4f);

    /// <summary>Traffic models by the ObjectType.TypeName they stand for: category and sub type index
    /// into ObjectTypeDefinition.</summary>
    static readonly string[][] TrafficTypes =
    {
        new[] { "Sedan", "Hatchback" },
        new[] { "Truck", "Bus" },
        new[] { "Barrier", "Ramp" }
    };

    /// <summary>
    /// Each super item gets a prefab at Item/NAME built from a blank model named "Item" + NAME +
    /// "Model"; the seven item prefab fields in FillRace read them by the same path.
    /// </summary>
    static readonly SuperItem[] SuperItems =
    {
        SuperItem.Invincibility, SuperItem.Nitro, SuperItem.DistanceBooster, SuperItem.Health,
        SuperItem.PoliceTransform, SuperItem.Gem, SuperItem.Roller
    };

    static partial void FillRace(GameDesignSettings settings)
    {
        // Must run first: every Asset call below and in BuildChunkStorage reads a prefab these
        // builders register.
        RegisterRacePrefabs();

        settings.TrafficCarColliderCenter = CarColliderCenter;
        settings.TrafficCarColliderSize = CarColliderSize;
        // The defaults equal the hard and soft damage BuildObjectTypes gives the car and static
        // categories (20 and 10).
        settings.DefaultHardDamage = 20;
        settings.DefaultSoftDamage = 10;
        // A run's record is the distance driven times the car rate (about 10, see Game.XP) and this scaler.
        settings.DistanceScaler = 0.1f;
        settings.ObjectTypeDefinition = BuildObjectTypes();

        settings.ChunkStorage = BuildChunkStorage();
        // Two endless designs, with MaxLevel 5 and 1000. The rookie design's first set runs two
        // level-1 chunks and one level-2 chunk without RandomLevel, with a boss fight and a bonus
        // chunk; its second has RandomLevel and a boss fight but no bonus, with one level-1 and
        // two level-2 chunks. The pro design's first set has all three flags with one level-1 and
        // two level-2 chunks, its second three level-2 chunks with RandomLevel and a boss fight.
        settings.EndlessChunkDesigns = new[]
        {
            new GameDesignSettings.LevelChunkDesign
            {
                MaxLevel = 5,
                ChunkSettings = ChunkDesign("EndlessChunkDesign.Rookie",
                    ChunkSet(false, true, true, Element(1, 2), Element(2, 1)),
                    ChunkSet(true, true, false, Element(1, 1), Element(2, 2)))
            },
            new GameDesignSettings.LevelChunkDesign
            {
                MaxLevel = 1000,
                ChunkSettings = ChunkDesign("EndlessChunkDesign.Pro",
                    ChunkSet(true, true, true, Element(1, 1), Element(2, 2)),
                    ChunkSet(true, true, false, Element(2, 3)))
            }
        };
        // The online design has one set with RandomLevel, boss fight and bonus chunk all off: two
        // level-1 and two level-2 chunks.
        settings.NetChunkDesign = ChunkDesign("NetChunkDesign", ChunkSet(false, false, false, Element(1, 2), Element(2, 2)));

        settings.SmallCoinPrefab = Asset(RacePrefabs + "Coin/Small");
        settings.BigCoinPrefab = Asset(RacePrefabs + "Coin/Big");
        settings.ItemNitroPrefab = Asset(ItemPath(SuperItem.Nitro));
        settings.ItemDistanceBoosterPrefab = Asset(ItemPath(SuperItem.DistanceBooster));
        settings.ItemIniviniciblityPrefab = Asset(ItemPath(SuperItem.Invincibility));
        settings.ItemPoliceTransformPrefab = Asset(ItemPath(SuperItem.PoliceTransform));
        settings.ItemHealthPrefab = Asset(ItemPath(SuperItem.Health));
        settings.ItemGemPrefab = Asset(ItemPath(SuperItem.Gem));
        settings.ItemRollerPrefab = Asset(ItemPath(SuperItem.Roller));
        settings.SuperItemPrefabTable = null;

        // Three groups of overtake sprite names; the chunks below give their overtake points types
        // 0 and 1.
        settings.OvertakesSpriteNames = new[]
        {
            new GameDesignSettings.OvertakeSpriteNames { SpriteNames = new[] { "Overtake_Close", "Overtake_Nice" } },
            new GameDesignSettings.OvertakeSpriteNames { SpriteNames = new[] { "Overtake_Perfect" } },
            new GameDesignSettings.OvertakeSpriteNames { SpriteNames = new[] { "Overtake_Police" } }
        };
    }

    // ---------------------------------------------------------------- lookups for the race scene

    public static GameObject Asset(string path)
    {
        return (GameObject)EngineLoop.Asset(path);
    }

    /// <summary>The traffic models the race's ObjectPool keeps, each named by its type name.</summary>
    public static GameObject[] TrafficModels()
    {
        // Category by category, sub type by sub type: Sedan, Hatchback, Truck, Bus, Barrier, Ramp,
        // the six models registered under Traffic/NAME.
        var models = new List<GameObject>();
        foreach (var category in TrafficTypes)
            foreach (var typeName in category)
                models.Add(Asset(RacePrefabs + "Traffic/" + typeName));
        return models.ToArray();
    }

    /// <summary>The scenery chunks: a road piece and the pieces that lead into and out of a bonus chunk.</summary>
    public static List<EnvironmentChunk> EnvironmentChunks()
    {
        var chunks = new List<EnvironmentChunk>();
        // One chunk per EnvTypes row, in that order: road and road, first half bonus then road,
        // road then bonus, and bonus and bonus.
        foreach (var types in EnvTypes)
            chunks.Add(Asset(EnvPath(types[0], types[1])).GetComponent<EnvironmentChunk>());
        return chunks;
    }

    /// <summary>
    /// For example ItemPath(SuperItem.Nitro) gives "Prefabs/Race/Item/Nitro", EnvPath(101, 1) gives
    /// "Prefabs/Race/Env/101_1" and ChunkPath(2, 1) gives "Prefabs/Race/Chunk/L2V1".
    /// </summary>
    static string ItemPath(SuperItem item) { return RacePrefabs + "Item/" + item; }
    static string EnvPath(int first, int second) { return RacePrefabs + "Env/" + first + "_" + second; }
    static string ChunkPath(int level, int variation) { return RacePrefabs + "Chunk/L" + level + "V" + variation; }

    // ---------------------------------------------------------------- prefabs

    static void RegisterRacePrefabs()
    {
        foreach (var category in TrafficTypes)
            foreach (var typeName in category)
            {
                // Each closure gets its own copy of the name, so each path builds its own model.
                var name = typeName;
                EngineLoop.RegisterAsset(RacePrefabs + "Traffic/" + name, () => Model(name));
            }
        EngineLoop.RegisterAsset(RacePrefabs + "Coin/Small", () => Model("CoinSmall"));
        EngineLoop.RegisterAsset(RacePrefabs + "Coin/Big", () => Model("CoinBig"));
        foreach (var item in SuperItems)
        {
            var name = "Item" + item + "Model";
            EngineLoop.RegisterAsset(ItemPath(item), () => Model(name));
        }
        foreach (var types in EnvTypes)
        {
            // The two types are copied out of the row so the closure captures plain values.
            int first = types[0], second = types[1];
            EngineLoop.RegisterAsset(EnvPath(first, second), () => EnvChunk(first, second));
        }
        // The chunk paths match BuildChunkStorage's counts {1, 2, 2, 1}: level 0 holds the
        // tutorial, levels 1 and 2 two variations each, and level 3 the bonus chunk, which is the
        // BonusChunkType every ChunkSet names.
        EngineLoop.RegisterAsset(ChunkPath(0, 0), TutorialChunk);
        EngineLoop.RegisterAsset(ChunkPath(1, 0), TrafficChunkA);
        EngineLoop.RegisterAsset(ChunkPath(1, 1), TrafficChunkB);
        EngineLoop.RegisterAsset(ChunkPath(2, 0), JumpChunk);
        EngineLoop.RegisterAsset(ChunkPath(2, 1), HeavyTrafficChunk);
        EngineLoop.RegisterAsset(ChunkPath(3, 0), BonusChunk);
        // The heli platform is tagged as a jump platform and the heli block as a block collider;
        // only their tags and box sizes differ.
        EngineLoop.RegisterAsset(HeliPlatformPath, () => Block("HeliPlatform", TagNames.JumpPlatform.ToString(), new Vector3(2.6f, 0.6f, 4f)));
        EngineLoop.RegisterAsset(HeliBlockPath, () => Block("HeliBlock", TagNames.BlockCollider.ToString(), new Vector3(2f, 1.5f, 2f)));
        EngineLoop.RegisterAsset(HealthLinePath, HealthLine);
        EngineLoop.RegisterAsset(AudioManagerPath, AudioManagerPrefab);
        EngineLoop.RegisterAsset(NetworkPlayerReplicaPath, NetworkPlayerReplicaPrefab);
    }

    /// <summary>A blank model: the pools key their instances by its name.</summary>
    static GameObject Model(string name)
    {
        return new GameObject(name);
    }

    static GameObject EnvChunk(int first, int second)
    {
        var go = new GameObject("Env_" + first + "_" + second);
        var chunk = go.AddComponent<EnvironmentChunk>();
        chunk.FirstHalfType = first;
        chunk.SecondHalfType = second;
        // The End child marks the far end of the piece, EnvPieceLength (30) ahead of its start.
        SceneKit.Node("End", go.transform).transform.localPosition = Vector3.forward * EnvPieceLength;
        return go;
    }

    static GameObject Block(string name, string tag, Vector3 size)
    {
        var go = new GameObject(name) { tag = tag };
        var box = go.AddComponent<BoxCollider>();
        box.size = size;
        // Centring the box at half its height puts its bottom on the ground: the 0.6-high platform
        // gets a centre at y 0.3.
        box.center = Vector3.up * size.y * 0.5f;
        return go;
    }

    static GameObject HealthLine()
    {
        var go = new GameObject("HealthLine");
        var line = go.AddComponent<PlayerHealthLine>();
        line.Transform = go.transform;
        line.Double = SceneKit.Sprite("Double", go.transform, "HealthLineDouble").gameObject;
        line.On = SceneKit.Sprite("On", go.transform, "HealthLineOn").gameObject;
        line.Off = SceneKit.Sprite("Off", go.transform, "HealthLineOff").gameObject;
        line.LeftBack = SceneKit.Sprite("LeftBack", go.transform, "HealthLineBack").gameObject;
        line.RightBack = SceneKit.Sprite("RightBack", go.transform, "HealthLineBack").gameObject;
        // The health line prefab is kept inactive.
        go.SetActive(false);
        return go;
    }

    static GameObject AudioManagerPrefab()
    {
        // The race's own AudioManager, built like the boot scene's but without SimultaneousPlay on
        // the ambient player and without a MusicManager.
        var go = new GameObject("AudioManager");
        var manager = go.AddComponent<AudioManager>();
        manager.AmbientPlayer = SceneKit.Node<AudioPlayer>("AmbientPlayer", go.transform);
        manager.AmbientPlayer.Loop = true;
        manager.FXPlayer = SceneKit.Node<AudioPlayer>("FXPlayer", go.transform);
        manager.MasterMixer = new AudioMixer { name = "MasterMixer" };
        manager.MusicGroup = new AudioMixerGroup { name = "Music", audioMixer = manager.MasterMixer };
        manager.FXGroup = new AudioMixerGroup { name = "FX", audioMixer = manager.MasterMixer };
        return go;
    }

    static GameObject NetworkPlayerReplicaPrefab()
    {
        var go = new GameObject("NetworkPlayerReplica");
        go.AddComponent<PhotonView>();
        go.AddComponent<NetworkPlayerReplica>();
        return go;
    }

    // ---------------------------------------------------------------- object types, storage, designs

    static ObjectTypeDefinition BuildObjectTypes()
    {
        var definition = ScriptableObject.CreateInstance<ObjectTypeDefinition>();
        definition.name = "ObjectTypeDefinition";
        // Hard and soft damage per category, in TrafficTypes order: cars 20 and 10, heavy (truck,
        // bus) 30 and 10, static (barrier, ramp) 20 and 10; every sub type of a category gets the
        // same pair.
        int[][] hardSoft = { new[] { 20, 10 }, new[] { 30, 10 }, new[] { 20, 10 } };
        var subTypes = new List<ObjectTypeDefinition.ObjectTypeEnumName.SubTypeEnumName>();
        for (var c = 0; c < TrafficTypes.Length; c++)
        {
            var damages = new ObjectTypeDefinition.ObjectTypeEnumName.DamageAmount[TrafficTypes[c].Length];
            for (var s = 0; s < damages.Length; s++)
                damages[s] = new ObjectTypeDefinition.ObjectTypeEnumName.DamageAmount { HardDamage = hardSoft[c][0], SoftDamage = hardSoft[c][1] };
            subTypes.Add(new ObjectTypeDefinition.ObjectTypeEnumName.SubTypeEnumName { SubTypeNames = TrafficTypes[c], DamageAmounts = damages });
        }
        // CategoryNames follow the TrafficTypes rows, so category index c is both a row of
        // TrafficTypes and an entry here.
        definition.ObjectTypeEnumNames = new ObjectTypeDefinition.ObjectTypeEnumName
        {
            CategoryNames = new[] { "Car", "Heavy", "Static" },
            SubTypeNames = subTypes
        };
        return definition;
    }

    static PrefabChunkStorage BuildChunkStorage()
    {
        var storage = ScriptableObject.CreateInstance<PrefabChunkStorage>();
        storage.name = "PrefabChunkStorage";
        // Variations per level, indexed by level; each entry needs a chunk registered at
        // ChunkPath(level, v), which Asset reads right here.
        int[] variationCounts = { 1, 2, 2, 1 };
        storage.ChunkVariations = new PrefabChunkVariation[variationCounts.Length];
        for (var level = 0; level < variationCounts.Length; level++)
        {
            var variation = ScriptableObject.CreateInstance<PrefabChunkVariation>();
            variation.name = "ChunkLevel" + level;
            variation.Variations = new GameObject[variationCounts[level]];
            for (var v = 0; v < variationCounts[level]; v++)
                variation.Variations[v] = Asset(ChunkPath(level, v));
            storage.ChunkVariations[level] = variation;
        }
        return storage;
    }

    static DesignChunkSettings ChunkDesign(string name, params DesignChunkSet[] sets)
    {
        var design = ScriptableObject.CreateInstance<DesignChunkSettings>();
        design.name = name;
        design.DesignChunkSets = sets;
        design.TutorialChunkNumber = 0;
        return design;
    }

    static DesignChunkSet ChunkSet(bool randomLevel, bool bossFightAfter, bool bonusChunk, params ChunkSetElement[] elements)
    {
        // BonusChunkType 3 points at level 3 of the chunk storage, the bonus chunk.
        return new DesignChunkSet
        {
            RandomLevel = randomLevel,
            HasBossFightAfter = bossFightAfter,
            HasBonusChunk = bonusChunk,
            BonusChunkType = 3,
            ChunkSetSettings = elements
        };
    }

    static ChunkSetElement Element(int level, int count)
    {
        return new ChunkSetElement { Level = level, Count = count };
    }

    // ---------------------------------------------------------------- road chunks

    static float LaneX(int track) { return (track - 2.5f) * Game.TrackWidth; }

    /// <summary>A road chunk: its boundary box (from z 0 to length over the four lanes, out of the
    /// police's lane ray casts) and the spot the traffic times its moves to.</summary>
    static Chunk RoadChunk(string name, float length, float playerSpotZ)
    {
        // The boundary box spans z 0 to length and the width of all lanes: a 120-long chunk gets
        // its centre at z 60.
        var go = new GameObject(name) { layer = LayerMask.NameToLayer("Ignore Raycast") };
        var boundary = go.AddComponent<BoxCollider>();
        boundary.center = new Vector3(0f, 0.5f, length * 0.5f);
        boundary.size = new Vector3(Game.TrackCount * Game.TrackWidth, 1f, length);
        var chunk = go.AddComponent<Chunk>();
        chunk.Transform = go.transform;
        chunk.BoundaryCollider = boundary;
        chunk.PlayerSpot = SceneKit.Node("PlayerSpot", go.transform).transform;
        chunk.PlayerSpot.localPosition = Vector3.forward * playerSpotZ;
        return chunk;
    }

    /// <summary>A car that drives endZ on as the player comes (VariableSpeedObstacle), or stands parked.</summary>
    static VariableSpeedObstacle Obstacle(Chunk chunk, string typeName, int track, float z, float endZ, bool parked)
    {
        // A parked car gets EndZ 0 and is marked static whatever endZ was passed; a moving one
        // keeps its endZ, e.g. the sedan of TrafficA drives 30 on from z 60.
        var obstacle = Obstacle<VariableSpeedObstacle>(chunk, typeName, track, z);
        obstacle.EndZ = parked ? 0f : endZ;
        obstacle.StaticObstacle = parked;
        obstacle.MovementDirection = Vector3.forward;
        obstacle.OnMirrorInvertModel = true;
        return obstacle;
    }

    /// <summary>A traffic object: its collider, the model slot and the model types it may take.
    /// Lateral children (coins, overtake points) follow it when the chunk is mirrored.</summary>
    static T Obstacle<T>(Chunk chunk, string typeName, int track, float z) where T : ChunkObject
    {
        // Finds the type's category and sub index in TrafficTypes, e.g. "Bus" gives category 1,
        // sub 1; a name not in the table keeps 0 and 0, the values of "Sedan".
        var category = 0;
        var sub = 0;
        for (var c = 0; c < TrafficTypes.Length; c++)
        {
            var s = System.Array.IndexOf(TrafficTypes[c], typeName);
            if (s >= 0) { category = c; sub = s; }
        }
        // The node is named after type, lane and whole z, e.g. "Sedan_2_60", and hangs under the
        // chunk.
        var go = SceneKit.Node(typeName + "_" + track + "_" + (int)z, chunk.transform);
        go.layer = LayerMask.NameToLayer("Cars");
        go.tag = TagNames.Cars.ToString();
        // LaneX centres the lanes on x 0: track 1 sits at -1.5 lane widths and track 4 at +1.5.
        go.transform.localPosition = new Vector3(LaneX(track), 0f, z);
        var box = go.AddComponent<BoxCollider>();
        box.center = CarColliderCenter;
        box.size = CarColliderSize;
        var obstacle = go.AddComponent<T>();
        obstacle.Transform = go.transform;
        obstacle.ModelRoot = SceneKit.Node("ModelRoot", go.transform).transform;
        obstacle.PossibleTypes = new[]
        {
            new ChunkObject.ObjectTypeListElement { ObjectType = new ObjectType { TypeName = typeName, CategoryValue = category, SubTypeValue = sub } }
        };
        return obstacle;
    }

    /// <summary>A row of coins (or big coins, which may turn into super items) beside an obstacle,
    /// laneOffset lanes to its side.</summary>
    static void Coins(ChunkObject holder, int laneOffset, Collectible.CollectibleType type, params float[] zOffsets)
    {
        // The new coins are added after any the holder already has, so several calls on one holder
        // add up.
        var list = new List<Collectible>(holder.Collectibles);
        foreach (var dz in zOffsets)
        {
            var go = SceneKit.Node((type == Collectible.CollectibleType.Coin ? "Coin" : "BigCoinItem") + "_" + laneOffset + "_" + (int)dz, holder.transform);
            // Coins are placed relative to the holder: laneOffset lanes sideways, 0.75 up and dz
            // along. The sedan of TrafficA on track 2 with offset 1 and dz -6 to 6 gets a row in
            // lane 3 from z 54 to 66.
            go.transform.localPosition = new Vector3(laneOffset * Game.TrackWidth, 0.75f, dz);
            go.AddComponent<BoxCollider>().isTrigger = true;
            var collectible = go.AddComponent<Collectible>();
            collectible.Type = type;
            list.Add(collectible);
        }
        holder.Collectibles = list.ToArray();
    }

    /// <summary>Overtake points in the lanes beside an obstacle, passed by the player.</summary>
    static void OvertakePoints(ChunkObject holder, int type)
    {
        // One trigger a lane to each side, as deep and high as the car box but 2.4 wide.
        foreach (var side in new[] { -1, 1 })
        {
            var go = SceneKit.Node("Overtake" + (side < 0 ? "Left" : "Right"), holder.transform);
            go.layer = LayerMask.NameToLayer("Overtake");
            go.transform.localPosition = new Vector3(side * Game.TrackWidth, 0f, 0f);
            var box = go.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.center = CarColliderCenter;
            box.size = new Vector3(2.4f, CarColliderSize.y, CarColliderSize.z);
            go.AddComponent<OvertakePoint>().Type = type;
        }
    }

    /// <summary>A stop of the tutorial across the four lanes, ahead of the obstacle that holds it.</summary>
    static void TutorialPointAt(ChunkObject holder, TutorialType type, float chunkZ, float distance, string text)
    {
        var go = SceneKit.Node("Tutorial" + type, holder.transform);
        // Set in world space while the freshly built chunk sits at the origin, so chunkZ is
        // measured from the chunk's start, not from the holder: the left sedan at 60 gets its stop
        // at 20, 40 before it.
        go.transform.position = new Vector3(0f, 0f, chunkZ);
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.center = CarColliderCenter;
        // The stop spans every lane and is 2 deep, so a car in any lane passes it.
        box.size = new Vector3(Game.TrackCount * Game.TrackWidth, CarColliderSize.y, 2f);
        var point = go.AddComponent<TutorialPoint>();
        point.TutorialType = type;
        point.TutorialDistance = distance;
        point.Text = text;
        holder.TutorialPoint = point;
    }

    static GameObject TutorialChunk()
    {
        // Four stops in order: swipe left at 20 before the parked sedan at 60 in lane 2, swipe
        // right at 90 before the hatchback at 130 in lane 1, swipe up at 160 before the barrier at
        // 195, and the end stop at 225 by the last sedan in lane 4.
        var chunk = RoadChunk("Tutorial", 240f, 200f);
        var left = Obstacle(chunk, "Sedan", 2, 60f, 0f, true);
        TutorialPointAt(left, TutorialType.SwipeLeft, 20f, 25f, "Tutorial.SwipeLeft");
        Coins(left, -1, Collectible.CollectibleType.Coin, 0f, 6f, 12f);
        var right = Obstacle(chunk, "Hatchback", 1, 130f, 0f, true);
        TutorialPointAt(right, TutorialType.SwipRight, 90f, 25f, "Tutorial.SwipeRight");
        var barrier = Obstacle(chunk, "Barrier", 2, 195f, 0f, true);
        barrier.tag = TagNames.JumpSwipe.ToString();
        TutorialPointAt(barrier, TutorialType.SwipeUp, 160f, 20f, "Tutorial.SwipeUp");
        var end = Obstacle(chunk, "Sedan", 4, 230f, 0f, true);
        TutorialPointAt(end, TutorialType.End, 225f, 5f, "");
        end.TutorialPoint.transform.localScale = new Vector3(1f, 3f, 1f); // from the road to a car at the top of a jump
        return chunk.gameObject;
    }

    static GameObject TrafficChunkA()
    {
        // Two moving cars: a sedan in lane 2 with five coins in lane 3, and a truck in lane 4 with
        // one big coin item in lane 3 at z 42; their overtake points are of types 0 and 1.
        var chunk = RoadChunk("TrafficA", 120f, 90f);
        var sedan = Obstacle(chunk, "Sedan", 2, 60f, 30f, false);
        Coins(sedan, 1, Collectible.CollectibleType.Coin, -6f, -3f, 0f, 3f, 6f);
        OvertakePoints(sedan, 0);
        var truck = Obstacle(chunk, "Truck", 4, 30f, 20f, false);
        Coins(truck, -1, Collectible.CollectibleType.BigCoinItem, 12f);
        OvertakePoints(truck, 1);
        return chunk.gameObject;
    }

    static GameObject TrafficChunkB()
    {
        var chunk = RoadChunk("TrafficB", 120f, 80f);
        // The curved variation: HasCurve with a default ChunkCurveSetting.
        chunk.HasCurve = true;
        chunk.CurveSetting = new ChunkCurveSetting();
        var parked = Obstacle(chunk, "Sedan", 1, 60f, 0f, true);
        Coins(parked, 1, Collectible.CollectibleType.Coin, -8f, -4f, 0f, 4f, 8f);
        var hatch = Obstacle(chunk, "Hatchback", 3, 40f, 30f, false);
        OvertakePoints(hatch, 0);
        Coins(hatch, 1, Collectible.CollectibleType.BigCoinItem, 0f);
        // A third car with ConstatSpeedObstacle instead of VariableSpeedObstacle, so none of the
        // endZ or parked settings are applied to it.
        Obstacle<ConstatSpeedObstacle>(chunk, "Sedan", 2, 80f);
        return chunk.gameObject;
    }

    static GameObject JumpChunk()
    {
        var chunk = RoadChunk("Jump", 120f, 90f);
        var ramp = Obstacle(chunk, "Ramp", 2, 30f, 0f, true);
        // The ramp is tagged as a jump platform and its car box is replaced by a flat one, 0.5
        // high, centred at 0.25 and 3 long, so it lies on the road; ChangeColliderSizeCenter is
        // turned off with it.
        ramp.tag = TagNames.JumpPlatform.ToString();
        ramp.ChangeColliderSizeCenter = false;
        var rampBox = ramp.GetComponent<BoxCollider>();
        rampBox.center = new Vector3(0f, 0.25f, 0f);
        rampBox.size = new Vector3(2.6f, 0.5f, 3f);
        Coins(ramp, 0, Collectible.CollectibleType.Coin, -20f, -14f, -8f);
        var bus = Obstacle(chunk, "Bus", 2, 65f, 0f, true);
        Coins(bus, -1, Collectible.CollectibleType.Coin, -6f, 0f, 6f);
        OvertakePoints(bus, 1);
        var barrier = Obstacle(chunk, "Barrier", 3, 90f, 0f, true);
        // The barrier in lane 3 is tagged JumpSwipe, as in the tutorial.
        barrier.tag = TagNames.JumpSwipe.ToString();
        Coins(barrier, 1, Collectible.CollectibleType.BigCoinItem, 0f);
        return chunk.gameObject;
    }

    static GameObject HeavyTrafficChunk()
    {
        var chunk = RoadChunk("HeavyTraffic", 120f, 90f);
        // The bus starts at z 20 and drives 40 on; the sedan in lane 3 drives 30 on with coins in
        // lane 2.
        var bus = Obstacle(chunk, "Bus", 1, 20f, 40f, false);
        OvertakePoints(bus, 1);
        var sedan = Obstacle(chunk, "Sedan", 3, 50f, 30f, false);
        OvertakePoints(sedan, 0);
        Coins(sedan, -1, Collectible.CollectibleType.Coin, -4f, 0f, 4f);
        var hatch = Obstacle(chunk, "Hatchback", 4, 90f, 0f, true);
        Coins(hatch, -2, Collectible.CollectibleType.BigCoinItem, -10f, 0f);
        // A plain NormalObstacle bus in lane 2 near the end of the chunk.
        Obstacle<NormalObstacle>(chunk, "Bus", 2, 110f);
        return chunk.gameObject;
    }

    /// <summary>The bonus chunk: coin rows in every lane, held by a barrier off the road.</summary>
    static GameObject BonusChunk()
    {
        var chunk = RoadChunk("Bonus", 120f, 90f);
        // The holder barrier sits in track 5, past the lanes at +2.5 lane widths, and each lane's
        // offset is lane - 5: lane 1 gives -4, which puts the row at -1.5 widths, in lane 1. Rows
        // run from z 20 to 90 of the chunk (holder at 10, offsets 10 to 80).
        var holder = Obstacle(chunk, "Barrier", 5, 10f, 0f, true);
        for (var lane = 1; lane <= Game.TrackCount; lane++)
            Coins(holder, lane - 5, Collectible.CollectibleType.Coin, 10f, 20f, 30f, 40f, 50f, 60f, 70f, 80f);
        // One big coin item in lane 2 (offset -3) at z 100.
        Coins(holder, -3, Collectible.CollectibleType.BigCoinItem, 90f);
        return chunk.gameObject;
    }
}
