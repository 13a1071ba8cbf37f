/*
 * Json.NET request body pairing a question id with its answer, serialized under PascalCase names.
 */
using Newtonsoft.Json;

namespace ObriMex.Models
{
    public class SecretQuestionRequestModel
    {
        [JsonProperty("OrganizationQuestionSecretId")]
        public int OrganizationQuestionSecretId { get; set; }

        [JsonProperty("Answer")]
        public string Answer { get; set; }
    }
}
