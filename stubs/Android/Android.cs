// Stand-in for Xamarin.Android (Mono.Android): the activity, context, clipboard, secure settings and display metrics of the device.
using System;
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public static Resources System { get; } = new Resources();

        /// <summary>
        /// Fixed at 1080 by 2220 pixels and density 2.75 here, unlike Android, which reports the
        /// real display.
        /// </summary>
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics { WidthPixels = 1080, HeightPixels = 2220, Density = 2.75f };
    }
}

namespace Android.Content
{
    public class Context
    {
        public const string ClipboardService = "clipboard";

        static readonly ClipboardManager Clipboard = new ClipboardManager();
        static readonly ContentResolver Resolver = new ContentResolver();

        public ContentResolver ContentResolver => Resolver;

        public Res.Resources Resources => Res.Resources.System;

        /// <summary>
        /// Any other name gives null here, unlike Android, which returns its other system services.
        /// </summary>
        public object GetSystemService(string name) => name == ClipboardService ? Clipboard : null;
    }

    public class ContentResolver
    {
        /// <summary>
        /// A new random id on each process run here, unlike Android, where ANDROID_ID stays the
        /// same across launches.
        /// </summary>
        internal readonly Dictionary<string, string> Secure = new Dictionary<string, string> { ["android_id"] = Guid.NewGuid().ToString("N").Substring(0, 16) };
    }

    public class ClipboardManager
    {
        public string Text { get; set; }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                lock (resolver.Secure)
                {
                    return resolver.Secure.TryGetValue(name, out var value) ? value : null;
                }
            }
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Application : Android.Content.Context
    {
        public static Android.Content.Context Context { get; } = new Application();
    }

    public class Activity : Android.Content.Context
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        public void Launch(Android.OS.Bundle savedInstanceState = null)
        {
            OnCreate(savedInstanceState);
        }
    }
}
