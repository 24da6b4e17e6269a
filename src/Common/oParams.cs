/*
 * Request contract naming a user by id, email and MAC address; every member is serialized,
 * including zero and null values.
 */
using System;
using System.Web;
using System.Runtime.Serialization;


namespace WcfNoMoreAds
{
    [Serializable]
    [DataContract]
    public class oParams
    {
        [DataMember]
        public int userid { get; set; }
        
        [DataMember]
        public string email { get; set; }

        [DataMember]
        public string mac_address { get; set; }

    }
}
