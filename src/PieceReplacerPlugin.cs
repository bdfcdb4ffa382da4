/*
 * Awake sets the shared Log first so later steps can write to it. It binds the settings before
 * loading the replacement groups from the bound ReplacementGroups value, and patches the whole
 * assembly last. OnDestroy undoes only the patches made under this plug-in's id and clears both
 * the single and the batch replacement state.
 */
using BepInEx;
using BepInEx.Logging;
using Galtezo.PieceReplacer.Config;
using Galtezo.PieceReplacer.Replacement;
using HarmonyLib;

namespace Galtezo.PieceReplacer
{
    /// <summary>
    /// Started by the mod loader: binds the settings, loads the replacement groups and patches the
    /// game's placement.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public sealed class PieceReplacerPlugin : BaseUnityPlugin
    {
        internal const string PluginGuid = "galtezo.piecereplacer";
        internal const string PluginName = "PieceReplacer";
        internal const string PluginVersion = "1.0.0";

        private Harmony? _harmony;

        /// <summary>
        /// This stays null until Awake has run.
        /// </summary>
        internal static ManualLogSource Log { get; private set; } = null!;

        private void Awake()
        {
            Log = Logger;
            ModConfig.Bind(Config);
            ReplacementRegistry.Reload(ModConfig.ReplacementGroups.Value);
            _harmony = new Harmony(PluginGuid);
            _harmony.PatchAll(typeof(PieceReplacerPlugin).Assembly);
            Log.LogInfo($"{PluginName} {PluginVersion} loaded.");
        }

        private void OnDestroy()
        {
            _harmony?.UnpatchAll(PluginGuid);
            ReplacementRuntime.Clear();
            BatchReplacementRuntime.Clear();
        }
    }
}
