using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BepInEx;
using RoR2;
using RoR2.Items;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ItemRecommender
{
    /// <summary>
    /// The next items of the build path, shown directly UNDER the run objective panel (the quest text top left).
    ///
    /// It uses the game's own panel style: the same background sprite, tint and material, and the same
    /// heading font as the objective panel, so it matches the game's panels in any language or resolution.
    ///
    /// Implementation notes:
    /// - Inside the objective panel's VerticalLayoutGroup the tile sits right after the objective panel and
    ///   only takes layout space while it is visible.
    /// - When it is not in a layout group the tile follows the panel's bottom left corner in LateUpdate.
    /// </summary>
    public sealed class PathTile : MonoBehaviour
    {
        const float Icon = 20f;      // icon size
        const float Sep = 8f;        // separator slot width
        const float Gap = 2f;
        const float Pad = 6f;
        const float CountH = 11f;
        const float DefaultWidth = 260f;
        const int PageSize = 10;     // one page holds up to ten items

        static bool loggedStyle;

        RoR2.UI.HUD hud;
        RectTransform objective;
        LayoutElement layout;
        bool inLayoutGroup;
        Image bg;
        TMP_Text headerStyle;
        RectTransform content;
        string signature;
        float nextRefresh;
        float titleH = 22f;
        readonly List<AsyncImage> pendingIcons = new List<AsyncImage>();

        // pages generated on the fly once the base page is complete
        const int GenSize = 8;
        List<PathStep> genPage;                               // page currently shown and not yet complete
        int genNumber = 1;
        string genBody;
        readonly HashSet<string> lastPageItems = new HashSet<string>(StringComparer.OrdinalIgnoreCase);  // items of the last finished page, pushed back when possible
        readonly HashSet<string> pageBeforeItems = new HashSet<string>(StringComparer.OrdinalIgnoreCase); // items of the page before that, pushed back less
        readonly HashSet<string> skipped = new HashSet<string>(StringComparer.OrdinalIgnoreCase); // skipped with "Item skip key" or "Page skip key"
        bool skipStart;                                       // the base page is left behind: the tile jumps straight to the first build page
        bool onStartPage;                                     // it is currently showing the base page
        List<PathStep> shownSteps;                            // steps of the build path view, null in the rarity view
        string currentItem;                                   // first step not met yet, the one "Item skip key" skips
        Run lastRun;
        bool rarityView;

        // Pages reached with "Page skip key" leave history; "Back page key" steps through it. Both are
        // saved to a small state file, so that restarting the game does not reset the page. The state
        // belongs to the run (seed) and body that produced it.
        const int MaxHistory = 50;                            // back stop
        sealed class Snapshot { public string Number; public List<PathStep> Steps; }
        sealed class Cand { public char Role; public bool Rare; public bool Used; public int Score; public PathStep Step; }
        readonly List<Snapshot> history = new List<Snapshot>();
        int back;                                             // 0 = the live page, 1 = one skipped page back, ...
        string currentNumber;                                  // page number of the live tile
        List<PathStep> currentSteps;
        string savedState;                                     // last state file content, to skip needless file writes

        static string StatePath
        {
            get { return Path.Combine(Paths.ConfigPath, "ItemRecommender.state.txt"); }
        }

        static string StepsText(List<PathStep> steps)
        {
            // Each step is written as item:target:optional, with steps separated by commas; an
            // item name holding ',' or ':' would not read back.
            return steps == null ? "" : string.Join(",", steps.ConvertAll(st => st.Item + ":" + st.Target + ":" + (st.Optional ? "1" : "0")).ToArray());
        }

        static List<PathStep> ParseSteps(string text)
        {
            List<PathStep> steps = new List<PathStep>();
            foreach (string entry in text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] p = entry.Split(':');
                int tgt;
                // Entries with fewer than three fields or a target that is not a number are
                // dropped.
                if (p.Length >= 3 && int.TryParse(p[1], out tgt)) steps.Add(new PathStep { Item = p[0], Target = tgt, Optional = p[2] == "1" });
            }
            return steps;
        }

        void SaveState(string bodyName)
        {
            if (!Run.instance) return;
            StringBuilder sb = new StringBuilder();
            sb.Append("seed=").Append(Run.instance.seed).Append('\n');
            sb.Append("body=").Append(bodyName).Append('\n');
            sb.Append("skipStart=").Append(skipStart ? 1 : 0).Append('\n');
            sb.Append("gen=").Append(genNumber).Append('\n');
            sb.Append("skipped=").Append(string.Join(",", skipped)).Append('\n');
            sb.Append("last=").Append(string.Join(",", lastPageItems)).Append('\n');
            sb.Append("before=").Append(string.Join(",", pageBeforeItems)).Append('\n');
            // The page being built is saved apart from the shown page so a restart resumes it with
            // the same items.
            if (genPage != null) sb.Append("page=").Append(StepsText(genPage)).Append('\n');
            if (currentNumber != null) sb.Append("cur=").Append(currentNumber).Append('|').Append(StepsText(currentSteps)).Append('\n');
            foreach (Snapshot h in history) sb.Append("hist=").Append(h.Number).Append('|').Append(StepsText(h.Steps)).Append('\n');

            string text = sb.ToString();
            // The file is written only when its text changed, since this runs on every refresh.
            if (text == savedState) return;
            savedState = text;
            try { File.WriteAllText(StatePath, text); }
            catch (Exception e) { Plugin.Log.LogWarning("Could not save build path state: " + e.Message); }
        }

        void LoadState(string bodyName)
        {
            try
            {
                if (!Run.instance || !File.Exists(StatePath)) return;
                List<KeyValuePair<string, string>> kv = new List<KeyValuePair<string, string>>();
                foreach (string line in File.ReadAllLines(StatePath))
                {
                    int eq = line.IndexOf('=');
                    // A line must hold a key before '='; the value keeps any later '=' signs.
                    if (eq > 0) kv.Add(new KeyValuePair<string, string>(line.Substring(0, eq), line.Substring(eq + 1)));
                }
                // a different run or character must never inherit this run's page
                if (Get(kv, "seed") != Run.instance.seed.ToString() || Get(kv, "body") != bodyName) return;

                genBody = bodyName;
                skipStart = Get(kv, "skipStart") == "1";
                int gen;
                // A gen value that is not a number leaves the page number at 1.
                if (int.TryParse(Get(kv, "gen"), out gen)) genNumber = gen;
                skipped.UnionWith(ListOf(Get(kv, "skipped")));
                lastPageItems.UnionWith(ListOf(Get(kv, "last")));
                pageBeforeItems.UnionWith(ListOf(Get(kv, "before")));
                string page = Get(kv, "page");
                if (page != null) genPage = ParseSteps(page);
                foreach (KeyValuePair<string, string> pair in kv)
                {
                    // cur and hist lines share the number|steps form; a line without '|' is
                    // ignored.
                    if (pair.Key != "hist" && pair.Key != "cur") continue;
                    int bar = pair.Value.IndexOf('|');
                    if (bar < 0) continue;
                    Snapshot s = new Snapshot { Number = pair.Value.Substring(0, bar), Steps = ParseSteps(pair.Value.Substring(bar + 1)) };
                    if (pair.Key == "hist") history.Add(s);
                    else { currentNumber = s.Number; currentSteps = s.Steps; }
                }
                Plugin.Log.LogInfo(string.Format("Build path state restored: page {0}, {1} skipped, {2} older pages", currentNumber, skipped.Count, history.Count));
            }
            catch (Exception e) { Plugin.Log.LogWarning("Could not read build path state: " + e.Message); }
        }

        static string Get(List<KeyValuePair<string, string>> kv, string key)
        {
            // The first line with a key wins when a key repeats.
            foreach (KeyValuePair<string, string> pair in kv) if (pair.Key == key) return pair.Value;
            return null;
        }

        static string[] ListOf(string v) { return (v ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries); }

        // ---------------------------------------------------------------------

        public static void Ensure(RoR2.UI.HUD hud)
        {
            // At most one tile per HUD; a second call does nothing.
            if (!hud || hud.GetComponentInChildren<PathTile>(true)) return;
            ObjectivePanelController panel = hud.GetComponentInChildren<ObjectivePanelController>(true);
            if (!panel || !panel.transform.parent) return;

            GameObject go = new GameObject(TileName, typeof(RectTransform));
            Transform parent = panel.transform.parent;
            go.transform.SetParent(parent, false);

            PathTile tile = go.AddComponent<PathTile>();
            tile.hud = hud;
            tile.objective = (RectTransform)panel.transform;
            tile.layout = go.AddComponent<LayoutElement>();
            // Only a vertical layout group counts; any other parent means the tile places itself
            // in LateUpdate.
            tile.inLayoutGroup = parent.GetComponent<VerticalLayoutGroup>();

            if (tile.inLayoutGroup)
                go.transform.SetSiblingIndex(panel.transform.GetSiblingIndex() + 1);
            else
                tile.layout.ignoreLayout = true;
            tile.Build();
        }

        const string TileName = "ItemRecommenderBuildPath";

        void Build()
        {
            RectTransform self = (RectTransform)transform;
            // Anchor and pivot at the top right, so sizeDelta grows the tile down and to the left
            // of that point.
            self.anchorMin = self.anchorMax = self.pivot = new Vector2(1f, 1f);

            bg = Ui.MakeImage(transform, "Bg", Sprites.Fill);
            bg.color = Palette.Panel;
            bg.preserveAspect = false;
            Ui.Place(bg.rectTransform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            CopyObjectiveStyle();

            GameObject go = new GameObject("Content", typeof(RectTransform));
            go.transform.SetParent(transform, false);
            content = (RectTransform)go.transform;
            Ui.Place(content, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            SetVisible(false);
        }

        /// <summary>
        /// Uses the same background art, tint, material and text style as the run objective panel above,
        /// so a game update, another language or another resolution cannot make the tile stand out.
        /// </summary>
        void CopyObjectiveStyle()
        {
            // The largest sprite image on the panel is taken as its background; with no sprite
            // image at all, the plain fill and panel colour stay.
            Image best = null;
            float bestArea = 0f;
            foreach (Image img in objective.GetComponentsInChildren<Image>(true))
            {
                if (!img.sprite) continue;
                Rect r = img.rectTransform.rect;
                float area = r.width * r.height;
                if (area > bestArea) { bestArea = area; best = img; }
            }
            if (best)
            {
                bg.sprite = best.sprite;
                bg.type = best.type;
                bg.color = best.color;
                bg.material = best.material;
                bg.pixelsPerUnitMultiplier = best.pixelsPerUnitMultiplier;
                bg.fillCenter = best.fillCenter;
            }

            foreach (TMP_Text t in objective.GetComponentsInChildren<TMP_Text>(true))
            {
                // The first text with a language controller is taken as the heading style.
                if (t.GetComponent<LanguageTextMeshController>()) { headerStyle = t; break; }  // the objective text itself
            }
            // The title row is at least 22 high and 8 taller than the heading font. Example: font
            // size 18 gives 26.
            if (headerStyle) titleH = Mathf.Max(22f, headerStyle.fontSize + 8f);

            if (!loggedStyle)
            {
                loggedStyle = true;
                Plugin.Log.LogInfo(string.Format("Build path tile: layout group={0}, background={1}, ",
                    inLayoutGroup, best ? best.name + "/" + best.sprite.name : "none")
                    + "heading=" + (headerStyle ? headerStyle.name + " " + headerStyle.fontSize : "none"));
            }
        }

        void SetVisible(bool on)
        {
            bg.enabled = on;
            content.gameObject.SetActive(on);
            // A hidden tile takes no layout space; outside a group the tile never does.
            layout.ignoreLayout = !on || !inLayoutGroup;
            // A hidden tile also shrinks to zero size.
            if (!on) ((RectTransform)transform).sizeDelta = Vector2.zero;
        }

        // ---------------------------------------------------------------------

        void Update()
        {
            HandleHotkeys();

            // Hotkeys are read every frame; the page itself only every half second of real time,
            // so pausing does not stop it.
            if (Time.unscaledTime < nextRefresh) return;
            nextRefresh = Time.unscaledTime + 0.5f;
            try { Refresh(); }
            catch (Exception e)   // an error must not flood the log on every refresh
            {
                Plugin.Log.LogError(e);
                // After an error the next refresh waits ten seconds instead of half a second.
                nextRefresh = Time.unscaledTime + 10f;
            }
        }

        void LateUpdate()
        {
            // Inside a layout group the group places the tile, and a hidden tile needs no
            // position.
            if (inLayoutGroup || !objective || !bg.enabled) return;
            Vector3[] c = new Vector3[4];
            objective.GetWorldCorners(c);   // x from the panel left edge, y below its bottom edge
            // Corner index 3 is the bottom right corner in world space, turned into the parent's
            // local space; the tile pivot is its top right corner.
            Vector3 p = ((RectTransform)transform.parent).InverseTransformPoint(c[3]);
            transform.localPosition = new Vector3(p.x, p.y, 0f);
        }

        void HandleHotkeys()
        {
            // Keys only act while the tile is visible.
            if (!bg || !bg.enabled) return;
            if (Plugin.SwitchViewKey.Value.IsDown())
            {
                rarityView = !rarityView;
                signature = null;
                nextRefresh = 0f;
                return;
            }
            if (rarityView) return;

            bool changed = false;
            if (Plugin.BackPageKey.Value.IsDown())
            {
                // Back stops at the oldest stored page.
                if (back < history.Count) { back++; changed = true; }
            }
            else if (back > 0)
            {
                if (Plugin.SkipPageKey.Value.IsDown()) { back--; changed = true; }
            }
            else
            {
                if (shownSteps == null) return;
                if (Plugin.SkipItemKey.Value.IsDown() && currentItem != null)
                {
                    skipped.Add(currentItem);
                    // Skipping a void item also skips the normal items that pair into it, so they
                    // are not offered in its place.
                    foreach (string normal in NormalsOf(currentItem)) skipped.Add(normal);
                    // Skipped items also leave the page kept on screen, which is then refilled on
                    // the next refresh.
                    if (genPage != null) genPage.RemoveAll(st => skipped.Contains(st.Item));
                    changed = true;
                }
                else if (Plugin.SkipPageKey.Value.IsDown())
                {
                    // On the base page a page skip only leaves the base page; it skips none of its
                    // items.
                    if (onStartPage) skipStart = true;
                    else if (genPage != null)
                    {
                        // Every item of the skipped page is skipped for the rest of the run and
                        // also pushed back as the last page.
                        foreach (PathStep st in genPage) { skipped.Add(st.Item); lastPageItems.Add(st.Item); }
                        genPage = null;
                    }
                    changed = true;
                }
            }
            if (changed) { signature = null; nextRefresh = 0f; }
        }

        void Refresh()
        {
            // icons still loading asynchronously are retried until their sprite arrives
            for (int i = pendingIcons.Count - 1; i >= 0; i--)
            {
                AsyncImage p = pendingIcons[i];
                // Entries are dropped once their image is destroyed or its sprite has arrived; all
                // others are asked to load again.
                if (!p || p.renderer.sprite) pendingIcons.RemoveAt(i);
                else p.LoadAssetReference();
            }

            CharacterBody body = hud && hud.targetBodyObject ? hud.targetBodyObject.GetComponent<CharacterBody>() : null;
            if (!Plugin.Enabled.Value || !Plugin.ShowBuildPath.Value || !body)
            {
                if (bg.enabled) { SetVisible(false); signature = null; }
                return;
            }

            Plugin.Data.ReloadIfChanged();
            string bodyName = BodyCatalog.GetBodyName(body.bodyIndex);
            var filePages = Paginate(Plugin.Data.GetPath(bodyName));   // each file line, split into pages of ten
            // A body with no path lines hides the tile.
            if (filePages.Count == 0) { if (bg.enabled) { SetVisible(false); signature = null; } return; }
            bool german = Plugin.German();

            // A change of run wipes all page state before the saved state for this run and body
            // may restore it.
            if (lastRun != Run.instance)
            {
                lastRun = Run.instance;
                skipStart = false; skipped.Clear(); genPage = null; genNumber = 1; genBody = null;
                lastPageItems.Clear(); pageBeforeItems.Clear(); history.Clear(); back = 0; currentNumber = null; currentSteps = null;
                LoadState(bodyName);   // a game restart continues on the page that was showing
            }

            // Outside a layout group, or while the panel is still narrower than 100, the tile
            // falls back to a fixed width.
            float innerWidth = inLayoutGroup && objective && objective.rect.width > 100f
                ? objective.rect.width
                : DefaultWidth;

            if (rarityView) { RefreshRarity(body, bodyName, german, innerWidth); return; }

            // the page currently in effect: the leftover part of the file base line (its skipped items
            // excluded), or, once that is complete, the newest generated page. A page is only generated
            // when the time really comes to show it.
            List<PathStep> page = null;
            // Skipped items drop out of the base page, so skipping every base item lets an empty
            // page count as complete.
            var basePage = filePages[0].FindAll(st => !skipped.Contains(st.Item));
            // Skipping the start page, or meeting every required base item, moves the tile past
            // page one for good in this run.
            bool startComplete = skipStart || Complete(body, basePage);
            onStartPage = !startComplete;
            // With live pages off, a finished base page is followed by the last file page, which
            // carries no page number.
            if (!startComplete || !Plugin.LivePages.Value)
                page = startComplete ? filePages[filePages.Count - 1] : basePage;
            else
                page = GeneratedPage(body, bodyName, german, filePages);

            string number = "";
            if (page == null) page = filePages[filePages.Count - 1];
            else if (startComplete && Plugin.LivePages.Value) number = genNumber.ToString();
            else if (!startComplete) number = "1";   // the base build is still showing

            // remember this page before it may leave the tile; remembering unchanged pages again would
            // bury the real pages in back-navigation
            if (currentNumber != null && currentNumber != number)
            {
                history.Add(new Snapshot { Number = currentNumber, Steps = currentSteps });
                // History keeps at most MaxHistory pages; the oldest is dropped first.
                if (history.Count > MaxHistory) history.RemoveAt(0);
            }
            currentNumber = number;
            // The steps are copied so later in place edits to genPage cannot change the saved live
            // page.
            currentSteps = page.ConvertAll(st => new PathStep { Item = st.Item, Target = st.Target, Optional = st.Optional });
            SaveState(bodyName);

            string title = PageLabel(german, number);
            // History may have shrunk (a character change clears it), so back is clamped before
            // indexing.
            if (back > history.Count) back = history.Count;
            if (back > 0)
            {
                // back counts from the newest entry: back 1 is the last element of history.
                Snapshot s = history[history.Count - back];
                page = s.Steps;
                title = PageLabel(german, s.Number) + (german ? " (zurück)" : " (back)");
            }

            // one shared crystal is one progress step; the icon follows the held void item so the page
            // shows the item actually held
            page = MapVoid(body, page);

            // rebuild only when the body, a count, the width or the title changes
            int[] counts = new int[page.Count];
            // The signature covers every input to the layout; when it matches the last one nothing
            // is rebuilt, so nothing flickers and icons are not reloaded.
            var sig = new StringBuilder(bodyName).Append(german).Append(Plugin.PathSeparator.Value);
            for (int i = 0; i < page.Count; i++)
            {
                counts[i] = PathCount(body, page[i].Item);
                sig.Append('|').Append(page[i].Item).Append(page[i].Target).Append(':').Append(counts[i]);
            }
            sig.Append(innerWidth).Append('#').Append(title).Append(Plugin.HintSignature());
            if (sig.ToString() == signature) return;
            signature = sig.ToString();

            Rebuild(page, counts, innerWidth, german, title);
        }

        // ---------------------------------------------------------------------

        /// <summary>
        /// Second view, switched with the switch view key: one row per item rarity (common first, then
        /// uncommon). Every row already accounts for items you carry, so you can plan which rarity to
        /// pick next.
        /// </summary>
        void RefreshRarity(CharacterBody body, string bodyName, bool german, float width)
        {
            // no item can be skipped from this view
            shownSteps = null;
            currentItem = null;

            Func<string, int> count = name => PickerPatches.PlayerCount(body, name);
            BuildProfile profile = BuildProfile.Of(body);   // how you play (damage, health, skill, ...)
            HashSet<string> candidates = new HashSet<string>(Plugin.Data.CandidateItems(bodyName), StringComparer.OrdinalIgnoreCase);
            candidates.UnionWith(Roles.Items);
            List<KeyValuePair<int, string>> commons = new List<KeyValuePair<int, string>>();   // score, item
            List<KeyValuePair<int, string>> uncommons = new List<KeyValuePair<int, string>>();
            foreach (string name in candidates)
            {
                ItemIndex i = ItemCatalog.FindItemIndex(name);
                if (i == ItemIndex.None) continue;
                ItemDef def = ItemCatalog.GetItemDef(i);
                if (!def || def.hidden) continue;
                if (def.tier != ItemTier.Tier1 && def.tier != ItemTier.Tier2) continue;
                if (Run.instance && !Run.instance.IsItemAvailable(i)) continue;
                if (HeldVoid(body, name) != null) continue;
                Advice a = Plugin.Data.Get(bodyName, name, count, german, profile);
                if (a.Tier < 0) continue;
                int have = count(name);
                // Items at their cap are left out of the rarity rows.
                if (have >= Roles.Cap(name)) continue;   // a full pool is finished; it is never suggested again
                KeyValuePair<int, string> kv = new KeyValuePair<int, string>(Roles.Score(name, a, have), name);
                (def.tier == ItemTier.Tier1 ? commons : uncommons).Add(kv);
            }
            commons.Sort((a, b) => b.Key.CompareTo(a.Key));
            uncommons.Sort((a, b) => b.Key.CompareTo(a.Key));

            // Configured row sizes outside three to eight are clamped.
            int rowSize = Mathf.Clamp(Plugin.RarityRowSize.Value, 3, 8);   // three to eight items per row
            var rows = new List<List<string>>
            {
                Roles.TopMixed(commons, kv => kv.Value, rowSize, rowSize - 3).ConvertAll(kv => kv.Value),
                Roles.TopMixed(uncommons, kv => kv.Value, rowSize, rowSize - 3).ConvertAll(kv => kv.Value),
            };

            // signature: rebuild only when the body, the view width or an item count changes
            var sig = new StringBuilder("rarity").Append(bodyName).Append(german).Append(width).Append(Plugin.HintSignature());
            foreach (List<string> row in rows) foreach (string n in row) sig.Append('|').Append(n).Append(count(n));
            if (sig.ToString() == signature) return;
            signature = sig.ToString();

            for (int i = content.childCount - 1; i >= 0; i--)
                UnityEngine.Object.Destroy(content.GetChild(i).gameObject);
            pendingIcons.Clear();

            TMP_Text title = MakeTitle();
            Ui.Fixed(title.rectTransform, new Vector2(Pad, -Pad), new Vector2(width - 2f * Pad, titleH));
            title.text = german ? "Nach Seltenheit:" : "By rarity:";

            // every row re-centers from the actual icon pitch after it is built
            const float rowH = Pad + 25f, rowGap = 2f;
            float inner = width - 2f * Pad;
            float y = -Pad - titleH - rowGap;
            Color[] rareColor = { new Color(0.92f, 0.92f, 0.92f), new Color(0.47f, 0.86f, 0.35f) };
            for (int block = 0; block < rows.Count; block++)
            {
                var row = new List<RectTransform>();
                Image dot = Ui.MakeImage(content, "Rarity" + block, Sprites.Dot);
                dot.color = rareColor[block];
                Ui.Fixed(dot.rectTransform, new Vector2(0f, y - 4f), new Vector2(10f, 10f));
                row.Add(dot.rectTransform);
                float x = 16f;
                for (int i = 0; i < rows[block].Count; i++)
                {
                    PathStep step = new PathStep { Item = rows[block][i], Target = -1 };
                    // Target -1 shows a plain held count. Index block * 10 + i keeps object names
                    // unique per row for rows of up to ten.
                    Step(step, count(step.Item), block * 10 + i, i == 0, x, y, row);
                    x += 26f;
                }
                // The row width drops the last gap and four of the dot offset before centering.
                CenterRow(row, x - 2f - 4f, inner);
                y -= rowH + rowGap + 2f;
            }
            FinishLayout(width, -y + Pad - 2f - 2f, german);
        }

        static int RoleOrder(char r)
        {
            switch (r) { case 'D': case 'P': return 0; case 'F': case 'H': return 1; case 'S': return 2; default: return 3; }
        }

        // ---------------------------------------------------------------------

        /// <summary>Lays out the page: title, then the steps with separators, wrapping into centered rows.</summary>
        void Rebuild(List<PathStep> steps, int[] counts, float width, bool german, string label)
        {
            for (int i = content.childCount - 1; i >= 0; i--)
                UnityEngine.Object.Destroy(content.GetChild(i).gameObject);
            pendingIcons.Clear();

            // A step with target -1 never counts as unmet, since no count is below -1.
            int current = -1;   // first step that is not met yet
            for (int i = 0; i < steps.Count; i++)
                if (counts[i] < steps[i].Target) { current = i; break; }
            shownSteps = steps;
            currentItem = current >= 0 ? steps[current].Item : null;

            TMP_Text title = MakeTitle();
            Ui.Fixed(title.rectTransform, new Vector2(Pad, -Pad), new Vector2(width - 2f * Pad, titleH));
            title.text = current < 0 ? label + ": " + (german ? "fertig!" : "done!") : label + ":";

            const float rowH = Pad + 25f;
            float x = 0f;
            float y = -Pad - titleH - Gap;
            float inner = width - 2f * Pad;
            List<RectTransform> row = new List<RectTransform>();
            float rowWidth = 0f;
            for (int i = 0; i < steps.Count; i++)
            {
                if (i > 0)
                {
                    // A step that would pass the inner width starts a new row, and that row gets
                    // no leading separator.
                    if (x + Sep + Icon > inner)
                    {
                        CenterRow(row, rowWidth, inner);
                        row.Clear();
                        x = 0f;
                        y -= rowH + Gap;
                    }
                    else
                    {
                        HGTextMeshProUGUI sep = Ui.MakeText(content, "Sep" + i, CountH, new Color(0.75f, 0.75f, 0.75f));
                        sep.alignment = TextAlignmentOptions.Center;
                        sep.overflowMode = TextOverflowModes.Overflow;
                        sep.text = Plugin.PathSeparator.Value;
                        Ui.Fixed(sep.rectTransform, new Vector2(x, y), new Vector2(Sep, Icon));
                        row.Add(sep.rectTransform);
                        x += Sep;
                    }
                }
                Step(steps[i], counts[i], i, i == current, x, y, row);
                x += Icon + Gap;
                // The trailing gap is not part of the row width used for centering.
                rowWidth = x - Gap;
            }
            CenterRow(row, rowWidth, inner);
            // Height runs from the top to the bottom of the last row plus its height and padding.
            FinishLayout(width, -y + rowH + Pad, german);
        }

        /// <summary>Adds the optional key hint, sizes the tile and shows it.</summary>
        void FinishLayout(float width, float height, bool german)
        {
            if (Plugin.ShowSkipHint.Value)
            {
                HGTextMeshProUGUI hint = Ui.MakeText(content, "Hint", 9f, new Color(0.6f, 0.6f, 0.6f));
                hint.alignment = TextAlignmentOptions.Center;
                string sw = Plugin.SwitchViewKey.Value.ToString();
                hint.text = rarityView
                    ? (german ? sw + ": Build-Pfad" : sw + ": build path")
                    : (german
                        ? string.Format("{0}: Seltenheit · {1}: tauschen · {2}/{3}: Seite zurück/vor", sw, Plugin.SkipItemKey.Value, Plugin.BackPageKey.Value, Plugin.SkipPageKey.Value)
                        : string.Format("{0}: rarity · {1}: swap · {2}/{3}: page back/next", sw, Plugin.SkipItemKey.Value, Plugin.BackPageKey.Value, Plugin.SkipPageKey.Value));
                Ui.Fixed(hint.rectTransform, new Vector2(Pad, -height + Pad - 2f), new Vector2(width - 2f * Pad, 12f));
                height += 12f;
            }
            ((RectTransform)transform).sizeDelta = new Vector2(width, height);
            layout.preferredHeight = layout.minHeight = height;
            layout.preferredWidth = width;
            SetVisible(true);
        }

        /// <summary>Shifts a row so it sits centered between both panel edges.</summary>
        static void CenterRow(List<RectTransform> row, float rowWidth, float inner)
        {
            // Rows wider than the inner width are not shifted left; they only get the padding.
            float shift = Pad + Mathf.Max(0f, (inner - rowWidth) / 2f);
            foreach (RectTransform r in row) r.anchoredPosition += new Vector2(shift, 0f);
        }

        TMP_Text MakeTitle()
        {
            HGTextMeshProUGUI label = Ui.MakeText(content, "Title", 18f, Color.white);
            label.alignment = TextAlignmentOptions.Center;
            if (headerStyle)
            {
                label.font = headerStyle.font;
                label.fontSharedMaterial = headerStyle.fontSharedMaterial;
                label.fontSize = headerStyle.fontSize;
                label.fontStyle = headerStyle.fontStyle;
                label.color = headerStyle.color;
                label.characterSpacing = headerStyle.characterSpacing;
            }
            return label;
        }

        void Step(PathStep step, int have, int index, bool isCurrent, float x, float y, List<RectTransform> row)
        {
            // A negative target marks a count only step, so it never shows as met or dimmed.
            bool countOnly = step.Target < 0;   // no target - counted, but never shown as n/1
            bool done = !countOnly && have >= step.Target;

            Image icon = Ui.MakeImage(content, "Icon" + index, null);
            Ui.Fixed(icon.rectTransform, new Vector2(x, y), new Vector2(Icon, Icon));
            icon.color = done ? new Color(1f, 1f, 1f, 0.45f) : Color.white;
            icon.enabled = false;
            SetIcon(step.Item, icon);
            row.Add(icon.rectTransform);

            if (isCurrent)
            {
                Image frame = Ui.MakeImage(content, "Frame" + index, Sprites.Frame);
                frame.type = Image.Type.Sliced;
                frame.preserveAspect = false;
                frame.pixelsPerUnitMultiplier = 2.2f;
                frame.color = Palette.Gold;
                Ui.Fixed(frame.rectTransform, new Vector2(x - 2f, y + 2f), new Vector2(Icon + 4f, Icon + 4f));
                row.Add(frame.rectTransform);
            }

            HGTextMeshProUGUI count = Ui.MakeText(content, "Count" + index, 9f,
                done ? new Color(0.45f, 0.95f, 0.45f) : isCurrent ? Palette.Gold : step.Optional ? new Color(0.55f, 0.75f, 1f) : new Color(0.8f, 0.8f, 0.8f));
            count.alignment = TextAlignmentOptions.Center;
            count.overflowMode = TextOverflowModes.Overflow;   // the count box is wider than the icon
            count.text = countOnly ? have + "x" : Math.Min(have, step.Target) + "/" + step.Target;
            // The count box is 32 wide and starts left of the icon so its text centers under it.
            Ui.Fixed(count.rectTransform, new Vector2(x - (32f - Icon) / 2f, y - Icon), new Vector2(32f, CountH));
            row.Add(count.rectTransform);
        }

        void SetIcon(string internalName, Image target)
        {
            PickupIndex pickup = PickupIndex.none;
            ItemIndex i = ItemCatalog.FindItemIndex(internalName);
            if (i != ItemIndex.None)
            {
                pickup = PickupCatalog.FindPickupIndex(i);
            }
            else
            {
                EquipmentIndex e = EquipmentCatalog.FindEquipmentIndex(internalName);
                if (e != EquipmentIndex.None) pickup = PickupCatalog.FindPickupIndex(e);
            }

            PickupDef pickupDef = PickupCatalog.GetPickupDef(pickup);
            if (pickupDef == null) return;
            if (pickupDef.iconSprite) { target.sprite = pickupDef.iconSprite; target.enabled = true; return; }

            // icons that are not resident in memory load asynchronously
            AsyncImage async = target.gameObject.AddComponent<AsyncImage>();
            async.renderer = target;
            async.disableWhileLoading = true;
            async.OnAssetFoundCallback += _ => { if (target) target.enabled = true; };
            async.SetAssetOrDirectReference(pickupDef);
            async.LoadAssetReference();
            // Sprites that arrive late are retried on each refresh until they show.
            if (!target.sprite) pendingIcons.Add(async);   // sprite not there yet: retried on the next refresh
        }

        // ---------------------------------------------------------------------

        /// <summary>
        /// Item relationships are resolved on first use, since the catalogs are not ready earlier. Shared
        /// crystals link a void item with its normal partner.
        /// </summary>
        static Dictionary<string, HashSet<string>> voidPairs;
        static readonly HashSet<string> Empty = new HashSet<string>();

        static void Link(string a, string b)
        {
            HashSet<string> set;
            // Sets are created on first use of a key; equal names in any case share one set.
            if (!voidPairs.TryGetValue(a, out set)) voidPairs[a] = set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            set.Add(b);
        }

        static string PageLabel(bool german, string number)
        {
            return (german ? "Build-Pfad" : "Build path") + (string.IsNullOrEmpty(number) ? "" : " " + number);
        }

        static Dictionary<string, string> voidOf;              // normal -> void
        static Dictionary<string, List<string>> normalsOf;     // void -> normal halves
        static readonly List<string> NoNames = new List<string>();

        static void EnsureVoidMaps()
        {
            // Both maps are built once; if the relationship type is not loaded yet they stay empty
            // for the session.
            if (voidOf != null) return;
            voidOf = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            normalsOf = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            ItemRelationshipType contagious = DLC1Content.ItemRelationshipTypes.ContagiousItem;
            if (!contagious) return;
            foreach (ItemDef.Pair pair in ItemCatalog.GetItemPairsForRelationship(contagious))
            {
                if (!pair.itemDef1 || !pair.itemDef2) continue;
                // A normal item with two void items keeps only the last pair read.
                voidOf[pair.itemDef1.name] = pair.itemDef2.name;
                List<string> list;
                if (!normalsOf.TryGetValue(pair.itemDef2.name, out list)) normalsOf[pair.itemDef2.name] = list = new List<string>();
                list.Add(pair.itemDef1.name);
            }
        }

        /// <summary>Normal items that pair into this void item (empty when it is not a void item).</summary>
        static List<string> NormalsOf(string item)
        {
            EnsureVoidMaps();
            List<string> list;
            // The shared NoNames list is returned for unknown items and must never be changed by
            // callers.
            return item != null && normalsOf.TryGetValue(item, out list) ? list : NoNames;
        }

        /// <summary>The void item this item pairs into when that void item is held, else null.</summary>
        static string HeldVoid(CharacterBody body, string item)
        {
            EnsureVoidMaps();
            string other;
            return voidOf.TryGetValue(item, out other) && PickerPatches.PlayerCount(body, other) > 0 ? other : null;
        }

        /// <summary>
        /// Progress count for one page item. Shared crystals are ONE step: holding either half of the pair
        /// meets that step. A held void item also counts its normal halves, so the page neither stalls nor
        /// demands a second crystal.
        /// </summary>
        static int PathCount(CharacterBody body, string item)
        {
            int n = PickerPatches.PlayerCount(body, item);
            string other = HeldVoid(body, item);
            // With the void item held, the normal item's step counts copies of both items.
            if (other != null) return n + PickerPatches.PlayerCount(body, other);
            // A void item step also counts its normal halves once it is held, so converted copies
            // still meet the step.
            if (n > 0)   // an already melted-away half still meets the step
                foreach (string normal in NormalsOf(item)) n += PickerPatches.PlayerCount(body, normal);
            return n;
        }

        /// <summary>Page items with shared crystals mapped to the void item; equal items merge to one step.</summary>
        static List<PathStep> MapVoid(CharacterBody body, List<PathStep> steps)
        {
            List<PathStep> mapped = new List<PathStep>(steps.Count);
            foreach (PathStep st in steps)
            {
                string item = HeldVoid(body, st.Item) ?? st.Item;
                PathStep same = mapped.Find(m => string.Equals(m.Item, item, StringComparison.OrdinalIgnoreCase));
                // Two steps that map to the same item merge and keep the higher target.
                if (same != null) same.Target = Mathf.Max(same.Target, st.Target);
                else mapped.Add(new PathStep { Item = item, Target = st.Target, Optional = st.Optional });
            }
            return mapped;
        }

        /// <summary>
        /// Splits lines at every ten items: one page is ten independent items; excess ones spill into the
        /// next page (numbering keeps counting pages, not file lines).
        /// </summary>
        static List<List<PathStep>> Paginate(List<List<PathStep>> lines)
        {
            List<List<PathStep>> pages = new List<List<PathStep>>();
            if (lines == null) return pages;
            foreach (List<PathStep> line in lines)
                for (int i = 0; i < line.Count; i += PageSize)
                    pages.Add(line.GetRange(i, Mathf.Min(PageSize, line.Count - i)));
            return pages;
        }

        static bool Complete(CharacterBody body, List<PathStep> steps)
        {
            // Only required items decide completion; when every item is optional, all of them must
            // be met. An empty list is complete.
            bool allOptional = steps.TrueForAll(st => st.Optional);   // a page of only optional items has no required item
            foreach (PathStep st in steps)
                if ((allOptional || !st.Optional) && PathCount(body, st.Item) < st.Target) return false;
            return true;
        }

        /// <summary>
        /// Builds the page to show right now, generated on the spot and then kept until every item on it is
        /// in the inventory.
        /// </summary>
        List<PathStep> GeneratedPage(CharacterBody body, string bodyName, bool german, List<List<PathStep>> filePages)
        {
            // a new character starts a fresh run of generated pages
            if (genBody != bodyName)
            {
                if (genBody != null) { history.Clear(); back = 0; }   // page numbers belong to this character
                genPage = null; genNumber = 1; genBody = bodyName;
                lastPageItems.Clear(); pageBeforeItems.Clear();
            }

            // An empty page never counts as complete here, which keeps it from being rotated into
            // history; it is refilled below instead.
            if (genPage != null && genPage.Count > 0 && Complete(body, genPage))
            {
                // The push back lists shift by one page: last becomes before, the finished page
                // becomes last. This order matters, since lastPageItems is cleared after its copy.
                pageBeforeItems.Clear(); pageBeforeItems.UnionWith(lastPageItems);
                lastPageItems.Clear();
                foreach (PathStep st in genPage) lastPageItems.Add(st.Item);
                genPage = null;
            }
            // A kept page with eight steps is shown unchanged; a shorter one (after item skips) is
            // topped up from the candidates below.
            if (genPage != null && genPage.Count >= GenSize) return genPage;
            // The page number only advances when a fresh page starts, so topping up a page keeps
            // its number.
            bool fresh = genPage == null;
            if (fresh) { genPage = new List<PathStep>(); genNumber++; }

            Func<string, int> count = n => PickerPatches.PlayerCount(body, n);
            BuildProfile profile = BuildProfile.Of(body);   // how you play (damage, health, skill, ...)

            // items on file pages after page one get a bonus; items already on the page are not offered again
            HashSet<string> fromFile = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int pi = 1; pi < filePages.Count; pi++) foreach (PathStep st in filePages[pi]) fromFile.Add(st.Item);
            HashSet<string> fromPage = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (PathStep st in genPage) fromPage.Add(st.Item);
            HashSet<string> candidates = new HashSet<string>(Plugin.Data.CandidateItems(bodyName), StringComparer.OrdinalIgnoreCase);
            candidates.UnionWith(Roles.Items);   // role picks are not file lines, so they come from their own list

            // every candidate with its score
            List<Cand> cands = new List<Cand>();
            foreach (string name in candidates)
            {
                if (skipped.Contains(name) || fromPage.Contains(name)) continue;
                ItemIndex idx = ItemCatalog.FindItemIndex(name);
                if (idx == ItemIndex.None) continue;
                ItemDef def = ItemCatalog.GetItemDef(idx);
                if (!def || def.tier == ItemTier.Lunar || def.tier == ItemTier.NoTier || def.hidden) continue;
                if (Run.instance && !Run.instance.IsItemAvailable(idx)) continue;   // not in this run, page refills without it
                if (HeldVoid(body, name) != null) continue;      // the paired crystal is already present
                Advice a = Plugin.Data.Get(bodyName, name, count, german, profile);
                if (a.Tier < 0) continue;
                int have = count(name);
                int max = Roles.Cap(name);
                if (have >= max) continue;               // a full pool is finished; never suggest it again

                Roles.Info info = Roles.Get(name, a.Tier);
                bool rare = def.tier == ItemTier.Tier3 || def.tier == ItemTier.Boss
                    || def.tier == ItemTier.VoidTier3 || def.tier == ItemTier.VoidBoss;

                if (rare) continue;                                        // red and boss tiers are never offered
                // Uncommon (green and void green) steps ask for up to three more copies, all other
                // tiers up to five; the target never passes the item's cap. Example: holding 2 of
                // a cap 4 item gives target min(2 + 3, 4) = 4.
                int extra = def.tier == ItemTier.Tier2 || def.tier == ItemTier.VoidTier2 ? 3 : 5;
                // Consensus dominates the score: each consensus point is worth ten, each advice
                // tier eight, each synergy reason five. Example: consensus 3, tier 2, one reason,
                // no bonus, holding 1 scores 30 + 16 + 5 - 1 = 50.
                int score = info.Consensus * 10 + a.Tier * 8 + a.SynergyReasons.Count * 5 + a.Bonus
                    + (fromFile.Contains(name) ? 6 : 0)            // items the file lists on a later page
                    - Math.Min(have, 10) - (rare ? 15 : 0)
                    - (lastPageItems.Contains(name) ? 20 : pageBeforeItems.Contains(name) ? 10 : 0);   // recently shown items are pushed back
                // Rare is always false at this point because rare tiers were skipped above, so
                // every generated step is required.
                cands.Add(new Cand { Role = info.Role, Rare = rare, Score = score, Step = new PathStep { Item = name, Target = Math.Min(have + extra, max), Optional = rare } });
            }
            cands.Sort((a, b) => b.Score.CompareTo(a.Score));

            // candidates are taken in score order while they fit a role bucket that still needs items;
            // the late page focus decides how many slots each role gets
            string focus = (Plugin.LatePageFocus.Value ?? "sustain").ToLowerInvariant();
            // genNumber was already advanced for the page being built, so pages one and two always
            // use the balanced split.
            bool started = genNumber >= 3;                        // the focus only applies from page three on
            int damage, forms, stats;
            int health, skills;
            if (focus == "damage" && started)
            {
                damage = 5; forms = 1; health = 0; stats = 1; skills = 1;
            }
            else if (focus == "balanced" || !started)
            {
                damage = 4; forms = 1; health = 1; stats = 1; skills = 1;
            }
            else
            {
                damage = 3; forms = 1; health = 1; stats = 1; skills = 2;   // sustain
            }

            int rareLeft = 2;   // at most two rare steps per page, each of a different role
            HashSet<char> rareRoles = new HashSet<char>();
            // Steps already on a partly filled page use up their role's slots first, so a refill
            // only adds what is still missing. A slot count may go negative, and fill then adds
            // nothing for that role.
            foreach (PathStep st in genPage)
            {
                char r = Roles.Get(st.Item, 0).Role;
                if (r == 'D' || r == 'P') damage--;
                else if (r == 'F') forms--;
                else if (r == 'H') health--;
                else if (r == 'S') skills--;
                else stats--;
                if (st.Optional) { rareLeft--; rareRoles.Add(r); }
            }

            // Each fill takes at most n candidates of the matching roles in score order, stopping
            // when the page holds GenSize steps. Used marks keep a candidate from being added
            // twice across calls.
            Func<Func<char, bool>, int, bool> fill = (match, n) =>
            {
                for (int i = 0; i < cands.Count && n > 0 && genPage.Count < GenSize; i++)
                {
                    Cand c = cands[i];
                    if (c.Used || !match(c.Role)) continue;
                    if (c.Rare && !(rareLeft > 0 && !rareRoles.Contains(c.Role))) continue;   // keep both rare steps in different roles
                    if (ConflictsWithPage(c.Step.Item)) continue;   // skip void partners of page items
                    c.Used = true;
                    if (c.Rare) { rareLeft--; rareRoles.Add(c.Role); }
                    genPage.Add(c.Step);
                    n--;
                }
                return true;
            };
            // Order decides who wins the last slots: the smaller role buckets are filled before
            // damage, and the final call pads the page with the best remaining candidates of any
            // role.
            fill(r => r == 'F', forms);
            fill(r => r == 'H', health);
            fill(r => r == 'S', skills);
            fill(r => r == 'U' || r == 'M', stats);
            fill(r => r == 'D' || r == 'P', damage);
            fill(r => true, GenSize);

            // Returning null makes Refresh fall back to the last file page without a page number;
            // a fresh page that stays empty gives its number back.
            if (genPage.Count == 0) { genPage = null; if (fresh) genNumber--; return null; }   // nothing left to offer: let the file page stand

            // role sections on the finished page (damage and power block first, skills and the rest last)
            genPage.Sort((a, b) => RoleOrder(Roles.Get(a.Item, 0).Role).CompareTo(RoleOrder(Roles.Get(b.Item, 0).Role)));
            return genPage;
        }

        /// <summary>True when this item is the void partner of an item already on the page.</summary>
        bool ConflictsWithPage(string item)
        {
            HashSet<string> mine = VoidPartners(item);
            foreach (PathStep st in genPage) if (mine.Contains(st.Item)) return true;
            return false;
        }

        static HashSet<string> VoidPartners(string item)
        {
            // The partner map is built once and links both ways; if the relationship type is not
            // loaded it stays empty for the session.
            if (voidPairs == null)
            {
                voidPairs = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
                ItemRelationshipType contagious = DLC1Content.ItemRelationshipTypes.ContagiousItem;
                if (contagious)
                {
                    foreach (ItemDef.Pair pair in ItemCatalog.GetItemPairsForRelationship(contagious))
                    {
                        if (!pair.itemDef1 || !pair.itemDef2) continue;
                        Link(pair.itemDef1.name, pair.itemDef2.name);
                        Link(pair.itemDef2.name, pair.itemDef1.name);
                    }
                }
            }
            HashSet<string> partners;
            // The shared Empty set is returned for items with no partners and must never be
            // changed by callers.
            return voidPairs.TryGetValue(item, out partners) ? partners : Empty;
        }
    }
}
