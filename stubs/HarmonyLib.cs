// Stand-in for the one Harmony member that Lib.Harmony 2.4.3 lacks: UnpatchSelf hands on to UnpatchAll.
namespace HarmonyLib
{
    public static class HarmonyUnpatchSelf
    {
        /// <summary>Removes every patch that this Harmony instance's id made.</summary>
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
