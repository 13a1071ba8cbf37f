/*
 * Json.NET mapping for an organization's secret question using camelCase names. IsValidated and
 * AnswerInput carry no JsonProperty attribute, so Json.NET maps them under their own property
 * names.
 */
using Newtonsoft.Json;

namespace ObriMex.Models
{
    public class OrganizationQuestion
    {
        [JsonProperty("organizationQuestionSecretId")]
        public int OrganizationQuestionSecretId { get; set; }

        [JsonProperty("organizationId")]
        public int OrganizationId { get; set; }

        [JsonProperty("importSequence")]
        public int ImportSequence { get; set; }

        [JsonProperty("question")]
        public string Question { get; set; }

        [JsonProperty("modifiedBy")]
        public string ModifiedBy { get; set; }

        [JsonProperty("readOnly")]
        public bool ReadOnly { get; set; }

        public bool IsValidated { get; set; }

        public string AnswerInput { get; set; } // bind to answer
    }
}
