// Stand-in for FreshMvvm's FreshIOC: the app-wide container.
using TinyIoC;

namespace FreshMvvm
{
    /// <summary>
    /// Holds the one container the app registers its services in and resolves page models from.
    /// </summary>
    public static class FreshIOC
    {
        public static TinyIoCContainer Container { get; } = new TinyIoCContainer();
    }
}
