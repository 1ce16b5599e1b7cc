using UnityEngine;
using UnityEngine.UI;

namespace ItemRecommender
{
    // Frame and badges over one Command menu button, drawn as the Legend explains them.
    public sealed class Overlay : MonoBehaviour
    {
        const string ChildName = "ItemRecommenderOverlay";   // TooltipPatches finds our buttons by this name
        const float BadgeSize = 22f * 0.62f;                  // the Legend's badge size

        Image frame;
        Image badge;   // star or cross, top right
        Image dot;     // synergy, top left

        // The hint UpdateTooltip appended to this button's tooltip last time.
        public string AppendedTooltip;

        public static Overlay GetOrCreate(GameObject button)
        {
            var existing = button.transform.Find(ChildName);
            if (existing) return existing.GetComponent<Overlay>();

            var go = new GameObject(ChildName, typeof(RectTransform));
            go.transform.SetParent(button.transform, false);
            go.AddComponent<LayoutElement>().ignoreLayout = true;   // the button's layout must not move it
            Ui.Place((RectTransform)go.transform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            var overlay = go.AddComponent<Overlay>();
            overlay.Build();
            return overlay;
        }

        void Build()
        {
            frame = Ui.MakeImage(transform, "Frame", Sprites.Frame);
            frame.type = Image.Type.Sliced;
            frame.preserveAspect = false;
            Ui.Place(frame.rectTransform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            badge = MakeBadge("Badge", left: false);
            dot = MakeBadge("Synergy", left: true);
            dot.sprite = Sprites.Dot;
            dot.color = Palette.Turquoise;
        }

        Image MakeBadge(string name, bool left)
        {
            var b = Ui.MakeImage(transform, name, null);
            var r = b.rectTransform;
            r.anchorMin = r.anchorMax = r.pivot = new Vector2(left ? 0f : 1f, 1f);
            r.anchoredPosition = new Vector2(left ? -3f : 3f, 3f);   // 3px past the frame corner, as in the legend
            r.sizeDelta = new Vector2(BadgeSize, BadgeSize);
            return b;
        }

        public void Show(Advice advice, bool showGood, bool isBest)
        {
            int tier = advice != null ? advice.Tier : 0;
            bool framed = true;
            Sprite mark = null;
            if (tier >= 2) { Frame(Palette.Gold, 1f); mark = Sprites.Star; badge.color = Palette.Gold; }
            else if (tier == 1 && showGood) Frame(Palette.LightGold, 1.8f);
            else if (tier == -1) { Frame(Palette.Orange, 1f); mark = Sprites.Cross; badge.color = Palette.Orange; }
            else if (tier <= -2) { Frame(Palette.Red, 1f); mark = Sprites.Cross; badge.color = Palette.Red; }
            else framed = false;
            bool synergy = advice != null && advice.SynergyReasons.Count > 0;

            frame.gameObject.SetActive(framed);
            badge.sprite = mark;
            badge.gameObject.SetActive(mark != null);
            dot.gameObject.SetActive(synergy);
            gameObject.SetActive(framed || synergy);

            // Only the best pick breathes; a badge that lost that place stops at its normal size.
            var pulse = badge.GetComponent<Pulse>();
            if (isBest && !pulse) badge.gameObject.AddComponent<Pulse>();
            else if (!isBest && pulse)
            {
                Destroy(pulse);
                badge.transform.localScale = new Vector3(1f, 1f, 1f);
            }
        }

        void Frame(Color color, float thin)
        {
            frame.color = color;
            frame.pixelsPerUnitMultiplier = thin * 2.2f;
        }
    }
}
