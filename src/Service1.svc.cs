/*
 * Serves two JSON operations that share a result type, cRetUserDetails, whose code and text start
 * as BAD_REQUEST and are overwritten on each outcome. getDetails receives an encrypted JSON
 * payload, decrypts it with the configured key, finds an active user by email and MAC address,
 * attaches that user's latest payment and returns the whole result encrypted again. paymentDetails
 * receives a plain request, finds or creates the user, and inserts a payment row unless the same
 * order already has one for the same next-check day. Requests, responses and exceptions are all
 * written through cLog, and helper methods handle encryption of replies, Unix time, and client IP
 * and country lookup.
 */
using ralmeRo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace WcfNoMoreAds
{
    public class Service1 : IService1
    {
        /// <summary>
        /// These numbers travel only as RespEnum in the response body; nothing here sets the HTTP
        /// status, and DUPLICATE is the code sent for an already recorded payment.
        /// </summary>
        public enum ResultCodes
        {
            SUCCESS = 200,
            INTERNAL_ERROR = 500,
            BAD_REQUEST = 400,
            DUPLICATE = 404,
            MACADDRESS_REQUIRED = 1001,
            EMAIL_REQUIRED = 1002,
            INCORRECT_EMAIL_MACADDRESS = 1003
        }

        //get the app config key from the app.config file
        private static string _key = ConfigurationManager.AppSettings["_ENKEY"].ToString();

        #region Y_2021_3_22 Method to get the details from the License Login Details
        /// <summary>
        /// Every path, including the catch, returns through encryptReturnOutput, so the caller
        /// always gets a cRetEncDetails whose resData decrypts to a serialized cRetUserDetails.
        /// </summary>
        public cRetEncDetails getDetails(oEncrypt oData)
        {
            oParams oPrm = null;
            cLog oLog = new cLog();
            cRetUserDetails oResult = null;
            CryptographyHelper cHelper = null;

            try
            {
                oResult = new cRetUserDetails();
                // The same key string serves as both key and IV, so its UTF-8 bytes must be
                // exactly 16 long to fit the 128-bit block size the IV needs; any other length
                // throws inside the try and the caller gets INTERNAL_ERROR.
                cHelper = new CryptographyHelper(_key, _key);
                string jsonData = cHelper.DecryptText(oData.jData);
                // Bad Base64, a wrong key or JSON that does not fit oParams all throw here and end
                // in the catch; a payload of JSON null leaves oPrm null, and the email check then
                // throws into the same catch.
                oPrm = JsonConvert.DeserializeObject<oParams>(jsonData);
                oResult.RespEnum = Convert.ToInt32(ResultCodes.BAD_REQUEST);
                oResult.RespDetail = ResultCodes.BAD_REQUEST.ToString();

                oLog.WriteLogFile(string.Format("{0} \t {1}:getDetails(): Marking for: {2}", DateTime.Now, this, JsonConvert.SerializeObject(oPrm)));


                if (string.IsNullOrEmpty(oPrm.email))
                {
                    oResult.RespDetail = "Email Required";
                    oResult.RespEnum = Convert.ToInt32(ResultCodes.EMAIL_REQUIRED);
                    return encryptReturnOutput(oResult);
                }
                // The test account is exempt from the MAC requirement; every other email needs a
                // non-empty MAC address.
                if (oPrm.email != "tester@mail.example" && string.IsNullOrEmpty(oPrm.mac_address)) //test account
                {
                    oResult.RespDetail = "Mac Address Required";
                    oResult.RespEnum = Convert.ToInt32(ResultCodes.MACADDRESS_REQUIRED);
                    return encryptReturnOutput(oResult);
                }
                #region check email and mac address

                using (NoMoreAdsEntities ent = new NoMoreAdsEntities())
                {
                    List<user> oMod = null;
                    if (oPrm.email == "tester@mail.example") //email is for testing,if email is this it won't check with mac address and Adss Plus Code
                    {
                        // For the test account only the email is matched, so its MAC address and
                        // isactive flag are ignored.
                        oMod = (from d in ent.users where d.email == oPrm.email select d).ToList();
                    }
                    else
                    {
                        // A normal login needs all three to match: email, mac_address, and
                        // isactive equal to 1.
                        oMod = (from d in ent.users where d.email == oPrm.email && d.mac_address == oPrm.mac_address && d.isactive == 1 select d).ToList();
                    }
                    // With several matching rows the first one returned is used; the query has no
                    // ordering, so the database decides which one comes first.
                    if (oMod.Count > 0)
                    {
                        oResult.RespDetail = "Successful";
                        oResult.RespEnum = Convert.ToInt32(ResultCodes.SUCCESS);
                        oPrm.userid = oMod[0].userid;
                        oResult.email = oMod[0].email;
                        oResult.mac_address = oMod[0].mac_address;
                        // The stored add_date is turned into seconds since the epoch by
                        // ToUnixTime; rows created by paymentDetails hold UtcNow, so for them this
                        // is UTC-based Unix time.
                        oResult.dtAddDate = ToUnixTime(Convert.ToDateTime(oMod[0].add_date));
                        // The format uses a 12-hour clock with the current culture's AM/PM
                        // designators.
                        oResult.adddate = Convert.ToDateTime(oMod[0].add_date).ToString("yyyy-MM-dd h:mm:ss tt");
                        oResult.userid = oMod[0].userid;

                        // The user's latest payment is the one with the highest paymentid. Null
                        // columns in it become 0 through Convert.ToInt32, and DateTime.MinValue
                        // through Convert.ToDateTime, which formats as "0001-01-01 12:00:00 AM".
                        var oMod1 = ent.payment_details.OrderByDescending(d => d.paymentid).Where(d => d.userid == oPrm.userid).FirstOrDefault();
                        if (oMod1 != null)
                        {
                            oResult.POrderId = Convert.ToInt32(oMod1.OrderId);
                            oResult.PCheckoutId = oMod1.CheckoutId;
                            oResult.PPlanId = oMod1.PlanId;
                            oResult.PCustomerEmail = oMod1.CustomerEmail;
                            oResult.PCountryCode = oMod1.CountryCode;
                            oResult.POrderDate = Convert.ToDateTime(oMod1.OrderDate).ToString("yyyy-MM-dd h:mm:ss tt");
                            oResult.PNextCheckDate = Convert.ToDateTime(oMod1.NextCheckDate).ToString("yyyy-MM-dd h:mm:ss tt");
                            oResult.PGatewayId = Convert.ToInt32(oMod1.gatewayid);
                            oResult.PLicenceKey = oMod1.LicenceKey;
                            oResult.PIsTest = oMod1.IsTest;
                            oResult.PIsTrial = oMod1.IsTrial;
                        }
                        return encryptReturnOutput(oResult);
                    }
                    oResult.RespDetail = "Wrong Email and Mac Address";
                    oResult.RespEnum = Convert.ToInt32(ResultCodes.INCORRECT_EMAIL_MACADDRESS);
                    return encryptReturnOutput(oResult);
                }
                #endregion

            }
            catch (Exception ex)
            {
                oLog.WriteLogFile(string.Format("getDetails()| error:{0}", ex.ToString()));
                oResult.RespDetail = "Internal Error";
                oResult.RespEnum = Convert.ToInt32(ResultCodes.INTERNAL_ERROR);
                return encryptReturnOutput(oResult);
            }
            finally
            {
                // Clearing locals here does not change the reply, which was already computed
                // before finally runs.
                oLog = null; oPrm = null;
            }
        }
        #endregion

        #region Y_2021_3_22 Method to get the details from the Payment Details

        /// <summary>
        /// Unlike getDetails, this takes a wrapped plain-JSON request and returns an unencrypted
        /// result.
        /// </summary>
        public cRetUserDetails paymentDetails(oParamsPayment oPrm)
        {
            user oNewUser = null;
            cLog oLog = new cLog();
            cRetUserDetails oResult = null;
            payment_details oMod = null;

            try
            {
                oMod = new payment_details();
                oNewUser = new user();
                oResult = new cRetUserDetails();
                oResult.RespEnum = Convert.ToInt32(ResultCodes.BAD_REQUEST);
                oResult.RespDetail = ResultCodes.BAD_REQUEST.ToString();
                oLog.WriteLogFile(string.Format("{0} \t {1}:paymentDetails(): Marking for: {2}", DateTime.Now, this, JsonConvert.SerializeObject(oPrm)));

                // Only the email is required; an empty MAC address is accepted and stored as
                // given.
                if (string.IsNullOrEmpty(oPrm.CustomerEmail))
                {
                    oResult.RespDetail = "Email is Required";
                    oResult.RespEnum = Convert.ToInt32(ResultCodes.EMAIL_REQUIRED);
                    return oResult;
                }

                #region Insert Payment Details
                using (NoMoreAdsEntities ent = new NoMoreAdsEntities())
                {

                    // A userid of 0 means the caller does not know the user. The code reuses a row
                    // with the same email and MAC address, whatever its isactive value, and
                    // creates a new user otherwise.
                    if (oPrm.userid == 0) //if userid =0 then it goes for inserting userdetails to userdb and getting userid to Payment
                    {
                        var oUser = (from d in ent.users where d.email == oPrm.CustomerEmail && d.mac_address == oPrm.mac_address select d).FirstOrDefault();
                        if (oUser != null)
                        {
                            oPrm.userid = oUser.userid;
                        }
                        else
                        {
                            var countrycode = "";
                            var countryid = 0;
                            // GetClientIPAddress returns an empty string, not null, when no
                            // address is found, so this branch still runs. getCountry returns an
                            // empty code on any failure, and countryid then stays 0 because no
                            // country row matches.
                            string ipAddress = GetClientIPAddress();
                            if (ipAddress != null)
                            {
                                countrycode = getCountry(ipAddress);
                                var oList = ent.ip2nationCountries.Where(d => d.code == countrycode).ToList();
                                if (oList.Count > 0)
                                {
                                    countryid = oList[0].countryid;
                                }
                            }
                            oNewUser.email = oPrm.CustomerEmail;
                            oNewUser.mac_address = oPrm.mac_address;
                            oNewUser.isactive = 1;
                            oNewUser.add_date = DateTime.UtcNow;
                            oNewUser.countryid = countryid;
                            ent.users.Add(oNewUser);
                            // Saving here makes the database assign the new userid before the
                            // payment row below refers to it.
                            ent.SaveChanges();
                            oPrm.userid = oNewUser.userid;
                        }
                    }

                    bool bRes = true;
                    // Duplicate detection only looks at the latest payment for this user and
                    // OrderId.
                    var oMod1 = ent.payment_details.OrderByDescending(d => d.paymentid).Where(d => d.userid == oPrm.userid && d.OrderId == oPrm.OrderId).FirstOrDefault();
                    if (oMod1 != null)
                    {
                        // Only the calendar day is compared: the same day with a different time
                        // counts as a duplicate, and any other day inserts a new row for the same
                        // order. The request date is a string parsed with the current culture;
                        // text it cannot parse throws into the catch.
                        if (Convert.ToDateTime(oMod1.NextCheckDate).ToString("yyyy-MM-dd") == Convert.ToDateTime(oPrm.NextCheckDate).ToString("yyyy-MM-dd")) //if it has same date it won't update with Mod1.NextcheckDate
                        {
                            bRes = false;
                        }
                    }
                    if (bRes)
                    {
                        oResult.RespDetail = "Update Successful";
                        oResult.RespEnum = Convert.ToInt32(ResultCodes.SUCCESS);
                        oMod.LicenceKey = oPrm.LicenceKey;
                        // On a renewal, the latest non-empty key already stored for this user
                        // replaces the incoming one; if none exists, the incoming key is kept.
                        if (oPrm.IsRenewal == 1) //on renewal the last stored licence key is reused
                        {
                            var oMod2 = ent.payment_details.OrderByDescending(d => d.paymentid).Where(d => d.userid == oPrm.userid && d.LicenceKey != null).FirstOrDefault();
                            if (oMod2 != null && !string.IsNullOrEmpty(oMod2.LicenceKey))
                            {
                                oMod.LicenceKey = oMod2.LicenceKey;
                            }
                        }
                        #region parse the order date and the next check date
                        var dtOrderDate = DateTime.MinValue;
                        // Text that cannot be parsed leaves the column null instead of failing the
                        // insert.
                        if (DateTime.TryParse(oPrm.OrderDate, out dtOrderDate))
                        {
                            oMod.OrderDate = dtOrderDate;
                        }
                        var dtNCheckDate = DateTime.MinValue;
                        if (DateTime.TryParse(oPrm.NextCheckDate, out dtNCheckDate))
                        {
                            oMod.NextCheckDate = dtNCheckDate;
                        }
                        #endregion
                        oMod.userid = oPrm.userid;
                        oMod.CheckoutId = oPrm.CheckoutId;
                        oMod.PlanId = oPrm.PlanId;
                        oMod.OrderId = oPrm.OrderId;
                        oMod.CustomerEmail = oPrm.CustomerEmail;
                        oMod.CountryCode = oPrm.CountryCode;
                        oMod.gatewayid = oPrm.gatewayid;
                        oMod.source = oPrm.source;
                        oMod.campaign = oPrm.campaign;
                        oMod.medium = oPrm.medium;
                        oMod.pixel = oPrm.pixel;
                        oMod.IsTest = oPrm.IsTest;
                        oMod.IsTrial = oPrm.IsTrial;
                        oMod.IsRenewal = oPrm.IsRenewal;
                        oMod.tid = oPrm.tid;
                        oMod.pubid = oPrm.pubid;
                        ent.payment_details.Add(oMod);
                        // The new paymentid comes from the database; the next duplicate check and
                        // getDetails both take the highest paymentid as the latest row.
                        ent.SaveChanges();
                        oResult.userid = oPrm.userid;
                        oResult.email = oPrm.CustomerEmail;
                        oResult.mac_address = oPrm.mac_address;
                        // The reply repeats the request values, so PLicenceKey shows the incoming
                        // key even when a renewal stored an earlier key above.
                        oResult.POrderId = oPrm.OrderId;
                        oResult.PCheckoutId = oPrm.CheckoutId;
                        oResult.PPlanId = oPrm.PlanId;
                        oResult.PCustomerEmail = oPrm.CustomerEmail;
                        oResult.PCountryCode = oPrm.CountryCode;
                        // Unlike the TryParse above, this conversion throws on text it cannot
                        // parse. That happens after SaveChanges, so the row stays saved while the
                        // catch replies INTERNAL_ERROR.
                        oResult.POrderDate = Convert.ToDateTime(oPrm.OrderDate).ToString("yyyy-MM-dd h:mm:ss tt");
                        oResult.PNextCheckDate = Convert.ToDateTime(oPrm.NextCheckDate).ToString("yyyy-MM-dd h:mm:ss tt");
                        oResult.PGatewayId = oPrm.gatewayid;
                        oResult.PLicenceKey = oPrm.LicenceKey;
                        return oResult;
                    }
                    oResult.RespDetail = "Payment already exist";
                    oResult.RespEnum = Convert.ToInt32(ResultCodes.DUPLICATE);
                    return oResult;
                }
                #endregion
            }
            catch (Exception ex)
            {
                oLog.WriteLogFile(string.Format("paymentDetails()| error:{0}", ex.ToString()));
                oResult.RespDetail = "Internal Error";
                oResult.RespEnum = Convert.ToInt32(ResultCodes.INTERNAL_ERROR);
                return oResult;
            }
            finally
            {
                oLog = null; oPrm = null; oNewUser = null; oMod = null;
            }

        }

        #endregion

        #region Y_2021_3_22 Used for Post anonymous class and return encrypted String, Takes parameter cRetUserDetails reslut as a object and convert into json string
        /// <summary>
        /// Logs the plain JSON reply, then encrypts the same JSON with the shared key into resData.
        /// </summary>
        public cRetEncDetails encryptReturnOutput(cRetUserDetails oReturn)
        {
            cRetEncDetails oResult = new cRetEncDetails();
            CryptographyHelper cHelper = new CryptographyHelper(_key, _key);
            cLog oLog = new cLog();

            try
            {
                oLog.WriteLogFile(string.Format("{0} \t {1}:encryptReturnOutput(): Response: {2}", DateTime.Now, this, JsonConvert.SerializeObject(oReturn)));
                oResult.resData = cHelper.EncryptText(JsonConvert.SerializeObject(oReturn));
                return oResult;
            }
            catch (Exception ex)
            {
                oLog.WriteLogFile(string.Format("encryptReturnOutput()| error:{0}", ex.ToString()));
                // On failure the exception text is encrypted in place of JSON, so the client
                // decrypts plain text; if this encryption throws as well, the exception leaves the
                // method.
                oResult.resData = cHelper.EncryptText(ex.ToString());
                return oResult;
            }
            finally
            {
                // Setting oResult to null here does not affect the caller, because the return
                // value was already taken.
                oResult = null; cHelper = null; oLog = null; oReturn = null;
            }
        }
        #endregion

        #region Y_2021_3_22 Converting a datetime to Unixtime
        //covert a datatime to unix time
        public long ToUnixTime(DateTime dt)
        {
            cLog oLog = new cLog();
            try
            {
                // DateTime subtraction ignores Kind, so dt's clock is used as stored. A value one
                // day after the epoch gives 86400, values before the epoch give negative seconds,
                // and the cast drops fractional seconds.
                var timeSpan = (dt - new DateTime(1970, 1, 1, 0, 0, 0));
                return (long)timeSpan.TotalSeconds;
            }
            catch (Exception ex)
            {
                oLog.WriteLogFile(string.Format("ToUnixTime()| error{0}", ex.ToString()));
                return 0;
            }
        }
        #endregion

        #region Y_2021_3_22 For GetCountry Based on their IP with the help of their IP in the server
        /// <summary>
        /// Builds the request URL from the PriceUrl setting, the IP and a fixed suffix, and reads
        /// the ccode field from the JSON reply. Any network or parse failure is logged, and the
        /// method returns an empty string.
        /// </summary>
        public string getCountry(string ip)
        {
            cLog oLog = new cLog();
            string countryCode = string.Empty;
            PriceParams pMod = null;
            try
            {
                pMod = new PriceParams();
                string sPriceUrl = ConfigurationManager.AppSettings["PriceUrl"].ToString();
                using (System.Net.WebClient webClient = new System.Net.WebClient())
                {
                    sPriceUrl = string.Format("{0}{1}/46", sPriceUrl, ip);
                    string json = webClient.DownloadString(sPriceUrl);
                    pMod = JsonConvert.DeserializeObject<PriceParams>(json);
                    if (pMod != null && !string.IsNullOrEmpty(pMod.ccode))
                    {
                        // Lowercased because paymentDetails compares it with
                        // ip2nationCountries.code.
                        countryCode = pMod.ccode.ToLower();
                    }
                }
            }
            catch (Exception ex)
            {
                oLog.WriteLogFile(string.Format("common_getCountry()| error{0}", ex.ToString()));
            }
            finally
            {
                oLog = null;
            }
            return countryCode;
        }
        #endregion

        #region Y_2021_3_22 To get the Ip Address of the calling client
        //used to get the client's ip address
        public string GetClientIPAddress()
        {
            cLog oLog = new cLog();
            string ipAddress = "";
            try
            {
                // Outside a WCF call OperationContext.Current is null, so this throws, and the
                // catch leaves the empty string; inside a call the address is that of the
                // immediate peer, which behind a proxy is the proxy's address.
                MessageProperties properties = OperationContext.Current.IncomingMessageProperties;
                RemoteEndpointMessageProperty endpointProperty = properties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
                if (endpointProperty != null)
                {
                    ipAddress = endpointProperty.Address;
                }
            }
            catch (Exception ex)
            {
                oLog.WriteLogFile(string.Format("GetClientIPAddress()| error:{0}", ex.ToString()));
            }
            return ipAddress;
        }
        #endregion
    }
}
