using Newtonsoft.Json;

namespace Reliance.NET.UI.Models
{
    /// <summary>
    /// The STITO screen's settings as saved to and opened from a JSON file.
    /// </summary>
    public class StitoTabSettings
    {
        public bool IsEnabled { get; set; }
        public bool CaseSensitive { get; set; }
        public string DisableKeyword1 { get; set; }
        public string DisableKeyword2 { get; set; }
        public string DisableKeyword3 { get; set; }
        public StitoTemplate Layout1 { get; set; } = new StitoTemplate();
        public StitoTemplate Layout2 { get; set; } = new StitoTemplate();
        public StitoTemplate Layout3 { get; set; } = new StitoTemplate();

        /// <summary>
        /// Returns null for empty or "null" text; malformed JSON throws JsonException. A layout
        /// missing from the file stays an empty template, and one given as null is null.
        /// </summary>
        public static StitoTabSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<StitoTabSettings>(json);
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
