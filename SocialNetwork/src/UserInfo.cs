/*
 * JSON data class for a user's name parts and profile link; each DataMember name gives the JSON
 * key that fills the property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;

namespace SocialNetwork
{
    /// <summary>
    /// UserInfo DataContract for Json parse.
    /// </summary>
    [DataContract]
    public class UserInfo
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "first_name")]
        public string FirstName { get; set; }

        [DataMember(Name = "last_name")]
        public string LastName { get; set; }

        [DataMember(Name = "link")]
        public string Link { get; set; }
    }
}
