// Stand-in for Android.App (Xamarin / Mono.Android): Activity, Application, Result, Service.
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public class Activity
    {
        /// <summary>Requests started for a result, in order, so the caller can answer them.</summary>
        public List<(Intent Intent, int RequestCode)> Requests { get; } = new();

        public void StartActivityForResult(Intent intent, int requestCode) => Requests.Add((intent, requestCode));
    }

    public static class Application
    {
        public static Context Context { get; } = new Context();
    }

    public enum Result
    {
        Canceled,
        Ok
    }

    public abstract class Service
    {
        /// <summary>Gives the binder that a bound connection receives.</summary>
        public abstract Binder OnBind(Intent intent);
    }
}
