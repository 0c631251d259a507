// Stand-in for the Unity engine: UnityEngine.UI (Graphic, Image, Text, Selectable, Button, Toggle, ToggleGroup, InputField,
// Slider, ScrollRect, Dropdown, GraphicRaycaster) with Unity's state rules; nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] bool m_PreserveAspect;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public bool preserveAspect { get => m_PreserveAspect; set => m_PreserveAspect = value; }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        [SerializeField] int m_FontSize = 14;
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] bool m_Interactable = true;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        /// <summary>
        /// Only the component's own flag counts here; Unity also turns a Selectable off when a
        /// CanvasGroup above it disallows interaction.
        /// </summary>
        public virtual bool IsInteractable() => m_Interactable;
        // Unity changes the selection and the transition state here; nothing of that shows as text.
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
    }

    /// <summary>
    /// Only a left pointer click fires onClick; there is no submit-key path as in Unity's Button.
    /// </summary>
    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] ToggleGroup m_Group;
        [SerializeField] bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get => m_Group;
            set => SetToggleGroup(value, true);
        }

        public bool isOn { get => m_IsOn; set => Set(value); }

        void OnEnable() => SetToggleGroup(m_Group, false);
        void OnDisable() => SetToggleGroup(null, false);
        void OnDestroy() { if (m_Group != null) m_Group.EnsureValidState(); }

        void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            if (setMemberValue) m_Group = newGroup;
            if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
            if (newGroup != null && isOn && IsActive()) newGroup.NotifyToggleOn(this);
        }

        // Unity's order: in an active group the other toggles go off (their events first), then this one's event.
        void Set(bool value)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive()
                && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
            {
                m_IsOn = true;
                m_Group.NotifyToggleOn(this);
            }
            onValueChanged.Invoke(m_IsOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour, ICloneCallback
    {
        [SerializeField] bool m_AllowSwitchOff;
        readonly List<Toggle> m_Toggles = new List<Toggle>();
        public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }

        void Start() => EnsureValidState();

        public void NotifyToggleOn(Toggle toggle)
        {
            if (toggle == null || !m_Toggles.Contains(toggle))
                throw new System.ArgumentException(string.Format("Toggle {0} is not part of ToggleGroup {1}", toggle, this));
            for (int i = 0; i < m_Toggles.Count; i++)
                if (m_Toggles[i] != toggle) m_Toggles[i].isOn = false;
        }

        public void UnregisterToggle(Toggle toggle) => m_Toggles.Remove(toggle);
        public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }

        public void EnsureValidState()
        {
            if (!allowSwitchOff && !AnyTogglesOn() && m_Toggles.Count != 0)
            {
                m_Toggles[0].isOn = true;
                NotifyToggleOn(m_Toggles[0]);
            }
            var on = ActiveToggles().ToList();
            for (int i = 1; i < on.Count; i++) on[i].isOn = false;
        }

        public bool AnyTogglesOn() => m_Toggles.Find(x => x.isOn) != null;
        public IEnumerable<Toggle> ActiveToggles() => m_Toggles.Where(x => x.isOn);

        // The member list is runtime state: a copy's toggles register themselves when enabled.
        void ICloneCallback.OnCloned(Component copy, Dictionary<Object, Object> map) => ((ToggleGroup)copy).m_Toggles.Clear();
    }

    public class InputField : Selectable, IPointerClickHandler
    {
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] Text m_TextComponent;
        [SerializeField] Graphic m_Placeholder;
        [SerializeField] string m_Text = "";
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; UpdateLabel(); } }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        /// <summary>
        /// Apart from removing NUL characters, the value is stored as given: no character limit,
        /// content type or line-type validation is applied, as Unity's InputField would.
        /// </summary>
        public string text
        {
            get => m_Text;
            set
            {
                if (m_Text == value) return;
                m_Text = (value ?? "").Replace("\0", "");
                UpdateLabel();
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        void OnEnable() => UpdateLabel();

        // The value shows in textComponent; the placeholder shows only while the value is empty.
        void UpdateLabel()
        {
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            if (m_TextComponent != null) m_TextComponent.text = m_Text;
        }

        // Unity focuses the field for typing here; the player's "type" command does the typing.
        public virtual void OnPointerClick(PointerEventData eventData) { }
    }

    /// <summary>
    /// There is no wholeNumbers option, so values are only clamped to the range, never rounded as
    /// Unity can.
    /// </summary>
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1;
        [SerializeField] float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float minValue { get => m_MinValue; set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value); } }
        public float maxValue { get => m_MaxValue; set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value); } }
        public float value { get => m_Value; set => Set(value); }

        void Set(float input)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == v) return;
            m_Value = v;
            m_OnValueChanged.Invoke(v);
        }
    }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        Vector2 m_PointerStartLocalCursor, m_ContentStartPosition;
        bool m_Dragging;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;
        Vector2 Local(Vector3 world) => viewRect.InverseTransformPoint(new Vector3(world.x, world.y, viewRect.position.z));

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            m_PointerStartLocalCursor = Local(eventData.position);
            m_ContentStartPosition = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        // The content follows the pointer and stays within the view (where Unity's elastic movement settles).
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            Vector2 old = m_Content.anchoredPosition;
            Vector2 pos = m_ContentStartPosition + (Local(eventData.position) - m_PointerStartLocalCursor);
            if (!m_Horizontal) pos.x = old.x;
            if (!m_Vertical) pos.y = old.y;
            pos += CalculateOffset(pos - old);
            if (pos == old) return;
            m_Content.anchoredPosition = pos;
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Dragging = false;
        }

        // Content bounds in the view's space; content smaller than the view is padded to it around its pivot.
        void GetBounds(out Vector2 cMin, out Vector2 cMax, out Vector2 vMin, out Vector2 vMax)
        {
            Rect v = viewRect.rect;
            vMin = v.min; vMax = v.max;
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            cMin = cMax = Local(corners[0]);
            for (int i = 1; i < 4; i++) { Vector2 p = Local(corners[i]); cMin = Vector2.Min(cMin, p); cMax = Vector2.Max(cMax, p); }
            for (int a = 0; a < 2; a++)
            {
                float excess = (vMax[a] - vMin[a]) - (cMax[a] - cMin[a]);
                if (excess > 0) { cMin[a] -= excess * m_Content.pivot[a]; cMax[a] += excess * (1 - m_Content.pivot[a]); }
            }
        }

        Vector2 CalculateOffset(Vector2 delta)
        {
            GetBounds(out var cMin, out var cMax, out var vMin, out var vMax);
            cMin += delta; cMax += delta;
            Vector2 offset = Vector2.zero;
            if (m_Horizontal)
            {
                if (cMin.x > vMin.x) offset.x = vMin.x - cMin.x;
                else if (cMax.x < vMax.x) offset.x = vMax.x - cMax.x;
            }
            if (m_Vertical)
            {
                if (cMax.y < vMax.y) offset.y = vMax.y - cMax.y;
                else if (cMin.y > vMin.y) offset.y = vMin.y - cMin.y;
            }
            return offset;
        }

        public Vector2 normalizedPosition
        {
            get
            {
                if (m_Content == null) return Vector2.zero;
                GetBounds(out var cMin, out var cMax, out var vMin, out var vMax);
                Vector2 n = Vector2.zero;
                for (int a = 0; a < 2; a++)
                {
                    float hidden = (cMax[a] - cMin[a]) - (vMax[a] - vMin[a]);
                    n[a] = hidden > 0.0001f ? (vMin[a] - cMin[a]) / hidden : (vMin[a] > cMin[a] ? 1 : 0);
                }
                return n;
            }
        }
    }

    public class Dropdown : Selectable, IPointerClickHandler
    {
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] Text m_CaptionText;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        void Start() => RefreshShownValue();

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (m_CaptionText == null) return;
            m_CaptionText.text = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)].text ?? "" : "";
        }

        // Unity opens the option list here; the player's "select" command picks an option.
        public virtual void OnPointerClick(PointerEventData eventData) { }
    }

    // Hits the enabled raycast-target Graphics of its canvas (the objects under it that no nearer GraphicRaycaster owns)
    // whose RectTransform holds the screen point, topmost (last drawn in hierarchy order) first.
    public class GraphicRaycaster : BaseRaycaster
    {
        /// <summary>
        /// Always null and priority 0, as if every canvas were Screen Space Overlay at sorting
        /// order zero; Unity gives Screen Space Camera and World Space canvases their camera and
        /// uses the canvas sorting order.
        /// </summary>
        public override Camera eventCamera => null;
        public override int sortOrderPriority => 0;

        /// <summary>
        /// Unlike Unity, masks, CanvasGroup blocksRaycasts, canvas sorting and blocking objects are
        /// not consulted, and depth is the hierarchy visit order, not the graphic's draw depth.
        /// Within one raycaster a later-visited graphic still ranks first: a child walked after its
        /// parent gets a higher order and so sorts ahead of it.
        /// </summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var hits = new List<KeyValuePair<Graphic, int>>();
            int order = 0;
            foreach (var root in Frame.Roots()) Walk(root.transform, null, eventData.position, hits, ref order);
            hits.Sort((a, b) => b.Value.CompareTo(a.Value));
            foreach (var h in hits)
                resultAppendList.Add(new RaycastResult {
                    gameObject = h.Key.gameObject, module = this, screenPosition = eventData.position,
                    index = resultAppendList.Count, depth = h.Value });
        }

        void Walk(Transform t, GraphicRaycaster owner, Vector2 point, List<KeyValuePair<Graphic, int>> hits, ref int order)
        {
            // Stopping at an inactive object skips its whole subtree, which gives the same result
            // as testing activeInHierarchy.
            if (!t.gameObject.activeSelf) return;
            owner = t.GetComponent<GraphicRaycaster>() ?? owner;
            order++;
            if (owner == this)
            {
                var g = t.GetComponent<Graphic>();
                if (g != null && g.enabled && g.raycastTarget && Contains(g.rectTransform, point))
                    hits.Add(new KeyValuePair<Graphic, int>(g, order));
            }
            for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i), owner, point, hits, ref order);
        }

        internal static bool Contains(RectTransform rt, Vector2 screen)
        {
            if (rt == null) return false;
            Vector2 local = rt.InverseTransformPoint(new Vector3(screen.x, screen.y, rt.position.z));
            return rt.rect.Contains(local);
        }
    }
}
