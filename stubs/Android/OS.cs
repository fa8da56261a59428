// Stand-in for Android.OS.Binder (Xamarin / Mono.Android): what a bound service hands its clients.
namespace Android.OS
{
    public class Binder
    {
    }
}
