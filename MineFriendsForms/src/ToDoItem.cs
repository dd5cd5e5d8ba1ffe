/*
 * A to-do record serialized by Newtonsoft under lowercase JSON names. The property names differ
 * from their JSON keys: Name maps to "text" and Done maps to "complete".
 */
using Newtonsoft.Json;

namespace MineFriendsForms
{
	public class ToDoItem
	{
	    string id;

        [JsonProperty(PropertyName = "id")]
		public string ID
        {
			get { return id; }
			set { id = value; }
		}

        string text;

        /// <summary>
        /// The JSON key is "text", not "name", so renaming this attribute would break reading
        /// existing data.
        /// </summary>
        [JsonProperty(PropertyName = "text")]
		public string Name
        {
			get { return text; }
			set { text = value; }
		}

        string notes;

        [JsonProperty(PropertyName = "notes")]
		public string Notes
        {
			get { return notes; }
			set { notes = value; }
		}

        bool complete;

        [JsonProperty(PropertyName = "complete")]
		public bool Done
        {
			get { return complete; }
			set { complete = value; }
		}

	}
}
