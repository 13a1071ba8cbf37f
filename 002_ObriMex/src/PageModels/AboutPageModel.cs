/*
 * Builds the texts for the about screen and exposes commands that open links. The constructor
 * reads device details and the app version once. It labels each value with a translated string and
 * stores the results in two notifying properties, which nothing refreshes later. Each of the three
 * commands translates a key into a URL only when it runs, so where each link goes comes from the
 * translation data.
 */
using System.Windows.Input;
using ObriMex.Services;
using ObriMex.Theming;
using Xamarin.Forms;

namespace ObriMex.PageModels
{
    public class AboutPageModel : BasePageModel
    {
        private string _deviceInfo;
        private readonly IDeviceInfoService _deviceInfoService;
        private readonly IThemeService _themeService;
        private readonly IAppVersionService _appVersionService;
        private string _aboutLorviLinText;

        public AboutPageModel(
            IAnalyticsService analyticsService,
            IDeviceInfoService deviceInfoService,
            IThemeService themeService,
            IAppVersionService appVersionService,
            ITranslationService translationService) : base(analyticsService, translationService, themeService)
        {
            _deviceInfoService = deviceInfoService;
            _themeService = themeService;
            _appVersionService = appVersionService;

            // Seven "label: value" lines joined by newline characters, with no newline after the
            // last one (screen width).
            DeviceInfo = $"{TranslationService.Translate("AboutScreenPlatformLabel")}: {_deviceInfoService.GetRuntimePlatform()}\n" +
                $"{TranslationService.Translate("AboutScreenOSLabel")}: {_deviceInfoService.GetOperatingSystem()}\n" +
                $"{TranslationService.Translate("AboutScreenVersionLabel")}: {_deviceInfoService.GetOperatingSystemVersion()}\n" +
                $"{TranslationService.Translate("AboutScreenManufacturerLabel")}: {_deviceInfoService.GetManufacturer()}\n" +
                $"{TranslationService.Translate("AboutScreenModelLabel")}: {_deviceInfoService.GetModel()}\n" +
                $"{TranslationService.Translate("AboutScreenScreenHeightLabel")}: {_deviceInfoService.GetScreenHeight()}\n" +
                $"{TranslationService.Translate("AboutScreenScreenWidthLabel")}: {_deviceInfoService.GetScreenWidth()}";

            AboutLorviLinText = $"{TranslationService.Translate("AboutScreenVersionLabel")} {_appVersionService.GetFullVersion()}" +
                $"{System.Environment.NewLine}{TranslationService.Translate("AboutScreenCopyrightLabel")} 2011-{System.DateTime.UtcNow.Year}, {TranslationService.Translate("AboutScreenCompanyNameLabel")}.";
        }
        public string DeviceInfo
        {
            get { return _deviceInfo; }
            set
            {
                _deviceInfo = value;
                RaisePropertyChanged("DeviceInfo");
            }
        }
        public string AboutLorviLinText
        {
            get { return _aboutLorviLinText; }
            set
            {
                _aboutLorviLinText = value;
                RaisePropertyChanged("AboutLorviLinText");
            }
        }

        /// <summary>
        /// Each access builds a new Command. The URL key is translated when the command executes,
        /// and new System.Uri needs that translated text to be a well-formed absolute URI.
        /// </summary>
        public ICommand LorviLinCommand => new Command(() => Device.OpenUri(new System.Uri(TranslationService.Translate("AboutScreenTalveLioURL"))));

        public ICommand GitHubCommand => new Command(() => Device.OpenUri(new System.Uri(TranslationService.Translate("AboutScreenGitHubURL"))));

        public ICommand ApacheCommand => new Command(() => Device.OpenUri(new System.Uri(TranslationService.Translate("AboutScreenApacheURL"))));
    }
}
