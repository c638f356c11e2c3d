// Stand-in for the Appodeal Unity SDK: ad services are not rebuilt and nothing is shown. Written
// from the calls AdsManager makes and the listener methods it implements; each call prints one
// line to standard output. Initialized ad types count as loaded (their listeners hear it on the next
// frame), and a shown ad closes at once.
using System;
using System.Collections.Generic;
using AppodealAds.Unity.Common;
using UnityEngine;

namespace AppodealAds.Unity.Common
{
    public interface IBannerAdListener
    {
        void onBannerLoaded(bool isPrecache);
        void onBannerFailedToLoad();
        void onBannerShown();
        void onBannerClicked();
        void onBannerExpired();
    }

    public interface IInterstitialAdListener
    {
        void onInterstitialLoaded(bool isPrecache);
        void onInterstitialFailedToLoad();
        void onInterstitialShown();
        void onInterstitialClosed();
        void onInterstitialClicked();
        void onInterstitialExpired();
    }

    public interface INonSkippableVideoAdListener
    {
        void onNonSkippableVideoLoaded();
        void onNonSkippableVideoLoaded(bool isPrecache);
        void onNonSkippableVideoFailedToLoad();
        void onNonSkippableVideoShown();
        void onNonSkippableVideoClosed(bool isFinished);
        void onNonSkippableVideoFinished();
        void onNonSkippableVideoExpired();
    }

    public interface IRewardedVideoAdListener
    {
        void onRewardedVideoLoaded();
        void onRewardedVideoLoaded(bool precache);
        void onRewardedVideoFailedToLoad();
        void onRewardedVideoShown();
        void onRewardedVideoClosed(bool isFinished);
        void onRewardedVideoFinished(int amount, string name);
        void onRewardedVideoFinished(double amount, string name);
        void onRewardedVideoExpired();
    }

    public interface IPermissionGrantedListener
    {
        void writeExternalStorageResponse(int result);
        void accessCoarseLocationResponse(int result);
    }
}

namespace AppodealAds.Unity.Api
{
    public static class Appodeal
    {
        public const int INTERSTITIAL = 1;
        public const int NON_SKIPPABLE_VIDEO = 2;
        public const int BANNER_BOTTOM = 8;
        public const int BANNER_TOP = 16;

        public enum LogLevel
        {
            None,
            Debug,
            Verbose
        }

        private static int initializedTypes;
        private static IBannerAdListener bannerListener;
        private static IInterstitialAdListener interstitialListener;
        private static INonSkippableVideoAdListener videoListener;

        private static string Names(int types)
        {
            List<string> names = new List<string>();
            if ((types & INTERSTITIAL) != 0)
            {
                names.Add("INTERSTITIAL");
            }
            if ((types & NON_SKIPPABLE_VIDEO) != 0)
            {
                names.Add("NON_SKIPPABLE_VIDEO");
            }
            if ((types & BANNER_BOTTOM) != 0)
            {
                names.Add("BANNER_BOTTOM");
            }
            if ((types & BANNER_TOP) != 0)
            {
                names.Add("BANNER_TOP");
            }
            int rest = types & ~(INTERSTITIAL | NON_SKIPPABLE_VIDEO | BANNER_BOTTOM | BANNER_TOP);
            if (rest != 0 || names.Count == 0)
            {
                names.Add(rest.ToString());
            }
            return string.Join("|", names);
        }

        /// <summary>
        /// The listener is never called here, whereas on Android the SDK reports the user's answers
        /// to it.
        /// </summary>
        public static void requestAndroidMPermissions(IPermissionGrantedListener listener)
        {
            Console.WriteLine("Appodeal.requestAndroidMPermissions");
        }

        public static void setLogLevel(LogLevel level)
        {
            Console.WriteLine("Appodeal.setLogLevel " + level);
        }

        public static void setSmartBanners(bool value)
        {
            Console.WriteLine("Appodeal.setSmartBanners " + value);
        }

        public static void setBannerAnimation(bool value)
        {
            Console.WriteLine("Appodeal.setBannerAnimation " + value);
        }

        public static void setBannerBackground(bool value)
        {
            Console.WriteLine("Appodeal.setBannerBackground " + value);
        }

        public static void muteVideosIfCallsMuted(bool value)
        {
            Console.WriteLine("Appodeal.muteVideosIfCallsMuted " + value);
        }

        /// <summary>
        /// The SDK starts loading ads over the network after initialize; this stub only records the
        /// types, which then count as loaded.
        /// </summary>
        public static void initialize(string appKey, int types)
        {
            Console.WriteLine("Appodeal.initialize " + appKey + " " + Names(types));
            initializedTypes |= types;
        }

        public static void initialize(string appKey, int types, bool consent)
        {
            Console.WriteLine("Appodeal.initialize " + appKey + " " + Names(types) + " consent=" + consent);
            initializedTypes |= types;
        }

        public static void setBannerCallbacks(IBannerAdListener listener)
        {
            Console.WriteLine("Appodeal.setBannerCallbacks");
            bannerListener = listener;
            // A listener set after initialize hears a loaded event on a later pass of
            // Player.later; the SDK reports loading only when an ad arrives.
            if (listener != null && (initializedTypes & (BANNER_TOP | BANNER_BOTTOM)) != 0)
            {
                Player.later.Enqueue(() => listener.onBannerLoaded(false));
            }
        }

        public static void setInterstitialCallbacks(IInterstitialAdListener listener)
        {
            Console.WriteLine("Appodeal.setInterstitialCallbacks");
            interstitialListener = listener;
            if (listener != null && (initializedTypes & INTERSTITIAL) != 0)
            {
                Player.later.Enqueue(() => listener.onInterstitialLoaded(false));
            }
        }

        public static void setNonSkippableVideoCallbacks(INonSkippableVideoAdListener listener)
        {
            Console.WriteLine("Appodeal.setNonSkippableVideoCallbacks");
            videoListener = listener;
            if (listener != null && (initializedTypes & NON_SKIPPABLE_VIDEO) != 0)
            {
                Player.later.Enqueue(() => listener.onNonSkippableVideoLoaded());
            }
        }

        /// <summary>
        /// Only initialized types react. An interstitial or video is reported shown and closed
        /// within this call, where the SDK puts it on screen and closes it when the user does.
        /// </summary>
        public static void show(int types)
        {
            Console.WriteLine("Appodeal.show " + Names(types));
            types &= initializedTypes;
            if (bannerListener != null && (types & (BANNER_TOP | BANNER_BOTTOM)) != 0)
            {
                bannerListener.onBannerShown();
            }
            if (interstitialListener != null && (types & INTERSTITIAL) != 0)
            {
                interstitialListener.onInterstitialShown();
                interstitialListener.onInterstitialClosed();
            }
            if (videoListener != null && (types & NON_SKIPPABLE_VIDEO) != 0)
            {
                videoListener.onNonSkippableVideoShown();
                videoListener.onNonSkippableVideoClosed(true);
            }
        }

        /// <summary>
        /// Unlike the SDK, which removes a shown banner, hide only prints.
        /// </summary>
        public static void hide(int types)
        {
            Console.WriteLine("Appodeal.hide " + Names(types));
        }
    }
}
