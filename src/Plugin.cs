/*
 * Runs a tournament plugin that binds config flags, applies one of four presets to both the game's
 * native run settings and those flags, draws an IMGUI window for picking presets, and patches game
 * methods through Harmony. Awake binds every ConfigEntry and installs all patches. The static
 * patch classes then read those entries each time a patched method runs, so a preset takes effect
 * on the next call. ApplyPhase is the only code here that writes the flags: it resets and rewrites
 * the native settings, saves and pushes them, and only on success copies the preset row into the
 * flags. Weighted random picks are replaced by RandomSel whenever Plugin.Current holds a
 * generator, and ComputeSeed derives a per-spawner value from the configured seed or an external
 * map seed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace PeakSeededLoot
{
    /// <summary>
    /// The GUID string is reused as the Harmony id in Awake. The soft dependency only makes this
    /// load after the optional seed plugin when that plugin is present; GetMapSeed reaches it by
    /// reflection and never references it directly.
    /// </summary>
    [BepInPlugin("Lanmenia.peakseededloot", "Coaching Games 2", "0.6.2")]
    [BepInDependency("com.snosz.terrainrandomiser", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// The six bool entries returned by Flags are the ones presets overwrite; UseMapSeed, Seed
        /// and MenuKey are only read here and no preset changes them.
        /// </summary>
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<bool> UseMapSeed;
        internal static ConfigEntry<int> Seed;
        internal static ConfigEntry<string> BannedItems;

        internal static ConfigEntry<bool> DisableGenerosity;
        internal static ConfigEntry<bool> NoCampfireLoot;
        internal static ConfigEntry<bool> NoBackpacks;

        internal static ConfigEntry<KeyCode> MenuKey;

        internal static ConfigEntry<bool> NoCampfireLuggage;
        internal static ConfigEntry<bool> NoStatueRevive;

        /// <summary>
        /// GUILayout.Window returns the dragged rect on each frame and OnGUI stores it back here,
        /// so the window stays where it was moved for as long as the plugin lives.
        /// </summary>
        private Rect _rect = new Rect(20, 20, 560, 650);

        /// <summary>
        /// The index order here must line up with the row order of PhaseValues, and ApplyPhase
        /// treats index 2 as the one preset that also gets the custom native settings.
        /// </summary>
        private static readonly string[] PhaseNames =
        {
            "PHASE 1",
            "PHASE 3",
            "PHASE 4",
            "FINALE"
        };

        /// <summary>
        /// There is one row per PhaseNames entry and one column per Flags entry, in this order:
        /// Enabled, DisableGenerosity, NoCampfireLoot, NoCampfireLuggage, NoBackpacks,
        /// NoStatueRevive. For example, row 2 turns on campfire loot, luggage and backpack removal
        /// but allows statue revives, while row 1 differs from row 0 only by blocking revives. Rows
        /// 0 and 3 are identical, so CurrentPhase reports both names together.
        /// </summary>
        private static readonly bool[][] PhaseValues =
        {
            // Phase 1
            new[] { true,  true,  false, false, false, false },

            // Phase 3
            new[] { true,  true,  false, false, false, true  },

            // Phase 4
            new[] { true,  true,  true,  true,  true,  false },

            // Finale
            new[] { true,  true,  false, false, false, false }
        };

        /// <summary>
        /// Toggled by the key handling in OnGUI and by the close button; _scroll keeps the scroll
        /// position between frames.
        /// </summary>
        private bool _showMenu = false;
        private Vector2 _scroll;

        /// <summary>
        /// Built once on the first shown frame by InitializeStyles and kept afterwards; a non-null
        /// _windowStyle signals that the set already exists.
        /// </summary>
        private static GUIStyle _windowStyle;
        private static GUIStyle _panelStyle;
        private static GUIStyle _headerStyle;
        private static GUIStyle _subtitleStyle;
        private static GUIStyle _sectionStyle;
        private static GUIStyle _normalStyle;
        private static GUIStyle _smallStyle;
        private static GUIStyle _phaseButtonStyle;
        private static GUIStyle _phaseActiveStyle;
        private static GUIStyle _toggleOnStyle;
        private static GUIStyle _toggleOffStyle;
        private static GUIStyle _closeStyle;

        /// <summary>
        /// Each texture is a single pixel of one colour, which IMGUI stretches over any element
        /// that uses it as a background.
        /// </summary>
        private static Texture2D _backgroundTexture;
        private static Texture2D _panelTexture;
        private static Texture2D _buttonTexture;
        private static Texture2D _activeTexture;
        private static Texture2D _greenTexture;
        private static Texture2D _redTexture;

        /// <summary>
        /// Set at the start of Awake. Every static method here logs through it, so none of them may
        /// run before Awake.
        /// </summary>
        internal static ManualLogSource Log;

        /// <summary>
        /// Both RandomSel prefixes read this generator. While it is null they return true and the
        /// game's own RandomSelection runs unchanged. Because every pick shares it, the order in
        /// which picks happen decides which numbers each pick receives.
        /// </summary>
        internal static System.Random Current;

        /// <summary>
        /// Cached reflection handle to the external masterSeed property. _seedLookedUp makes the
        /// lookup happen only once, so a failed lookup is also remembered and never retried.
        /// </summary>
        private static PropertyInfo _masterSeedProp;
        private static bool _seedLookedUp;

        /// <summary>
        /// Builds a fresh array on each call, in the column order of PhaseValues. ApplyPhase,
        /// CurrentPhase and IsPhaseActive all index this array and a row with the same i, so
        /// reordering this list without reordering every row changes which setting each column
        /// controls.
        /// </summary>
        private static ConfigEntry<bool>[] Flags()
        {
            return new ConfigEntry<bool>[]
            {
                Enabled,
                DisableGenerosity,
                NoCampfireLoot,
                NoCampfireLuggage,
                NoBackpacks,
                NoStatueRevive
            };
        }

        /// <summary>
        /// Indexes out of range are ignored silently. Outside a Photon room anyone may apply a
        /// preset; inside a room only the master client may. Native settings go first and the bool
        /// flags are written only if that step succeeds, so a failed native step leaves the flags
        /// unchanged. Example: index 2 passes custom=true, then sets all six flags from row 2.
        /// </summary>
        internal static void ApplyPhase(int index)
        {
            if (index < 0 || index >= PhaseNames.Length)
                return;

            if (PhotonNetwork.InRoom && !PhotonNetwork.IsMasterClient)
            {
                Log.LogWarning("[PHASE] Seul l'hote peut modifier les parametres PEAK.");
                return;
            }

            // Only PHASE 4 (index 2) uses the custom native settings; every other index returns to
            // the game defaults.
            bool custom = index == 2;

            if (!ApplyNativeRunSettings(custom))
            {
                Log.LogWarning("[PHASE] Impossible d'appliquer les parametres natifs.");
                return;
            }

            var flags = Flags();

            for (int i = 0; i < flags.Length; i++)
            {
                // The patches read .Value on every call, so new values affect the next patched
                // call and not objects that have already spawned.
                flags[i].Value = PhaseValues[index][i];
            }

            Log.LogInfo("[PHASE] Preset applique : " + PhaseNames[index]);
        }

        /// <summary>
        /// Returns false, changing nothing, when RunSettings is not initialized, and also returns
        /// false when any later step throws. ResetAll runs in both branches, so the normal branch
        /// is simply the defaults with IsCustomRun cleared, and the custom branch always starts
        /// from defaults instead of building on an earlier preset.
        /// </summary>
        private static bool ApplyNativeRunSettings(bool custom)
        {
            try
            {
                if (!RunSettings.initialized)
                {
                    Log.LogWarning("[RUN SETTINGS] PEAK n'est pas encore initialise.");
                    return false;
                }

                RunSettings.ResetAll();

                if (custom)
                {
                    // SetNativeSetting rethrows on failure, so one bad name stops the remaining
                    // settings, the item list and IsCustomRun; the outer catch then returns false,
                    // and nothing is saved or pushed.
                    SetNativeSetting("Fog", 0);
                    SetNativeSetting("HungerRate", 0);
                    SetNativeSetting("FallDamage", 0);
                    SetNativeSetting("EtcDamage", 0);
                    SetNativeSetting("ClimbingStaminaUsage", 1);

                    SetNativeSetting("Hazard_Scoutmaster", 0);

                    SetNativeSetting("MiniRun", 1);
                    SetNativeSetting("MiniRunBiome", 2);
                    SetNativeSetting("HelpingHand", 1);

                    // Only the custom branch lists these names; each is passed to SetItemValue
                    // with 0 exactly as written, and other presets never call SetItemValue.
                    string[] banned =
                    {
                        "Airplane Food",
                        "Antidote",
                        "Bandages",
                        "Cure-All",
                        "Cursed Skull",
                        "FirstAidKit",
                        "Heat Pack",
                        "Lantern",
                        "Lantern_Faerie",
                        "PandorasBox",
                        "PortableStovetopItem",
                        "ScoutEffigy",
                        "Bugle_Scoutmaster Variant",
                        "Sunscreen",
                        "FortifiedMilk",
                        "RitualDagger"
                    };

                    foreach (string item in banned)
                        RunSettings.SetItemValue(item, 0);

                    RunSettings.IsCustomRun = true;

                    Log.LogInfo("[RUN SETTINGS] Configuration personnalisee Phase 4 appliquee.");
                }
                else
                {
                    RunSettings.IsCustomRun = false;

                    Log.LogInfo("[RUN SETTINGS] Retour aux parametres normaux.");
                }

                // Runs in both branches after the values change and before any push to other
                // players.
                RunSettings.UpdateBannedItems();
                RunSettings.SaveToDisk();

                // Only a master client inside a room pushes; offline the settings are only saved
                // to disk. The test is repeated here because the guard in ApplyPhase lets the
                // not-in-room case through.
                if (PhotonNetwork.InRoom && PhotonNetwork.IsMasterClient)
                {
                    // Casting null to Player selects the overload that takes a Player argument.
                    RunSettings.PushRunSettings((Player)null);
                    Log.LogInfo("[RUN SETTINGS] Parametres synchronises.");
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.LogError("[RUN SETTINGS] Erreur : " + ex);
                return false;
            }
        }

        /// <summary>
        /// Parses the name case-sensitively into RunSettings.SETTINGTYPE, sets it and logs the
        /// result. Enum.Parse throws ArgumentException for a name the enum lacks; the exception is
        /// logged and then rethrown so the caller can abort.
        /// </summary>
        private static void SetNativeSetting(string name, int value)
        {
            try
            {
                var type = (RunSettings.SETTINGTYPE)Enum.Parse(
                    typeof(RunSettings.SETTINGTYPE),
                    name
                );

                RunSettings.SetValue(type, value);

                Log.LogInfo(
                    "[RUN SETTINGS] " +
                    name +
                    " = " +
                    value.ToString()
                );
            }
            catch (Exception ex)
            {
                Log.LogError(
                    "[RUN SETTINGS] Impossible de modifier " +
                    name +
                    " : " +
                    ex.Message
                );

                throw;
            }
        }

        /// <summary>
        /// Compares the current flags with every preset row and joins all rows that match exactly;
        /// when none match, the label is PERSONNALISE. Because rows 0 and 3 are equal, the flags
        /// set by PHASE 1 or by FINALE both show as "PHASE 1 / FINALE". Only the six bool flags are
        /// compared, not the native RunSettings.
        /// </summary>
        internal static string CurrentPhase()
        {
            var flags = Flags();

            var matches = new List<string>();

            for (int p = 0; p < PhaseValues.Length; p++)
            {
                bool match = true;

                for (int i = 0; i < flags.Length; i++)
                {
                    if (flags[i].Value != PhaseValues[p][i])
                    {
                        match = false;
                        break;
                    }
                }

                if (match)
                    matches.Add(PhaseNames[p]);
            }

            return matches.Count == 0
                ? "PERSONNALISE"
                : string.Join(" / ", matches.ToArray());
        }

        /// <summary>
        /// Runs the same comparison for a single preset so its button can be highlighted; PHASE 1
        /// and FINALE light up together because their rows match. The caller must pass an index in
        /// range.
        /// </summary>
        private static bool IsPhaseActive(int index)
        {
            var flags = Flags();

            for (int i = 0; i < flags.Length; i++)
            {
                if (flags[i].Value != PhaseValues[index][i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The entries must be bound before the patches are installed, because the Harmony prefixes
        /// read these static entries on every call. PatchAll applies the attribute-tagged classes
        /// in this assembly, StatueRevivePatch and CampfireLootPatch among them. RandomSelection is
        /// patched by hand because its declaring type is only found at runtime.
        /// </summary>
        private void Awake()
        {
            Log = Logger;

            Enabled =
                Config.Bind(
                    "General",
                    "Enabled",
                    true,
                    "Active le loot deterministe"
                );

            UseMapSeed =
                Config.Bind(
                    "General",
                    "UseMapSeed",
                    true,
                    "Utilise la seed de Terrain Randomiser si disponible"
                );

            Seed =
                Config.Bind(
                    "General",
                    "Seed",
                    12345,
                    "Seed de secours"
                );

            BannedItems =
                Config.Bind(
                    "General",
                    "BannedItems",
                    "",
                    "Noms des objets interdits"
                );

            DisableGenerosity =
                Config.Bind(
                    "Amulets",
                    "DisableGenerosity",
                    true,
                    "Empêche l'apparition de l'amulette de générosité"
                );

            NoCampfireLoot =
                Config.Bind(
                    "Campfire",
                    "NoCampfireLoot",
                    true,
                    "Désactive le loot autour des feux de camp"
                );

            NoBackpacks =
                Config.Bind(
                    "Campfire",
                    "NoBackpacks",
                    true,
                    "Désactive les sacs à dos"
                );

            NoCampfireLuggage =
                Config.Bind(
                    "Campfire",
                    "NoCampfireLuggage",
                    true,
                    "Désactive les valises autour des feux de camp"
                );

            NoStatueRevive =
                Config.Bind(
                    "Statues",
                    "NoStatueRevive",
                    false,
                    "Empêche de ressusciter les alliés avec la statue"
                );

            MenuKey =
                Config.Bind(
                    "Menu",
                    "MenuKey",
                    KeyCode.F9,
                    "Touche pour ouvrir le menu"
                );

            Harmony harmony =
                new Harmony("Lanmenia.peakseededloot");

            harmony.PatchAll();

            BackpackPatch.Apply(harmony);

            PatchRandomSelection(harmony);

            Logger.LogInfo(
                "Coaching Games 2 charge - Version 0.6.2"
            );
        }

        /// <summary>
        /// LateUpdate runs after the Update calls of the frame, so any cursor lock applied there is
        /// undone every frame while the menu is open.
        /// </summary>
        private void LateUpdate()
        {
            if (_showMenu)
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
        }

        /// <summary>
        /// Keys come from Event.current because OnGUI runs once per IMGUI event, not once per
        /// frame. e.Use marks the event as consumed for GUI code later in the pass. The menu key
        /// toggles the window and Escape only closes it. Styles are built here because GUI.skin may
        /// only be read during OnGUI.
        /// </summary>
        private void OnGUI()
        {
            Event e = Event.current;

            if (e != null && e.type == EventType.KeyDown)
            {
                if (e.keyCode == MenuKey.Value)
                {
                    _showMenu = !_showMenu;
                    e.Use();
                }

                if (_showMenu && e.keyCode == KeyCode.Escape)
                {
                    _showMenu = false;
                    e.Use();
                }
            }

            if (!_showMenu)
                return;

            InitializeStyles();

            // These tints are global to IMGUI; resetting them keeps colours set earlier in the
            // same OnGUI pass off this window.
            GUI.color = Color.white;
            GUI.backgroundColor = Color.white;
            GUI.contentColor = Color.white;

            // The fixed id keeps IMGUI treating this as the same window on every frame, and the
            // returned rect carries drag movement back into _rect.
            _rect =
                GUILayout.Window(
                    94021,
                    _rect,
                    DrawWindow,
                    "",
                    _windowStyle
                );
        }

        /// <summary>
        /// Apply uploads the pixel set by SetPixel; without it the texture keeps its initial
        /// contents.
        /// </summary>
        private static Texture2D MakeTexture(Color color)
        {
            Texture2D texture = new Texture2D(1, 1);
            texture.SetPixel(0, 0, color);
            texture.Apply();
            return texture;
        }

        /// <summary>
        /// Sets all eight states, including the on* states used when an element is toggled on, so
        /// hovering, pressing or focus never falls back to the skin's default texture.
        /// </summary>
        private static void ApplyBackground(
            GUIStyle style,
            Texture2D texture
        )
        {
            style.normal.background = texture;
            style.hover.background = texture;
            style.active.background = texture;
            style.focused.background = texture;
            style.onNormal.background = texture;
            style.onHover.background = texture;
            style.onActive.background = texture;
            style.onFocused.background = texture;
        }

        /// <summary>
        /// Guarded by _windowStyle, so the work happens only on the first shown frame. Each style
        /// copies a built-in skin style, then overrides its background, padding and colours.
        /// RectOffset takes left, right, top and bottom, in that order.
        /// </summary>
        private static void InitializeStyles()
        {
            if (_windowStyle != null)
                return;

            _backgroundTexture =
                MakeTexture(
                    new Color(
                        0.055f,
                        0.065f,
                        0.095f,
                        1f
                    )
                );

            _panelTexture =
                MakeTexture(
                    new Color(
                        0.105f,
                        0.12f,
                        0.17f,
                        1f
                    )
                );

            _buttonTexture =
                MakeTexture(
                    new Color(
                        0.16f,
                        0.18f,
                        0.25f,
                        1f
                    )
                );

            _activeTexture =
                MakeTexture(
                    new Color(
                        0.32f,
                        0.23f,
                        0.65f,
                        1f
                    )
                );

            _greenTexture =
                MakeTexture(
                    new Color(
                        0.1f,
                        0.4f,
                        0.27f,
                        1f
                    )
                );

            _redTexture =
                MakeTexture(
                    new Color(
                        0.5f,
                        0.15f,
                        0.19f,
                        1f
                    )
                );

            _windowStyle =
                new GUIStyle(GUI.skin.window);
            
            ApplyBackground(
                _windowStyle,
                _backgroundTexture
            );

            _windowStyle.padding =
                new RectOffset(
                    16,
                    16,
                    12,
                    16
                );

            _windowStyle.border =
                new RectOffset(
                    8,
                    8,
                    8,
                    8
                );

            _windowStyle.normal.textColor =
                Color.white;

            _windowStyle.onNormal.textColor =
                Color.white;

            _panelStyle =
                new GUIStyle(GUI.skin.box);

            ApplyBackground(
                _panelStyle,
                _panelTexture
            );

            _panelStyle.padding =
                new RectOffset(
                    12,
                    12,
                    10,
                    10
                );

            _panelStyle.margin =
                new RectOffset(
                    0,
                    0,
                    5,
                    5
                );

            _headerStyle =
                new GUIStyle(GUI.skin.label);

            _headerStyle.fontSize = 24;
            _headerStyle.fontStyle = FontStyle.Bold;

            _headerStyle.normal.textColor =
                new Color(
                    0.82f,
                    0.76f,
                    1f
                );

            _subtitleStyle =
                new GUIStyle(GUI.skin.label);

            _subtitleStyle.fontSize = 11;

            _subtitleStyle.normal.textColor =
                new Color(
                    0.68f,
                    0.72f,
                    0.82f
                );

            _sectionStyle =
                new GUIStyle(GUI.skin.label);

            _sectionStyle.fontSize = 14;
            _sectionStyle.fontStyle = FontStyle.Bold;

            _sectionStyle.normal.textColor =
                new Color(
                    0.88f,
                    0.89f,
                    0.98f
                );

            _normalStyle =
                new GUIStyle(GUI.skin.label);

            _normalStyle.fontSize = 12;

            _normalStyle.normal.textColor =
                Color.white;

            _smallStyle =
                new GUIStyle(GUI.skin.label);

            _smallStyle.fontSize = 10;

            _smallStyle.normal.textColor =
                new Color(
                    0.72f,
                    0.75f,
                    0.83f
                );

            // Phase buttons switch between the neutral and the active texture, and status labels
            // switch between green and the same neutral texture, so "off" looks like an unselected
            // phase button.
            _phaseButtonStyle =
                CreateButtonStyle(_buttonTexture);

            _phaseActiveStyle =
                CreateButtonStyle(_activeTexture);

            _toggleOnStyle =
                CreateButtonStyle(_greenTexture);

            _toggleOffStyle =
                CreateButtonStyle(_buttonTexture);

            _closeStyle =
                CreateButtonStyle(_redTexture);
        }

        /// <summary>
        /// Forces white text in every state so the text stays readable on the dark textures
        /// whatever state the skin's button is in.
        /// </summary>
        private static GUIStyle CreateButtonStyle(
            Texture2D texture
        )
        {
            GUIStyle style =
                new GUIStyle(GUI.skin.button);

            ApplyBackground(style, texture);

            style.normal.textColor =
                Color.white;

            style.hover.textColor =
                Color.white;

            style.active.textColor =
                Color.white;

            style.focused.textColor =
                Color.white;

            style.onNormal.textColor =
                Color.white;

            style.onHover.textColor =
                Color.white;

            style.onActive.textColor =
                Color.white;

            style.onFocused.textColor =
                Color.white;

            style.fontSize = 11;

            style.fontStyle =
                FontStyle.Bold;

            style.alignment =
                TextAnchor.MiddleCenter;

            style.padding =
                new RectOffset(
                    8,
                    8,
                    8,
                    8
                );

            return style;
        }

        /// <summary>
        /// The header stays fixed above a 530-pixel scroll view that holds both sections and the
        /// footer. Begin and End calls must stay paired in reverse order, or IMGUI reports a layout
        /// mismatch.
        /// </summary>
        private void DrawWindow(int id)
        {
            GUILayout.BeginVertical();

            DrawHeader();

            _scroll =
                GUILayout.BeginScrollView(
                    _scroll,
                    false,
                    true,
                    GUILayout.Height(530)
                );

            GUILayout.Space(8);

            DrawCompetitionSection();
            DrawRestrictionsSection();

            GUILayout.Space(8);

            DrawFooter();

            GUILayout.EndScrollView();

            GUILayout.EndVertical();

            // Called last so the buttons drawn earlier get the mouse first; the strip covers the
            // top 35 pixels at any window width, so only the title area drags the window.
            GUI.DragWindow(
                new Rect(
                    0,
                    0,
                    10000,
                    35
                )
            );
        }

        /// <summary>
        /// Clicking X only hides the window, and the empty 2-pixel box serves as a divider line.
        /// </summary>
        private void DrawHeader()
        {
            GUILayout.BeginHorizontal();

            GUILayout.BeginVertical();

            GUILayout.Label(
                "COACHING GAMES 2",
                _headerStyle
            );

            GUILayout.Label(
                "TOURNAMENT TOOL  |  VERSION 0.6.2",
                _subtitleStyle
            );

            GUILayout.EndVertical();

            GUILayout.FlexibleSpace();

            if (GUILayout.Button(
                "X",
                _closeStyle,
                GUILayout.Width(35),
                GUILayout.Height(30)
            ))
            {
                _showMenu = false;
            }

            GUILayout.EndHorizontal();

            GUILayout.Space(10);

            GUILayout.Box(
                "",
                GUILayout.Height(2),
                GUILayout.ExpandWidth(true)
            );
        }

        /// <summary>
        /// A click calls ApplyPhase at once, and ApplyPhase can refuse with only a log warning
        /// (non-host, or settings not ready). The highlight and the current-phase label come from
        /// the flags, so a refused click shows no change here.
        /// </summary>
        private void DrawCompetitionSection()
        {
            GUILayout.BeginVertical(_panelStyle);

            GUILayout.Label(
                "CONFIGURATION DES PHASES",
                _sectionStyle
            );

            GUILayout.Space(5);

            GUILayout.BeginHorizontal();

            for (int i = 0; i < PhaseNames.Length; i++)
            {
                GUIStyle style =
                    IsPhaseActive(i)
                    ? _phaseActiveStyle
                    : _phaseButtonStyle;

                if (GUILayout.Button(
                    PhaseNames[i],
                    style,
                    GUILayout.Height(38)
                ))
                {
                    ApplyPhase(i);
                }
            }

            GUILayout.EndHorizontal();

            GUILayout.Space(10);

            GUILayout.BeginHorizontal();

            GUILayout.Label(
                "PHASE ACTUELLE",
                _smallStyle
            );

            GUILayout.FlexibleSpace();

            GUILayout.Label(
                CurrentPhase(),
                _sectionStyle
            );

            GUILayout.EndHorizontal();

            GUILayout.Space(5);

            // custom is evaluated only when ready, so IsCustomRun is never read before RunSettings
            // is initialized. The label shows NON INITIALISE, PERSONNALISE or NORMAL, checked in
            // that order.
            bool ready =
                RunSettings.initialized;

            bool custom =
                ready &&
                RunSettings.IsCustomRun;

            GUILayout.BeginHorizontal();

            GUILayout.Label(
                "MODE NATIF PEAK",
                _smallStyle
            );

            GUILayout.FlexibleSpace();

            GUIStyle modeStyle =
                custom
                    ? _toggleOnStyle
                    : _toggleOffStyle;

            GUILayout.Label(
                !ready
                    ? "NON INITIALISE"
                    : custom
                        ? "PERSONNALISE"
                        : "NORMAL",
                modeStyle,
                GUILayout.Width(125),
                GUILayout.Height(25)
            );

            GUILayout.EndHorizontal();

            GUILayout.Space(5);

            GUILayout.Label(
                "Les phases modifient les paramètres natifs de PEAK.",
                _smallStyle
            );

            GUILayout.EndVertical();
        }

        /// <summary>
        /// Lists the same six flags as Flags, as status rows only; they change only through a
        /// preset or the config, not here.
        /// </summary>
        private void DrawRestrictionsSection()
        {
            GUILayout.BeginVertical(_panelStyle);

            GUILayout.Label(
                "RESTRICTIONS & GAMEPLAY",
                _sectionStyle
            );

            GUILayout.Space(8);

            ToggleEntry(
                Enabled,
                "Loot deterministe",
                "Même génération de loot pour les mêmes spawners"
            );

            ToggleEntry(
                DisableGenerosity,
                "Bloquer l'amulette de générosité",
                "Empêche son apparition dans les statues"
            );

            ToggleEntry(
                NoCampfireLoot,
                "Désactiver le loot des feux",
                "Supprime le loot autour des feux de camp"
            );

            ToggleEntry(
                NoCampfireLuggage,
                "Désactiver les valises des feux",
                "Masque les valises autour des feux de camp"
            );

            ToggleEntry(
                NoBackpacks,
                "Désactiver les sacs à dos",
                "Empêche leur apparition sur la carte"
            );

            ToggleEntry(
                NoStatueRevive,
                "Bloquer les résurrections",
                "Empêche la statue de ressusciter les joueurs"
            );

            GUILayout.EndVertical();
        }

        /// <summary>
        /// Draws the value as a Label, not a Button or Toggle, so clicks do nothing. The value is
        /// read once, so the text and the colour always agree.
        /// </summary>
        private static void ToggleEntry(
            ConfigEntry<bool> entry,
            string label,
            string description
        )
        {
            GUILayout.BeginHorizontal(_panelStyle);

            GUILayout.BeginVertical();

            GUILayout.Label(
                label,
                _normalStyle
            );

            GUILayout.Label(
                description,
                _smallStyle
            );

            GUILayout.EndVertical();

            GUILayout.FlexibleSpace();

            bool value = entry.Value;

            GUIStyle style =
                value
                ? _toggleOnStyle
                : _toggleOffStyle;

            GUILayout.Label(
                value
                    ? "ACTIVE"
                    : "DESACTIVE",
                style,
                GUILayout.Width(100),
                GUILayout.Height(32)
            );

            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Shows the KeyCode name of MenuKey, so a key remapped in the config appears here.
        /// </summary>
        private void DrawFooter()
        {
            GUILayout.Space(5);

            GUILayout.BeginVertical(_panelStyle);

            GUILayout.Label(
                "INFORMATIONS",
                _sectionStyle
            );

            GUILayout.Space(5);

            GUILayout.BeginHorizontal();

            GUILayout.Label(
                "Touche du menu",
                _smallStyle
            );

            GUILayout.FlexibleSpace();

            GUILayout.Label(
                MenuKey.Value.ToString(),
                _normalStyle
            );

            GUILayout.EndHorizontal();

            GUILayout.Space(5);

            GUILayout.Label(
                "Coaching Games 2 - Lanmenia",
                _smallStyle
            );

            GUILayout.EndVertical();
        }

        /// <summary>
        /// Searches the loaded assemblies whose names start with either prefix for a static generic
        /// method named RandomSelection with two parameters. It then closes that method over
        /// KeyValuePair&lt;ushort,int&gt; and Spawner.WeightedSpawnPointEntry and attaches the
        /// matching RandomSel prefix to each. If several methods match, the last one found is used.
        /// Any exception is logged as a warning and stops further patching, while the plugin keeps
        /// loading.
        /// </summary>
        private static void PatchRandomSelection(
            Harmony harmony
        )
        {
            try
            {
                MethodInfo generic = null;

                // Runs from Awake, so only assemblies already loaded at that moment are searched.
                foreach (Assembly assembly in
                    AppDomain.CurrentDomain.GetAssemblies())
                {
                    string name =
                        assembly.GetName().Name;

                    if (!name.StartsWith("Assembly-CSharp") &&
                        !name.StartsWith("Zorro"))
                    {
                        continue;
                    }

                    Type[] types;

                    // GetTypes throws when some types cannot load, but the exception still carries
                    // the loadable types, with nulls where loading failed; those nulls are
                    // filtered out and the search continues.
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        types =
                            ex.Types
                              .Where(t => t != null)
                              .ToArray();
                    }

                    foreach (Type type in types)
                    {
                        foreach (MethodInfo method in
                            type.GetMethods(
                                BindingFlags.Public |
                                BindingFlags.NonPublic |
                                BindingFlags.Static
                            ))
                        {
                            if (method.Name !=
                                "RandomSelection")
                            {
                                continue;
                            }

                            // Requiring a generic definition with exactly two parameters filters
                            // out other methods of the same name.
                            if (!method.IsGenericMethodDefinition)
                                continue;

                            if (method.GetParameters().Length != 2)
                                continue;

                            Log.LogInfo(
                                "RandomSelection trouvee : "
                                + type.FullName
                                + " ("
                                + name
                                + ")"
                            );

                            generic = method;
                        }
                    }
                }

                if (generic == null)
                {
                    Log.LogWarning(
                        "RandomSelection introuvable !"
                    );

                    return;
                }

                // A generic method definition cannot be patched directly; each closed instance is
                // a separate method to Harmony, so each element type gets its own patch.
                MethodInfo kvpInstance =
                    generic.MakeGenericMethod(
                        typeof(KeyValuePair<ushort, int>)
                    );

                // The prefixes are looked up by name with NonPublic and Static, so renaming them
                // or making them public breaks this lookup.
                harmony.Patch(
                    kvpInstance,
                    prefix:
                        new HarmonyMethod(
                            typeof(RandomSel)
                                .GetMethod(
                                    "PrefixKvp",
                                    BindingFlags.Static |
                                    BindingFlags.NonPublic
                                )
                        )
                );

                MethodInfo spotInstance =
                    generic.MakeGenericMethod(
                        typeof(
                            Spawner.WeightedSpawnPointEntry
                        )
                    );

                harmony.Patch(
                    spotInstance,
                    prefix:
                        new HarmonyMethod(
                            typeof(RandomSel)
                                .GetMethod(
                                    "PrefixSpot",
                                    BindingFlags.Static |
                                    BindingFlags.NonPublic
                                )
                        )
                );

                Log.LogInfo(
                    "RandomSelection patchee (2 variantes)"
                );
            }
            catch (Exception ex)
            {
                Log.LogWarning(
                    "Patch RandomSelection echoue : "
                    + ex
                );
            }
        }

        /// <summary>
        /// Returns the external masterSeed when it is available and -1 otherwise, including when
        /// reading the value throws. Type.GetType with an assembly-qualified name returns null
        /// instead of throwing when that assembly is absent. Because the lookup happens only once,
        /// the external plugin must be loaded before the first call.
        /// </summary>
        internal static int GetMapSeed()
        {
            try
            {
                if (!_seedLookedUp)
                {
                    _seedLookedUp = true;

                    Type type =
                        Type.GetType(
                            "TerrainRandomiser.Plugin, TerrainRandomiser"
                        );

                    if (type != null)
                    {
                        _masterSeedProp =
                            type.GetProperty(
                                "masterSeed",
                                BindingFlags.Public |
                                BindingFlags.Static
                            );
                    }

                    Log.LogInfo(
                        _masterSeedProp != null
                        ? "Terrain Randomiser detecte, seed de map utilisee"
                        : "Terrain Randomiser introuvable, seed de config utilisee"
                    );
                }

                if (_masterSeedProp != null)
                {
                    // The unboxing cast succeeds only when the property value is exactly an int;
                    // any other type throws, lands in the empty catch, and the method returns -1.
                    return
                        (int)
                        _masterSeedProp.GetValue(
                            null,
                            null
                        );
                }
            }
            catch (Exception)
            {
            }

            return -1;
        }

        /// <summary>
        /// Combines the base seed, the spawner's position rounded to hundredths of a unit, and the
        /// GameObject name with a multiply-by-31-and-add scheme. The same spawner at the same spot
        /// with the same seed always gets the same value; changing a rounded coordinate or the name
        /// changes it. A map seed below 0 counts as unavailable, and the config Seed is used
        /// instead. Overflow wraps under C#'s default unchecked arithmetic, so the result can be
        /// negative.
        /// </summary>
        internal static int ComputeSeed(Spawner s)
        {
            int baseSeed = Seed.Value;

            if (UseMapSeed.Value)
            {
                int mapSeed =
                    GetMapSeed();

                if (mapSeed >= 0)
                    baseSeed = mapSeed;
            }

            Vector3 pos =
                s.transform.position;

            // Example with base 12345 at position (1.234, 0, 0): 17*31+12345 = 12872; 12872*31+123
            // = 399155; 399155*31+0 = 12373805; 12373805*31+0 = 383587955. The name's characters
            // are folded in after that.
            int hash = 17;

            hash = hash * 31 + baseSeed;

            hash =
                hash * 31 +
                Mathf.RoundToInt(pos.x * 100f);

            hash =
                hash * 31 +
                Mathf.RoundToInt(pos.y * 100f);

            hash =
                hash * 31 +
                Mathf.RoundToInt(pos.z * 100f);

            // The ?? guards against a null name, and each UTF-16 char adds its numeric code.
            string objectName =
                s.gameObject.name ?? "";

            for (int i = 0;
                 i < objectName.Length;
                 i++)
            {
                hash =
                    hash * 31 +
                    objectName[i];
            }

            return hash;
        }
    }

    internal static class RandomSel
    {
        /// <summary>
        /// Makes a weighted choice in a single pass: each item replaces the current choice with
        /// probability weight divided by the running total including it, so every item ends up
        /// chosen in proportion to its weight. Example with weights 3 then 1: the first item is
        /// always taken because Next(3) &gt;= 0, and the second replaces it only when Next(4)
        /// returns 3. An empty sequence returns default(T). A zero weight after a positive total is
        /// never chosen.
        /// </summary>
        private static T Pick<T>(
            IEnumerable<T> enumerable,
            Func<T,int> weightFunc,
            System.Random rng
        )
        {
            int sum = 0;
            T chosen = default(T);

            foreach (T a in enumerable)
            {
                int weight =
                    weightFunc(a);

                if (rng.Next(sum + weight) >= sum)
                    chosen = a;

                sum += weight;
            }

            return chosen;
        }

        /// <summary>
        /// Harmony fills __0 and __1 with the original method's first and second arguments by
        /// position, and __result sets its return value. Returning false skips the original;
        /// returning true lets it run. Pick consumes one Next call per element, so the length of
        /// one list shifts the numbers every later pick draws from the shared generator.
        /// </summary>
        private static bool PrefixKvp(
            IEnumerable<KeyValuePair<ushort, int>> __0,
            Func<KeyValuePair<ushort, int>, int> __1,
            ref KeyValuePair<ushort, int> __result
        )
        {
            System.Random rng =
                Plugin.Current;

            if (rng == null)
                return true;

            __result =
                Pick(__0,__1,rng);

            return false;
        }

        /// <summary>
        /// Works like PrefixKvp but for spawn-point entries; it is a separate non-generic method
        /// because each closed RandomSelection instance needs a prefix whose parameter types match
        /// it exactly.
        /// </summary>
        private static bool PrefixSpot(
            IEnumerable<Spawner.WeightedSpawnPointEntry> __0,
            Func<Spawner.WeightedSpawnPointEntry, int> __1,
            ref Spawner.WeightedSpawnPointEntry __result
        )
        {
            System.Random rng =
                Plugin.Current;

            if (rng == null)
                return true;

            __result =
                Pick(__0,__1,rng);

            return false;
        }
    }

    /// <summary>
    /// Tagged by attribute, so PatchAll in Awake installs it. With NoStatueRevive on,
    /// RespawnAllPlayersHere is skipped entirely and each blocked call is logged; with it off, the
    /// original runs unchanged.
    /// </summary>
    [HarmonyPatch(
        typeof(RespawnChest),
        "RespawnAllPlayersHere"
    )]
    internal static class StatueRevivePatch
    {
        [HarmonyPrefix]
        private static bool Prefix()
        {
            if (!Plugin.NoStatueRevive.Value)
                return true;

            Plugin.Log.LogInfo(
                "[STATUE] resurrection bloquee"
            );

            return false;
        }
    }

    /// <summary>
    /// Runs before MapHandler.SpawnCampfireItems. The luggage pass and the loot decision are
    /// independent: luggage is hidden whenever NoCampfireLuggage is on, even if the original then
    /// runs, and the return value skips the original only when NoCampfireLoot is on.
    /// </summary>
    [HarmonyPatch(
        typeof(MapHandler),
        "SpawnCampfireItems"
    )]
    internal static class CampfireLootPatch
    {
        [HarmonyPrefix]
        private static bool Prefix(
            GameObject campfireRoot
        )
        {
            if (Plugin.NoCampfireLuggage.Value &&
                campfireRoot != null)
            {
                // The true argument includes inactive children, and the activeSelf check then
                // skips those already off, so only the objects hidden now are logged.
                foreach (Luggage luggage in
                    campfireRoot
                        .GetComponentsInChildren<Luggage>(
                            true
                        ))
                {
                    // A RespawnChest found under the campfire is left active; revive blocking is
                    // handled separately by StatueRevivePatch.
                    if (luggage is RespawnChest)
                        continue;

                    if (!luggage.gameObject.activeSelf)
                        continue;

                    Plugin.Log.LogInfo(
                        "[CAMPFIRE] valise desactivee : "
                        + luggage.gameObject.name
                    );

                    luggage.gameObject
                        .SetActive(false);
                }
            }

            return !Plugin.NoCampfireLoot.Value;
        }
    }
}
