/*
 * Holds two fixed lists of HTTPS base addresses, one per region, as public static fields shared
 * across the whole process. Nothing here chooses between them, so callers must index or search the
 * lists themselves. Both lists are built once, when the class is first used. They are ordinary
 * mutable List instances, so any code can change them at runtime.
 */
using System.Collections.Generic;

namespace lib.Azure
{
    public class AzureSetting
    {
        /// <summary>
        /// Twenty-six entries: 24 svc-one regions in the same order as rsHosts, then two svc-three
        /// asia entries with no counterpart there, so positions line up between the lists only for
        /// the first 24.
        /// </summary>
        public static List<string> gcbHosts = new List<string>()
        {
            "https://svc-one-au.example",
            "https://svc-one-au-east.example",
            "https://svc-one-ca.example",
            "https://svc-one-br.example",
            "https://svc-one-us-central.example",
            "https://svc-one-us-east.example",
            "https://svc-one-us-east2.example",
            "https://svc-one-us-south.example",
            "https://svc-one-us-west.example",
            "https://svc-one-us-west2.example",
            "https://svc-one-fr.example",
            "https://svc-one-uk.example",
            "https://svc-one-de.example",
            "https://svc-one-eu-north.example",
            "https://svc-one-eu-west.example",
            "https://svc-one-ch.example",
            "https://svc-one-no.example",
            "https://svc-one-uae.example",
            "https://svc-one-asia-east.example",
            "https://svc-one-asia-southeast.example",
            "https://svc-one-kr.example",
            "https://svc-one-jp.example",
            "https://svc-one-in.example",
            "https://svc-one-za.example",
            "https://svc-three-asia-east.example",
            "https://svc-three-asia-southeast.example"
        };

        /// <summary>
        /// Twenty-four entries, region for region in the same order as the first 24 of gcbHosts.
        /// </summary>
        public static List<string> rsHosts = new List<string>()
        {
            "https://svc-two-au.example",
            "https://svc-two-au-east.example",
            "https://svc-two-ca.example",
            "https://svc-two-br.example",
            "https://svc-two-us-central.example",
            "https://svc-two-us-east.example",
            "https://svc-two-us-east2.example",
            "https://svc-two-us-south.example",
            "https://svc-two-us-west.example",
            "https://svc-two-us-west2.example",
            "https://svc-two-fr.example",
            "https://svc-two-uk.example",
            "https://svc-two-de.example",
            "https://svc-two-eu-north.example",
            "https://svc-two-eu-west.example",
            "https://svc-two-ch.example",
            "https://svc-two-no.example",
            "https://svc-two-uae.example",
            "https://svc-two-asia-east.example",
            "https://svc-two-asia-southeast.example",
            "https://svc-two-kr.example",
            "https://svc-two-jp.example",
            "https://svc-two-in.example",
            "https://svc-two-za.example"
        };
    }
}
