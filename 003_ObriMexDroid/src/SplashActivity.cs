using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;

namespace ObriMex.Droid
{
    /// <summary>
    /// The launcher: opens MainActivity with the extras it was started with, such as those of a
    /// tapped notification.
    /// </summary>
    [Activity(Label = "LorviLin", Icon = "@drawable/icon", Theme = "@style/MyTheme.Splash", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var intent = new Intent(this, typeof(MainActivity));
            if (Intent?.Extras != null)
            {
                intent.PutExtras(Intent.Extras);
            }

            StartActivity(intent);
            Finish();
        }
    }
}
