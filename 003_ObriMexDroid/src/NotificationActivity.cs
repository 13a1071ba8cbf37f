using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;

namespace ObriMex.Droid
{
    /// <summary>
    /// Opened by a notification's accept or deny action while the screen is locked; hands the
    /// action and its push data on to MainActivity, which answers the request.
    /// </summary>
    [Activity(Theme = "@style/MyTheme.Splash", MainLauncher = false, NoHistory = true)]
    public class NotificationActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var intent = new Intent(this, typeof(MainActivity));
            if (Intent?.Extras != null)
            {
                intent.PutExtras(Intent.Extras);
            }

            intent.AddFlags(ActivityFlags.ClearTop);
            StartActivity(intent);
            Finish();
        }
    }
}
