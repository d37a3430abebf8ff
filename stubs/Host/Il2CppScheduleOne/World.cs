// Stand-in for the game's world-side systems: interactable objects and the interaction key, owned
// properties with their bounds, the map (regions and points of interest), and the stack of UI states
// that decides look and movement.
using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Il2CppScheduleOne.Interaction
{
    public class InteractableObject : MonoBehaviour
    {
        public enum EInteractableState { Default, Invalid }
        public string message = "Interact";
        public float MaxInteractionRange = 5f;
        public Transform displayLocationPoint;
        public EInteractableState interactionState;
        public UnityEvent onInteractStart = new UnityEvent();

        public void SetMessage(string m) => message = m;
        public void SetInteractableState(EInteractableState s) => interactionState = s;
        public void StartInteract() { if (interactionState == EInteractableState.Default && enabled && gameObject.activeInHierarchy) onInteractStart.Invoke(); }
    }

    // Each frame finds what the player's eye points at; the interact key (E) starts it.
    public class InteractionManager : Singleton<InteractionManager>
    {
        public LayerMask interaction_SearchMask = ~0;
        public KeyCode InteractKey = KeyCode.E;
        public InteractableObject HoveredObject;

        void Update()
        {
            HoveredObject = Find();
            if (HoveredObject != null && Input.GetKeyDown(InteractKey)) HoveredObject.StartInteract();
        }

        InteractableObject Find()
        {
            if (!PlayerCamera.InstanceExists || !PlayerCamera.Instance.CanLook) return null;
            if (State.SceneState.Current != null && State.SceneState.Current.InGame != null && State.SceneState.Current.InGame.StackHasFlag(State.IState.EFlag.DisableInteraction)) return null;
            Transform eye = PlayerCamera.Instance.transform;
            var hits = Physics.RaycastAll(new Ray(eye.position, eye.forward), 10f, interaction_SearchMask.value, QueryTriggerInteraction.Collide);
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            foreach (var h in hits)
            {
                if (h.collider == null || h.collider.GetComponentInParent<Player>() != null) continue;
                var io = h.collider.GetComponentInParent<InteractableObject>();
                // The nearest collider (triggers too) decides; it must be interactable and in reach.
                return io != null && io.enabled && h.distance <= io.MaxInteractionRange ? io : null;
            }
            return null;
        }
    }
}

namespace Il2CppScheduleOne.Property
{
    public class Property : MonoBehaviour
    {
        public static Il2CppSystem.Collections.Generic.List<Property> OwnedProperties = new Il2CppSystem.Collections.Generic.List<Property>();
        public string PropertyName = "Property";
        // Where placed objects are parented.
        public GameObject Container;
        // The property's box, in its local space.
        public Vector3 BoundsCenter, BoundsSize = new Vector3(10f, 4f, 10f);

        public void SetOwned() { if (!OwnedProperties.Contains(this)) OwnedProperties.Add(this); }
        void OnDestroy() => OwnedProperties.Remove(this);
        public bool DoBoundsContainPoint(Vector3 p)
        {
            Vector3 l = transform.InverseTransformPoint(p) - BoundsCenter;
            return Mathf.Abs(l.x) <= BoundsSize.x / 2f && Mathf.Abs(l.y) <= BoundsSize.y / 2f && Mathf.Abs(l.z) <= BoundsSize.z / 2f;
        }
    }
}

namespace Il2CppScheduleOne.Map
{
    public enum EMapRegion { Downtown, Docks, Northside, Westside }

    public class Map : Singleton<Map>
    {
        public class Region { public EMapRegion Id; public Vector3 Center; }
        public List<Region> Regions = new List<Region>();
        // The map app's canvas area that point-of-interest markers go into; world x/z times Scale.
        public RectTransform PoIContainer;
        public float Scale = 0.5f;

        // The region whose centre is nearest on the ground plane.
        public EMapRegion GetRegionFromPosition(Vector3 p)
        {
            Region best = null; float bd = float.MaxValue;
            foreach (var r in Regions)
            {
                float dx = r.Center.x - p.x, dz = r.Center.z - p.z, d = dx * dx + dz * dz;
                if (d < bd) { bd = d; best = r; }
            }
            return best != null ? best.Id : EMapRegion.Downtown;
        }
    }

    // A marker on the map: its UI (label and icon container) is made once the map exists.
    public class POI : MonoBehaviour
    {
        public string MainText = "";
        public RectTransform IconContainer;
        public bool UISetup;
        public UnityEvent onUICreated = new UnityEvent();
        RectTransform ui;
        Text label;

        public void SetMainText(string t) { MainText = t ?? ""; if (label != null) label.text = MainText; if (ui != null) ui.name = "POI_" + MainText; }
        void Update() => SetupUI();
        void SetupUI()
        {
            if (UISetup || !Map.InstanceExists || Map.Instance.PoIContainer == null) return;
            var go = new GameObject("POI_" + MainText);
            ui = go.AddComponent<RectTransform>();
            ui.SetParent(Map.Instance.PoIContainer, false);
            label = Il2CppScheduleOne.UI.Phone.Messages.MessagesApp.NewLine(ui, "Label", MainText).GetComponent<Text>();
            IconContainer = new GameObject("IconContainer").AddComponent<RectTransform>();
            IconContainer.SetParent(ui, false);
            UISetup = true;
            UpdatePosition();
            onUICreated.Invoke();
        }
        public void UpdatePosition() { if (ui != null) ui.anchoredPosition = new Vector2(transform.position.x * Map.Instance.Scale, transform.position.z * Map.Instance.Scale); }
        void OnDestroy() { if (ui != null) Destroy(ui.gameObject); }
    }
}

namespace Il2CppScheduleOne.State
{
    public interface IState
    {
        enum EFlag { DisableInteraction = 1 }
    }

    // The values the stand-in reads, and those the mod sets by number (preset 5, a crosshair of 1, ...).
    public enum EStatePreset { None, Gameplay, Menu = 5 }
    public enum EMouseState { Locked = 2 }
    public enum ECrosshair { Visible = 1 }
    public enum EEquipping { Blocked = 2 }
    public enum EInventory { Locked = 3 }
    public enum EHUD { Visible = 1 }
    public enum ECompass { Inherit }
    public enum EMovement { Inherit, Enabled, Disabled }
    public enum ECameraLook { Inherit, Enabled, Disabled }
    public enum EBlur { Off = 2 }
    public enum ECameraMode { Default }

    // What a state asks of the player; Inherit leaves the value of the state below. The stand-in
    // reads movement and look; the rest (the cursor, HUD, ...) is the renderer's.
    public struct StateProperties
    {
        public EMouseState MouseState; public ECrosshair Crosshair; public EEquipping Equipping; public EInventory Inventory; public EHUD HUD;
        public ECompass Compass; public EMovement Movement; public ECameraLook CameraLook; public EBlur Blur; public ECameraMode CameraMode;

        public static StateProperties Of(EStatePreset p) => p == EStatePreset.None ? default
            : p == EStatePreset.Gameplay ? new StateProperties { Movement = EMovement.Enabled, CameraLook = ECameraLook.Enabled }
            : new StateProperties { Movement = EMovement.Disabled, CameraLook = ECameraLook.Disabled };
    }

    // Callbacks run when a state leaves its stack.
    public class StateCallback
    {
        readonly List<Il2CppSystem.Action> list = new List<Il2CppSystem.Action>();
        public static StateCallback operator +(StateCallback e, Il2CppSystem.Action a) { e ??= new StateCallback(); if (a != null) e.list.Add(a); return e; }
        public void Invoke() { foreach (var a in list.ToArray()) a.Invoke(); }
    }

    // A state; a parent state (the scene's InGame) holds a stack of child states, the top one active.
    public class MonoState : MonoBehaviour
    {
        public EStatePreset _preset;
        public bool _customStateProperties;
        public StateProperties _properties;
        public bool _autoSetupExitListeners;
        public int _exitListenerPriority;
        public Il2CppStructArray<IState.EFlag> _flags;
        public StateCallback OnRemovedFromStack;
        public MonoState DefaultParent;
        public readonly List<MonoState> Stack = new List<MonoState>();
        GameInput.ExitDelegate exitListener;

        public StateProperties Properties => _customStateProperties ? _properties : StateProperties.Of(_preset);
        public bool IsActive => DefaultParent != null && DefaultParent.Stack.Count > 0 && DefaultParent.Stack[DefaultParent.Stack.Count - 1] == this;
        public bool HasFlag(IState.EFlag f) { if (_flags != null) foreach (var x in _flags) if (x == f) return true; return false; }
        public bool StackHasFlag(IState.EFlag f) => HasFlag(f) || Stack.Exists(s => s != null && s.HasFlag(f));

        public void InitializeDefaultParent(MonoState parent) => DefaultParent = parent;

        public void PushToDefaultParent()
        {
            if (DefaultParent == null) throw new InvalidOperationException(name + " has no default parent");
            DefaultParent.Stack.Remove(this);
            DefaultParent.Stack.Add(this);
            if (_autoSetupExitListeners && exitListener == null) { exitListener = OnExit; GameInput.RegisterExitListener(exitListener, _exitListenerPriority); }
            DefaultParent.Apply();
        }
        public void PopFromDefaultParent()
        {
            if (!IsActive) throw new InvalidOperationException(name + " is not the active state");
            RemoveFromDefaultParent();
        }
        public void RemoveFromDefaultParent()
        {
            if (DefaultParent == null || !DefaultParent.Stack.Remove(this)) return;
            if (exitListener != null) { GameInput.DeregisterExitListener(exitListener); exitListener = null; }
            DefaultParent.Apply();
            OnRemovedFromStack?.Invoke();
        }
        void OnExit(ExitAction a) { if (a.Used || !IsActive) return; a.Used = true; PopFromDefaultParent(); }
        void OnDestroy() => RemoveFromDefaultParent();

        // The parent's own properties, overridden by each state up the stack, go to the player.
        public void Apply()
        {
            var p = Properties;
            foreach (var s in Stack)
            {
                var q = s.Properties;
                if (q.Movement != EMovement.Inherit) p.Movement = q.Movement;
                if (q.CameraLook != ECameraLook.Inherit) p.CameraLook = q.CameraLook;
            }
            if (PlayerCamera.InstanceExists && p.CameraLook != ECameraLook.Inherit) PlayerCamera.Instance.SetCanLook(p.CameraLook == ECameraLook.Enabled);
            if (PlayerMovement.InstanceExists && p.Movement != EMovement.Inherit) PlayerMovement.Instance.CanMove = p.Movement == EMovement.Enabled;
        }
    }

    public class SceneState : MonoBehaviour
    {
        public static SceneState Current;
        public MonoState InGame;
        void Awake() { Current = this; }
    }
}
