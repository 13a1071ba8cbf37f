// Stand-in for Plugin.CurrentActivity: CrossCurrentActivity.Current, the activity on top of the stand-in phone.
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        /// <summary>
        /// The phone's top activity; before one is started, the one given to Init.
        /// </summary>
        sealed class CurrentActivityImplementation : ICurrentActivity
        {
            Activity _initActivity;

            public void Init(Activity activity, Bundle bundle)
            {
                _initActivity = activity;
            }
        }
    }
}
