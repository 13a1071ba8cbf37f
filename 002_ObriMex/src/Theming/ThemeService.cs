/*
 * Stores downloaded theme resources on disk and in the database, keyed by a lorviLinUrl, and
 * serves them back. SaveResource is the write path: it records a SHA-256 hash per file in the
 * ThemeResourceModel repository, writes or deletes the decoded file under a folder named after the
 * URL's host, and, for the app-strings resource, upserts a ThemeStyleModel with three colours.
 * GetResourceHashes and GetImage read that state back. Loading, applying and removing themes are
 * passed to the static ThemeStore, and ApplyTheme and RemoveThemes then broadcast "ThemeUpdated".
 * DeleteFile, SaveFile and GetImage share one path scheme and check it with IsInsideFolder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ObriMex.Controls;
using ObriMex.Database;
using ObriMex.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObriMex.Theming
{
    public class ThemeService : IThemeService
    {
        /// <summary>
        /// Rows pair a URL and file name with the hash of the last saved content; SaveResource
        /// keeps them in step with the files on disk and GetResourceHashes reads them.
        /// </summary>
        private readonly IRepository<ThemeResourceModel> _themeResourceRepository;
        /// <summary>
        /// Holds the ThemeStyleModel rows that SaveResource creates or updates from an app-strings
        /// resource.
        /// </summary>
        private readonly IRepository<ThemeStyleModel> _themeStyleRepository;

        /// <summary>
        /// Reads through to ThemeStore, so it returns the persisted current theme, or DefaultTheme
        /// when none is stored or it cannot be read.
        /// </summary>
        public ThemeStyleModel CurrentTheme => ThemeStore.CurrentTheme;

        /// <summary>
        /// The parameterless constructor wires SQLite-backed repositories; the other overload lets
        /// callers supply any factory.
        /// </summary>
        public ThemeService() : this(new SqliteRepositoryFactory())
        {
        }

        public ThemeService(IRepositoryFactory repositoryFactory)
        {
            _themeResourceRepository = repositoryFactory.Create<ThemeResourceModel>();
            _themeStyleRepository = repositoryFactory.Create<ThemeStyleModel>();
        }

        /// <summary>
        /// Gets the app string.
        /// </summary>
        /// <returns>The app string.</returns>
        /// <param name="key">Key.</param>
        public string GetAppString(string key)
        {
            // Looks up ThemeStore.AppStrings, which ThemeStore replaces when a theme is applied; a
            // missing key yields null rather than throwing.
            if (!ThemeStore.AppStrings.ContainsKey(key))
                return null;

            return ThemeStore.AppStrings[key];
        }


        /// <summary>
        /// Applies the theme.
        /// </summary>
        /// <param name="theme">Theme.</param>
        public void ApplyTheme(ThemeStyleModel theme)
        {
            // A null theme is ignored here, so no ThemeUpdated message goes out.
            if (theme == null)
                return;

            ThemeStore.ApplyTheme(theme);
            // Sent after ThemeStore has set its static colours, so subscribers reading them see
            // the new values; the resource dictionary itself is updated on the main thread and may
            // change later.
            MessagingCenter.Send<IThemeService>(this, "ThemeUpdated");
        }

        /// <summary>
        /// Loads the theme.
        /// </summary>
        /// <returns>The theme.</returns>
        /// <param name="lorviLinUrl">Lorvilin URL.</param>
        public async Task<ThemeStyleModel> LoadTheme(string lorviLinUrl = "")
        {
            // Only looks the theme up and applies nothing, so callers pass the result to
            // ApplyTheme. An empty URL makes ThemeStore use the latest token's enrolment URL, and
            // any miss returns DefaultTheme.
            return await ThemeStore.LoadTheme(lorviLinUrl);
        }

        /// <summary>
        /// Removes the themes.
        /// </summary>
        /// <returns>The themes.</returns>
        public async Task RemoveThemes(string lorviLinUrl)
        {
            // ThemeStore deletes matching ThemeStyleModel rows (all of them when the URL is blank)
            // and re-applies DefaultTheme; stored files and resource hash rows stay in place.
            await ThemeStore.RemoveThemes(lorviLinUrl);
            MessagingCenter.Send<IThemeService>(this, "ThemeUpdated");
        }

        /// <summary>
        /// Gets the resource hashes.
        /// </summary>
        /// <returns>The hashes.</returns>
        /// <param name="lorviLinUrl">Lorvilin URL.</param>
        public async Task<List<KeyValuePair<string, string>>> GetResourceHashes(string lorviLinUrl)
        {
            // Matching below ignores case on EnrolUrl and skips rows with a blank EnrolUrl; the
            // result holds (FileName, Hash) pairs, so a URL with two stored files gives two
            // entries.
            var themeResources = await _themeResourceRepository.GetDataListAsync();
            var list = new List<KeyValuePair<string, string>>();

            // No resources, so no hashes
            if (themeResources == null || !themeResources.Any())
                return list;

            // Get each hash for the given enrolment URL
            foreach (var resource in themeResources.Where(t => !string.IsNullOrWhiteSpace(t.EnrolUrl) && t.EnrolUrl.Equals(lorviLinUrl, StringComparison.OrdinalIgnoreCase)))
            {
                list.Add(new KeyValuePair<string, string>(resource.FileName, resource.Hash));
            }
            return list;
        }

        /// <summary>
        /// Saves the resource.
        /// </summary>
        /// <returns>The resource.</returns>
        /// <param name="themeResource">Theme resource.</param>
        public async Task SaveResource(string lorviLinUrl, ThemeResourceResponse themeResource)
        {
            if (themeResource == null)
                return;

            // Computed once up front and written to the hash row below; null or whitespace
            // FileData gives an empty string.
            var hash = CalculateHash(themeResource.FileData);

            // 1. Save resource hash data so that we know what images we already have stored for the respective code
            var themeHash = (await _themeResourceRepository.GetDataListAsync())
                ?.FirstOrDefault(t => t != null && !string.IsNullOrWhiteSpace(t.EnrolUrl) && !string.IsNullOrWhiteSpace(t.FileName) && t.FileName.Equals(themeResource.FileName) && t.EnrolUrl.Equals(lorviLinUrl, StringComparison.OrdinalIgnoreCase));

            // An existing row must match the file name exactly (case counts) and the URL ignoring
            // case; it is updated in place, otherwise a new row with a fresh Guid is inserted.
            if (themeHash != null)
            {
                themeHash.EnrolUrl = lorviLinUrl;
                themeHash.FileName = themeResource.FileName;
                themeHash.Hash = hash;
                await _themeResourceRepository.UpdateData(themeHash);
            }
            else
            {
                themeHash = new ThemeResourceModel()
                {
                    Id = Guid.NewGuid(),
                    EnrolUrl = lorviLinUrl,
                    FileName = themeResource.FileName,
                    Hash = hash
                };

                await _themeResourceRepository.InsertData(themeHash);
            }

            // 2. Update the stored image file for the provided enrolment code
            if (themeResource.FileData.Equals("DELETE", StringComparison.OrdinalIgnoreCase))
            {
                await DeleteFile(lorviLinUrl, themeResource);

                var existingEntity = (await _themeResourceRepository.GetDataListAsync())
                    ?.FirstOrDefault(t => !string.IsNullOrEmpty(t.EnrolUrl) && t.EnrolUrl.Equals(lorviLinUrl, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(t.FileName) && t.FileName.Equals(themeResource.FileName, StringComparison.OrdinalIgnoreCase));

                if(existingEntity != null)
                {
                    await _themeResourceRepository.DeleteData(existingEntity);
                }

                return;
            }
            else
            {
                // Writes the hex-decoded bytes into the host folder; past this point only the
                // app-strings resource goes on.
                await SaveFile(lorviLinUrl, themeResource);
            }

            // Only the resource whose FileName equals ThemeParser.AppStringsKey, ignoring case,
            // carries colours; every other file ends here.
            if (!themeResource.FileName.Equals(ThemeParser.AppStringsKey, StringComparison.OrdinalIgnoreCase))
                return;

            // An empty AppStrings collection leaves any stored ThemeStyleModel as it was.
            if (!themeResource.AppStrings.Any())
                return;

            // App Strings should contain theme key/value pairs, 
            // so extract and store these in the database
            var primaryColor = themeResource.AppStrings.Where(s => s.Key.Equals("Color.PrimaryColor", StringComparison.OrdinalIgnoreCase)).Select(s => s.Value).FirstOrDefault();
            // Keys match ignoring case and the first match wins; a missing or blank value falls
            // back to DefaultTheme. Example: with only Color.PrimaryColor = 1A2B3C supplied, the
            // theme stores #1A2B3C (the model adds the #) plus the default secondary and text
            // colours.
            if (string.IsNullOrWhiteSpace(primaryColor))
                primaryColor = ThemeStore.DefaultTheme.PrimaryColor;

            var secondaryColor = themeResource.AppStrings.Where(s => s.Key.Equals("Color.SecondaryColor", StringComparison.OrdinalIgnoreCase)).Select(s => s.Value).FirstOrDefault();
            if (string.IsNullOrWhiteSpace(secondaryColor))
                secondaryColor = ThemeStore.DefaultTheme.SecondaryColor;

            var textColor = themeResource.AppStrings.Where(s => s.Key.Equals("Color.TextColor", StringComparison.OrdinalIgnoreCase)).Select(s => s.Value).FirstOrDefault();
            if (string.IsNullOrWhiteSpace(textColor))
                textColor = ThemeStore.DefaultTheme.TextColor;

            // The first row whose LorviLinUrl matches ignoring case is updated, otherwise a new
            // row is inserted; saving does not apply the theme.
            var theme = (await _themeStyleRepository.GetDataListAsync())?.FirstOrDefault(t => !string.IsNullOrEmpty(t.LorviLinUrl) && t.LorviLinUrl.Equals(lorviLinUrl, StringComparison.OrdinalIgnoreCase));

            if (theme == null)
            {
                theme = new ThemeStyleModel()
                {
                    Id = Guid.NewGuid(),
                    LorviLinUrl = lorviLinUrl,
                    PrimaryColor = primaryColor,
                    SecondaryColor = secondaryColor,
                    TextColor = textColor
                };

                await _themeStyleRepository.InsertData(theme);
            }
            else
            {
                theme.PrimaryColor = primaryColor;
                theme.SecondaryColor = secondaryColor;
                theme.TextColor = textColor;

                await _themeStyleRepository.UpdateData(theme);
            }
        }

        /// <summary>
        /// Gets the image.
        /// </summary>
        /// <returns>The image.</returns>
        /// <param name="imageName">Image name.</param>
        public Task<ImageSource> GetImage(string talveLioUrl, string imageName)
        {
            // Disk work runs on a thread-pool thread; the task yields null for a blank URL or
            // name, a URL that is not absolute, a name resolving outside the host folder, or a
            // missing file.
            return Task.Run(() =>
            {
                var appDirectory = FileSystem.AppDataDirectory;

                var canCreateUrl = Uri.TryCreate(talveLioUrl, UriKind.Absolute, out var url);

                if (string.IsNullOrWhiteSpace(talveLioUrl) || string.IsNullOrWhiteSpace(imageName) || !canCreateUrl)
                    return null;

                var urlHost = url.Host;

                // Files for a URL live under AppDataDirectory/<host>, so URLs with the same host
                // share one folder; the folder is created even on this read path.
                var path = Path.Combine(appDirectory, urlHost);

                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                var folder = path;
                path = Path.Combine(path, imageName);

                // Rejects names such as ../x.png, or absolute paths, that would leave the host
                // folder.
                if (!IsInsideFolder(folder, path))
                    return null;

                if (!File.Exists(path))
                    return null;

                // Bytes are read once here so the stream factory can return a fresh MemoryStream
                // each time the image source is loaded.
                var data = File.ReadAllBytes(path);

                return ImageSource.FromStream(() => new MemoryStream(data));
            });
        }

        /// <summary>
        /// Deletes the file.
        /// </summary>
        /// <returns>The file.</returns>
        /// <param name="themeResource">Theme resource.</param>
        private Task DeleteFile(string talveLioUrl, ThemeResourceResponse themeResource)
        {
            return Task.Run(() =>
            {
                // Uses the same path scheme and checks as GetImage; a null resource or FileData, a
                // blank or non-absolute URL, an escaping name or a missing file all end without
                // doing anything.
                if (themeResource?.FileData == null || string.IsNullOrWhiteSpace(talveLioUrl))
                    return;

                var appDirectory = FileSystem.AppDataDirectory;

                var canCreateUrl = Uri.TryCreate(talveLioUrl, UriKind.Absolute, out var url);

                if (!canCreateUrl)
                    return;

                var urlHost = url.Host;

                var path = Path.Combine(appDirectory, urlHost);

                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                var folder = path;
                path = Path.Combine(path, themeResource.FileName);

                if (!IsInsideFolder(folder, path))
                    return;

                if (!File.Exists(path))
                    return;

                File.Delete(path);
                return;
            });
        }

        /// <summary>
        /// Saves the file.
        /// </summary>
        /// <returns>The file.</returns>
        /// <param name="themeResource">Theme resource.</param>
        private Task SaveFile(string talveLioUrl, ThemeResourceResponse themeResource)
        {
            return Task.Run(() =>
            {
                // Same guards as DeleteFile; File.WriteAllBytes replaces any existing file of the
                // same name.
                if (themeResource?.FileData == null || string.IsNullOrWhiteSpace(talveLioUrl))
                    return;

                var appDirectory = FileSystem.AppDataDirectory;

                var canCreateUrl = Uri.TryCreate(talveLioUrl, UriKind.Absolute, out var url);

                if (!canCreateUrl)
                    return;

                var urlHost = url.Host;

                var path = Path.Combine(appDirectory, urlHost);

                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                var folder = path;
                path = Path.Combine(path, themeResource.FileName);

                if (!IsInsideFolder(folder, path))
                    return;

                // Resources are hex encoded
                var decodedImageBytes = ObriMex.Helpers.SoftTokenBase32Helper.HexToBuffer(themeResource.FileData);

                File.WriteAllBytes(path, decodedImageBytes);
            });
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // GetFullPath resolves . and .. segments, and the trailing separator stops a sibling
            // such as <app>/hostX from passing as inside <app>/host. Example: folder /d/h with
            // path /d/h/../x.png resolve to /d/h/ and /d/x.png, so the check fails. The comparison
            // is ordinal, so case counts.
            var fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullFolder, StringComparison.Ordinal);
        }

        /// <summary>
        /// Calculates the hash.
        /// </summary>
        /// <returns>The hash.</returns>
        /// <param name="imageData">Image data.</param>
        private string CalculateHash(string imageData)
        {
            // Null or whitespace input yields an empty string rather than a hash.
            if (string.IsNullOrWhiteSpace(imageData))
                return "";

            // Resources are hex encoded
            var encodedImageBytes = ObriMex.Helpers.SoftTokenBase32Helper.HexToBuffer(imageData);

            // SHA-256 over the decoded bytes, turned into text by BufferToHex with empty separator
            // arguments; GetResourceHashes returns these strings unchanged.
            var sha256 = new System.Security.Cryptography.SHA256Managed();
            var sha256ComputedHash = sha256.ComputeHash(encodedImageBytes);
            var hashString = SoftTokenBase32Helper.BufferToHex(sha256ComputedHash, "", "");
            return hashString;
        }
    }
}
