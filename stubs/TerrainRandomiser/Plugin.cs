/*
 * Replacement for the Terrain Randomiser mod: only the map seed that Plugin.GetMapSeed reads by
 * reflection. Below 0 it counts as no map seed; the example's `mapseed` sets it.
 */
namespace TerrainRandomiser
{
    public class Plugin
    {
        public static int masterSeed { get; set; } = -1;
    }
}
