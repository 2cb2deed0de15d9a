/*
 * Static wrapper over the Chartboost SDK binding for interstitial ads and event tracking. Init
 * runs once: it locks landscape-left orientation, subscribes to the SDK's cache event and builds a
 * table mapping each InterstitialLocation to its string key. Callers cache an ad for a location,
 * then show it. The cached flag on each record is set by the cache event and cleared on show.
 */
using Chartboost;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class ChartBoostService : IAdService
{

    // Public entities.
    public enum InterstitialLocation
    {
        Default,
        FinishChaosLevel,
        FinishStoryLevel,
    }




    // Protected entities.
    protected class Interstitial
    {
        public InterstitialLocation location;
        public string locationKey;
        public bool cached;
        public Action onClick;
        public Action onDismiss;

        public Interstitial(InterstitialLocation location, string locationKey)
        {
            this.location = location;
            this.locationKey = locationKey;
        }
    }

    protected static  string appId = "YOUR_CHARTBOOST_APP_ID";
    protected static string appSignature = "YOUR_CHARTBOOST_APP_SIGNATURE";

    /// <summary>
    /// Init fills this with one record per enum value, so lookups by location find one. A key from
    /// the SDK that is not listed yields null.
    /// </summary>
    protected static Interstitial[] _interstitials;




    // Accessors.
    private static Interstitial GetInterstitial(InterstitialLocation location)
    {
        Init();
        return _interstitials.Where(interstitial => interstitial.location == location).FirstOrDefault();
    }



    private static Interstitial GetInterstitial(string locationKey)
    {
        Init();
        return _interstitials.Where(interstitial => interstitial.locationKey == locationKey).FirstOrDefault();
    }



    private static bool _hasInitialised;





    // Public methods.
    public static void Init()
    {
        // Every accessor calls Init first, so any method except TrackEvent sets up the SDK on
        // first use.
        if (!_hasInitialised)
        {
            _hasInitialised = true;

            CBBinding.init();
            CBBinding.forceOrientation(ScreenOrientation.LandscapeLeft);

            CBManager.didCacheInterstitialEvent += didCacheInterstitialEvent;

            // Populate collection of known interstitial locations.
            _interstitials = new[]
                {
                    new Interstitial(InterstitialLocation.Default, "default"),
                    new Interstitial(InterstitialLocation.FinishChaosLevel, "finishChaosLevel"),
                    new Interstitial(InterstitialLocation.FinishStoryLevel, "finishStoryLevel"),
                };
        }
    }


    public static void CacheInterstitial(InterstitialLocation location)
    {
        Interstitial interstitial = GetInterstitial(location);

        // The request is skipped while the cache event has marked this ad cached and it has not
        // been shown since.
        if (interstitial.cached)
            return;

        CBBinding.cacheInterstitial(interstitial.locationKey);
    }


    public static bool HasInterstitialCached(InterstitialLocation location)
    {
        Interstitial interstitial = GetInterstitial(location);
        // Asks the SDK directly rather than reading the cached flag.
        return CBBinding.hasCachedInterstitial(interstitial.locationKey);
    }


    public static void ShowInterstitial(InterstitialLocation location, Action onClick = null, Action onDismiss = null)
    {
        Interstitial interstitial = GetInterstitial(location);

        // With no ad ready, nothing happens and the callbacks are not stored.
        if (!CBBinding.hasCachedInterstitial(interstitial.locationKey))
            return;

        interstitial.onClick = onClick;
        interstitial.onDismiss = onDismiss;
        interstitial.cached = false;

        CBBinding.showInterstitial(interstitial.locationKey);
    }





    // Protected methods.
    protected static void didCacheInterstitialEvent(string location)
    {
        Interstitial interstitial = GetInterstitial(location);
        interstitial.cached = true;
    }




    /// <summary>
    /// The TrackEvent overloads forward straight to the binding without calling Init.
    /// </summary>
    public static void TrackEvent(string eventID)
    {
        CBBinding.trackEvent(eventID);
    }


    public static void TrackEvent(string eventID, Hashtable meta)
    {
        CBBinding.trackEventWithMetadata(eventID, meta);
    }

    public static void TrackEvent(string eventID, float value)
    {
        CBBinding.trackEventWithValue(eventID, value);
    }

    public static void TrackEvent(string eventID, float value, Hashtable meta)
    {
        CBBinding.trackEventWithValueAndMetadata(eventID, value, meta);
    }
}
