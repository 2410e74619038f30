using System;

namespace lori.lib.mob.Controller
{
    /// <summary>
    /// The developer trace: one line a message on the error stream, never throwing.
    /// </summary>
    public static class DebugController
    {
        public static void Log(string message)
        {
            try
            {
                Console.Error.WriteLine("LOG: " + message);
            }
            catch
            {
            }
        }

        public static void Log(Exception ex)
        {
            Log(ex == null ? "null" : ex.ToString());
        }
    }
}
