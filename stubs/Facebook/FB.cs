// Stand-in for the Facebook SDK (Facebook.Unity): logs what it is asked, keeps the last share for the host and calls back on the main loop.
using System;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
    }

    public interface IShareResult : IResult
    {
    }

    /// <summary>What the game asked to share (host side).</summary>
    public class ShareRequest
    {
        public Uri ContentURL;
        public string Title;
        public string Description;
        public Uri PhotoURL;
    }

    public static class FB
    {
        // Non-readonly: tests reset statics by reflection.
        static bool initialized;
        static ShareRequest lastShare;
        static int shareCount;

        public static bool IsInitialized { get { return initialized; } }

        /// <summary>Host side: the last share the game asked for, or null.</summary>
        public static ShareRequest LastShare { get { return lastShare; } }

        /// <summary>Host side: how many shares the game asked for.</summary>
        public static int ShareCount { get { return shareCount; } }

        public static void Init(InitDelegate onInitComplete)
        {
            Debug.Log("[facebook] Init");
            EngineHost.RunOnMainThread(() =>
            {
                initialized = true;
                if (onInitComplete != null)
                    onInitComplete();
            });
        }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            lastShare = new ShareRequest { ContentURL = contentURL, Title = contentTitle, Description = contentDescription, PhotoURL = photoURL };
            shareCount++;
            Debug.Log("[facebook] share link: " + contentURL + " | " + contentTitle + " | " + contentDescription + " | " + photoURL);
            EngineHost.RunOnMainThread(() =>
            {
                if (callback != null)
                    callback(new ShareResult());
            });
        }

        public static class Android
        {
            /// <summary>The app's signing key hash; this stand-in has no signing key, so it is empty.</summary>
            public static string KeyHash { get { return string.Empty; } }
        }

        class ShareResult : IShareResult
        {
            public string Error { get { return null; } }
        }
    }
}
