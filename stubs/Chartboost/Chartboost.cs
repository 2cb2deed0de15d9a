// Stand-in for the Chartboost ads plugin: caching succeeds at once and fires its event; showing prints the location.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Chartboost
{
    public class CBManager : MonoBehaviour
    {
        public static event Action<string> didCacheInterstitialEvent;

        internal static void Cached(string location) { if (didCacheInterstitialEvent != null) didCacheInterstitialEvent(location); }
    }

    public class CBBinding
    {
        static readonly HashSet<string> cached = new HashSet<string>();

        public static void init() { }
        public static void forceOrientation(ScreenOrientation orient) { }

        /// <summary>
        /// Caching finishes at once and raises didCacheInterstitialEvent before returning, unlike
        /// the plugin, which fetches the ad over the network and reports later.
        /// </summary>
        public static void cacheInterstitial(string location)
        {
            cached.Add(location);
            CBManager.Cached(location);
        }

        public static bool hasCachedInterstitial(string location) { return cached.Contains(location); }

        public static void showInterstitial(string location)
        {
            cached.Remove(location);
            Console.WriteLine("showInterstitial " + location);
        }

        public static void trackEvent(string eventIdentifier) { }
        public static void trackEventWithMetadata(string eventIdentifier, Hashtable metadata) { }
        public static void trackEventWithValue(string eventIdentifier, float value) { }
        public static void trackEventWithValueAndMetadata(string eventIdentifier, float value, Hashtable metadata) { }
    }
}
