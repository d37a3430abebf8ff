// Stand-in for the game's local player (Il2CppScheduleOne.PlayerScripts): the player marker, the
// first-person camera with its overrides, look and mouse state, movement, and the hotbar inventory
// with the equipped item.
using System;
using System.Collections.Generic;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Equipping;
using Il2CppScheduleOne.ItemFramework;
using UnityEngine;

namespace Il2CppScheduleOne.PlayerScripts
{
    public class Player : MonoBehaviour { }

    // Sits on the camera object, so its transform is the eye.
    public class PlayerCamera : PlayerSingleton<PlayerCamera>
    {
        public Camera Camera;
        public bool CanLook = true;
        readonly List<string> activeUIElements = new List<string>();
        bool posOverridden, fovOverridden;
        Vector3 savedPos; Quaternion savedRot; float savedFov;

        protected override void Awake() { base.Awake(); if (Camera == null) Camera = GetComponent<Camera>(); }
        public int ActiveUIElementCount => activeUIElements.Count;
        public void AddActiveUIElement(string name) { if (!activeUIElements.Contains(name)) activeUIElements.Add(name); }
        public void RemoveActiveUIElement(string name) => activeUIElements.Remove(name);
        public void SetCanLook(bool c) => CanLook = c;
        // The cursor is the renderer's: nothing to do.
        public void FreeMouse(bool showCursor = true) { }
        public void LockMouse(bool hideCursor = true) { }

        // The game eases into the pose over lerpTime; here it is taken at once.
        public void OverrideTransform(Vector3 worldPos, Quaternion rot, float lerpTime, bool keepParented = false)
        {
            if (!posOverridden) { savedPos = transform.localPosition; savedRot = transform.localRotation; posOverridden = true; }
            transform.SetPositionAndRotation(worldPos, rot);
        }
        public void StopTransformOverride(float lerpTime, bool reenableCameraLook = true, bool returnToOriginalRotation = true)
        {
            if (!posOverridden) return;
            posOverridden = false;
            transform.localPosition = savedPos;
            if (returnToOriginalRotation) transform.localRotation = savedRot;
            if (reenableCameraLook) CanLook = true;
        }
        public void OverrideFOV(float fov, float lerpTime)
        {
            if (Camera == null) return;
            if (!fovOverridden) { savedFov = Camera.fieldOfView; fovOverridden = true; }
            Camera.fieldOfView = fov;
        }
        public void StopFOVOverride(float lerpTime) { if (fovOverridden && Camera != null) Camera.fieldOfView = savedFov; fovOverridden = false; }

        // Stub hook: the player turns the view toward a point (refused while looking is locked).
        public bool LookAt(Vector3 point)
        {
            Vector3 d = point - transform.position;
            if (!CanLook || posOverridden || d.sqrMagnitude < 1e-6f) return false;
            transform.rotation = Quaternion.LookRotation(d, Vector3.up);
            return true;
        }
    }

    public class PlayerMovement : PlayerSingleton<PlayerMovement>
    {
        public bool CanMove = true;
        public float WalkSpeed = 4f;
        Vector3? destination;
        public bool IsWalking => destination.HasValue;

        public void Teleport(Vector3 position, bool keepVelocity = false) { destination = null; transform.position = position; }
        // Stub hook: walk in a straight line to a point at WalkSpeed, frame by frame.
        public void WalkTo(Vector3 point) => destination = point;
        void Update()
        {
            if (!destination.HasValue || !CanMove) return;
            Vector3 to = destination.Value - transform.position;
            float step = WalkSpeed * Time.deltaTime;
            if (to.magnitude <= step) { transform.position = destination.Value; destination = null; }
            else transform.position += to.normalized * step;
        }
    }

    public class PlayerInventory : PlayerSingleton<PlayerInventory>
    {
        public Il2CppSystem.Collections.Generic.List<ItemSlot> hotbarSlots = new Il2CppSystem.Collections.Generic.List<ItemSlot>();
        public int HotbarSize = 8;
        public Equippable Equippable;
        public Transform EquipContainer;
        public int EquippedSlot = -1;

        protected override void Awake() { base.Awake(); while (hotbarSlots.Count < HotbarSize) hotbarSlots.Add(new ItemSlot()); }

        public uint GetAmountOfItem(string id)
        {
            uint n = 0;
            for (int i = 0; i < hotbarSlots.Count; i++) { var it = hotbarSlots[i].ItemInstance; if (it != null && it.ID == id) n += (uint)it.Quantity; }
            return n;
        }

        public bool CanItemFitInInventory(ItemInstance item, int quantity = 1)
        {
            if (item == null) return false;
            int room = 0, stack = Math.Max(1, item.StackLimit);
            for (int i = 0; i < hotbarSlots.Count; i++)
            {
                var it = hotbarSlots[i].ItemInstance;
                if (it == null) room += stack; else if (it.ID == item.ID) room += Math.Max(0, stack - it.Quantity);
            }
            return room >= quantity;
        }

        // Tops up stacks of the same item first, then fills empty slots; what does not fit is lost.
        public void AddItemToInventory(ItemInstance item)
        {
            if (item == null) return;
            int left = item.Quantity, stack = Math.Max(1, item.StackLimit);
            for (int i = 0; i < hotbarSlots.Count && left > 0; i++)
            {
                var it = hotbarSlots[i].ItemInstance;
                if (it == null || it.ID != item.ID) continue;
                int put = Math.Min(left, stack - it.Quantity);
                if (put > 0) { it.Quantity += put; left -= put; }
            }
            for (int i = 0; i < hotbarSlots.Count && left > 0; i++)
            {
                if (hotbarSlots[i].ItemInstance != null) continue;
                int put = Math.Min(left, stack);
                hotbarSlots[i].ItemInstance = item.GetCopy(put); left -= put;
            }
        }

        // Takes from the last stacks first; emptied slots are cleared.
        public void RemoveAmountOfItem(string id, uint amount = 1)
        {
            int left = (int)amount;
            for (int i = hotbarSlots.Count - 1; i >= 0 && left > 0; i--)
            {
                var s = hotbarSlots[i]; var it = s.ItemInstance;
                if (it == null || it.ID != id) continue;
                int take = Math.Min(left, it.Quantity);
                it.Quantity -= take; left -= take;
                if (it.Quantity <= 0) s.ItemInstance = null;
            }
        }

        // Stub hook: hold the item in a hotbar slot (the game's number keys); -1 puts it away.
        public void Equip(int slot)
        {
            if (Equippable != null) Equippable.Unequip();
            Equippable = null; EquippedSlot = -1;
            if (slot < 0 || slot >= hotbarSlots.Count) return;
            var item = hotbarSlots[slot].ItemInstance;
            EquippedSlot = slot;
            var prefab = item?.Definition?.Equippable;
            if (prefab == null) return;
            Transform hand = EquipContainer != null ? EquipContainer : PlayerCamera.InstanceExists ? PlayerCamera.Instance.transform : transform;
            Equippable = Instantiate(prefab.gameObject, hand).GetComponent<Equippable>();
            Equippable.Equip(item);
        }

        // The hand follows its slot: an emptied or changed slot changes what is held.
        void Update()
        {
            if (EquippedSlot < 0 || EquippedSlot >= hotbarSlots.Count) return;
            var item = hotbarSlots[EquippedSlot].ItemInstance;
            if (item == null) Equip(-1);
            else if (Equippable == null ? item.Definition?.Equippable != null : Equippable.itemInstance != item) Equip(EquippedSlot);
        }
    }
}
