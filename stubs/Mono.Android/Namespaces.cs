// Stand-in for Mono.Android namespaces that the Android app imports without using any of their
// types. The real platform has them; here each holds only this marker so the imports resolve.
namespace Android.Hardware.Display
{
    internal static class NamespaceMarker
    {
    }
}

namespace Android.Media.Session
{
    internal static class NamespaceMarker
    {
    }
}
