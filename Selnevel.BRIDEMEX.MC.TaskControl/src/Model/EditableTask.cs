/*
 * Defines two JSON shapes for a task definition. EditableTask carries a kind, a localization key
 * and a function next to the shared descriptive fields. EditableTaskDto drops those three and adds
 * a title with its category. Both use the same JSON keys for their shared properties, so one JSON
 * document can be read as either type, since Newtonsoft ignores unknown keys by default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Selnevel.BRIDEMEX.MC.TaskControl.Model
{
    
    public class EditableTask
    {
        public enum TaskType { Instantiable, BuiltIn, Internal, Node, OneTime };

        /// <summary>
        /// Type is read and written as the enum name, for example "BuiltIn", not as its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(PropertyName = "type")]
        public TaskType Type { get; set; }

        [JsonProperty(PropertyName = "ownerClass")]
        public string OwnerClass { get; set; }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "l10n")] 
        public string L10N { get; set; }

        [JsonProperty(PropertyName = "path")]
        public string Path { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Reads as false when the key is absent, because a bool defaults to false.
        /// </summary>
        [JsonProperty(PropertyName = "batchable")]
        public bool Batchable { get; set; }

        [JsonProperty(PropertyName = "function")]
        public string Function { get; set; }
    }

    // Note: all of "editable" task have the same property keys with EditableTask
    public class EditableTaskDto
    {
        [JsonProperty(PropertyName = "ownerClass")]
        public string OwnerClass { get; set; }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "titleWithCategory")]
        public string TitleWithCategory { get; set; }

        [JsonProperty(PropertyName = "path")]
        public string Path { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "batchable")]
        public bool Batchable { get; set; }
    }
}
