/*
 * Sends errors with optional string properties to App Center's crash reporting. Each overload
 * funnels into the dictionary form, which alone calls Crashes.TrackError.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;

namespace velrelor.lib.mob.Controller
{
    /// <summary>
    /// Reports errors to App Center's crash reporting. Called from catch blocks, so it never throws.
    /// </summary>
    public static class ExceptionController
    {
        public static void AzureCrash(Exception ex)
        {
            AzureCrash(ex, new Dictionary<string, string>());
        }

        public static void AzureCrash(Exception ex, string key, string value)
        {
            AzureCrash(ex, new Dictionary<string, string> { { key, value } });
        }

        public static void AzureCrash(string message, string key, string value)
        {
            // The message is wrapped in an Exception that is never thrown, so the report carries
            // no stack trace.
            AzureCrash(new Exception(message), key, value);
        }

        public static void AzureCrash(Exception ex, Dictionary<string, string> properties)
        {
            // The empty catch drops failures from Crashes.TrackError itself.
            try
            {
                Crashes.TrackError(ex, properties);
            }
            catch
            {
            }
        }
    }
}
