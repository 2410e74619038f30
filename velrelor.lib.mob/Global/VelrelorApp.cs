/*
 * Holds one process-wide flag: whether the app runs in test mode.
 */
namespace velrelor.lib.mob.Global
{
    public static class VelrelorApp
    {
        public static bool IsTestMode { get; set; }
    }
}
