// Stand-in for Mono.Android: the phone's own screens an app can start (device credential, browser, location settings).
using System;
using System.Text;
using Android.Content;
using Android.OS;

namespace Android.App
{
    /// <summary>
    /// A system screen shown as an open item while it is on top; answering or back closes it.
    /// </summary>
    internal abstract class SystemActivity : Activity
    {
        Item _item;

        protected abstract string Describe();

        protected abstract void Answer(string line);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            _item = new Item(this) { Owner = this };
            DeviceHost.AddItem(_item);
        }

        protected override void OnDestroy()
        {
            DeviceHost.RemoveItem(_item);
        }

        sealed class Item : DeviceHost.OpenItem
        {
            readonly SystemActivity _activity;

            public Item(SystemActivity activity)
            {
                _activity = activity;
            }

            public override string Describe()
            {
                return _activity.Describe();
            }

            public override void Answer(string line)
            {
                if (!_activity.IsFinishing)
                {
                    _activity.Answer(line?.Trim() ?? "");
                }
            }
        }
    }

    /// <summary>
    /// Asks for the device PIN: the right PIN gives Result.Ok, anything else Result.Canceled.
    /// </summary>
    internal sealed class ConfirmDeviceCredentialActivity : SystemActivity
    {
        protected override string Describe()
        {
            var text = new StringBuilder();
            text.AppendLine("Device credential: " + Intent.GetStringExtra(KeyguardManager.ExtraTitle));
            var description = Intent.GetStringExtra(KeyguardManager.ExtraDescription);
            if (!string.IsNullOrEmpty(description))
            {
                text.AppendLine(description);
            }

            text.Append("Enter the device PIN, or cancel");
            return text.ToString();
        }

        protected override void Answer(string line)
        {
            SetResult(line == DeviceHost.ScreenLockPin ? Result.Ok : Result.Canceled);
            Finish();
        }
    }

    /// <summary>
    /// The browser showing the opened address; any answer closes it.
    /// </summary>
    internal sealed class BrowserActivity : SystemActivity
    {
        protected override string Describe()
        {
            return "Browser: " + Intent.Data + "\nAnswer anything to close it";
        }

        protected override void Answer(string line)
        {
            Finish();
        }
    }

    /// <summary>
    /// The location settings screen: "on" or "off" switches location and closes it, anything else
    /// just closes it.
    /// </summary>
    internal sealed class LocationSettingsActivity : SystemActivity
    {
        protected override string Describe()
        {
            return "Settings: Location is " + (DeviceHost.LocationEnabled ? "on" : "off") + "\nAnswer on, off, or back";
        }

        protected override void Answer(string line)
        {
            if (line.Equals("on", StringComparison.OrdinalIgnoreCase))
            {
                DeviceHost.LocationEnabled = true;
            }
            else if (line.Equals("off", StringComparison.OrdinalIgnoreCase))
            {
                DeviceHost.LocationEnabled = false;
            }

            Finish();
        }
    }
}

namespace Android.Content
{
    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message)
            : base(message)
        {
        }
    }
}
