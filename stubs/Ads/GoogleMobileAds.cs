// Stand-in for the Google Mobile Ads (AdMob) Unity SDK: ad services are not rebuilt and nothing is
// shown. Written from the calls AdsManager makes; each call prints one line to standard output.
// Loads succeed on the next frame, except that an empty or null ad unit id makes the load fail; a
// shown interstitial opens and closes at once.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void SetiOSAppPauseOnBackground(bool pause)
        {
            Console.WriteLine("AdMob MobileAds.SetiOSAppPauseOnBackground " + pause);
        }

        public static void Initialize(string appId)
        {
            Console.WriteLine("AdMob MobileAds.Initialize " + appId);
        }
    }

    public enum AdPosition
    {
        Top,
        Bottom
    }

    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize("SmartBanner");

        private readonly string name;

        private AdSize(string name)
        {
            this.name = name;
        }

        internal string Name
        {
            get { return name; }
        }
    }

    public class AdRequest
    {
        private readonly string summary;

        private AdRequest(string summary)
        {
            this.summary = summary;
        }

        internal string Summary
        {
            get { return summary; }
        }

        public class Builder
        {
            private readonly List<string> testDevices = new List<string>();
            private readonly List<string> extras = new List<string>();
            private bool childDirected;

            public Builder AddTestDevice(string deviceId)
            {
                Console.WriteLine("AdMob AdRequest.Builder.AddTestDevice " + deviceId);
                testDevices.Add(deviceId);
                return this;
            }

            public Builder TagForChildDirectedTreatment(bool tag)
            {
                Console.WriteLine("AdMob AdRequest.Builder.TagForChildDirectedTreatment " + tag);
                childDirected = tag;
                return this;
            }

            public Builder AddExtra(string key, string value)
            {
                Console.WriteLine("AdMob AdRequest.Builder.AddExtra " + key + "=" + value);
                extras.Add(key + "=" + value);
                return this;
            }

            public AdRequest Build()
            {
                Console.WriteLine("AdMob AdRequest.Builder.Build");
                return new AdRequest("testDevices=" + string.Join(",", testDevices) + " childDirected=" + childDirected
                    + " extras=" + string.Join(",", extras));
            }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; internal set; }
    }

    public class BannerView
    {
        private readonly string adUnitId;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        /// <summary>
        /// OnAdOpening, OnAdClosed and OnAdLeavingApplication are never raised in this stub, while
        /// the SDK raises them when the user taps the banner, when the ad's full-screen view
        /// closes, and when the tap leaves the app.
        /// </summary>
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public BannerView(string adUnitId, AdSize size, AdPosition position)
        {
            this.adUnitId = adUnitId;
            Console.WriteLine("AdMob BannerView created " + adUnitId + " " + (size == null ? "null" : size.Name) + " " + position);
        }

        public void LoadAd(AdRequest request)
        {
            Console.WriteLine("AdMob BannerView.LoadAd " + adUnitId + " [" + (request == null ? "null" : request.Summary) + "]");
            Player.later.Enqueue(Loaded);
        }

        void Loaded()
        {
            if (string.IsNullOrEmpty(adUnitId))
            {
                if (OnAdFailedToLoad != null)
                {
                    OnAdFailedToLoad(this, new AdFailedToLoadEventArgs { Message = "No ad unit id" });
                }
                return;
            }
            if (OnAdLoaded != null)
            {
                OnAdLoaded(this, EventArgs.Empty);
            }
        }

        public void Show()
        {
            Console.WriteLine("AdMob BannerView.Show");
        }

        public void Hide()
        {
            Console.WriteLine("AdMob BannerView.Hide");
        }
    }

    public class InterstitialAd
    {
        private readonly string adUnitId;
        private bool loaded;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;

        public InterstitialAd(string adUnitId)
        {
            this.adUnitId = adUnitId;
            Console.WriteLine("AdMob InterstitialAd created " + adUnitId);
        }

        public void LoadAd(AdRequest request)
        {
            Console.WriteLine("AdMob InterstitialAd.LoadAd " + adUnitId + " [" + (request == null ? "null" : request.Summary) + "]");
            Player.later.Enqueue(Loaded);
        }

        void Loaded()
        {
            if (string.IsNullOrEmpty(adUnitId))
            {
                loaded = false;
                if (OnAdFailedToLoad != null)
                {
                    OnAdFailedToLoad(this, new AdFailedToLoadEventArgs { Message = "No ad unit id" });
                }
                return;
            }
            loaded = true;
            if (OnAdLoaded != null)
            {
                OnAdLoaded(this, EventArgs.Empty);
            }
        }

        public bool IsLoaded()
        {
            Console.WriteLine("AdMob InterstitialAd.IsLoaded " + loaded);
            return loaded;
        }

        public void Show()
        {
            Console.WriteLine("AdMob InterstitialAd.Show " + adUnitId);
            loaded = false;
            if (OnAdOpening != null)
            {
                OnAdOpening(this, EventArgs.Empty);
            }
            if (OnAdClosed != null)
            {
                OnAdClosed(this, EventArgs.Empty);
            }
        }
    }
}
