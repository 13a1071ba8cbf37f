// Stand-in for Mono.Android: java.net, named by a using in the Android head.
namespace Java.Net
{
    public static class URLEncoder
    {
    }
}
