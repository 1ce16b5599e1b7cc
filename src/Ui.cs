/*
 * Shared helpers for building overlay UI: factories for non-interactive images and text, two ways
 * to set a RectTransform's geometry, and sprites drawn pixel by pixel on first use. Each Sprites
 * property builds its texture once and caches it in a static field, so every panel shares the same
 * sprite instances. The star, cross and dot go through Supersample, which averages sixteen
 * sub-samples per pixel of a shape test. The star's test is a polygon hit test (StarPolygon plus
 * Inside); the cross and dot use a distance check inside the lambda.
 */
using HGTextMeshProUGUI = RoR2.UI.HGTextMeshProUGUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ItemRecommender
{
    internal static class Ui
    {
        public static Image MakeImage(Transform parent, string name, Sprite sprite)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var image = go.AddComponent<Image>();
            image.sprite = sprite;
            // Raycasting is off so these decorations never catch clicks meant for the picker
            // buttons beneath them.
            image.raycastTarget = false;
            // Aspect preservation is on by default; callers that stretch an image over a whole box
            // turn it off.
            image.preserveAspect = true;
            return image;
        }

        public static HGTextMeshProUGUI MakeText(Transform parent, string name, float size, Color color)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var text = go.AddComponent<HGTextMeshProUGUI>();
            // Assigns the game's default language font only when the new component has no font and
            // a default exists.
            if (!text.font && HGTextMeshProUGUI.defaultLanguageFont) text.font = HGTextMeshProUGUI.defaultLanguageFont;
            text.fontSize = size;
            text.color = color;
            text.alignment = TextAlignmentOptions.MidlineLeft;
            text.enableWordWrapping = false;
            // With wrapping off, text wider than its rect is cut off with an ellipsis instead of
            // spilling into the next row.
            text.overflowMode = TextOverflowModes.Ellipsis;
            text.raycastTarget = false;
            return text;
        }

        // Rect sized by anchors + offsets, with a centred pivot.
        public static void Place(RectTransform rt, Vector2 min, Vector2 max, Vector2 offMin, Vector2 offMax)
        {
            rt.anchorMin = min;
            rt.anchorMax = max;
            rt.offsetMin = offMin;
            rt.offsetMax = offMax;
            rt.pivot = new Vector2(0.5f, 0.5f);
        }

        // Upper-left anchored box at (x,y) with a fixed size.
        public static void Fixed(RectTransform rt, Vector2 topLeft, Vector2 size)
        {
            rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            // anchoredPosition is measured from the parent's top-left corner, so y runs negative
            // going down, as in Legend's negative row tops.
            rt.anchoredPosition = topLeft;
            rt.sizeDelta = size;
        }
    }

    // Procedural sprites, built once at runtime.
    public static class Sprites
    {
        static Sprite frame, star, dot, cross, fill;

        // Soft square frame (sliced — the glow stays a fixed-width border at any box size).
        public static Sprite Frame
        {
            // Unity's null comparison also treats a destroyed sprite as missing, so the sprite is
            // rebuilt on the next access.
            get { return frame != null ? frame : frame = MakeFrame(); }
        }

        public static Sprite Star
        {
            get { return star != null ? star : star = MakeStar(); }
        }

        // Round badge: white dot, dark outline — tinted via Image.color.
        public static Sprite Dot
        {
            get { return dot != null ? dot : dot = MakeDot(); }
        }

        // Conflict badge: bright diagonal X, white, dark outline — reads as "no" from orange through red.
        public static Sprite Cross
        {
            get { return cross != null ? cross : cross = MakeCross(); }
        }

        // Solid-colour square for tinted fills (legend background) — tint via Image.color.
        public static Sprite Fill
        {
            get { return fill != null ? fill : fill = MakeFill(); }
        }

        static Texture2D NewTex(int size)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false, false);
            tex.filterMode = FilterMode.Bilinear;
            // Clamp stops bilinear filtering from sampling the opposite edge, which would bleed
            // the outline into the transparent border.
            tex.wrapMode = TextureWrapMode.Clamp;
            return tex;
        }

        static Sprite MakeFill()
        {
            var tex = NewTex(4);
            for (int y = 0; y < 4; y++)
                for (int x = 0; x < 4; x++) tex.SetPixel(x, y, Color.white);
            tex.Apply();
            return Sprite.Create(tex, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
        }

        static Sprite MakeFrame()
        {
            const int size = 32, bezel = 4, soft = 2; // inner bezel solid, then a 2px glow falls off — sliced into a uniform border at scale
            var tex = NewTex(size);
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    // edge is the pixel's distance to the nearest texture border.
                    int edge = Mathf.Min(Mathf.Min(x, y), Mathf.Min(size - 1 - x, size - 1 - y));
                    // Pixels with edge 0 to 3 are opaque. Alpha is 0.35 at edge 4, 0.175 at edge
                    // 5, and 0 from edge 6 inward, which leaves the centre hollow.
                    float a = edge < bezel ? 1f : edge < bezel + soft ? 0.35f / (edge - bezel + 1) : 0f;
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                }
            tex.Apply();
            const float b = bezel + soft;
            // The 6-pixel slice border on every side covers both the bezel and the glow, so only
            // the transparent centre stretches.
            return Sprite.Create(tex, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(b, b, b, b));
        }

        static Sprite MakeStar()
        {
            const int size = 64; // 4×4 supersampled
            var tex = NewTex(size);
            // The smaller star is filled white inside the larger one, and the band between them
            // becomes the dark outline.
            var outer = StarPolygon(32f, 32f, 31f, 13.5f);
            var inner = StarPolygon(32f, 32f, 25f, 10.5f);
            var outline = new Color(0.18f, 0.1f, 0f, 1f);
            Supersample(tex, size, (px, py) =>
                Inside(inner, px, py) ? Color.white : Inside(outer, px, py) ? outline : Color.clear);
            return Sprite.Create(tex, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f));
        }

        static Sprite MakeCross()
        {
            const int size = 64, centre = 32, arm = 26, bar = 11, rim = 9; // solid bar, then a dark outline out to the rim
            var tex = NewTex(size);
            var outline = new Color(0.12f, 0f, 0f, 1f);
            Supersample(tex, size, (px, py) =>
            {
                float dx = px - centre, dy = py - centre;
                // Clipping to a 52-unit square ends the arms squarely.
                if (Mathf.Abs(dx) > arm || Mathf.Abs(dy) > arm) return Color.clear;
                // This is the distance from the point to the nearer diagonal through the centre.
                // For dx 4, dy 0 it is 2.83, which is white; for dx 8 it is 5.66, which is
                // outline, since bar/2 is 5.5 and rim is 9.
                float distance = Mathf.Min(Mathf.Abs(dx - dy), Mathf.Abs(dx + dy)) / 1.4142f;
                if (distance < bar / 2f) return Color.white;
                return distance < rim ? outline : Color.clear;
            });
            return Sprite.Create(tex, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f));
        }

        static Sprite MakeDot()
        {
            const int size = 32;
            var tex = NewTex(size);
            var outline = new Color(0f, 0.12f, 0.12f, 1f);
            Supersample(tex, size, (px, py) =>
            {
                float d = Vector2.Distance(new Vector2(px, py), new Vector2(16f, 16f));
                // The white disc has radius 10 and the outline ring reaches 13 around (16,16),
                // which leaves 3 clear pixels to the texture edge.
                return d < 10f ? Color.white : d < 13f ? outline : Color.clear;
            });
            return Sprite.Create(tex, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f));
        }

        // 4×4 supersampled AA so the symbols scale cleanly at any size.
        static void Supersample(Texture2D tex, int size, System.Func<float, float, Color> sample)
        {
            const int factor = 4;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    Color sum = Color.clear;
                    for (int sy = 0; sy < factor; sy++)
                        for (int sx = 0; sx < factor; sx++)
                        {
                            // Sub-samples sit at quarter-pixel centres; for example, x 0 samples
                            // at 0.125, 0.375, 0.625 and 0.875.
                            Color c = sample(x + (sx + 0.5f) / factor, y + (sy + 0.5f) / factor);
                            sum += new Color(c.r * c.a, c.g * c.a, c.b * c.a, c.a); // premultiplied, so empty sub-samples don't fringe
                        }
                    sum /= factor * factor;
                    // Eight white and eight clear sub-samples sum to premultiplied 0.5 in every
                    // channel, which unpremultiplies to white at alpha 0.5; a straight average
                    // would give grey. A pixel with no coverage becomes clear, which avoids
                    // dividing by zero.
                    tex.SetPixel(x, y, sum.a > 0f ? new Color(sum.r / sum.a, sum.g / sum.a, sum.b / sum.a, sum.a) : Color.clear);
                }
            // Supersample applies the texture itself, so callers only need to wrap it in a sprite.
            tex.Apply();
        }

        static Vector2[] StarPolygon(float cx, float cy, float rOuter, float rInner)
        {
            var pts = new Vector2[10];
            for (int i = 0; i < 10; i++)
            {
                // Ten points 36 degrees apart: even indices sit at rOuter as the tips, odd indices
                // at rInner as the notches.
                float angle = Mathf.PI / 2f + i * Mathf.PI / 5f; // first point straight up
                float r = i % 2 == 0 ? rOuter : rInner;
                pts[i] = new Vector2(cx + r * Mathf.Cos(angle), cy + r * Mathf.Sin(angle));
            }
            return pts;
        }

        static bool Inside(Vector2[] poly, float x, float y)
        {
            bool inside = false;
            // Even-odd rule: each edge that straddles the horizontal line through y, and crosses
            // it to the right of x, flips the result. The straddle test also ensures the two y
            // values differ, so the division never divides by zero.
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
                if (poly[i].y > y != poly[j].y > y &&
                    x < (poly[j].x - poly[i].x) * (y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
                    inside = !inside;
            return inside;
        }
    }
}
