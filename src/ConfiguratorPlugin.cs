/*
 * Builds a settings window that runs inside the game through Unity's immediate-mode GUI. At start
 * and whenever the window opens, Refresh collects every loaded plugin's config entries into pages,
 * and for the GUIDs listed in ModsWithoutConfig it also wraps that plugin's writable fields, each
 * backed by a string entry in this plugin's own config. OnGUI handles key capture and the open
 * key, applies deferred page changes on Layout events, then draws the window. DrawValue picks an
 * editor by type and returns either the untouched value or a new one, which callers write back
 * only when it differs. Field edits are stored as invariant text by Fmt and read back by TryParse
 * in ApplySaved on the next start.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;

namespace PikuConfigurator
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class ConfiguratorPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "local.pikuniku.configurator";
        public const string PluginName = "Piku Configurator";
        public const string PluginVersion = "1.0.0";

        /// <summary>
        /// Fixed id passed to GUILayout.Window so IMGUI keeps treating this as the same window from
        /// one frame to the next.
        /// </summary>
        private const int WindowId = 7413920;
        private const BindingFlags AllFields =
            BindingFlags.Public | BindingFlags.NonPublic |
            BindingFlags.Instance | BindingFlags.Static;

        /// <summary>
        /// Rebuilt from scratch by Refresh and kept sorted by title; selected and pendingSel are
        /// indexes into this list.
        /// </summary>
        private readonly List<Page> pages = new List<Page>();
        /// <summary>
        /// Text of number boxes that the user is still typing in, keyed by the entry or field id,
        /// so text such as "0.50" survives between GUI events instead of being reformatted from the
        /// value.
        /// </summary>
        private readonly Dictionary<string, string> buffers = new Dictionary<string, string>();
        // The value each buffer was typed over, which tells when text that does not parse yet is stale.
        private readonly Dictionary<string, object> bufferValues = new Dictionary<string, object>();

        private ConfigEntry<KeyCode> openKey;
        private ConfigEntry<string> extraGuids;
        private ConfigEntry<bool> showCursor;

        private bool open = false;
        private Vector2 listScroll, bodyScroll;
        private int selected = 0;
        private Rect window = new Rect(40, 40, 700, 480);
        private bool pendingRefresh = false;
        /// <summary>
        /// -1 means no page switch is waiting; any other value is applied at the next Layout event.
        /// </summary>
        private int pendingSel = -1;
        /// <summary>
        /// Id of the key editor waiting for a key press, or null when no capture is running;
        /// hasCaptured and capturedKey carry the pressed key from OnGUI to DrawKey.
        /// </summary>
        private string captureId = null;
        private bool hasCaptured = false;
        private KeyCode capturedKey = KeyCode.None;
        private bool prevCursorVisible = false;
        private CursorLockMode prevLock = CursorLockMode.None;

        /// <summary>
        /// Invariant culture keeps saved numbers using '.' as the decimal point, so the commas that
        /// separate colour channels never appear inside a number.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private void Awake()
        {
            openKey = Config.Bind("General", "OpenKey",
                KeyCode.F8, "Key that opens and closes the settings window.");
            showCursor = Config.Bind("General", "ShowCursorWhileOpen",
                true, "Show the mouse cursor while the window is open.");
            extraGuids = Config.Bind("General", "ModsWithoutConfig",
                "modauthor.pikuniku.pikucolor",
                "Mods that have no config file of their own. Their fields " +
                "are shown in the window and your changes are saved here. " +
                "Comma separated plugin GUIDs (see BepInEx/LogOutput.log " +
                "for the GUID of each mod).");
        }

        private System.Collections.IEnumerator Start()
        {
            // Wait until every other plugin has run its Awake first.
            yield return null;
            yield return null;
            // Refresh must run first because ApplySaved walks the pages and the field wrappers
            // that Refresh builds through BuildFields.
            try { Refresh(); ApplySaved(); }
            catch (Exception e) { Logger.LogWarning("Startup failed: " + e.Message); }
        }

        private void Refresh()
        {
            // GUIDs from the setting are trimmed and lower-cased, and empty pieces are dropped, so
            // " A.b , ,c " yields "a.b" and "c"; plugin GUIDs are lower-cased the same way before
            // matching.
            pages.Clear();
            List<string> extra = new List<string>();
            foreach (string s in (extraGuids.Value ?? "").Split(','))
            {
                string g = s.Trim().ToLowerInvariant();
                if (g.Length > 0) extra.Add(g);
            }

            foreach (KeyValuePair<string, PluginInfo> kv in Chainloader.PluginInfos)
            {
                PluginInfo info = kv.Value;
                // Plugins without a live instance have neither a config file nor fields to read,
                // so they get no page.
                if (info == null || info.Instance == null) continue;

                Page p = new Page();
                p.Title = info.Metadata.Name;
                p.Guid = info.Metadata.GUID;
                p.Instance = info.Instance;

                ConfigFile file = info.Instance.Config;
                if (file != null)
                {
                    List<ConfigDefinition> defs =
                        new List<ConfigDefinition>(file.Keys);
                    for (int i = 0; i < defs.Count; i++)
                    {
                        // This filter runs on every plugin's file, so any section whose name
                        // starts with "Saved." is hidden from the window.
                        if (defs[i].Section.StartsWith("Saved."))
                            continue;          // a value this tool wrote
                        p.Entries.Add(file[defs[i]]);
                    }
                }

                if (extra.Contains(p.Guid.ToLowerInvariant()))
                    BuildFields(p);

                // Plugins with neither config entries nor editable fields are left out of the
                // list.
                if (p.Entries.Count > 0 || p.Fields.Count > 0)
                    pages.Add(p);
            }

            pages.Sort(delegate(Page a, Page b)
            {
                return string.Compare(a.Title, b.Title, StringComparison.OrdinalIgnoreCase);
            });
            // The selection is an index, so after a rebuild it can point at a different page; it
            // only falls back to the first page when it runs past the end.
            if (selected >= pages.Count) selected = 0;
        }

        // -----------------------------------------------------------------
        // Fields of mods that do not use the config system
        // -----------------------------------------------------------------

        private static bool Editable(Type t)
        {
            // Enums pass here, which also lets KeyCode fields through; DrawValue gives KeyCode its
            // own key-capture editor before the general enum case.
            return t == typeof(bool) || t == typeof(int) || t == typeof(float) ||
                   t == typeof(double) || t == typeof(string) ||
                   t == typeof(Color) || t.IsEnum;
        }

        private void BuildFields(Page page)
        {
            Type t = page.Instance.GetType();
            FieldInfo[] fs = t.GetFields(AllFields);
            for (int i = 0; i < fs.Length; i++)
            {
                FieldInfo f = fs[i];
                // Constants and readonly fields cannot be assigned through SetValue at runtime, so
                // they are skipped.
                if (f.IsLiteral || f.IsInitOnly) continue;
                if (f.Name.IndexOf('<') >= 0) continue;   // compiler junk
                if (!Editable(f.FieldType)) continue;

                FieldRef r = new FieldRef();
                r.Field = f;
                // Static fields are read and written with a null target.
                r.Target = f.IsStatic ? null : page.Instance;
                r.Id = page.Guid + "/" + f.Name;
                // Each field gets a string entry in this plugin's config under "Saved.<guid>" with
                // the field name as key; an empty string means nothing is stored.
                r.Saved = Config.Bind("Saved." + page.Guid, f.Name, "",
                    "Value saved by Piku Configurator. Leave empty to use " +
                    "the mod's own value.");
                page.Fields.Add(r);
            }
        }

        private void ApplySaved()
        {
            for (int p = 0; p < pages.Count; p++)
            {
                Page page = pages[p];
                for (int i = 0; i < page.Fields.Count; i++)
                {
                    FieldRef r = page.Fields[i];
                    string saved = r.Saved.Value;
                    // An empty or unparseable saved text leaves the mod's own value in place
                    // without any message; only a failing SetValue is logged.
                    if (string.IsNullOrEmpty(saved)) continue;
                    object v;
                    if (!TryParse(r.Field.FieldType, saved, out v)) continue;
                    try { r.Field.SetValue(r.Target, v); }
                    catch (Exception e)
                    {
                        Logger.LogWarning("Could not apply " + r.Id +
                            ": " + e.Message);
                    }
                }
            }
        }

        // Writes every field and method of the mod to LogOutput.log.
        private void LogFields(Page page)
        {
            if (page.Instance == null) return;
            Type t = page.Instance.GetType();
            Logger.LogInfo("---- fields of " + t.FullName + " ----");
            foreach (FieldInfo f in t.GetFields(AllFields))
            {
                object v;
                // A field that throws when read is logged as "?" so one bad field does not stop
                // the listing.
                try { v = f.GetValue(f.IsStatic ? null : page.Instance); }
                catch { v = "?"; }
                Logger.LogInfo("  " + (f.IsStatic ? "static " : "") +
                    f.FieldType.FullName + " " + f.Name + " = " +
                    (v != null ? v.ToString() : ""));
            }
            foreach (MethodInfo m in t.GetMethods(AllFields))
                Logger.LogInfo("  method " + m.Name + " (" +
                    m.GetParameters().Length + " parameters)");
            Logger.LogInfo("---- end ----");
        }

        // -----------------------------------------------------------------
        // Values and keys as text
        // -----------------------------------------------------------------

        private static string Fmt(object v)
        {
            if (v == null) return "";
            // "R" gives text that parses back to the same float, so a field saved and reloaded
            // keeps its exact value.
            if (v is float) return ((float)v).ToString("R", Inv);
            if (v is double) return ((double)v).ToString("R", Inv);
            if (v is bool) return (bool)v ? "true" : "false";
            if (v is Color)
            {
                Color c = (Color)v;
                // Produces the four-part form that TryParse expects for colours, for example
                // Color(1, 0.5, 0, 1) becomes "1,0.5,0,1".
                return c.r.ToString("R", Inv) + "," + c.g.ToString("R", Inv) +
                    "," + c.b.ToString("R", Inv) + "," + c.a.ToString("R", Inv);
            }
            // Enums and strings are written through ToString, which TryParse reads back by name or
            // unchanged.
            return v.ToString();
        }

        private static bool TryParse(Type t, string s, out object v)
        {
            v = null;
            try
            {
                // bool.TryParse accepts "true" and "false" in any letter case, which covers the
                // lowercase text Fmt writes.
                if (t == typeof(bool)) { bool b; if (!bool.TryParse(s, out b)) return false; v = b; return true; }
                if (t == typeof(int)) { int i; if (!int.TryParse(s, NumberStyles.Integer, Inv, out i)) return false; v = i; return true; }
                if (t == typeof(float)) { float f; if (!float.TryParse(s, NumberStyles.Float, Inv, out f)) return false; v = f; return true; }
                if (t == typeof(double)) { double d; if (!double.TryParse(s, NumberStyles.Float, Inv, out d)) return false; v = d; return true; }
                if (t == typeof(string)) { v = s; return true; }
                if (t == typeof(Color))
                {
                    string[] p = s.Split(',');
                    // Exactly four comma-separated parts are required; "1,0,0" or "1,0,0,1,0" is
                    // rejected.
                    if (p.Length != 4) return false;
                    float r, g, b, a;
                    if (!float.TryParse(p[0], NumberStyles.Float, Inv, out r)) return false;
                    if (!float.TryParse(p[1], NumberStyles.Float, Inv, out g)) return false;
                    if (!float.TryParse(p[2], NumberStyles.Float, Inv, out b)) return false;
                    if (!float.TryParse(p[3], NumberStyles.Float, Inv, out a)) return false;
                    v = new Color(r, g, b, a);
                    return true;
                }
                if (t.IsEnum)
                {
                    // Only a defined member name is accepted here, so text naming no member is
                    // rejected before Enum.Parse runs.
                    if (!Enum.IsDefined(t, s)) return false;
                    v = Enum.Parse(t, s);
                    return true;
                }
            }
            catch { }
            return false;
        }

        // -----------------------------------------------------------------
        // Window
        // -----------------------------------------------------------------

        private void ToggleOpen()
        {
            open = !open;
            if (open)
            {
                // The list is rebuilt on every opening, so plugins and settings added since the
                // last opening appear.
                Refresh();
                if (showCursor.Value)
                {
                    // The cursor state is remembered on opening and restored on closing, but only
                    // while ShowCursorWhileOpen is on; with it off the cursor is never touched.
                    prevCursorVisible = Cursor.visible;
                    prevLock = Cursor.lockState;
                    Cursor.visible = true;
                    Cursor.lockState = CursorLockMode.None;
                }
            }
            else
            {
                // The capture branch in OnGUI runs even while the window is closed, so clearing a
                // pending capture here keeps it from taking the next key the player presses.
                captureId = null;
                if (showCursor.Value)
                {
                    Cursor.visible = prevCursorVisible;
                    Cursor.lockState = prevLock;
                }
            }
        }

        private void OnGUI()
        {
            Event ev = Event.current;

            // Capture is checked before the open key, so the open key itself can be bound to a
            // setting; Escape cancels the capture instead of being stored.
            if (captureId != null && !hasCaptured && ev.type == EventType.KeyDown
                && ev.keyCode != KeyCode.None)
            {
                if (ev.keyCode == KeyCode.Escape) captureId = null;
                else { capturedKey = ev.keyCode; hasCaptured = true; }
                ev.Use();
                return;
            }

            if (ev.type == EventType.KeyDown && ev.keyCode == openKey.Value)
            {
                ToggleOpen();
                ev.Use();
                return;
            }
            // Everything below runs only while the window is open.
            if (!open) return;

            // Page list and selection change only at the start of a Layout event, because IMGUI
            // needs the same controls during Layout and the following events of a frame; changing
            // them in between would break the layout.
            if (ev.type == EventType.Layout)
            {
                if (pendingRefresh) { pendingRefresh = false; Refresh(); }
                if (pendingSel >= 0)
                {
                    selected = pendingSel;
                    pendingSel = -1;
                    bodyScroll = Vector2.zero;
                }
            }
            GUI.depth = -1000;
            // Keeps at least 120 by 60 pixels of the window on screen so it can always be dragged
            // back, for example on a 1280-wide screen x stays within 0 to 1160.
            window.x = Mathf.Clamp(window.x, 0f,
                Mathf.Max(0f, Screen.width - 120f));
            window.y = Mathf.Clamp(window.y, 0f,
                Mathf.Max(0f, Screen.height - 60f));
            window = GUILayout.Window(WindowId, window,
                DrawWindow, "Piku Configurator  (" + openKey.Value + " to close)");
        }

        private void DrawWindow(int id)
        {
            GUILayout.BeginHorizontal();
            GUILayout.BeginVertical(GUILayout.Width(190));
            listScroll = GUILayout.BeginScrollView(listScroll, GUILayout.Height(400));
            for (int i = 0; i < pages.Count; i++)
            {
                bool on = selected == i;
                // A toggle drawn as a button stays true for the selected page every frame, so only
                // a click on an unselected page queues a switch.
                if (GUILayout.Toggle(on, pages[i].Title, "Button"))
                {
                    if (!on) pendingSel = i;
                }
            }
            GUILayout.EndScrollView();
            // Sets a flag instead of calling Refresh directly, so the rebuild waits for the next
            // Layout event.
            if (GUILayout.Button("Refresh list")) pendingRefresh = true;
            GUILayout.EndVertical();

            GUILayout.BeginVertical();
            bodyScroll = GUILayout.BeginScrollView(bodyScroll, GUILayout.Height(430));
            if (pages.Count == 0)
                GUILayout.Label("No mods with settings were found.");
            else
                DrawPage(pages[Mathf.Clamp(selected, 0, pages.Count - 1)]);
            GUILayout.EndScrollView();
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
            // The drag area covers the top 22 pixels across the whole width, which is the title
            // bar.
            GUI.DragWindow(new Rect(0, 0, 10000, 22));
        }

        private void DrawPage(Page page)
        {
            GUILayout.Label(page.Title + "   [" + page.Guid + "]");
            if (page.Entries.Count > 0)
            {
                GUILayout.Label("Settings");
                for (int i = 0; i < page.Entries.Count; i++)
                    DrawEntry(page, page.Entries[i]);
            }

            if (page.Fields.Count > 0)
            {
                GUILayout.Space(8);
                GUILayout.Label("Values read straight from this mod");
                for (int i = 0; i < page.Fields.Count; i++)
                    DrawField(page.Fields[i]);

                if (GUILayout.Button("Write this mod's fields to the log"))
                    LogFields(page);
            }
        }

        private void DrawEntry(Page page, ConfigEntryBase en)
        {
            // The id joins GUID, section and key with '|', while field ids use '/', so number
            // buffers and key captures never mix up an entry with a field.
            string id = page.Guid + "|" + en.Definition.Section + "|" +
                en.Definition.Key;
            GUILayout.BeginVertical("box");
            GUILayout.Label(en.Definition.Section + " / " + en.Definition.Key);
            if (en.Description != null && !string.IsNullOrEmpty(en.Description.Description))
                GUILayout.Label(en.Description.Description);

            object min, max;
            GetRange(en, out min, out max);

            object v = en.BoxedValue;
            object nv = DrawValue(en.SettingType, v, min, max, id);
            // The value is written back only when the editor returned something different, so
            // drawing alone never sets the entry.
            if (!object.Equals(v, nv)) en.BoxedValue = nv;

            if (GUILayout.Button("Reset to default", GUILayout.Width(130)))
                en.BoxedValue = en.DefaultValue;
            GUILayout.EndVertical();
        }

        private static void GetRange(ConfigEntryBase en, out object min, out object max)
        {
            min = null; max = null;
            // A range is only known when the description holds an AcceptableValueRange; its type
            // argument varies, so MinValue and MaxValue are read through reflection, and both stay
            // null otherwise so DrawNumber shows a text box.
            object av = en.Description != null ? en.Description.AcceptableValues : null;
            if (av == null) return;
            Type t = av.GetType();
            if (!t.IsGenericType ||
                t.GetGenericTypeDefinition() !=
                    typeof(AcceptableValueRange<>)) return;
            PropertyInfo pMin = t.GetProperty("MinValue");
            PropertyInfo pMax = t.GetProperty("MaxValue");
            if (pMin == null || pMax == null) return;
            min = pMin.GetValue(av, null);
            max = pMax.GetValue(av, null);
        }

        private void DrawField(FieldRef r)
        {
            GUILayout.BeginVertical("box");
            GUILayout.Label(r.Field.Name + "   (" + r.Field.FieldType.Name +
                (r.Field.IsStatic ? ", static" : "") + ")");

            object v;
            try { v = r.Field.GetValue(r.Target); }
            catch (Exception e)
            {
                GUILayout.Label("Could not read: " + e.Message);
                // The box is closed before returning so BeginVertical and EndVertical stay
                // balanced in the layout.
                GUILayout.EndVertical();
                return;
            }

            object nv = DrawValue(r.Field.FieldType, v, null, null, r.Id);
            if (!object.Equals(v, nv))
            {
                try
                {
                    // The new value goes into the live field at once and into the saved text,
                    // which ApplySaved reads back on the next start.
                    r.Field.SetValue(r.Target, nv);
                    r.Saved.Value = Fmt(nv);
                }
                catch (Exception e)
                {
                    Logger.LogWarning("Could not set " + r.Id + ": " + e.Message);
                }
            }

            if (!string.IsNullOrEmpty(r.Saved.Value) &&
                GUILayout.Button("Forget saved value", GUILayout.Width(140)))
            {
                // Only the stored text is cleared; the field keeps its current value until the
                // game restarts and ApplySaved then leaves it alone.
                r.Saved.Value = "";
            }
            GUILayout.EndVertical();
        }

        private object DrawValue(Type t, object v, object min, object max, string id)
        {
            if (t == typeof(bool))
            {
                bool b = (bool)v;
                return GUILayout.Toggle(b, b ? "On" : "Off");
            }
            if (t == typeof(int) || t == typeof(float) || t == typeof(double))
                return DrawNumber(t, v, min, max, id);

            if (t == typeof(string))
            {
                string s = GUILayout.TextField((string)v ?? "");
                // A null string shown as an empty box is returned as null while the box stays
                // empty, so the caller sees no change and writes nothing.
                return (v == null && s.Length == 0) ? v : s;
            }

            if (t == typeof(Color)) return DrawColor((Color)v);
            if (t == typeof(KeyCode)) return DrawKey((KeyCode)v, id);
            if (t.IsEnum) return DrawEnum(t, v);

            GUILayout.Label((v != null ? v.ToString() : "") + "   (cannot be edited here)");
            return v;
        }

        private object DrawNumber(Type t, object v, object min, object max, string id)
        {
            if (min != null && max != null)
            {
                // The slider works in float, so int and double values are converted both ways;
                // ranges are taken from the entry's range.
                float lo = Convert.ToSingle(min);
                float hi = Convert.ToSingle(max);
                float cur = Convert.ToSingle(v);
                GUILayout.BeginHorizontal();
                float sv = GUILayout.HorizontalSlider(cur, lo, hi);
                GUILayout.Label(sv.ToString("0.###", Inv), GUILayout.Width(55));
                GUILayout.EndHorizontal();
                if (t == typeof(int))
                {
                    int iv = Mathf.RoundToInt(sv);
                    // The slider position is rounded for int settings, for example 3.6 becomes 4,
                    // and the old value is returned when rounding gives the same number.
                    return iv != (int)v ? iv : v;
                }
                // A slider that did not move returns the original value, so a float-to-double
                // round trip never counts as a change.
                if (Math.Abs(sv - cur) < 1e-6f) return v;
                return t == typeof(double) ? (object)(double)sv : (object)sv;
            }

            string formatted = Fmt(v);
            string buf;
            // A stored buffer is kept only while the value has not changed elsewhere: text that
            // parses must give the current value, and text that does not yet, such as "-" or "",
            // the value it was typed over. For example value 0.5 keeps "0.50" but drops "0.7".
            if (!buffers.TryGetValue(id, out buf)) buf = formatted;
            else
            {
                object got;
                if (!TryParse(t, buf, out got)) got = bufferValues[id];
                if (!object.Equals(got, v))
                {
                    buf = formatted;
                    buffers.Remove(id);
                }
            }
            string ns = GUILayout.TextField(buf);
            if (ns != buf)
            {
                buffers[id] = ns;
                bufferValues[id] = v;
                object parsed;
                // Only text that parses becomes a new value; any other text is kept in the buffer
                // and the old value is returned.
                if (TryParse(t, ns, out parsed)) return parsed;
            }
            return v;
        }

        /// <summary>
        /// Draws one labelled 0 to 1 slider for a single colour channel and returns its new
        /// position.
        /// </summary>
        private static float ColorRow(string name, float v)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(name, GUILayout.Width(18));
            float nv = GUILayout.HorizontalSlider(v, 0f, 1f);
            GUILayout.Label(nv.ToString("0.00", Inv), GUILayout.Width(40));
            GUILayout.EndHorizontal();
            return nv;
        }

        private object DrawColor(Color c)
        {
            Color prev = GUI.color;
            Color shown = c;
            // The preview swatch is drawn fully opaque so a transparent colour still shows its
            // hue, and GUI.color is restored afterwards so later controls are not tinted.
            shown.a = 1f;
            GUI.color = shown;
            GUILayout.Box(Texture2D.whiteTexture, GUILayout.Width(60), GUILayout.Height(20));
            GUI.color = prev;
            c.r = ColorRow("R", c.r);
            c.g = ColorRow("G", c.g);
            c.b = ColorRow("B", c.b);
            c.a = ColorRow("A", c.a);
            // Color is a struct, so the edited copy is returned and the caller compares it with
            // the original to see whether anything moved.
            return c;
        }

        private object DrawKey(KeyCode k, string id)
        {
            // OnGUI stores the captured key, and this editor hands it over on a later GUI pass,
            // only for the id that started the capture.
            if (hasCaptured && captureId == id)
            {
                hasCaptured = false;
                captureId = null;
                return capturedKey;
            }
            string label = captureId == id
                ? "Press a key...  (Esc to cancel)"
                : k.ToString();
            // Clicking starts a capture for this id; the value stays the same until a key arrives.
            if (GUILayout.Button(label)) { captureId = id; hasCaptured = false; }
            return k;
        }

        private static object DrawEnum(Type t, object v)
        {
            string[] names = Enum.GetNames(t);
            if (names.Length == 0) return v;
            // A value whose text matches no single name shows the first name but is still returned
            // unchanged unless an arrow is pressed.
            int cur = Array.IndexOf(names, v.ToString());
            if (cur < 0) cur = 0;
            int idx = cur;
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("<", GUILayout.Width(28)))
                idx = (cur - 1 + names.Length) % names.Length;
            GUILayout.Label(names[cur]);
            if (GUILayout.Button(">", GUILayout.Width(28)))
                idx = (cur + 1) % names.Length;
            GUILayout.EndHorizontal();
            return idx == cur ? v : Enum.Parse(t, names[idx]);
        }

        /// <summary>
        /// Links one writable field of a plugin to the config entry that stores its value as text;
        /// Target is null for static fields and Id is "&lt;guid&gt;/&lt;field name&gt;".
        /// </summary>
        private class FieldRef
        {
            public FieldInfo Field;
            public object Target;
            public ConfigEntry<string> Saved;
            public string Id;
        }

        /// <summary>
        /// One entry in the mod list: the plugin's config entries and, for GUIDs listed in
        /// ModsWithoutConfig, its editable fields.
        /// </summary>
        private class Page
        {
            public string Title;
            public string Guid;
            public object Instance;
            public readonly List<ConfigEntryBase> Entries = new List<ConfigEntryBase>();
            public readonly List<FieldRef> Fields = new List<FieldRef>();
        }
    }
}
