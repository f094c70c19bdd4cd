// Stand-in for the Unity engine (not the real engine): Unity Ads; a shown video always counts as watched.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        internal static bool initialized;
        public static void Initialize(string gameId, bool testMode) => initialized = true;
        public static bool IsReady(string placementId) => initialized;
        public static void Show(string placementId, ShowOptions showOptions) => showOptions?.resultCallback?.Invoke(initialized ? ShowResult.Finished : ShowResult.Failed);
    }
}
