// Stand-in for Unity's uGUI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events) and the text layout
// (TextGenerator): only the members this project calls. A Text gives each character one quad of six vertices,
// which the IMeshModifier components on it may change; the host's screen print shows the quads left visible.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void Invoke() { foreach (var c in calls.ToArray()) c(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void Invoke(T0 arg0) { foreach (var c in calls.ToArray()) c(arg0); }
    }

    public class UnityEvent<T0, T1> : UnityEventBase
    {
        readonly List<UnityAction<T0, T1>> calls = new List<UnityAction<T0, T1>>();
        public void AddListener(UnityAction<T0, T1> call) { calls.Add(call); }
        public void Invoke(T0 arg0, T1 arg1) { foreach (var c in calls.ToArray()) c(arg0, arg1); }
    }

    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public class UIBehaviour : MonoBehaviour { }

    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public Vector2 delta;
        public Vector2 position;
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; private set; }
        void Awake() { current = this; }
    }
}

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
        public bool interactable = true;
    }

    public class CanvasRenderer
    {
        Color color = Color.white;
        public void SetAlpha(float alpha) { color.a = alpha; }
        public float GetAlpha() { return color.a; }
        public void SetColor(Color c) { color = c; }
        public Color GetColor() { return color; }
    }

    public class Mesh { }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
    }

    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public struct TextGenerationSettings
    {
        public Vector2 generationExtents;
        public int fontSize;
        public bool richText;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
    }

    public struct UILineInfo
    {
        public int startCharIdx;
    }

    /// <summary>Line breaking: a full-width character is one em wide, a half-width one half; past the width a line breaks, before the word when inside a half-width word.</summary>
    public class TextGenerator
    {
        public readonly List<UILineInfo> lines = new List<UILineInfo>();
        public int lineCount { get { return lines.Count; } }

        /// <summary>
        /// Widths come from fontSize alone, not from the font's glyphs as in Unity, any '&lt;' with
        /// a later '&gt;' counts as a tag, and only line starts are filled in. Example: fontSize
        /// 20, width 45, text "ab cd": d would bring the line to 50, so the line breaks after the
        /// space and the second starts at index 3.
        /// </summary>
        public bool Populate(string str, TextGenerationSettings settings)
        {
            lines.Clear();
            lines.Add(new UILineInfo { startCharIdx = 0 });
            float width = 0, max = settings.generationExtents.x;
            bool wrap = settings.horizontalOverflow == HorizontalWrapMode.Wrap;
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == '\n') { lines.Add(new UILineInfo { startCharIdx = i + 1 }); width = 0; continue; }
                if (settings.richText && str[i] == '<')
                {
                    int close = str.IndexOf('>', i);
                    if (close > 0) { i = close; continue; }
                }
                float w = settings.fontSize * (IsHalfWidth(str[i]) ? 0.5f : 1f);
                int start = lines[lines.Count - 1].startCharIdx;
                if (wrap && width + w > max && i > start && str[i] != ' ')
                {
                    int brk = i;
                    if (IsHalfWidth(str[i]))
                        for (int j = i - 1; j > start && IsHalfWidth(str[j]); j--) if (str[j] == ' ') { brk = j + 1; break; }
                    lines.Add(new UILineInfo { startCharIdx = brk });
                    width = 0;
                    i = brk - 1;
                    continue;
                }
                width += w;
            }
            return true;
        }

        static bool IsHalfWidth(char c) { return c < '\u0100' || ('\uff61' <= c && c <= '\uff9f'); }
    }
}

namespace UnityEngine.UI
{
    public interface IMeshModifier
    {
        void ModifyMesh(Mesh mesh);
        void ModifyMesh(VertexHelper verts);
    }

    public class VertexHelper
    {
        readonly List<UIVertex> vertices = new List<UIVertex>();
        public void Clear() { vertices.Clear(); }
        public void GetUIVertexStream(List<UIVertex> stream) { stream.Clear(); stream.AddRange(vertices); }
        public void AddUIVertexTriangleStream(List<UIVertex> stream) { vertices.AddRange(stream); }
    }

    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        CanvasRenderer _canvasRenderer = new CanvasRenderer();
        Material _material;
        Coroutine crossFade;

        public CanvasRenderer canvasRenderer { get { return _canvasRenderer; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        /// <summary>
        /// A graphic with no material gets a new Material of its own, where Unity returns a shared
        /// default; materialForRendering below skips Unity's material modifiers.
        /// </summary>
        public Material material { get { return _material ?? (_material = new Material()); } set { _material = value; } }
        public Material materialForRendering { get { return material; } }
        /// <summary>
        /// Empty: nothing is marked for rebuild.
        /// </summary>
        public void SetAllDirty() { }

        // A copy gets its own CanvasRenderer and Material
        internal override object CloneFields()
        {
            var copy = (Graphic)base.CloneFields();
            copy._canvasRenderer = new CanvasRenderer();
            copy._canvasRenderer.SetColor(_canvasRenderer.GetColor());
            copy._material = null;
            return copy;
        }

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            var c = canvasRenderer.GetColor();
            c.a = alpha;
            CrossFade(c, duration, ignoreTimeScale);
        }

        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            if (!useAlpha) targetColor.a = canvasRenderer.GetColor().a;
            CrossFade(targetColor, duration, ignoreTimeScale);
        }

        void CrossFade(Color target, float duration, bool ignoreTimeScale)
        {
            if (crossFade != null) StopCoroutine(crossFade);
            if (duration <= 0 || !isActiveAndEnabled) { canvasRenderer.SetColor(target); return; }
            crossFade = StartCoroutine(CrossFadeCoroutine(canvasRenderer.GetColor(), target, duration, ignoreTimeScale));
        }

        IEnumerator CrossFadeCoroutine(Color from, Color to, float duration, bool ignoreTimeScale)
        {
            for (float t = 0; t < duration; t += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime)
            {
                canvasRenderer.SetColor(Color.Lerp(from, to, t / duration));
                yield return null;
            }
            canvasRenderer.SetColor(to);
        }
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
        /// <summary>
        /// Unity scales the texture size by uvRect's width and height; here the whole texture size
        /// is used.
        /// </summary>
        public void SetNativeSize() { if (texture != null) rectTransform.sizeDelta = new Vector2(texture.width, texture.height); }
    }

    public class Text : MaskableGraphic
    {
        public string text = string.Empty;
        public int fontSize = 28;
        public bool supportRichText = true;
        public HorizontalWrapMode horizontalOverflow = HorizontalWrapMode.Wrap;
        public VerticalWrapMode verticalOverflow = VerticalWrapMode.Truncate;

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            return new TextGenerationSettings { generationExtents = extents, fontSize = fontSize, richText = supportRichText, horizontalOverflow = horizontalOverflow, verticalOverflow = verticalOverflow };
        }

        /// <summary>The characters whose quads are left visible after the mesh modifiers, without rich-text tags.</summary>
        internal string VisibleText()
        {
            var str = text ?? string.Empty;
            var vh = new VertexHelper();
            var quad = new List<UIVertex>();
            for (int i = 0; i < str.Length; i++)
                for (int j = 0; j < 6; j++) quad.Add(new UIVertex { color = color });
            vh.AddUIVertexTriangleStream(quad);
            foreach (var m in GetComponents<IMeshModifier>()) if (!(m is Behaviour b) || b.enabled) m.ModifyMesh(vh);
            vh.GetUIVertexStream(quad);
            var sb = new StringBuilder();
            for (int i = 0; i < str.Length && i * 6 < quad.Count; i++) sb.Append(quad[i * 6].color.a > 0 ? str[i] : '\0');
            var visible = supportRichText ? Regex.Replace(sb.ToString(), "<[^<>\0]*>", "") : sb.ToString();
            return visible.Replace("\0", "").Replace('\u00A0', ' ').TrimEnd();
        }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        internal bool IsInteractable()
        {
            // Unlike Unity, a parent CanvasGroup that does not block raycasts also blocks
            // interaction, and every group up to the root counts, as there is no
            // ignoreParentGroups.
            return interactable && isActiveAndEnabled && GetComponentsInParentGroups().All(g => g.interactable && g.blocksRaycasts);
        }
        IEnumerable<CanvasGroup> GetComponentsInParentGroups()
        {
            for (var t = transform; t != null; t = t.parent) foreach (var g in t.gameObject.GetComponents<CanvasGroup>()) yield return g;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>A press, as the event system gives it: nothing happens unless the button can be pressed.</summary>
        public void OnSubmit(BaseEventData eventData)
        {
            // Unity silently ignores a press on a button that can't be pressed; this stub prints a
            // note.
            if (IsInteractable()) onClick.Invoke();
            else Host.Print("(" + name + " can't be pressed now)");
        }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool _isOn;
        public bool isOn
        {
            get { return _isOn; }
            set { if (_isOn == value) return; _isOn = value; onValueChanged.Invoke(value); }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue = 0f;
        public float maxValue = 1f;
        float _value;
        public float value
        {
            get { return _value; }
            set
            {
                var v = Mathf.Clamp(value, minValue, maxValue);
                if (_value == v) return;
                _value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class ScrollRect : UIBehaviour, IEventSystemHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public MovementType movementType = MovementType.Elastic;
        public RectTransform content;
        public RectTransform viewport;

        float Range { get { return Mathf.Max(content.sizeDelta.y - viewport.sizeDelta.y, 0f); } }

        /// <summary>1 shows the top of the content, 0 the bottom.</summary>
        public float verticalNormalizedPosition
        {
            // Assumes content and viewport are centered on each other: content 300 high in a
            // viewport of 100 gives Range 200, and an anchored y of -100 reads 1, +100 reads 0;
            // Unity uses the bounds.
            get { return Range <= 0 ? 1f : 0.5f - content.anchoredPosition.y / Range; }
            set { var p = content.anchoredPosition; p.y = (0.5f - value) * Range; content.anchoredPosition = p; }
        }

        /// <summary>
        /// Empty: dragging moves no content, unlike Unity.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
