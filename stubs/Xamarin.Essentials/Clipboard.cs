// Stand-in for Xamarin.Essentials: Clipboard, the phone's clipboard.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Clipboard
    {
        static readonly object Gate = new object();
        /// <summary>
        /// The text lives only in this static field of the process here, unlike Xamarin.Essentials,
        /// which uses the phone's system clipboard.
        /// </summary>
        static string _text;

        public static bool HasText
        {
            get
            {
                lock (Gate)
                {
                    return !string.IsNullOrEmpty(_text);
                }
            }
        }

        public static Task SetTextAsync(string text)
        {
            lock (Gate)
            {
                _text = text;
            }

            return Task.CompletedTask;
        }

        public static Task<string> GetTextAsync()
        {
            lock (Gate)
            {
                return Task.FromResult(_text);
            }
        }
    }
}
