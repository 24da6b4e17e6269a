using System;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace WcfNoMoreAds
{
    [ServiceContract]

    public interface IService1
    {
        /// <summary>
        /// Bare body: the JSON is the oEncrypt object itself, e.g. {"jData":"..."}, and the reply
        /// is the bare cRetEncDetails.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        /*Method for Getting the Details from the User Who Has licence Key*/
        cRetEncDetails getDetails(oEncrypt oData);

        /// <summary>
        /// WrappedRequest: the body must nest the argument under its parameter name,
        /// {"oPrm":{...}}, so renaming oPrm changes the wire format.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        /*Method for Getting Details from User, who purchased Service and got a licence key*/
        cRetUserDetails paymentDetails(oParamsPayment oPrm);
    }

    #region Y_2021_3_22 cRetEncDetails is return the SelfData by Encryption
    [DataContract]
    [Serializable]
    public class cRetEncDetails
    {
        #region class members

        /// <summary>
        /// Holds the base64 ciphertext of the JSON-serialized cRetUserDetails.
        /// </summary>
        [DataMember]
        public string resData { get; set; }
        #endregion
    }
    #endregion

    #region Y_2021_3_22 Takes jData as a parameter
    [DataContract]
    [Serializable]
    public class oEncrypt
    {
        #region class members

        [DataMember]
        public string jData { get; set; }
        #endregion
    }
    #endregion
}
