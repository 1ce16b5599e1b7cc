/*
 * Builds a key that pairs sample icon frames and badges with one-line descriptions, and keeps it
 * in place as a child of a PickupPickerPanel. GetOrCreate reuses the child it finds by name, or
 * creates one and runs Build once. Build lays out a title row, six label rows and five icon
 * samples at fixed offsets from the box's top-left corner. SetTexts then fills the title and
 * labels, and can be called again to switch language. LateUpdate re-anchors the box beside the
 * picker's button container every frame.
 */
using HGTextMeshProUGUI = RoR2.UI.HGTextMeshProUGUI;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ItemRecommender
{
    // Gold frame box explaining the rec badges — placed to the right of the picker, hidden with it.
    public sealed class Legend : MonoBehaviour
    {
        /// <summary>
        /// Width and the 206 height set in Build follow from these. Rows 1 to 6 start 4 units below
        /// the plain row step, so row 6 spans -170 to -196, which leaves Pad below it.
        /// </summary>
        const float Width = 300f;
        const float RowH = 26f;
        const float Pad = 10f;

        RectTransform anchorRect;
        HGTextMeshProUGUI title;
        HGTextMeshProUGUI[] labels;

        public static Legend GetOrCreate(PickupPickerPanel panel)
        {
            var existing = panel.transform.Find("ItemRecommenderLegend");
            // The lookup name must match the name given to the new GameObject below, so repeated
            // calls share one legend per panel.
            if (existing) return existing.GetComponent<Legend>();

            var go = new GameObject("ItemRecommenderLegend", typeof(RectTransform));
            go.transform.SetParent(panel.transform, false);
            // ignoreLayout keeps any layout group on the panel from moving or resizing a box that
            // LateUpdate places by hand.
            go.AddComponent<LayoutElement>().ignoreLayout = true; // placed by LateUpdate
            var legend = go.AddComponent<Legend>();
            legend.Build(panel.buttonContainer);
            return legend;
        }

        void Build(RectTransform anchor)
        {
            anchorRect = anchor;
            var rt = (RectTransform)transform;
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            // With a top-left pivot, LateUpdate's position sets where the box's top-left corner
            // lands, and the box extends right and down from there.
            rt.pivot = new Vector2(0f, 1f);
            rt.sizeDelta = new Vector2(Width, 206f);

            var bg = Ui.MakeImage(transform, "Bg", Sprites.Fill);
            bg.color = Palette.Panel;
            bg.preserveAspect = false;
            Ui.Place(bg.rectTransform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);

            // Yellow-highlighted rimlight border —
            // hugs the background and keeps the frame graphic's own softness.
            var frame = Ui.MakeImage(transform, "Border", Sprites.Frame);
            frame.type = Image.Type.Sliced;
            frame.preserveAspect = false;
            frame.pixelsPerUnitMultiplier = 2.5f; // thinner than the icon frames' 2.2
            frame.color = new Color(1f, 0.8f, 0.15f, 0.5f);
            Ui.Place(frame.rectTransform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);

            title = Ui.MakeText(transform, "Title", 17f, Palette.Gold);
            Row(title.rectTransform, 0, indent: 0f);

            labels = new HGTextMeshProUGUI[6]; // rows: 5 tiers + the hover hint, which gets its own colour
            for (int i = 0; i < labels.Length; i++)
            {
                labels[i] = Ui.MakeText(transform, "Label" + i, 15f, i == 5 ? new Color(0.7f, 0.7f, 0.7f) : Color.white);
                // An indent of 34 starts the text at x 44. That clears the icon frame, which spans
                // 12 to 34, and a right badge that reaches about 37.
                Row(labels[i].rectTransform, i + 1, indent: i == 5 ? 0f : 34f); // left-aligned with the title; only badged rows are indented past the icons
            }

            // Rows 1 to 5 each get a sample icon beside labels 0 to 4. Row 2 has no badge and a
            // 1.8 factor, so its multiplier is 3.96 instead of 2.2 and its frame draws thinner.
            Icon(1, Palette.Gold, thin: 1f, badge: Sprites.Star, badgeColor: Palette.Gold, badgeLeft: false);
            Icon(2, Palette.LightGold, thin: 1.8f, badge: null, badgeColor: default(Color), badgeLeft: false);
            Icon(3, Palette.Gold, thin: 1f, badge: Sprites.Dot, badgeColor: Palette.Turquoise, badgeLeft: true);
            Icon(4, Palette.Orange, thin: 1f, badge: Sprites.Cross, badgeColor: Palette.Orange, badgeLeft: false);
            Icon(5, Palette.Red, thin: 1f, badge: Sprites.Cross, badgeColor: Palette.Red, badgeLeft: false);
        }

        // Rows run down the left edge: title at row 0, then six rows — five tiers + the hover hint.
        static float RowTop(int row) => -Pad - RowH * row - (row > 0 ? 4f : 0f);

        static void Row(RectTransform r, int row, float indent)
        {
            r.anchorMin = new Vector2(0f, 1f);
            r.anchorMax = new Vector2(1f, 1f);
            r.pivot = new Vector2(0f, 1f);
            r.offsetMin = new Vector2(Pad + indent, RowTop(row) - RowH);
            r.offsetMax = new Vector2(-Pad, RowTop(row));
        }

        void Icon(int row, Color frameColor, float thin, Sprite badge, Color badgeColor, bool badgeLeft)
        {
            const float size = 22f;
            // The 22-unit frame starts 2 below the row top, which centres it in the 26-unit row;
            // for example, row 1's top is -40, so its frame top is -42.
            float top = RowTop(row) - 2f;
            var frame = Ui.MakeImage(transform, "IconFrame" + row, Sprites.Frame);
            frame.type = Image.Type.Sliced;
            frame.preserveAspect = false;
            frame.pixelsPerUnitMultiplier = thin * 2.2f;
            frame.color = frameColor;
            Ui.Fixed(frame.rectTransform, new Vector2(12f, top), new Vector2(size, size));
            if (badge == null) return;
            var b = Ui.MakeImage(transform, "IconBadge" + row, badge);
            b.color = badgeColor;
            const float badgeSize = size * 0.62f;
            // badgeSize is 13.64. A right badge starts at x 23.36 and ends about 3 past the
            // frame's right edge at 34, while a left badge starts at x 9; both start 3 above the
            // frame top.
            float x = 12f + (badgeLeft ? -3f : size - badgeSize + 3f); // overlapping the frame corner
            Ui.Fixed(b.rectTransform, new Vector2(x, top + 3f), new Vector2(badgeSize, badgeSize));
        }

        public void SetTexts(string survivor, bool german)
        {
            // A null or empty survivor shows the bare name without the dash suffix.
            title.text = string.IsNullOrEmpty(survivor) ? "ItemRecommender" : "ItemRecommender – " + survivor;
            var items = german
                ? new[] { "Kern-Item – bauen!", "Gute Wahl", "Synergie mit deinen Items", "Eher nicht", "Nicht bauen / zerstört Items", "Hover/Inspect zeigt die Begründung" }
                : new[] { "Core item – build it!", "Good pick", "Synergy with your items", "Rather not", "Don't build / destroys items", "Hover/inspect shows the reason" };
            // Both arrays hold six entries, one per label. Build must have run first, because
            // title and labels are assigned there.
            for (int i = 0; i < labels.Length; i++) labels[i].text = items[i];
        }

        void LateUpdate()
        {
            // Returns early until Build has set the anchor, and again once the container is
            // destroyed.
            if (!anchorRect) return;
            var c = new Vector3[4];
            anchorRect.GetWorldCorners(c);
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so c[2] is the
            // container's top-right corner. It is converted into the parent's local space, which
            // is the space localPosition uses.
            var local = transform.parent.InverseTransformPoint(c[2]);
            transform.localPosition = new Vector3(local.x + 48f, local.y + 20f, 0f); // top-right corner + 48 right + 20 up
        }
    }
}
