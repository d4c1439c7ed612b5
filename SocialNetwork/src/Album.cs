/*
 * Data classes for album, photo, owner and activity records read from JSON. Each DataMember name
 * gives the JSON key that fills the property, so a C# name can differ from its key; the classes
 * hold no logic and share only the From owner type.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SocialNetwork
{
    /// <summary>
    /// From is a json translate DataContract.
    /// </summary>
    [DataContract]
    public class From
    {
        /// <summary>
        /// Owner record nested in both Album and Photo under their "from" key.
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "id")]
        public string Id { get; set; }
    }

    /// <summary>
    /// Albums is a json translate object.
    /// </summary>
    public class Albums
    {
        /// <summary>
        /// Wrapper holding the list of albums under the name data.
        /// </summary>
        public List<Album> data { get; set; }
    }

    /// <summary>
    /// Album is a json translate DataContract.
    /// </summary>
    [DataContract]
    public class Album
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "from")]
        public From From { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        /// <summary>
        /// A key missing from the JSON leaves Count at 0.
        /// </summary>
        [DataMember(Name = "count")]
        public int Count { get; set; }

        [DataMember(Name = "link")]
        public string Link { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Times stay as the raw JSON strings; nothing here parses them into DateTime.
        /// </summary>
        [DataMember(Name = "created_time")]
        public string CreatedTime { get; set; }

        [DataMember(Name = "updated_time")]
        public string UpdatedTime { get; set; }
    }

    public class Photos
    {
        /// <summary>
        /// Wrapper holding the list of photos under the name data, like Albums.
        /// </summary>
        public List<Photo> data { get; set; }
    }

    /// <summary>
    /// Photo is a json translate DataContract.
    /// </summary>
    [DataContract]
    public class Photo
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "from")]
        public From From { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Size, Height and Width are ints, so absent keys leave them at 0.
        /// </summary>
        [DataMember(Name = "size")]
        public int Size { get; set; }

        /// <summary>
        /// Picture and Source are kept as plain strings, not Uri objects.
        /// </summary>
        [DataMember(Name = "picture")]
        public string Picture { get; set; }

        [DataMember(Name = "source")]
        public string Source { get; set; }

        [DataMember(Name = "link")]
        public string Link { get; set; }

        [DataMember(Name = "height")]
        public int Height { get; set; }

        [DataMember(Name = "width")]
        public int Width { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }
        
        [DataMember(Name = "created_time")]
        public string CreatedTime { get; set; }

        [DataMember(Name = "updated_time")]
        public string UpdatedTime { get; set; }
    }

    /// <summary>
    /// SkyDriveActivity is a json translate object.
    /// </summary>
    public class SkyDriveActivity
    {
        [DataMember(Name = "message")]
        public int Message { set; get; }

        [DataMember(Name = "link")]
        public string Link { set; get; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "picture")]
        public string Picture { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}
