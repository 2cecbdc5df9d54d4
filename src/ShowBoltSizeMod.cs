/*
 * While bolt mode is on, this finds the bolt under the screen centre, reads its size from its
 * PlayMaker state machine and prints the matching wrench number beside the crosshair. OnUpdate
 * does all detection and leaves its results in fields (requiredWrench, currentWrench, aimingBolt)
 * that OnGUI only reads to draw. When the held wrench is known and differs from the bolt's, the
 * bolt's first renderer is tinted red by swapping its materials' shader. The original material
 * state is saved so RestoreHighlight can put it back. An optional fast-screw preference sets the
 * bolt's tightness straight to zero or its maximum on a wheel tick, and all PlayMaker access goes
 * through reflection by type and member name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MelonLoader;
using UnityEngine;

[assembly: MelonInfo(typeof(ShowBoltSizeMelon.ShowBoltSizeMod), "ShowBoltSize", "1.4.0", null)]

namespace ShowBoltSizeMelon
{
    /// <summary>
    /// A single mod instance holds all state; the loader calls OnInitializeMelon once, then
    /// OnUpdate every frame and OnGUI for each GUI event.
    /// </summary>
    public class ShowBoltSizeMod : MelonMod
    {
        /// <summary>
        /// Preference category holding the two saved entries; created once in OnInitializeMelon and
        /// read every frame and in the menu.
        /// </summary>
        private MelonPreferences_Category cat;
        private MelonPreferences_Entry<bool> prefFastScrew;
        /// <summary>
        /// The menu slider keeps this in 14..30 and EnsureNumberStyle clamps it again, so an
        /// out-of-range value edited into the saved preferences still draws at 14 or 30.
        /// </summary>
        private MelonPreferences_Entry<int> prefFontSize;

        // display toggles
        private bool boltMode; // "2" ON, "1" OFF
        /// <summary>
        /// Toggled only by F5 in OnUpdate; OnGUI draws the settings box while it is true, whether
        /// or not bolt mode is on.
        /// </summary>
        private bool menuOpen; // F5

        // wrench logic
        private int requiredWrench = -1;
        /// <summary>
        /// Wrench sizes use -1 for none or unknown; valid values come from FloatToWrench and lie in
        /// 4..30. currentWrench is the held wrench, requiredWrench the aimed bolt's.
        /// </summary>
        private int currentWrench = -1;

        // aiming detection
        private bool aimingBolt;
        /// <summary>
        /// Reach of both the ray and the sphere cast, in world units from the camera.
        /// </summary>
        private float maxDistance = 1.1f;
        /// <summary>
        /// Radius of the fallback sphere cast, which lets it catch small colliders that the thin
        /// centre ray passes beside.
        /// </summary>
        private float sphereRadius = 0.012f;

        // GUI style
        private GUIStyle numberStyle;
        /// <summary>
        /// Set on the first EnsureNumberStyle call so the style and font are built only once.
        /// </summary>
        private bool styleReady;

        // ---------------------------
        // highlight (shader swap)
        // ---------------------------
        private Shader highlightShader;
        /// <summary>
        /// Opaque red written to _Color on each material of a highlighted bolt.
        /// </summary>
        private readonly Color wrongColor = new Color(1f, 0f, 0f, 1f);
        /// <summary>
        /// Render queue forced on highlighted materials; 3000 is the value Unity uses for its
        /// Transparent queue.
        /// </summary>
        private const int highlightQueue = 3000;

        /// <summary>
        /// The bolt root and renderer currently tinted. Both are null when nothing is highlighted,
        /// which RestoreHighlight uses as its early-out.
        /// </summary>
        private GameObject highlightedBolt;
        private Renderer highlightedRenderer;

        /// <summary>
        /// Tightness used as the fully-tight target when the Screw FSM has no positive max or limit
        /// variable.
        /// </summary>
        private const int DefaultBoltMax = 8;

        /// <summary>
        /// Snapshot of one material's shader, render queue and optional _Color, taken before
        /// tinting so RestoreHighlight can put each back.
        /// </summary>
        private class MatState
        {
            public Material mat;
            public Shader shader;
            public int queue;
            public bool hasColor;
            public Color color;
        }

        /// <summary>
        /// Holds one MatState per non-null material of highlightedRenderer; cleared whenever the
        /// highlight is restored or replaced.
        /// </summary>
        private readonly List<MatState> savedStates = new List<MatState>(4);

        /// <summary>
        /// Creates the preferences with their defaults and saves so the entries exist on disk, then
        /// logs the key bindings and looks up the shader for the red tint. If that lookup fails,
        /// ApplyRedHighlight does nothing for the rest of the session.
        /// </summary>
        public override void OnInitializeMelon()
        {
            cat = MelonPreferences.CreateCategory("ShowBoltSize");
            prefFastScrew = cat.CreateEntry("FastScrew", false, "Instantly fully tightens/loosens bolts on one wheel tick (requires correct wrench).");
            prefFontSize = cat.CreateEntry("FontSize", 20, "Font size for wrench number near the crosshair (14..30).");
            MelonPreferences.Save();

            MelonLogger.Msg("======================================");
            MelonLogger.Msg("ShowBoltSize v1.4.0-ML loaded successfully! Enjoy the game :)");
            MelonLogger.Msg("Menu: F5 | Bolt mode: 2 ON / 1 OFF");
            MelonLogger.Msg("======================================");

            highlightShader = Shader.Find("GUI/Text Shader");
            if (highlightShader == null)
                MelonLogger.Warning("[ShowBoltSize] GUI/Text Shader not found (unexpected).");
        }

        public override void OnUpdate()
        {
            // Toggle menu
            if (Input.GetKeyDown(KeyCode.F5)) menuOpen = !menuOpen;

            // Toggle modes
            if (Input.GetKeyDown(KeyCode.Alpha2)) boltMode = true;
            // Checked after the key 2 test, so pressing both keys in one frame leaves bolt mode
            // off.
            if (Input.GetKeyDown(KeyCode.Alpha1)) boltMode = false;

            // If OFF: restore highlight, hide
            if (!boltMode)
            {
                // With bolt mode off, all per-bolt state is cleared every frame, so OnGUI draws
                // nothing and turning the mode back on starts fresh.
                RestoreHighlight();
                requiredWrench = -1;
                currentWrench = -1;
                aimingBolt = false;
                return;
            }

            // Read before the camera check so the held wrench stays current even in frames where
            // no bolt can be found.
            currentWrench = ReadCurrentWrenchSize();

            var cam = Camera.main;
            // A missing main camera is treated like aiming at nothing; currentWrench keeps the
            // value just read.
            if (cam == null)
            {
                RestoreHighlight();
                requiredWrench = -1;
                aimingBolt = false;
                return;
            }

            // Aim detect: RaycastAll + Spherecast
            GameObject foundBoltRoot = TryFindBoltWithRaycastAll(cam);
            // The precise ray is tried first; the sphere cast runs only when no ray hit belongs to
            // a bolt.
            if (foundBoltRoot == null)
                foundBoltRoot = TryFindBoltWithSpherecastAll(cam);

            // Nothing bolt-like under the crosshair: undo any tint and hide the number.
            if (foundBoltRoot == null)
            {
                RestoreHighlight();
                requiredWrench = -1;
                aimingBolt = false;
                return;
            }

            // The hit object may be a child collider. FindBoltRoot climbs to the object carrying
            // the BoltPM name or the Screw FSM, which is what the variable lookups and highlight
            // need.
            var boltRoot = FindBoltRoot(foundBoltRoot);
            if (boltRoot == null)
            {
                RestoreHighlight();
                requiredWrench = -1;
                aimingBolt = false;
                return;
            }

            // If aiming moved to a different bolt, restore previous highlight immediately
            if (highlightedBolt != null && highlightedBolt != boltRoot)
                RestoreHighlight();

            // requiredWrench from Screw.Boltsize
            if (TryGetPlayMakerFloat(boltRoot, "Screw", "Boltsize", out float boltsizeF))
            {
                // Boltsize is stored as a fraction, so 0.8 becomes wrench 8. A value outside 4..30
                // after scaling gives -1 and falls through to the reset at the end.
                int wr = FloatToWrench(boltsizeF);
                if (wr > 0)
                {
                    requiredWrench = wr;
                    aimingBolt = true;

                    // highlight red if wrong wrench
                    if (currentWrench > 0 && currentWrench != requiredWrench)
                        ApplyRedHighlight(boltRoot);
                    else
                        RestoreHighlight();

                    // Fast screw runs only while aiming at a bolt with a readable size;
                    // TryFastScrew checks the wrench match itself.
                    if (prefFastScrew.Value)
                        TryFastScrew(boltRoot);

                    // Returning here skips the reset below, which covers a missing Boltsize
                    // variable and an out-of-range size alike.
                    return;
                }
            }

            RestoreHighlight();
            requiredWrench = -1;
            aimingBolt = false;
        }

        /// <summary>
        /// Only draws and, through the menu, writes preferences; what to show was decided in
        /// OnUpdate.
        /// </summary>
        public override void OnGUI()
        {
            // ---- menu ----
            if (menuOpen)
            {
                // Fixed 360 by 150 box at the top-left, with the layout area set 10 pixels inside
                // it on every side.
                float w = 360f;
                float h = 150f;
                float x = 20f;
                float y = 20f;

                GUI.Box(new Rect(x, y, w, h), "");
                GUILayout.BeginArea(new Rect(x + 10f, y + 10f, w - 20f, h - 20f));

                GUILayout.Label("ShowBoltSize");

                // Preferences are saved only when a control actually changes the value, not on
                // every GUI pass.
                bool newFast = GUILayout.Toggle(prefFastScrew.Value, " Fast Screw (!ONLY RATCHET SET!)");
                if (newFast != prefFastScrew.Value)
                {
                    prefFastScrew.Value = newFast;
                    MelonPreferences.Save();
                }

                GUILayout.Label("Font Size: " + prefFontSize.Value);
                // The slider returns a float between 14 and 30; rounding turns 21.6 into 22, so
                // the stored int moves in whole steps.
                int newFs = (int)Mathf.Round(GUILayout.HorizontalSlider(prefFontSize.Value, 14f, 30f));
                if (newFs != prefFontSize.Value)
                {
                    prefFontSize.Value = newFs;
                    MelonPreferences.Save();
                }

                GUILayout.Space(6);
                GUILayout.Label("Bolt mode: 2 = ON, 1 = OFF");

                GUILayout.EndArea();
            }

            // ---- bolt mode hidden ----
            if (!boltMode) return;

            // bolt number only while aiming
            if (!aimingBolt) return;

            // should not happen
            if (requiredWrench <= 0) return;

            // Builds the style on first use and reapplies the current font size on every call.
            EnsureNumberStyle();

            // bottom-right of crosshair
            float bx = Screen.width * 0.5f + 18f;
            // These offsets put the number just right of and below screen centre, where the
            // crosshair sits.
            float by = Screen.height * 0.5f + 6f;

            DrawTextWithShadow(new Rect(bx, by, 160f, 60f), requiredWrench.ToString());
        }

        // =========================================================
        // ---------------------- Fast Screw -----------------------
        // =========================================================
        private void TryFastScrew(GameObject boltRoot)
        {
            // Any wheel movement of at least 0.01 in either direction counts as a tick; smaller
            // readings are ignored.
            float scroll = Input.GetAxis("Mouse ScrollWheel");
            if (Mathf.Abs(scroll) < 0.01f) return;
            // Both wrench sizes must be known and equal, so a wrong or unknown wrench never
            // changes the bolt.
            if (currentWrench <= 0 || requiredWrench <= 0) return;
            if (currentWrench != requiredWrench) return;

            // Use Screw.BoltTightness extremes as on/off
            if (!TryGetPlayMakerInt(boltRoot, "Screw", "BoltTightness", out int cur)) return;

            // A positive max or limit variable wins. Otherwise the default of 8 is used, raised to
            // the current tightness if that is higher: with no such variable and cur = 12, max
            // becomes 12, so scrolling up never lowers a bolt.
            int max = DefaultBoltMax;
            if (TryFindLikelyMaxTightness(boltRoot, out int foundMax))
                max = foundMax;
            else if (cur > max)
                max = cur;

            // Positive scroll sets tightness to max. Anything else, which can only be negative
            // since near-zero was filtered, sets it to 0. In-between values are never written.
            if (scroll > 0f)
                TrySetPlayMakerInt(boltRoot, "Screw", "BoltTightness", max);
            else
                TrySetPlayMakerInt(boltRoot, "Screw", "BoltTightness", 0);
        }

        /// <summary>
        /// Scans the Screw FSM's integer variables in stored order and returns the first positive
        /// one whose name contains max or limit in any case; MaxTightness = 8 gives 8. Returns
        /// false, with max left at 8, when none qualifies or the variables can't be read.
        /// </summary>
        private bool TryFindLikelyMaxTightness(GameObject boltRoot, out int max)
        {
            max = DefaultBoltMax;

            if (!TryGetAllPlayMakerInts(boltRoot, "Screw", out var vars) || vars == null || vars.Count == 0)
                return false;

            for (int i = 0; i < vars.Count; i++)
            {
                var name = vars[i].Name;
                if (string.IsNullOrEmpty(name)) continue;

                string n = name.ToLowerInvariant();
                if (n.Contains("max") || n.Contains("limit"))
                {
                    int v = vars[i].Value;
                    if (v > 0) { max = v; return true; }
                }
            }

            return false;
        }

        // =========================================================
        // ------------------- GUI helpers ------------------------
        // =========================================================
        private void EnsureNumberStyle()
        {
            // styleReady is set before the font lookups, so the creation path runs only once per
            // session.
            if (!styleReady)
            {
                styleReady = true;

                Font f = null;
                // Tries two OS fonts in turn. The built-in Arial is loaded only when creating the
                // second one throws.
                try { f = Font.CreateDynamicFontFromOSFont("Press Start 2P", 20); } catch { f = null; }
                if (f == null)
                {
                    try { f = Font.CreateDynamicFontFromOSFont("Consolas", 20); } catch { f = Resources.GetBuiltinResource<Font>("Arial.ttf"); }
                }

                // Copies the current skin's label style so spacing matches, then overrides the
                // font, bold weight and a green text colour.
                numberStyle = new GUIStyle(GUI.skin.label);
                numberStyle.font = f;
                numberStyle.fontStyle = FontStyle.Bold;
                numberStyle.normal.textColor = new Color(0.55f, 1f, 0.20f, 1f);
            }

            // Clamped here as well as by the slider. The comparison avoids reassigning fontSize
            // when it is unchanged.
            int fs = Mathf.Clamp(prefFontSize.Value, 14, 30);
            if (numberStyle.fontSize != fs) numberStyle.fontSize = fs;
        }

        /// <summary>
        /// Draws the text twice: a near-opaque black copy offset one pixel down and right, then the
        /// real text on top. GUI.color tints the style colour and is restored before the second
        /// label, so the main text keeps its green and later GUI code is unaffected.
        /// </summary>
        private void DrawTextWithShadow(Rect rect, string text)
        {
            Color oldColor = GUI.color;

            GUI.color = new Color(0f, 0f, 0f, 0.85f);
            GUI.Label(new Rect(rect.x + 1f, rect.y + 1f, rect.width, rect.height), text, numberStyle);

            GUI.color = oldColor;
            GUI.Label(rect, text, numberStyle);
        }

        // =========================================================
        // ----------------- Wrench read helpers ------------------
        // =========================================================
        private int ReadCurrentWrenchSize()
        {
            // Finds the object named SelectItem on every call and reads the float OldWrench from
            // its Selection FSM. Any missing piece or exception gives -1.
            try
            {
                GameObject selectItem = GameObject.Find("SelectItem");
                if (selectItem == null) return -1;

                if (TryGetPlayMakerFloat(selectItem, "Selection", "OldWrench", out float f))
                    return FloatToWrench(f);
            }
            catch { }

            return -1;
        }

        /// <summary>
        /// Scales by ten and rounds, so 1.0 gives 10 and 0.8 gives 8, while 3.2 gives 32 and is
        /// rejected with -1. Only results in 4..30 pass.
        /// </summary>
        private int FloatToWrench(float f)
        {
            int v = Mathf.RoundToInt(f * 10f);
            if (v < 4 || v > 30) return -1;
            return v;
        }

        // =========================================================
        // ------------------ Raycast helpers ---------------------
        // =========================================================
        private GameObject TryFindBoltWithRaycastAll(Camera cam)
        {
            // Viewport point (0.5, 0.5) is the centre of the camera's view, so the ray goes
            // through the crosshair.
            Ray ray = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));

            RaycastHit[] hits = Physics.RaycastAll(ray, maxDistance);
            if (hits == null || hits.Length == 0) return null;

            // RaycastAll returns hits in no set order. Sorting by distance makes the loop return
            // the nearest bolt part.
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

            // must belong to a bolt root, otherwise keep searching deeper hits
            for (int i = 0; i < hits.Length; i++)
            {
                var col = hits[i].collider;
                if (col == null) continue;

                var go = col.gameObject;
                if (go == null) continue;

                // FindBoltRoot serves here only as a test. The hit object itself is returned, and
                // OnUpdate resolves its root again.
                if (FindBoltRoot(go) != null)
                    return go;
            }

            return null;
        }

        /// <summary>
        /// Same search as TryFindBoltWithRaycastAll but with a thin sphere, so a bolt slightly off
        /// the centre line can still be found.
        /// </summary>
        private GameObject TryFindBoltWithSpherecastAll(Camera cam)
        {
            Ray ray = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));

            RaycastHit[] hits = Physics.SphereCastAll(ray, sphereRadius, maxDistance);
            if (hits == null || hits.Length == 0) return null;

            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

            for (int i = 0; i < hits.Length; i++)
            {
                var col = hits[i].collider;
                if (col == null) continue;

                var go = col.gameObject;
                if (go == null) continue;

                if (FindBoltRoot(go) != null)
                    return go;
            }

            return null;
        }

        /// <summary>
        /// Climbs through at most ten transforms, the start object and nine ancestors, and returns
        /// the first one named BoltPM or carrying an FSM named Screw. Returns null if neither is
        /// found within that depth or the hierarchy ends first.
        /// </summary>
        private GameObject FindBoltRoot(GameObject start)
        {
            Transform t = start.transform;
            for (int i = 0; t != null && i < 10; i++, t = t.parent)
            {
                if (t.gameObject != null && t.gameObject.name == "BoltPM")
                    return t.gameObject;

                if (HasPlayMakerFsmNamed(t.gameObject, "Screw"))
                    return t.gameObject;
            }
            return null;
        }

        /// <summary>
        /// Matches components by their type's simple name through reflection, so no direct
        /// reference to the PlayMaker type is needed. FSM names are compared ignoring case.
        /// </summary>
        private bool HasPlayMakerFsmNamed(GameObject go, string fsmNameWanted)
        {
            if (go == null) return false;

            var comps = go.GetComponents<Component>();
            if (comps == null) return false;

            for (int c = 0; c < comps.Length; c++)
            {
                var comp = comps[c];
                if (comp == null) continue;

                var t = comp.GetType();
                if (t == null) continue;
                if (t.Name != "PlayMakerFSM") continue;

                string fsmName = GetPlayMakerFsmName(comp);
                if (!string.IsNullOrEmpty(fsmName) &&
                    string.Equals(fsmName, fsmNameWanted, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        // =========================================================
        // ---------------------- Highlight ------------------------
        // =========================================================
        private void ApplyRedHighlight(GameObject boltRoot)
        {
            // Does nothing without the highlight shader. Only the first renderer found on the bolt
            // root or its children is tinted.
            if (highlightShader == null) return;

            var renderers = boltRoot.GetComponentsInChildren<Renderer>();
            if (renderers == null || renderers.Length == 0) return;

            var r = renderers[0];

            // If already highlighted same bolt/renderer, just force each frame
            if (highlightedBolt == boltRoot && highlightedRenderer == r)
            {
                // Same bolt and renderer as before: the saved originals stay untouched and only
                // the red state is re-applied, every frame the wrong wrench is aimed.
                ForceRed(r);
                return;
            }

            // For a new target, the previous bolt is put back before the new one is recorded, so
            // savedStates never mixes materials from two renderers.
            RestoreHighlight();
            highlightedBolt = boltRoot;
            highlightedRenderer = r;

            savedStates.Clear();

            // Reading materials gives this renderer its own material instances, so tinting them
            // leaves other objects using the source material unchanged.
            var mats = r.materials; // instance
            if (mats == null) return;

            for (int m = 0; m < mats.Length; m++)
            {
                var mat = mats[m];
                if (mat == null) continue;

                MatState st = new MatState();
                st.mat = mat;
                st.shader = mat.shader;
                st.queue = mat.renderQueue;
                // Colour is saved only where the material has _Color, matching the conditional
                // writes in ForceRed and RestoreHighlight.
                st.hasColor = mat.HasProperty("_Color");
                if (st.hasColor) st.color = mat.GetColor("_Color");

                savedStates.Add(st);
            }

            // States are recorded before ForceRed runs, so the saved values are the untinted
            // originals.
            ForceRed(r);
        }

        /// <summary>
        /// Gives every non-null material of the renderer the highlight shader, the red _Color where
        /// present and the fixed queue.
        /// </summary>
        private void ForceRed(Renderer r)
        {
            var mats = r.materials;
            if (mats == null) return;

            for (int i = 0; i < mats.Length; i++)
            {
                var mat = mats[i];
                if (mat == null) continue;

                mat.shader = highlightShader;
                if (mat.HasProperty("_Color"))
                    mat.SetColor("_Color", wrongColor);

                mat.renderQueue = highlightQueue;
            }
        }

        /// <summary>
        /// Writes back each saved shader, queue and colour. A failure on one material is swallowed
        /// so the rest are still restored, and afterwards no bolt is marked, which makes further
        /// calls no-ops until ApplyRedHighlight runs again.
        /// </summary>
        private void RestoreHighlight()
        {
            if (highlightedBolt == null) return;

            for (int i = 0; i < savedStates.Count; i++)
            {
                var st = savedStates[i];
                // Unity's overloaded == makes a destroyed material compare equal to null, so such
                // entries are skipped.
                if (st.mat == null) continue;

                try
                {
                    st.mat.shader = st.shader;
                    st.mat.renderQueue = st.queue;

                    if (st.hasColor && st.mat.HasProperty("_Color"))
                        st.mat.SetColor("_Color", st.color);
                }
                catch { }
            }

            savedStates.Clear();
            highlightedBolt = null;
            highlightedRenderer = null;
        }

        // =========================================================
        // ------------- PlayMaker helpers (safe) -------------------
        // =========================================================
        private bool TryGetPlayMakerFloat(GameObject go, string fsmNameWanted, string floatVarName, out float value)
        {

            // Looks for an FSM whose name matches ignoring case, reads
            // Fsm.Variables.FloatVariables by reflection and returns the variable whose Name
            // matches exactly, case included. A matching FSM without the variable lets the search
            // move on to the next component, but a missing Fsm, Variables or array ends it with
            // false.
            value = 0f;
            if (go == null) return false;

            var comps = go.GetComponents<Component>();
            if (comps == null) return false;

            for (int c = 0; c < comps.Length; c++)
            {
                var comp = comps[c];
                if (comp == null) continue;

                var t = comp.GetType();
                if (t == null) continue;
                if (t.Name != "PlayMakerFSM") continue;

                string fsmName = GetPlayMakerFsmName(comp);
                if (string.IsNullOrEmpty(fsmName) || !string.Equals(fsmName, fsmNameWanted, StringComparison.OrdinalIgnoreCase))
                    continue;

                object fsm = GetProp(comp, "Fsm");
                if (fsm == null) return false;

                object variables = GetProp(fsm, "Variables");
                if (variables == null) return false;

                Array arr = GetProp(variables, "FloatVariables") as Array;
                if (arr == null) return false;

                for (int i = 0; i < arr.Length; i++)
                {
                    object fv = arr.GetValue(i);
                    if (fv == null) continue;

                    object name = GetProp(fv, "Name");
                    if (name == null) continue;
                    if (name.ToString() != floatVarName) continue;

                    object val = GetProp(fv, "Value");
                    if (val == null) return false;

                    // Convert handles whatever boxed numeric type the member holds; a value that
                    // cannot convert counts as not found.
                    try { value = Convert.ToSingle(val); return true; }
                    catch { return false; }
                }
            }

            return false;
        }

        /// <summary>
        /// Same lookup as TryGetPlayMakerFloat, but over IntVariables and converting with
        /// Convert.ToInt32.
        /// </summary>
        private bool TryGetPlayMakerInt(GameObject go, string fsmNameWanted, string intVarName, out int value)
        {
            value = 0;
            if (go == null) return false;

            var comps = go.GetComponents<Component>();
            if (comps == null) return false;

            for (int c = 0; c < comps.Length; c++)
            {
                var comp = comps[c];
                if (comp == null) continue;

                var t = comp.GetType();
                if (t == null) continue;
                if (t.Name != "PlayMakerFSM") continue;

                string fsmName = GetPlayMakerFsmName(comp);
                if (string.IsNullOrEmpty(fsmName) || !string.Equals(fsmName, fsmNameWanted, StringComparison.OrdinalIgnoreCase))
                    continue;

                object fsm = GetProp(comp, "Fsm");
                if (fsm == null) return false;

                object variables = GetProp(fsm, "Variables");
                if (variables == null) return false;

                Array arr = GetProp(variables, "IntVariables") as Array;
                if (arr == null) return false;

                for (int i = 0; i < arr.Length; i++)
                {
                    object iv = arr.GetValue(i);
                    if (iv == null) continue;

                    object name = GetProp(iv, "Name");
                    if (name == null) continue;
                    if (name.ToString() != intVarName) continue;

                    object val = GetProp(iv, "Value");
                    if (val == null) return false;

                    try { value = Convert.ToInt32(val); return true; }
                    catch { return false; }
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the integer variable as TryGetPlayMakerInt does and writes a boxed int through
        /// SetProp. Returns true once the variable is found, whatever SetProp managed to write.
        /// </summary>
        private bool TrySetPlayMakerInt(GameObject go, string fsmNameWanted, string intVarName, int newValue)
        {
            if (go == null) return false;

            var comps = go.GetComponents<Component>();
            if (comps == null) return false;

            for (int c = 0; c < comps.Length; c++)
            {
                var comp = comps[c];
                if (comp == null) continue;

                var t = comp.GetType();
                if (t == null) continue;
                if (t.Name != "PlayMakerFSM") continue;

                string fsmName = GetPlayMakerFsmName(comp);
                if (string.IsNullOrEmpty(fsmName) || !string.Equals(fsmName, fsmNameWanted, StringComparison.OrdinalIgnoreCase))
                    continue;

                object fsm = GetProp(comp, "Fsm");
                if (fsm == null) return false;

                object variables = GetProp(fsm, "Variables");
                if (variables == null) return false;

                Array arr = GetProp(variables, "IntVariables") as Array;
                if (arr == null) return false;

                for (int i = 0; i < arr.Length; i++)
                {
                    object iv = arr.GetValue(i);
                    if (iv == null) continue;

                    object name = GetProp(iv, "Name");
                    if (name == null) continue;
                    if (name.ToString() != intVarName) continue;

                    SetProp(iv, "Value", newValue);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Name and value copied out of one FSM integer variable, so callers can scan them without
        /// further reflection.
        /// </summary>
        private struct IntVar
        {
            public string Name;
            public int Value;
        }

        /// <summary>
        /// Reads every integer variable of the first matching FSM into a list, skipping entries
        /// with a null name or value, or a value that won't convert. Returns true even when the
        /// list ends up empty; TryFindLikelyMaxTightness treats that as no maximum.
        /// </summary>
        private bool TryGetAllPlayMakerInts(GameObject go, string fsmNameWanted, out List<IntVar> varsOut)
        {
            varsOut = null;
            if (go == null) return false;

            var comps = go.GetComponents<Component>();
            if (comps == null) return false;

            for (int c = 0; c < comps.Length; c++)
            {
                var comp = comps[c];
                if (comp == null) continue;

                var t = comp.GetType();
                if (t == null) continue;
                if (t.Name != "PlayMakerFSM") continue;

                string fsmName = GetPlayMakerFsmName(comp);
                if (string.IsNullOrEmpty(fsmName) || !string.Equals(fsmName, fsmNameWanted, StringComparison.OrdinalIgnoreCase))
                    continue;

                object fsm = GetProp(comp, "Fsm");
                if (fsm == null) return false;

                object variables = GetProp(fsm, "Variables");
                if (variables == null) return false;

                Array arr = GetProp(variables, "IntVariables") as Array;
                if (arr == null) return false;

                varsOut = new List<IntVar>(arr.Length);

                for (int i = 0; i < arr.Length; i++)
                {
                    object iv = arr.GetValue(i);
                    if (iv == null) continue;

                    object name = GetProp(iv, "Name");
                    object val = GetProp(iv, "Value");
                    if (name == null || val == null) continue;

                    IntVar v = new IntVar();
                    v.Name = name.ToString();
                    try { v.Value = Convert.ToInt32(val); }
                    catch { continue; }

                    varsOut.Add(v);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Prefers the component's public FsmName property and falls back to its Fsm object's Name.
        /// Any failure or missing value gives (unknown), which is not empty, so only the name
        /// comparison in the callers rejects it.
        /// </summary>
        private string GetPlayMakerFsmName(Component playMakerFsmComponent)
        {
            try
            {
                var p = playMakerFsmComponent.GetType().GetProperty("FsmName",
                    BindingFlags.Instance | BindingFlags.Public);
                if (p != null)
                {
                    object v = p.GetValue(playMakerFsmComponent, null);
                    if (v != null) return v.ToString();
                }

                object fsm = GetProp(playMakerFsmComponent, "Fsm");
                if (fsm != null)
                {
                    var n = GetProp(fsm, "Name");
                    if (n != null) return n.ToString();
                }
            }
            catch { }

            return "(unknown)";
        }

        /// <summary>
        /// Reads an instance property, public or not, and falls back to a field of the same name.
        /// Returns null both when nothing is found and when the member's value is null, so callers
        /// cannot tell these apart.
        /// </summary>
        private object GetProp(object obj, string propName)
        {
            if (obj == null) return null;
            var t = obj.GetType();

            var p = t.GetProperty(propName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (p != null) return p.GetValue(obj, null);

            var f = t.GetField(propName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f != null) return f.GetValue(obj);

            return null;
        }

        /// <summary>
        /// Writes a writable property if one exists, otherwise a field of that name, and does
        /// nothing if neither exists. The value must be assignable to the member's type or
        /// reflection throws.
        /// </summary>
        private void SetProp(object obj, string propName, object value)
        {
            if (obj == null) return;
            var t = obj.GetType();

            var p = t.GetProperty(propName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (p != null && p.CanWrite)
            {
                p.SetValue(obj, value, null);
                return;
            }

            var f = t.GetField(propName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f != null)
            {
                f.SetValue(obj, value);
                return;
            }
        }
    }
}
