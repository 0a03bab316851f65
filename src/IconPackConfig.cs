/*
 * Holds an icon pack's settings and declares a source-generated System.Text.Json context that
 * matches property names case-insensitively and writes indented JSON.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace TouchDial {
    public class IconPackConfig {
        /// <summary>
        /// Keeps "IconPack" when the JSON has no Type property.
        /// </summary>
        public string Type { get; set; } = "IconPack";
        public string Name { get; set; } = "";
        public int Count { get; set; }
        public List<string> Icons { get; set; } = new();
    }

    [JsonSourceGenerationOptions(WriteIndented = true, PropertyNameCaseInsensitive = true)]
    [JsonSerializable(typeof(IconPackConfig))]
    internal partial class IconPackJsonContext : JsonSerializerContext {
    }
}
