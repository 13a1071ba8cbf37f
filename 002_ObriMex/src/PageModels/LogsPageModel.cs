/*
 * Lets the user email the app's local logs along with device details. SendLogsCommand checks the
 * address in SenderEmail and builds a body of app and device facts. It writes the collected log
 * text to a timestamped file in the cache directory, attaches that file and opens the email
 * composer. An invalid address only shows an alert. Any exception ends the command quietly, and
 * the loading dialog is hidden in every case.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Acr.UserDialogs;
using ObriMex.Core;
using ObriMex.Services;
using ObriMex.Theming;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObriMex.PageModels
{
    public class LogsPageModel : BasePageModel
    {
        private string _deviceInfo;
        private readonly IDeviceInfoService _deviceInfoService;
        private readonly IThemeService _themeService;
        private readonly IAppVersionService _appVersionService;
        private string senderEmail;

        public LogsPageModel(
            IAnalyticsService analyticsService,
            IDeviceInfoService deviceInfoService,
            IThemeService themeService,
            IAppVersionService appVersionService,
            ITranslationService translationService) : base(analyticsService, translationService, themeService)
        {
            _deviceInfoService = deviceInfoService;
            _themeService = themeService;
            _appVersionService = appVersionService;
            // Default recipient; a bound view can change it before sending.
            SenderEmail = "softtoken@vendor.example";
        }
        public string SenderEmail
        {
            get { return senderEmail; }
            set
            {
                senderEmail = value;
                RaisePropertyChanged("SenderEmail");
            }
        }

        public static bool EmailIsValid(string email)
        {
            string expression = $@"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*";
            if (Regex.IsMatch(email, expression) && Regex.Replace(email, expression, string.Empty).Length == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public ICommand SendLogsCommand => new Command(async () =>
        {
            try
            {
                if (EmailIsValid(SenderEmail))
                {
                    UserDialogs.Instance.ShowLoading("Loading..");
                    var body = new StringBuilder();
                    body.AppendLine("App Version: " + AppInfo.VersionString + " | Build: " + AppInfo.BuildString);
                    // DeviceInfo here is the Xamarin.Essentials class, because this model declares
                    // no DeviceInfo property.
                    body.AppendLine($"OS: {DeviceInfo.Platform}");
                    body.AppendLine("OS Version: " + DeviceInfo.VersionString);
                    body.AppendLine("Manufacturer: " + DeviceInfo.Manufacturer);
                    body.AppendLine("Device Model: " + DeviceInfo.Model);
                    body.AppendLine($"Screen Height: {DeviceDisplay.MainDisplayInfo.Height}");
                    body.AppendLine($"Screen Width: {DeviceDisplay.MainDisplayInfo.Width}");
                    body.AppendLine("");

                    // The current SenderEmail value is the only recipient.
                    var message = new EmailMessage
                    {
                        Subject = "LorviLin Authenticator Logs",
                        Body = body.ToString(),
                        To = new System.Collections.Generic.List<string>
                        {
                            senderEmail
                        },
                    };

                    // write log file to cache
                    // create file name
                    var dateTimeString = DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture); // filesystem friendly date time string
                    // The timestamp uses the invariant culture and contains only digits and one
                    // underscore, so the name is the same shape on every device.
                    var fileName = "log_" + dateTimeString + ".txt";
                    string file = Path.Combine(FileSystem.CacheDirectory, fileName);

                    // get logs
                    string logString = await Log.GetLocalLogs();

                    // write to file
                    File.WriteAllText(file, logString);

                    // The attachment points to the file just written.
                    message.Attachments.Add(new EmailAttachment(file));

                    // Hidden before opening the composer so the dialog does not cover it; the
                    // finally block hides it again.
                    UserDialogs.Instance.HideLoading();
                    await Email.ComposeAsync(message);
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync("Please make sure you have entered correct email.", null, null);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs after a send, an invalid address or an exception.
                UserDialogs.Instance.HideLoading();
            }
        });
    }
}
