/*
 * Reads back the plug-in's UI as text by finding its objects under fixed child names. Menu lists
 * each Command menu button with its tooltip and Overlay's reading of frame colour, badge and
 * synergy dot. Box lists the rows of a named box beside the panel. Tile walks the build-path
 * tile's Content children in order and groups icons into lines by height. A child that is inactive
 * reads as absent.
 */
using System.Text;
using System.Text.RegularExpressions;
using ItemRecommender;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    // Reads back what the plug-in drew, as text: there is no screen here.
    public static class View
    {
        /// <summary>
        /// Strips every &lt;...&gt; tag and turns null into an empty string, so
        /// "&lt;b&gt;Core&lt;/b&gt;" reads "Core".
        /// </summary>
        static string Plain(string rich) => Regex.Replace(rich ?? "", "<[^>]+>", "");

        static string Text(Transform parent, string child)
        {
            Transform t = parent.Find(child);
            // Returns null when the child is missing or itself inactive (activeSelf, not
            // activeInHierarchy); StringBuilder appends null as nothing.
            return t && t.gameObject.activeSelf ? Plain(t.GetComponent<TMP_Text>().text) : null;
        }

        // Each button: its item, the overlay (frame colour, badges) and the tooltip text.
        public static string Menu(PickupPickerPanel panel)
        {
            var sb = new StringBuilder("Command menu:\n");
            Transform buttons = panel.buttonContainer;
            for (int i = 0; i < buttons.childCount; i++)
            {
                Transform button = buttons.GetChild(i);
                var tooltip = button.GetComponent<TooltipProvider>();
                sb.Append("  ").Append(i + 1).Append(". ").Append(Language.GetString(tooltip.titleToken));
                if (!button.GetComponent<MPButton>().interactable) sb.Append(" (taken)");
                sb.Append(" — ").Append(Overlay(button)).Append('\n');
                foreach (string line in Plain(tooltip.bodyText).Split('\n'))
                    if (line.Length > 0) sb.Append("       ").Append(line).Append('\n');
            }
            return sb.ToString();
        }

        public static string Overlay(Transform button)
        {
            Transform overlay = button.Find("ItemRecommenderOverlay");
            // Overlay.Show deactivates the whole overlay when it has neither frame nor synergy
            // dot, so that case reads "no overlay".
            if (!overlay || !overlay.gameObject.activeSelf) return "no overlay";
            var parts = new StringBuilder();
            Image frame = overlay.Find("Frame").GetComponent<Image>();
            if (frame.gameObject.activeSelf) parts.Append(ColourName(frame.color)).Append(" frame");
            Image badge = overlay.Find("Badge").GetComponent<Image>();
            if (badge.gameObject.activeSelf)
                parts.Append(", ").Append(badge.sprite == Sprites.Star ? "star" : "cross")
                    .Append(badge.GetComponent<Pulse>() ? " (pulsing)" : "");
            if (overlay.Find("Synergy").gameObject.activeSelf) parts.Append(", synergy dot");
            // A badge is only set together with a frame, so a leading ", " comes only from a lone
            // synergy dot and is trimmed: ", synergy dot" gives "synergy dot".
            return parts.ToString().TrimStart(',', ' ');
        }

        static string ColourName(Color c)
        {
            // Colours are matched exactly against Palette by component; any other colour prints as
            // its ToString.
            if (c.Equals(Palette.Gold)) return "gold";
            if (c.Equals(Palette.LightGold)) return "light gold";
            if (c.Equals(Palette.Orange)) return "orange";
            if (c.Equals(Palette.Red)) return "red";
            return c.ToString();
        }

        // A box beside the menu (the pick order or the legend): its title and rows.
        public static string Box(PickupPickerPanel panel, string name)
        {
            Transform box = panel.transform.Find(name);
            if (!box || !box.gameObject.activeSelf) return name + ": hidden\n";
            var sb = new StringBuilder(Text(box, "Title")).Append('\n');
            for (int i = 0; i < box.childCount; i++)
            {
                Transform child = box.GetChild(i);
                if ((child.name.StartsWith("Row") || child.name.StartsWith("Label")) && child.gameObject.activeSelf)
                    sb.Append("  ").Append(Plain(child.GetComponent<TMP_Text>().text)).Append('\n');
            }
            return sb.ToString();
        }

        // The build-path tile: title, one line per row of steps (the highlighted one marked *), hint.
        public static string Tile(HUD hud)
        {
            // The true argument also finds a tile whose object is inactive; a missing tile and a
            // hidden Content both read "hidden".
            PathTile tile = hud.GetComponentInChildren<PathTile>(true);
            Transform content = tile ? tile.transform.Find("Content") : null;
            if (!content || !content.gameObject.activeSelf) return "Build path tile: hidden\n";
            var sb = new StringBuilder();
            string line = "";
            float rowY = float.NaN;
            for (int i = 0; i < content.childCount; i++)
            {
                Transform child = content.GetChild(i);
                string n = child.name;
                float y = ((RectTransform)child).anchoredPosition.y;
                // rowY starts as NaN, which equals nothing, so the first icon always differs in
                // height. An icon starts a new line when its y differs from the last icon's,
                // unless the line holds only a rarity prefix. Icons at y -40, -40, -80 give two
                // lines.
                bool newRow = n == "Title" || n == "Hint" || n.StartsWith("Rarity") || (n.StartsWith("Icon") && y != rowY && !line.EndsWith(": "));
                if (newRow && line.Length > 0) { sb.Append("  ").Append(line.Trim()).Append('\n'); line = ""; }
                // Title and Hint print unindented on their own lines. Rarity0 names the common row
                // and any other Rarity child the uncommon one. A Frame child marks the icon before
                // it with *.
                if (n == "Title" || n == "Hint") sb.Append(Text(content, n)).Append('\n');
                else if (n.StartsWith("Rarity")) line = n == "Rarity0" ? "common: " : "uncommon: ";
                else if (n.StartsWith("Icon"))
                {
                    rowY = y;
                    Sprite icon = child.GetComponent<Image>().sprite;
                    // The part of the sprite name after its first dot is looked up; a name without
                    // a dot is used whole, and a missing sprite shows "?".
                    line += (line.EndsWith(" ") ? "" : "  ") + (icon ? BuildData.DisplayName(icon.name.Substring(icon.name.IndexOf('.') + 1)) : "?");
                }
                else if (n.StartsWith("Frame")) line += "*";
                else if (n.StartsWith("Count")) line += " " + Text(content, n);
                else if (n.StartsWith("Sep")) line += " " + Text(content, n) + " ";
            }
            if (line.Length > 0) sb.Append("  ").Append(line.Trim()).Append('\n');
            return sb.ToString();
        }
    }
}
