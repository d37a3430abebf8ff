// Stand-in for the game's characters: an NPC with its name and avatar, the avatar's appearance
// (gender and the layers painted on it), and the accessories it may wear.
using System.Collections.Generic;
using UnityEngine;

namespace Il2CppScheduleOne.NPCs
{
    public class NPC : MonoBehaviour
    {
        public string FirstName;
        public AvatarFramework.Avatar Avatar;
    }
}

namespace Il2CppScheduleOne.AvatarFramework
{
    public enum EGender { Male, Female }

    public class AvatarAppearance
    {
        public EGender Gender;
        public List<string> Layers = new List<string>();
        public void RepaintLayers() { }
        public AvatarAppearance Copy() => new AvatarAppearance { Gender = Gender, Layers = new List<string>(Layers) };
    }

    public class Avatar : MonoBehaviour
    {
        public AvatarAppearance Appearance = new AvatarAppearance();

        // A copied body gets its own appearance, so dressing the copy leaves the original alone.
        internal override void OnCloned() { base.OnCloned(); Appearance = Appearance?.Copy(); }

        public void SetVisible(bool visible)
        {
            foreach (var r in GetComponentsInChildren<Renderer>(true)) r.enabled = visible;
        }

        public void SetAvatarCollidersEnabled(bool enabled)
        {
            foreach (var c in GetComponentsInChildren<Collider>(true)) c.enabled = enabled;
        }
    }

    public class Accessory : MonoBehaviour { }
}
