using UnityEngine;

namespace ItemRecommender
{
    // Colours shared by the overlays, the legend, the pick order and the build path tile. The tooltip
    // hints in Plugin.cs write the same colours as hex.
    public static class Palette
    {
        public static readonly Color Panel = new Color(0.06f, 0.06f, 0.08f, 0.82f);          // dark fill behind the boxes
        public static readonly Color Gold = new Color(1f, 204f / 255f, 38f / 255f);           // #FFCC26 core items
        public static readonly Color LightGold = new Color(1f, 238f / 255f, 140f / 255f);     // #FFEE8C good picks
        public static readonly Color Turquoise = new Color(64f / 255f, 242f / 255f, 230f / 255f); // #40F2E6 synergy
        public static readonly Color Orange = new Color(1f, 140f / 255f, 26f / 255f);         // #FF8C1A rather not
        public static readonly Color Red = new Color(242f / 255f, 38f / 255f, 31f / 255f);    // #F2261F don't build
    }
}
