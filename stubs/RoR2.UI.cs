// Stand-in for the game's UI (RoR2.UI): the HUD with its objective panel, the Command menu's pickup
// picker panel with its buttons and tooltips, and icons that load on demand.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2.UI
{
    public class HGTextMeshProUGUI : TextMeshProUGUI
    {
        public static TMP_FontAsset defaultLanguageFont;
    }

    public sealed class LanguageTextMeshController : MonoBehaviour
    {
        public string token;
    }

    public sealed class ObjectivePanelController : MonoBehaviour
    {
    }

    public sealed class HUD : MonoBehaviour
    {
        static readonly List<HUD> instances = new List<HUD>();

        public static ReadOnlyCollection<HUD> readOnlyInstanceList { get; } = instances.AsReadOnly();

        public GameObject targetBodyObject;

        void Awake() => instances.Add(this);
        void OnDestroy() => instances.Remove(this);
    }

    public sealed class MPButton : MonoBehaviour
    {
        public bool interactable = true;
    }

    // Keeps one element per entry under a container, creating and destroying elements as the count changes.
    public sealed class UIElementAllocator<T> where T : Component
    {
        readonly RectTransform container;
        readonly List<T> list = new List<T>();

        public UIElementAllocator(RectTransform containerTransform)
        {
            container = containerTransform;
            elements = list.AsReadOnly();
        }

        public ReadOnlyCollection<T> elements { get; }

        // Called for each new element, to add what the element prefab would carry.
        public Action<int, T> onCreateElement;

        public void AllocateElements(int count)
        {
            while (list.Count > count)
            {
                UnityEngine.Object.Destroy(list[list.Count - 1].gameObject);
                list.RemoveAt(list.Count - 1);
            }
            while (list.Count < count)
            {
                var go = new GameObject(typeof(T).Name + list.Count, typeof(RectTransform));
                go.transform.SetParent(container, false);
                T element = go.AddComponent<T>();
                list.Add(element);
                onCreateElement?.Invoke(list.Count - 1, element);
            }
        }
    }

    /// <summary>
    /// A hover tooltip. Once the pointer has rested on the element for the hover time, SetTooltip is
    /// called every frame until the tooltip is open; it stays open until the pointer leaves.
    /// </summary>
    public sealed class TooltipProvider : MonoBehaviour
    {
        const float HoverTime = 0.25f;

        Vector2? pointerEnterPosition;
        float enterTime;

        public string titleToken;
        public string bodyToken;
        public string overrideBodyText;

        // The tooltip open on screen, if any.
        public static TooltipProvider current { get; private set; }

        public string bodyText => string.IsNullOrEmpty(overrideBodyText) ? Language.GetString(bodyToken) : overrideBodyText;

        public void OnPointerEnter()
        {
            pointerEnterPosition = Input.mousePosition;
            enterTime = Time.unscaledTime;
        }

        public void OnPointerExit()
        {
            pointerEnterPosition = null;
            if (current == this) current = null;
        }

        void Update()
        {
            if (pointerEnterPosition != null && current != this && Time.unscaledTime - enterTime >= HoverTime) SetTooltip();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetTooltip() => current = this;
    }

    // Loads a pickup's icon into an Image when it is not resident (here: a sprite named after the pickup).
    public sealed class AsyncImage : MonoBehaviour
    {
        PickupDef pickup;

        public Image renderer;
        public bool disableWhileLoading;
        public event Action<Sprite> OnAssetFoundCallback;

        public void SetAssetOrDirectReference(PickupDef pickupDef) => pickup = pickupDef;

        public void LoadAssetReference()
        {
            if (pickup == null || !renderer) return;
            if (disableWhileLoading) renderer.enabled = false;
            var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
            sprite.name = pickup.internalName;
            renderer.sprite = sprite;
            OnAssetFoundCallback?.Invoke(sprite);
        }
    }

    /// <summary>
    /// The Command menu: one button per option under the button container, each with the option's
    /// name and description as its tooltip; an unavailable option's button is not interactable.
    /// </summary>
    public sealed class PickupPickerPanel : MonoBehaviour
    {
        UIElementAllocator<MPButton> buttonAllocator;
        PickupPickerController.Option[] pickupOptions = new PickupPickerController.Option[0];

        public PickupPickerController pickerController;
        public RectTransform buttonContainer;

        void Awake()
        {
            var container = new GameObject("ButtonContainer", typeof(RectTransform));
            container.transform.SetParent(transform, false);
            buttonContainer = (RectTransform)container.transform;
            buttonAllocator = new UIElementAllocator<MPButton>(buttonContainer);
            buttonAllocator.onCreateElement = (i, button) => button.gameObject.AddComponent<TooltipProvider>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetPickupOptions(PickupPickerController.Option[] options)
        {
            pickupOptions = options;
            buttonAllocator.AllocateElements(options.Length);
            for (int i = 0; i < options.Length; i++)
            {
                MPButton button = buttonAllocator.elements[i];
                PickupDef def = PickupCatalog.GetPickupDef(options[i].pickup.pickupIndex);
                button.interactable = options[i].available;
                TooltipProvider tooltip = button.GetComponent<TooltipProvider>();
                tooltip.titleToken = def?.nameToken;
                tooltip.bodyToken = def?.descriptionToken;
                tooltip.overrideBodyText = null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemovePickupButtonAvailability(int index)
        {
            if (index < 0 || index >= pickupOptions.Length) return;
            pickupOptions[index].available = false;
            buttonAllocator.elements[index].interactable = false;
        }
    }
}
