// Stand-in for HarmonyX, the Harmony that BepInEx ships: the member it adds to Lib.Harmony.
namespace HarmonyLib;

public static class HarmonyExtensions
{
    public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
}
