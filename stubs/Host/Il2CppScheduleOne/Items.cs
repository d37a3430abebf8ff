// Stand-in for the game's item framework: item definitions (assets), instances with quantities,
// inventory slots, the stored-item model, the equippable held in the hand, and item categories.
using Il2CppScheduleOne.Core.Items.Framework;
using UnityEngine;

namespace Il2CppScheduleOne.Core.Items.Framework
{
    public enum EItemCategory { Tools }
}

namespace Il2CppScheduleOne.Core.Avatar
{
    // A worn piece of an avatar (hat, mask, respirator ...), known by its name.
    public class AvatarObject : MonoBehaviour
    {
        public string Name;
    }
}

namespace Il2CppScheduleOne.ItemFramework
{
    public class ItemDefinition : ScriptableObject
    {
        public string ID, Name, Description;
        public Sprite Icon;
        public EItemCategory Category;
        public int StackLimit = 10;
        public Il2CppScheduleOne.Equipping.Equippable Equippable;
        public bool UsableInFilters = true;
        public virtual ItemInstance GetDefaultInstance(int quantity = 1) => new ItemInstance(this, quantity);
    }

    public class StorableItemDefinition : ItemDefinition
    {
        public float BasePurchasePrice = 10f, ResellMultiplier = 0.5f;
        public Il2CppScheduleOne.Storage.StoredItem StoredItem;
        public Il2CppSystem.Collections.Generic.List<string> ShopCategories;
        public override ItemInstance GetDefaultInstance(int quantity = 1) => new StorableItemInstance(this, quantity);
    }

    public class ItemInstance : Il2CppSystem.Object
    {
        public ItemDefinition Definition;
        public int Quantity;
        public ItemInstance() { }
        public ItemInstance(ItemDefinition def, int quantity) { Definition = def; Quantity = quantity; }
        public string ID => Definition?.ID;
        public string Name => Definition?.Name;
        public int StackLimit => Definition != null ? Definition.StackLimit : 1;
        public virtual ItemInstance GetCopy(int quantity) => Definition != null ? Definition.GetDefaultInstance(quantity) : new ItemInstance(null, quantity);
    }

    public class StorableItemInstance : ItemInstance
    {
        public StorableItemInstance() { }
        public StorableItemInstance(ItemDefinition def, int quantity) : base(def, quantity) { }
    }

    public class ItemSlot : Il2CppSystem.Object
    {
        public ItemInstance ItemInstance;
    }
}

namespace Il2CppScheduleOne.Storage
{
    // The model a stack of an item shows when it sits in storage.
    public class StoredItem : MonoBehaviour { }
}

namespace Il2CppScheduleOne.Equipping
{
    // The object in the player's hand while an item is equipped.
    public class Equippable : MonoBehaviour
    {
        public Il2CppScheduleOne.ItemFramework.ItemInstance itemInstance;
        public virtual void Equip(Il2CppScheduleOne.ItemFramework.ItemInstance item) { itemInstance = item; gameObject.SetActive(true); }
        public virtual void Unequip() { itemInstance = null; Destroy(gameObject); }
    }
}
