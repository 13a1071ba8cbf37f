/*
 * Two theme data shapes: a SQLite row in table "Theme" keyed by a Guid Id, and a response that
 * carries one parsed resource name, its raw data and any app-string pairs.
 */
using System;
using SQLite;

namespace ObriMex.Theming
{
    [Table("Theme")]
    public class ThemeResourceModel
    {
        [PrimaryKey, NotNull]
        public Guid Id { get; set; }
        public string EnrolUrl { get; set; }
        public string FileName { get; set; }
        public string Hash { get; set; }
    }


    public class ThemeResourceResponse
    {
        public ThemeResourceResponse()
        {
            // The list starts empty so callers need no null check; ThemeParser fills it only for
            // the app-strings file.
            AppStrings = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
        }
        public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> AppStrings { get; set; }
        public string FileName { get; set; } 
        public string FileData { get;  set; } 
    }
}
