namespace ObriMex.Helpers
{
    /// <summary>
    /// The QR code's flags are letters, in any order and case: A auto-enrolment, P push approvals,
    /// U unlocking required, L location required; e.g. "AP" enrols and takes pushes.
    /// </summary>
    public static class SoftTokenFlagsHelper
    {
        public static bool IsUnlockingRequired(string flags)
        {
            return HasFlag(flags, 'U');
        }

        public static bool IsAutoEnrolmentEnabled(string flags)
        {
            return HasFlag(flags, 'A');
        }

        public static bool IsPushEnabled(string flags)
        {
            return HasFlag(flags, 'P');
        }

        public static bool IsLocationEnabled(string flags)
        {
            return HasFlag(flags, 'L');
        }

        private static bool HasFlag(string flags, char flag)
        {
            return flags != null && flags.ToUpperInvariant().IndexOf(flag) >= 0;
        }
    }
}
