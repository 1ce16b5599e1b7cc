/*
 * Shows a titled list of text lines in a box beside a PickupPickerPanel, sized to fit the number
 * of lines. GetOrCreate reuses or creates the named child and builds its background, border and
 * title. SetLines then sizes the box and fills the rows; it creates text objects only when more
 * lines arrive than ever before, and hides any surplus. LateUpdate keeps the box anchored above
 * the button container's top-right corner every frame.
 */
using HGTextMeshProUGUI = RoR2.UI.HGTextMeshProUGUI;
using RoR2.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ItemRecommender
{
    // Gold frame box listing the build order beside the picker — styling
    // identical to the Legend.
    public sealed class OrderPanel : MonoBehaviour
    {
        const float Width = 300f;
        const float RowH = 24f;
        const float Pad = 10f;

        RectTransform anchorRect;
        HGTextMeshProUGUI title;
        /// <summary>
        /// This pool of row texts only grows. Rows past the current line count are deactivated, not
        /// destroyed.
        /// </summary>
        readonly List<HGTextMeshProUGUI> rows = new List<HGTextMeshProUGUI>();

        public static OrderPanel GetOrCreate(PickupPickerPanel panel)
        {
            var existing = panel.transform.Find("ItemRecommenderOrder");
            if (existing) return existing.GetComponent<OrderPanel>();

            var go = new GameObject("ItemRecommenderOrder", typeof(RectTransform));
            go.transform.SetParent(panel.transform, false);
            go.AddComponent<LayoutElement>().ignoreLayout = true; // placed by LateUpdate, like the legend
            var p = go.AddComponent<OrderPanel>();
            p.Build(panel.buttonContainer);
            return p;
        }

        void Build(RectTransform anchor)
        {
            anchorRect = anchor;
            var rt = (RectTransform)transform;
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0f, 0f); // bottom-left pivot: the box grows upward as lines are added
            var bg = Ui.MakeImage(transform, "Bg", Sprites.Fill);
            bg.color = Palette.Panel;
            bg.preserveAspect = false;
            Ui.Place(bg.rectTransform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);

            // Yellow-highlighted rimlight border — same styling as the Legend.
            var frame = Ui.MakeImage(transform, "Border", Sprites.Frame);
            frame.type = Image.Type.Sliced;
            frame.preserveAspect = false;
            frame.pixelsPerUnitMultiplier = 2.5f;
            frame.color = new Color(1f, 0.8f, 0.15f, 0.5f);
            Ui.Place(frame.rectTransform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);

            title = Ui.MakeText(transform, "Title", 17f, Palette.Gold);
        }

        public void SetLines(string header, List<string> lines)
        {
            // New rows are named Row0, Row1 and so on, in creation order, because the name uses
            // the count before the add.
            while (rows.Count < lines.Count)
                rows.Add(Ui.MakeText(transform, "Row" + rows.Count, 15f, Color.white));

            // The height is padding top and bottom, plus one row for the title and one per line;
            // three lines give 20 + 24 × 4 = 116. An empty list gives 44, with only the title
            // visible. lines must not be null.
            float height = 10f + RowH * (lines.Count + 1) + 10f;
            ((RectTransform)transform).sizeDelta = new Vector2(Width, height);

            Place(title.rectTransform, row: 0, height);
            title.text = header;
            for (int i = 0; i < rows.Count; i++)
            {
                bool active = i < lines.Count;
                rows[i].gameObject.SetActive(active);
                if (!active) continue;
                rows[i].text = lines[i];
                Place(rows[i].rectTransform, row: i + 1, height);
            }
        }

        static void Place(RectTransform r, int row, float height)
        {
            r.anchorMin = new Vector2(0f, 1f);
            r.anchorMax = new Vector2(1f, 1f);
            r.pivot = new Vector2(0f, 1f);
            // Row r spans from -10-24r down to -10-24(r+1), measured from the top. With three
            // lines the last row ends at -106, leaving 10 of the 116 as bottom padding.
            r.offsetMin = new Vector2(Pad, -Pad - RowH * (row + 1));
            r.offsetMax = new Vector2(-Pad, -Pad - RowH * row);
        }

        void LateUpdate()
        {
            if (!anchorRect) return;
            var c = new Vector3[4];
            anchorRect.GetWorldCorners(c);
            var local = transform.parent.InverseTransformPoint(c[2]);
            // With the bottom-left pivot, this puts the box's bottom edge 28 above the corner.
            // That is 8 above the top edge of the legend, which is placed 20 up from the same
            // corner of the same container.
            transform.localPosition = new Vector3(local.x + 48f, local.y + 28f, 0f); // top-right corner + 48 right + 28 up
        }
    }
}
