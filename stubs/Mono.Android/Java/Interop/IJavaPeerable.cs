// Stand-in for Mono.Android: a managed object bound to a Java object.
namespace Java.Interop
{
    public interface IJavaPeerable
    {
        JniObjectReference PeerReference { get; }
    }
}
