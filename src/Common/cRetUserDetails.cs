/*
 * Carries a reply to a client: a response code and detail, the user's identity fields, and a set
 * of P-prefixed order fields, all serialized through the DataContract serializer. Most members
 * leave themselves out of the output when they hold their default value, so a reply carries only
 * the fields that were set.
 */
using System;
using System.Web;
using System.Runtime.Serialization;
using System.ServiceModel;


namespace WcfNoMoreAds
{
    [Serializable]
    [DataContract]
    public class cRetUserDetails
    {
         /// <summary>
         /// EmitDefaultValue = false drops a member holding 0 or null from the serialized output,
         /// so a RespEnum of 0 is absent from the reply rather than sent as 0.
         /// </summary>
         [DataMember(EmitDefaultValue = false)]
         public int RespEnum { get; set; }
         [DataMember(EmitDefaultValue = false)]
         public string RespDetail { get; set; }
        
         [DataMember(EmitDefaultValue = false)]
         public int userid { get; set; }
         [DataMember(EmitDefaultValue = false)]
         public string email { get; set; }
        
         [DataMember(EmitDefaultValue = false)]
         public string mac_address { get; set; }
         [DataMember(EmitDefaultValue = false)]
         public long dtAddDate { get; set; }

         [DataMember(EmitDefaultValue = false)]
         public string adddate { get; set; }

         [DataMember(EmitDefaultValue = false)]
         public int POrderId { get; set; }
         [DataMember(EmitDefaultValue = false)]
         public string PCheckoutId { get; set; }
         [DataMember(EmitDefaultValue = false)]
         public string PPlanId { get; set; }
         [DataMember(EmitDefaultValue = false)]
         public string PCustomerEmail { get; set; }
         [DataMember(EmitDefaultValue = false)]
         public string PCountryCode { get; set; }
         [DataMember(EmitDefaultValue = false)]
         public string POrderDate { get; set; }
         [DataMember(EmitDefaultValue = false)]
         public string PNextCheckDate { get; set; }
         [DataMember(EmitDefaultValue = false)]
         public int PGatewayId { get; set; }
            [DataMember(EmitDefaultValue = false)]
         public string PLicenceKey { get; set; }


            /// <summary>
            /// Unlike the members above, these two are always emitted, so a client sees PIsTrial
            /// and PIsTest even when they are 0.
            /// </summary>
            [DataMember]
            public int PIsTrial { get; set; }
         [DataMember]
         public int PIsTest { get; set; }
    }
}
