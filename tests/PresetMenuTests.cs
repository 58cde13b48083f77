/*
 * Jobs J8 and J9: the presets and the menu, through the window as the player uses it; then the
 * rules they rest on.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace PeakSeededLoot.Tests
{
    public class PresetMenuTests
    {
        /// <summary>
        /// Colour tag that the window appends to a highlighted preset button; unselected buttons
        /// carry {#282D3F} in the assertions below.
        /// </summary>
        private const string Active = "{#513AA5}";

        /// <summary>
        /// xUnit builds a new instance for each test, but Host and the config are static and
        /// shared. If a frame shows any lines, the window is open, and Escape closes it. The key,
        /// readiness, room and host flags are then reset, so every test starts offline, ready and
        /// with F9.
        /// </summary>
        public PresetMenuTests()
        {
            if (Host.Frame(null).Count > 0)
                Host.Key(KeyCode.Escape);
            Plugin.MenuKey.Value = KeyCode.F9;
            RunSettings.initialized = true;
            PhotonNetwork.InRoom = false;
            PhotonNetwork.IsMasterClient = false;
        }

        /// <summary>
        /// The array is in this order: Enabled, DisableGenerosity, NoCampfireLoot,
        /// NoCampfireLuggage, NoBackpacks, NoStatueRevive. Expected arrays in the tests follow that
        /// order.
        /// </summary>
        private static bool[] Flags()
        {
            return new[] { Plugin.Enabled, Plugin.DisableGenerosity, Plugin.NoCampfireLoot, Plugin.NoCampfireLuggage, Plugin.NoBackpacks, Plugin.NoStatueRevive }
                .Select(f => f.Value).ToArray();
        }

        [Fact]
        public void ClickingPhase4AppliesItsNativeSettingsAndFlags()
        {
            // The window is opened first; a click only reaches a button that the frame draws.
            Host.Key(KeyCode.F9);
            List<string> window = null;
            // The window is assigned inside the lambda, so the log and the drawn lines both come
            // from the same single click.
            string log = Host.Run(() => window = Host.Click("PHASE 4"));

            Assert.Contains("[RUN SETTINGS] Fog = 0", log);
            Assert.Contains("[JEU] Parametres sauvegardes : Fog=0, HungerRate=0", log);
            Assert.Contains("objets bannis : Airplane Food, Antidote", log);
            Assert.Contains("IsCustomRun=True", log);
            Assert.Contains("Preset applique : PHASE 4", log);
            // PHASE 4 turns every flag on except NoStatueRevive.
            Assert.Equal(new[] { true, true, true, true, true, false }, Flags());
            Assert.Contains("[PHASE 1]{#282D3F}  [PHASE 3]{#282D3F}  [PHASE 4]" + Active + "  [FINALE]{#282D3F}", window);
            Assert.Contains("MODE NATIF PEAK  PERSONNALISE{#196644}", window);
        }

        [Fact]
        public void PresetsAreRefusedToAGuestAndBeforeTheGameIsReady()
        {
            Plugin.ApplyPhase(2);
            bool[] before = Flags();

            // IsMasterClient is still false from the constructor, so this is a guest in a room.
            PhotonNetwork.InRoom = true;
            Assert.Contains("Seul l'hote peut modifier", Host.Run(() => Plugin.ApplyPhase(0)));
            Assert.Equal(before, Flags());

            PhotonNetwork.InRoom = false;
            RunSettings.initialized = false;
            Assert.Contains("PEAK n'est pas encore initialise", Host.Run(() => Plugin.ApplyPhase(0)));
            Assert.Equal(before, Flags());

            RunSettings.initialized = true;
            // The buttons map to indexes 0 to 3. Indexes 4 and -1 are ignored without printing
            // anything.
            Assert.Empty(Host.Run(() => { Plugin.ApplyPhase(4); Plugin.ApplyPhase(-1); }));
            Assert.Equal(before, Flags());
        }

        [Fact]
        public void SettingsArePushedOnlyByTheHostInARoom()
        {
            // Offline, applying a preset prints nothing about sending to a room.
            Assert.DoesNotContain("envoyes a la salle", Host.Run(() => Plugin.ApplyPhase(0)));
            PhotonNetwork.InRoom = true;
            PhotonNetwork.IsMasterClient = true;
            string log = Host.Run(() => Plugin.ApplyPhase(0));
            Assert.Contains("[JEU] Parametres envoyes a la salle", log);
            Assert.Contains("Parametres synchronises", log);
        }

        [Fact]
        public void AnotherPresetClearsTheCustomSettingsAndPhase1MatchesFinale()
        {
            Plugin.ApplyPhase(2);
            Assert.Equal("PHASE 4", Plugin.CurrentPhase());
            // Moving from PHASE 4 to index 3 resets the native values to 1, empties the ban list
            // and clears IsCustomRun.
            string log = Host.Run(() => Plugin.ApplyPhase(3));
            Assert.Contains("Fog=1, HungerRate=1, FallDamage=1", log);
            Assert.Contains("objets bannis :  ; IsCustomRun=False", log);
            // PHASE 1 and FINALE carry the same flags, so CurrentPhase names both.
            Assert.Equal("PHASE 1 / FINALE", Plugin.CurrentPhase());

            // One flag moved away from every preset makes the phase read as custom.
            Plugin.NoBackpacks.Value = true;
            Assert.Equal("PERSONNALISE", Plugin.CurrentPhase());
        }

        [Fact]
        public void MenuKeyOpensTheWindowAndFreesTheCursor()
        {
            List<string> window = Host.Key(KeyCode.F9);
            Assert.Equal("COACHING GAMES 2  TOURNAMENT TOOL  |  VERSION 0.6.2  [X]{#7F2630}", window[0]);
            Assert.Contains("Touche du menu  F9", window);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.True(Cursor.visible);

            // Pressing the key again while the window is open closes it and locks the cursor
            // again.
            Assert.Empty(Host.Key(KeyCode.F9));
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        }

        [Fact]
        public void EscapeXAndARemappedKeyWork()
        {
            Host.Key(KeyCode.F9);
            Assert.Empty(Host.Key(KeyCode.Escape));
            // Keys other than the menu key do not open a closed window.
            Assert.Empty(Host.Key(KeyCode.F1));
            Host.Key(KeyCode.F9);
            Assert.Empty(Host.Click("X"));

            // The new key takes effect at once: F9 no longer opens the window and F10 does.
            Plugin.MenuKey.Value = KeyCode.F10;
            Assert.Empty(Host.Key(KeyCode.F9));
            Assert.Contains("Touche du menu  F10", Host.Key(KeyCode.F10));
        }

        [Fact]
        public void ClickingPhase1HighlightsFinaleToo()
        {
            Host.Key(KeyCode.F9);
            List<string> window = Host.Click("PHASE 1");
            // Both buttons light up because the two presets share the same flags.
            Assert.Contains("[PHASE 1]" + Active + "  [PHASE 3]{#282D3F}  [PHASE 4]{#282D3F}  [FINALE]" + Active, window);
            Assert.Contains("PHASE ACTUELLE  PHASE 1 / FINALE", window);
            Assert.Contains("MODE NATIF PEAK  NORMAL{#282D3F}", window);
        }
    }
}
