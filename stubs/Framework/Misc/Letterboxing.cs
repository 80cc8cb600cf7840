// Replacement for the maker's letterboxing library: the screen's unsafe edge gaps (from debug overrides; the device reports none) and the HD reference ratio.
using UnityEngine;

namespace LANNOLIX.Letterboxing
{
    public class SwallowNativeAPI : MonoBehaviour
    {
        public class NativeApi
        {
            private readonly SwallowNativeAPI owner;

            public NativeApi(SwallowNativeAPI owner)
            {
                this.owner = owner;
            }

            /// <summary>The blocked screen edges in pixels.</summary>
            public void RequestSafeScreenArea(out int top, out int bottom, out int left, out int right)
            {
                top = owner.overrideTop;
                bottom = owner.overrideBottom;
                left = owner.overrideLeft;
                right = owner.overrideRight;
            }
        }

        private static SwallowNativeAPI instance;
        private NativeApi _api;

        public int overrideTop;
        public int overrideBottom;
        public int overrideLeft;
        public int overrideRight;

        public static SwallowNativeAPI Instance
        {
            get
            {
                if (!instance)
                {
                    instance = FindObjectOfType<SwallowNativeAPI>();
                    if (!instance)
                    {
                        var go = new GameObject("SwallowNativeAPI");
                        DontDestroyOnLoad(go);
                        instance = go.AddComponent<SwallowNativeAPI>();
                    }
                }
                return instance;
            }
        }

        public NativeApi api => _api ?? (_api = new NativeApi(this));

        private void Awake()
        {
            if (!instance)
                instance = this;
        }
    }

    /// <summary>Insets the panel's rectangle by the screen's unsafe edge gaps.</summary>
    public class PanelLetterbox : MonoBehaviour
    {
        public void ApplyLetterbox()
        {
            var rect = GetComponent<RectTransform>();
            if (!rect) return;
            SwallowNativeAPI.Instance.api.RequestSafeScreenArea(out int top, out int bottom, out int left, out int right);
            rect.offsetMin = new Vector2(left, bottom);
            rect.offsetMax = new Vector2(-right, -top);
        }
    }

    public static class ResolutionSettings
    {
        public static int hdWidth = 1920;
        public static float ratio = 1f;
    }
}
