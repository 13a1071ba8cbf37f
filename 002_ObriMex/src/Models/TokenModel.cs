/*
 * SQLite row for a stored token that also acts as a bindable view item. Persisted properties
 * describe the token and its flags, while [Ignore] members such as the secret, passcode, countdown
 * and Show* visibility flags live only in memory. The caller drives UpdateTime, which keeps
 * TimeProgress counting down to the next period boundary; at a boundary, or when forced, it
 * regenerates Passcode through IPasscodeService and re-raises the Show* notifications. IsUnlocked
 * and IsInEditMode feed the Show* properties, so their setters raise change events for them too.
 */
using ObriMex.Annotations;
using ObriMex.Helpers;
using ObriMex.Models;
using ObriMex.Services;
using SQLite;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace ObriMex.Models
{
    [Table("Token")]
    public class TokenModel : INotifyPropertyChanged
    {
        public const string LORVILIN_ISSUER = "LorviLin";

        public EventHandler OnSaved;

        private bool _isUnlocked;
        private TimeProgress _timeProgress;
        private string _passcode;
        private bool _isInEditMode;
        private string _user;
        private string _display;
        private string _token;
        private string _enrolUrl;

        [PrimaryKey, NotNull]
        public Guid TokenId { get; set; }

        public string User
        {
            get { return _user; }
            set
            {
                if (_user == value)
                    return;

                _user = value;
                OnPropertyChanged();
            }
        }

        public string Display
        {
            get { return _display; }
            set
            {
                if (_display == value)
                    return;

                _display = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The secret is excluded from the Token table, so a row loaded from SQLite has a null
        /// Token until it is assigned. UpdatePasscode reads Token.Length and needs it set.
        /// </summary>
        [Ignore]
        public string Token
        {
            get { return _token; }
            set
            {
                if (_token == value)
                    return;

                _token = value;
                OnPropertyChanged();
            }
        }

        public int Period { get; set; }

        public string EnrolUrl
        {
            get { return _enrolUrl; }
            set
            {
                if (_enrolUrl == value)
                    return;

                _enrolUrl = value;
                OnPropertyChanged();
            }
        }


        public bool IsCreatedManually { get; set; }

        public bool IsPushEnabled { get; set; }

        public bool IsUnlockingRequired { get; set; }

        public bool IsLocationRequired { get; set; }

        public bool IsBothPushAndBio { get; set; }

        [Ignore]
        public int Index { get; set; }

        [Ignore]
        public string CheckCode { get; set; }

        [Ignore]
        public bool IsUnlocked
        {
            get
            {
                // An unlock lasts 90 seconds from the last true assignment: unlocked at second t,
                // this reads true until just before t+90 and false from t+90 on. Expiry raises no
                // event, so the Show* views refresh only when a setter or UpdateTime raises their
                // names.
                if (_isUnlocked &&
                    UnlockedTimestamp.HasValue &&
                    DateTime.UtcNow - UnlockedTimestamp < TimeSpan.FromSeconds(90))
                {
                    return true;
                }

                return false;
            }
            set
            {
                // Only true refreshes the timestamp. Setting false keeps the old time, which no
                // longer matters because the flag is cleared.
                if (value)
                {
                    UnlockedTimestamp = DateTime.UtcNow;
                }

                _isUnlocked = value;
                OnPropertyChanged();
                // These five views depend on IsUnlocked, directly or through ShowTokenLockedView.
                // ShowCopyButtonOnly does not depend on it.
                OnPropertyChanged(nameof(ShowTokenView));
                OnPropertyChanged(nameof(ShowTokenEditView));
                OnPropertyChanged(nameof(ShowTokenLockedView));
                OnPropertyChanged(nameof(ShowBioPinTokenView));
                OnPropertyChanged(nameof(ShowBioPinTokenLockedView));
            }
        }

        /// <summary>
        /// UTC time of the last unlock; it can be set only through IsUnlocked.
        /// </summary>
        [Ignore]
        public DateTime? UnlockedTimestamp { get; private set; }

        [Ignore]
        public bool ShowCopyButtonOnly
        {
            get
            {
                // For example, a manually created token with no unlocking and no push-plus-bio
                // requirement shows only the copy button, even if push is enabled.
                return !IsUnlockingRequired && !IsBothPushAndBio && (IsCreatedManually || !IsPushEnabled);
            }
        }

        [Ignore]
        public bool ShowTokenView
        {
            get
            {
                return !IsInEditMode && !ShowTokenLockedView;
            }
        }

        [Ignore]
        public bool ShowBioPinTokenView
        {
            get
            {
                return !IsInEditMode && !ShowTokenLockedView && !ShowBioPinTokenLockedView && IsBothPushAndBio;
            }
        }

        [Ignore]
        public bool ShowTokenEditView
        {
            get
            {
                return IsInEditMode && !ShowTokenLockedView && !ShowBioPinTokenLockedView;
            }
        }

        [Ignore]
        public bool ShowTokenLockedView
        {
            get
            {
                // Locked means unlocking is required and the 90-second unlock window is not
                // active. A token without IsUnlockingRequired is never locked.
                return IsUnlockingRequired && !IsUnlocked;
            }
        }

        [Ignore]
        public bool ShowBioPinTokenLockedView
        {
            get
            {
                return IsUnlockingRequired && !IsUnlocked && IsBothPushAndBio;
            }
        }

        [Ignore]
        public bool IsInEditMode
        {
            get
            {
                return _isInEditMode;
            }

            set
            {
                // There is no equality check, so every assignment raises all six events.
                _isInEditMode = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ShowTokenView));
                OnPropertyChanged(nameof(ShowTokenEditView));
                OnPropertyChanged(nameof(ShowTokenLockedView));
                OnPropertyChanged(nameof(ShowBioPinTokenView));
                OnPropertyChanged(nameof(ShowBioPinTokenLockedView));
            }
        }

        [Ignore]
        public bool ShowUrlEntry
        {
            get
            {
                return !String.IsNullOrWhiteSpace(EnrolUrl);
            }
        }

        [Ignore]
        public TimeProgress TimeProgress
        {
            get { return _timeProgress; }
            set
            {
                if (_timeProgress == value)
                    return;

                _timeProgress = value;
                OnPropertyChanged();
            }
        }

        [Ignore]
        public string Passcode
        {
            get { return _passcode; }
            set
            {
                if (_passcode == value)
                    return;

                _passcode = value;
                OnPropertyChanged();
            }
        }

        // Methods

        public void UpdateTime(IPasscodeService passcodeService, string deviceId, bool forcePasscodeUpdate = false)
        {
            int seconds = DateTime.UtcNow.Second;

            if (TimeProgress == null)
            {
                // Created on the first call only. IsPeriodSixty is fixed at that moment, so a
                // later Period change does not update it.
                TimeProgress = new TimeProgress()
                {
                    IsPeriodSixty = (Period == 60)
                };
            }

            // Seconds left in the window, from the UTC second s. For Period 30, s=12 gives 18 and
            // s=45 gives 15. Any other Period counts 60-s, so s=0 gives 60 and s=59 gives 1, and
            // such a token never reaches 0.
            TimeProgress.Timer = seconds <= 30 && Period == 30 ? 30 - seconds : 60 - seconds;
            // Raised on every call, not only when a new instance is assigned, so bindings to
            // TimeProgress re-read it each tick.
            OnPropertyChanged(nameof(TimeProgress));

            // The passcode refreshes on the second that starts a window (s=0, or s=30 for Period
            // 30) or when forced. A call that misses that second keeps the old passcode until the
            // next boundary. A Period other than 30 or 60 refreshes only when forced.
            if (TimeProgress.Timer == 0 || (Period == 30 && TimeProgress.Timer == 30) || (Period == 60 && TimeProgress.Timer == 60) || forcePasscodeUpdate)
            {
                UpdatePasscode(passcodeService, deviceId);
                OnPropertyChanged(nameof(ShowTokenView));
                OnPropertyChanged(nameof(ShowTokenEditView));
                OnPropertyChanged(nameof(ShowTokenLockedView));
                OnPropertyChanged(nameof(ShowBioPinTokenView));
                OnPropertyChanged(nameof(ShowBioPinTokenLockedView));
            }
        }

        private void UpdatePasscode(IPasscodeService passcodeService, string deviceId)
        {
            // The counter comes from the service for this Period. A 13-character secret is widened
            // through TokenService.EnlargeSecretToken with the device id; any other length is
            // decoded as Base32 before the passcode is generated.
            int counter = passcodeService.GetCounter(Period);
            string key = Token;
            int suffix = 0;
            byte[] secretBytes;
            if (Token.Length == 13)
            {
                secretBytes = TokenService.EnlargeSecretToken(ref key, out suffix, deviceId);
            }
            else
            {
                secretBytes = SoftTokenBase32Helper.Base32Decode(Token);
            }

            Passcode = passcodeService.GeneratePasscode(secretBytes, counter);
        }

        //Bindable impl
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
