// Stand-in for Mono.Android: AndroidX activities and fragments (fragments have a lifecycle but draw nothing).
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Activity
    {
        FragmentManager _fragments;

        public FragmentManager SupportFragmentManager => _fragments ?? (_fragments = new FragmentManager(this));
    }

    /// <summary>
    /// Keeps the fragments shown in its activity.
    /// </summary>
    public class FragmentManager : Java.Lang.Object
    {
        readonly List<Fragment> _fragments = new List<Fragment>();

        internal FragmentManager(FragmentActivity activity)
        {
            Activity = activity;
        }

        internal FragmentActivity Activity { get; }

        internal void Add(Fragment fragment)
        {
            lock (_fragments)
            {
                _fragments.Add(fragment);
            }
        }

        internal void Remove(Fragment fragment)
        {
            lock (_fragments)
            {
                _fragments.Remove(fragment);
            }
        }
    }

    public class Fragment : Java.Lang.Object
    {
        public FragmentActivity Activity { get; internal set; }

        public Context Context => Activity;

        public string Tag { get; internal set; }

        public View View { get; internal set; }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnDestroy()
        {
        }
    }

    /// <summary>
    /// Show runs OnCreate, OnCreateView and OnResume; Dismiss runs OnPause and OnDestroy.
    /// </summary>
    public class DialogFragment : Fragment
    {
        /// <summary>
        /// The lifecycle callbacks run at once, before Show returns, with a null bundle and no
        /// container; AndroidX's DialogFragment.show only commits a fragment transaction that runs
        /// later on the main thread.
        /// </summary>
        public void Show(FragmentManager manager, string tag)
        {
            Activity = manager.Activity;
            Tag = tag;
            Manager = manager;
            manager.Add(this);
            OnCreate(null);
            View = OnCreateView(LayoutInflater.From(Activity), null, null);
            OnResume();
        }

        public virtual void Dismiss()
        {
            if (Manager == null)
            {
                return;
            }

            var manager = Manager;
            Manager = null;
            OnPause();
            OnDestroy();
            manager.Remove(this);
            Activity = null;
        }

        FragmentManager Manager { get; set; }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
    }
}
