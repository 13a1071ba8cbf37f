// Stand-in for Mono.Android: Firebase messaging and instance id (pushes come from DeviceHost.DeliverPush).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase.Messaging
{
    /// <summary>
    /// A data message: Data holds its key/value pairs.
    /// </summary>
    public class RemoteMessage : Java.Lang.Object
    {
        internal RemoteMessage(IDictionary<string, string> data)
        {
            Data = data;
        }

        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceIdService : Service
    {
        /// <summary>
        /// Called when the app's token is first made.
        /// </summary>
        public virtual void OnTokenRefresh()
        {
        }
    }

    public class FirebaseInstanceId : Java.Lang.Object
    {
        FirebaseInstanceId()
        {
        }

        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        static string TokenFile => Path.Combine(DeviceHost.DataDirectory, "firebase_token");

        /// <summary>
        /// The app's push token: made once, kept in the app data folder ("firebase_token").
        /// </summary>
        public string Token
        {
            get
            {
                CreateToken();
                return File.ReadAllText(TokenFile).Trim();
            }
        }

        /// <summary>
        /// Makes the token if there is none yet; true when it was made now.
        /// </summary>
        internal bool CreateToken()
        {
            lock (this)
            {
                if (File.Exists(TokenFile))
                {
                    return false;
                }

                var id = Base64Url(RandomNumberGenerator.GetBytes(8));
                var body = Base64Url(RandomNumberGenerator.GetBytes(105));
                File.WriteAllText(TokenFile, id + ":APA91b" + body);
                return true;
            }
        }

        static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
