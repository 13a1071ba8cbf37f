/*
 * Json.NET mapping of a secret question with PascalCase names. ImportSequence is nullable, so an
 * absent or null value stays null, and IsValidated maps by its property name.
 */
using Newtonsoft.Json;

namespace ObriMex.Models
{
    public class SecretQuestionResponseModel
    {
        [JsonProperty("ImportSequence")]
        public int? ImportSequence { get; set; }

        [JsonProperty("OrganizationQuestionSecretId")]
        public int OrganizationQuestionSecretId { get; set; }

        [JsonProperty("Question")]
        public string Question { get; set; }

        public bool IsValidated { get; set; }
    }
}
