/*
 * Spawns coin and super item pickups, taking their models from a static pool keyed by prefab name.
 * InitPool must run before Init or OnRelease, and ClearPool drops the pool. Init shows a small
 * coin for Coin pickups; other pickups become a big coin by chance or a super item. Competitive
 * super items cycle through a rotated basket. Other modes draw items by weight and skip recent
 * picks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Collectible : MonoBehaviour
{
    public enum CollectibleType
    {
        Coin = 0,

        BigCoinItem = 1
    }

    private static Queue<SuperItem> _lasItemTypes = new Queue<SuperItem>();

    private static Queue<SuperItem> _netSuperItems;

    public static void ResetItemPicking()
    {
        _lasItemTypes.Clear();
    }

    private static Pool<Transform> _collectibleModelPool;

    public static void InitPool()
    {
        _collectibleModelPool = new Pool<Transform>();

        // Prewarms one instance of each super item prefab plus the big coin. Each is renamed to
        // its prefab name so the pool keys match when it is returned.
        var models = Game.Settings.SuperItemPrefabTable.Values.ToList();
        models.Add(Game.Settings.BigCoinPrefab);

        foreach (var model in models)
        {
            var instantiatedModel = Instantiate(model, Vector3.zero, Quaternion.identity).transform;
            instantiatedModel.name = model.name;
            instantiatedModel.gameObject.SetActive(false);
            _collectibleModelPool.AddToPool(model.name, instantiatedModel);
        }

        // Coins are hidden in competitive mode, so the 46 small coins are pooled only outside it.
        if (GameDesignSettings.Instance.GameMode != GameMode.Competetive)
            for (var i = 0; i < 46; i++)
            {
                var instantiatedModel = Instantiate(Game.Settings.SmallCoinPrefab, Vector3.zero, Quaternion.identity).transform;
                instantiatedModel.name = Game.Settings.SmallCoinPrefab.name;
                instantiatedModel.gameObject.SetActive(false);
                _collectibleModelPool.AddToPool(Game.Settings.SmallCoinPrefab.name, instantiatedModel);

            }
    }

    public static void InitPoolNet()
    {
        if (GameDesignSettings.Instance.GameMode == GameMode.Competetive)
        {
            _netSuperItems = new Queue<SuperItem>(GameDesignSettings.Instance.NetSuperItemBasket);

            // Rotates the basket to start at SuperItemStartIndex: [A, B, C] with index 1 becomes
            // [B, C, A].
            for (int i = 0; i < GameDesignSettings.Instance.CompetetiveGameInfo.SuperItemStartIndex; i++)
            {
                _netSuperItems.Enqueue(_netSuperItems.Dequeue());
            }
        }
    }

    public static void ClearPool()
    {
        _collectibleModelPool = null;
    }


    public CollectibleType Type;

    public bool IsLargeCoin { get; set; }

    public SuperItem ItemType { get; set; }

    public Collider Collider;

    private Transform _modelTfm;

    public void Init()
    {
        if (Collider == null)
            Collider = GetComponentInChildren<Collider>();

        Collider.isTrigger = true;
        Collider.gameObject.layer = LayerMask.NameToLayer("Collectible");

        // Collider must be a BoxCollider, because the direct cast throws otherwise. Its size is
        // set to 2 on each axis.
        var boxCollider = (BoxCollider)Collider;
        boxCollider.size = new Vector3(2f, 2f, 2f);

        GameObject prefab = null;

        if (Type == CollectibleType.Coin)
        {
            gameObject.tag = TagNames.Coin_Small.ToString();
            prefab = Game.Settings.SmallCoinPrefab;
        }
        else
        {
            // A non-coin pickup becomes a big coin with CollectibleBigCoinChance, and otherwise a
            // super item.
            IsLargeCoin = Random.value < Game.Settings.CollectibleBigCoinChance;
            if (IsLargeCoin)
            {
                gameObject.tag = TagNames.Coin_Big.ToString();
                prefab = Game.Settings.BigCoinPrefab;
            }
            else
            {
                ItemType = GetRandomSuperItem();
                // The tag is "Item" plus the enum name, such as "ItemNitro".
                gameObject.tag = "Item" + ItemType;
                prefab = Game.Settings.SuperItemPrefabTable[ItemType];
            }
        }

        InstantiateModel(prefab);
    }

    private void InstantiateModel(GameObject prefab)
    {
        // Reuses a pooled instance when there is one. Otherwise it instantiates the prefab and
        // names it after the prefab, so OnRelease pools it under the same key.
        var modelInPool = _collectibleModelPool.GetAndRemoveInstance(prefab.name).SingleOrDefault();

        if (modelInPool != null)
        {
            _modelTfm = modelInPool;
        }
        else
        {
            _modelTfm = Instantiate(prefab, Vector3.zero, Quaternion.identity).transform;
            _modelTfm.name = prefab.name;
        }

        _modelTfm.gameObject.SetActive(true);
        _modelTfm.parent = transform;
        _modelTfm.localPosition = Vector3.zero;
    }

    public static SuperItem GetRandomSuperItem()
    {
        var selectedItem = SuperItem.Nitro;
        if (GameDesignSettings.Instance.GameMode == GameMode.Competetive)
        {
            // Dequeuing and then enqueuing cycles the basket, so items repeat in a fixed order.
            var item = _netSuperItems.Dequeue();
            _netSuperItems.Enqueue(item);
            selectedItem = item;
        }
        else
        {

            var itemChanceTable = new Dictionary<SuperItem, float>()
            {
                {SuperItem.Invincibility, GameDesignSettings.Instance.UpgradeDefinition.ItemLevelSetting.InvincibilityDropChance},
                {SuperItem.Nitro, GameDesignSettings.Instance.UpgradeDefinition.ItemLevelSetting.NitroDropChance},
                {SuperItem.DistanceBooster, GameDesignSettings.Instance.UpgradeDefinition.ItemLevelSetting.DistanceBoosterDropChance},
                {SuperItem.Health, GameDesignSettings.Instance.UpgradeDefinition.ItemLevelSetting.HealthItemDropChance},
                {SuperItem.PoliceTransform, GameDesignSettings.Instance.UpgradeDefinition.ItemLevelSetting.PoliceTransformDropChance},
                {SuperItem.Gem, GameDesignSettings.Instance.UpgradeDefinition.ItemLevelSetting.GemItemDropChance},
                {SuperItem.Roller, GameDesignSettings.Instance.UpgradeDefinition.ItemLevelSetting.RollerDropChance}
            };

            // Recent picks are removed before the weights are summed, so they cannot be drawn.
            var lastItems = _lasItemTypes.ToArray();
            foreach (var lastItem in lastItems)
                itemChanceTable.Remove(lastItem);

            var filteredItems = itemChanceTable;

            var probabilitySum = filteredItems.Sum(ch => ch.Value);

            // The roll is scaled by the sum of the remaining weights and matched against
            // cumulative weights in enum order 0 to 6. For example, weights 2, 1, 1 with roll 2.5
            // skip the first (range becomes 2) and pick the second, since 2.5 < 1 + 2. If nothing
            // matches, the result stays Nitro.
            var roll = Random.value * probabilitySum;
            var itemRange = 0f;

            for (int i = 0; i < 7; i++)
            {
                var itemType = (SuperItem)i;
                if (!filteredItems.ContainsKey(itemType)) continue;
                if (filteredItems[itemType] > 0f && roll < filteredItems[itemType] + itemRange)
                {
                    selectedItem = itemType;
                    break;
                }
                else
                {
                    itemRange += filteredItems[itemType];
                }
            }

            // Recorded only in non-competitive mode, so the competitive basket order is never
            // filtered.
            _lasItemTypes.Enqueue(selectedItem);
            // Drops the oldest entry, so at most the three latest picks stay excluded.
            if (_lasItemTypes.Count > 3)
                _lasItemTypes.Dequeue();
        }

        return selectedItem;
    }

    public void OnRelease()
    {
        // Only a pickup that received a model returns it to the pool, after unparenting and hiding
        // it.
        if (_modelTfm != null)
        {
            _modelTfm.parent = null;
            _modelTfm.gameObject.SetActive(false);
            _collectibleModelPool.AddToPool(_modelTfm.name, _modelTfm);
        }
    }
}
