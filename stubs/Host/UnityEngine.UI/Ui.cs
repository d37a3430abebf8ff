// Stand-in for UnityEngine.UI (graphics, text, images, buttons, input fields, layout settings, mesh
// helper) and the text enums: the state the mod sets and reads, and button and input-field events.
// Drawing and layout passes are the renderer's and do nothing.
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Six values, so names after UpperLeft number differently than in Unity's nine-value enum
    /// (MiddleLeft is 3 there, 1 here).
    /// </summary>
    public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerRight }
    public enum FontStyle { Normal, Bold, BoldAndItalic }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Text : Graphic
    {
        string _text = "";
        public string text { get => _text; set => _text = value ?? ""; }
        public Font font;
        public int fontSize = 14, resizeTextMinSize = 10, resizeTextMaxSize = 40;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
        public bool supportRichText = true, resizeTextForBestFit;
        public float lineSpacing = 1f;
    }

    public class Image : Graphic
    {
        /// <summary>
        /// Unity's enum starts with Simple, so a new Image is Simple there but Sliced here.
        /// </summary>
        public enum Type { Sliced, Filled }
        public enum FillMethod { Radial360 }
        public enum Origin360 { Right = 1, Left = 3 }
        public Sprite sprite;
        public Type type;
        public FillMethod fillMethod;
        float fill = 1f;
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
        public int fillOrigin;
        public bool fillClockwise = true, preserveAspect;
        public float pixelsPerUnitMultiplier = 1f;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
        /// <summary>
        /// Unity's defaults are 245/255 for highlighted and selected and 200/255 for pressed and
        /// disabled, not 0.95 and 0.8.
        /// </summary>
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.95f, 0.95f, 0.95f, 1f), pressedColor = new Color(0.8f, 0.8f, 0.8f, 1f),
            selectedColor = new Color(0.95f, 0.95f, 0.95f, 1f), disabledColor = new Color(0.8f, 0.8f, 0.8f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f,
        };
    }

    public struct Navigation
    {
        public enum Mode { None }
        public Mode mode;
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : MonoBehaviour
    {
        public enum Transition { None, ColorTint }
        public bool interactable = true;
        public Graphic targetGraphic;
        public Transition transition = Transition.ColorTint;
        public ColorBlock colors = ColorBlock.defaultColorBlock;
        /// <summary>
        /// Mode None by default here; Unity starts a Selectable at Automatic.
        /// </summary>
        public Navigation navigation;
        public Image image => targetGraphic as Image;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        // Listeners added at run time are not copied with the object.
        internal override void OnCloned() { base.OnCloned(); onClick = new ButtonClickedEvent(); }
    }

    public class InputField : Selectable
    {
        public enum LineType { SingleLine }
        /// <summary>
        /// Decimal is 2 in Unity, after Integer; 1 here.
        /// </summary>
        public enum CharacterValidation { None, Decimal }
        public class OnChangeEvent : UnityEvent<string> { }
        string _text = "";
        public Text textComponent;
        public Graphic placeholder;
        public LineType lineType;
        public CharacterValidation characterValidation;
        public int characterLimit;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        /// <summary>
        /// Unity's setter also applies the single-line, validation and character-limit rules; here
        /// any string is stored as given.
        /// </summary>
        public string text { get => _text; set { value ??= ""; if (value == _text) return; SetTextWithoutNotify(value); onValueChanged.Invoke(_text); } }
        // The shown text follows the field; the placeholder shows only while it is empty.
        public void SetTextWithoutNotify(string v)
        {
            _text = v ?? "";
            if (textComponent != null) textComponent.text = _text;
            if (placeholder != null) placeholder.enabled = _text.Length == 0;
        }
        // What typing s would leave in the field: characters the validation (or the single line) refuses are dropped, then the limit applies.
        internal string Typed(string s)
        {
            var b = new System.Text.StringBuilder();
            foreach (char c in s ?? "")
            {
                bool ok = characterValidation == CharacterValidation.None
                    || char.IsDigit(c) || (c == '-' && b.Length == 0)
                    || ((c == '.' || c == ',') && b.ToString().IndexOfAny(new[] { '.', ',' }) < 0);
                if (c == '\n' || c == '\r') ok = false;
                if (ok && (characterLimit <= 0 || b.Length < characterLimit)) b.Append(c);
            }
            return b.ToString();
        }
        internal override void OnCloned() { base.OnCloned(); onValueChanged = new OnChangeEvent(); }
    }

    public class GraphicRaycaster : MonoBehaviour { }

    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new Vector2(800f, 600f);
        public float matchWidthOrHeight;
    }

    // Layout components hold their settings; the mod never reads positions they would lay out.
    public class LayoutElement : MonoBehaviour
    {
        public float minWidth = -1f, minHeight = -1f, preferredHeight = -1f;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : MonoBehaviour
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment;
        public float spacing;
        public bool childControlWidth, childControlHeight, childForceExpandWidth = true, childForceExpandHeight = true;
    }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class ContentSizeFitter : MonoBehaviour
    {
        /// <summary>
        /// Unity's enum starts with Unconstrained, so a new fitter fits nothing there but preferred
        /// size here.
        /// </summary>
        public enum FitMode { PreferredSize }
        public FitMode horizontalFit, verticalFit;
    }

    public class Shadow : MonoBehaviour
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance = new Vector2(1f, -1f);
    }
    public class Outline : Shadow { }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public static UIVertex simpleVert => new UIVertex { color = new Color32(255, 255, 255, 255) };
    }

    // Mesh building for drawing: only the vertex count is kept.
    public class VertexHelper
    {
        public int currentVertCount { get; private set; }
        public void AddVert(UIVertex v) => currentVertCount++;
        public void AddTriangle(int a, int b, int c) { }
    }
}
