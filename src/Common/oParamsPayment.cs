/*
 * Request contract carrying a payment or order record for a user and device, along with gateway,
 * licence and campaign fields and integer flags. No member sets EmitDefaultValue, so every member
 * is serialized even when it is 0 or null.
 */
using System;
using System.Web;
using System.Runtime.Serialization;


namespace WcfNoMoreAds
{
     [Serializable]
    [DataContract]
    public class oParamsPayment
    {

        [DataMember]
        public int userid { get; set; }


        [DataMember]
        public int dvid { get; set; }

        [DataMember]
        public string mac_address { get; set; }

        /// <summary>
        /// OrderId and gatewayid are ints, so a value that is not supplied reads as 0, while the
        /// string members read as null.
        /// </summary>
        [DataMember]
        public int OrderId { get; set; }
        [DataMember]
        public string CheckoutId { get; set; }
        [DataMember]
        public string PlanId { get; set; }
        [DataMember]
        public string CustomerEmail { get; set; }
        [DataMember]
        public string CountryCode { get; set; }
        [DataMember]
        public string OrderDate { get; set; }
        [DataMember]
        public string NextCheckDate { get; set; }
        [DataMember]
        public int gatewayid { get; set; }
        [DataMember]
        public string LicenceKey { get; set; }

        [DataMember]
        public string source { get; set; }
        [DataMember]
        public string campaign { get; set; }
        [DataMember]
        public string pixel { get; set; }
        [DataMember]
        public string medium { get; set; }

        /// <summary>
        /// These flags are ints rather than bools, so the contract carries whatever integer the
        /// caller sends, and a flag that is not sent arrives as 0.
        /// </summary>
        [DataMember]
        public int IsTrial { get; set; }
        [DataMember]
        public int IsTest { get; set; }

        [DataMember]
        public int IsRenewal { get; set; }
        [DataMember]
        public string pubid { get; set; }
        [DataMember]
        public string tid { get; set; }




    }
}
