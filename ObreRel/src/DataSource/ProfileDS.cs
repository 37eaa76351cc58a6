/*
 * Sends company-profile, company-settings, password, statistics, task-check and request operations
 * to a REST backend and turns each reply into a message string or a typed list. Each method
 * creates its own MRestService, posts to one endpoint, and copies that service's fullresult into
 * this object's fullresult, so callers can inspect the last reply's status after awaiting. Every
 * method except ChangePassword first checks connectivity and throws "no internet connection" when
 * offline. ChangePassword instead sets the static MRestService.Token from the stored mobile user,
 * and may log in again and repeat its request once.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using System.Collections.Generic;
using System;
using ObreRel.Helper;
using ObreRel.Model;
using ObreRel.SQLite;
using System.Threading.Tasks;
using System.Linq;

namespace ObreRel.DataSource
{
    public class ProfileDS
    {
        /// <summary>
        /// Holds the reply status of the most recent call made through this instance and is
        /// overwritten by each method. It is set even when Success is false, but stays unchanged if
        /// the request itself throws, and is null before any call.
        /// </summary>
        public DataServiceResponse fullresult { get; set; }

        /// <summary>
        /// Posts with no body; on success it returns the Arabic and English messages joined by a
        /// newline, so "A" and "B" give "A\nB". Otherwise it returns an empty string.
        /// </summary>
        public async Task<string> RepeatedTasksCheck()
        {
            try
            {
                // When offline the exception thrown in the else branch is caught by the outer
                // catch below and rethrown to the caller.
                if (CrossConnectivity.Current.IsConnected)
                {
                    // Stays empty unless Success is true, so an empty result means the server
                    // reported failure rather than an error.
                    string ret = "";
                    using (MRestService rs = new MRestService())
                    {
                        try
                        {
                            await rs.MakePostRequestByHttpClient("api/Staff/CreateTasksNotFinished", null, true, true);
                            fullresult = rs.fullresult;
                            if (rs.fullresult.Success)
                                ret = rs.fullresult.ArabicMessage + "\n" + rs.fullresult.EnglishMessage;
                        }
                        catch (Exception ex)
                        {
                            // Wraps only the message, so the caller receives a plain Exception
                            // without the original exception type or an inner exception.
                            throw new Exception(ex.Message);
                        }
                    }
                    return ret;
                }
                else
                    throw new Exception("no internet connection");
            }
            catch (Exception ex)
            {
                // Rethrows both the offline exception and the wrapped request failure unchanged to
                // the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Returns the reply body deserialized as a JSON array of Profile when Success is true;
        /// otherwise it returns null, so callers must handle null as well as an empty list.
        /// </summary>
        public async Task<List<Profile>> GetProfile()
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    List<Profile> ret = null;
                    SQlLiteDataSource getdata = SQlLiteDataSource.SQlLiteDataSourceTon;
                    using (MRestService rs = new MRestService())
                    {
                        try
                        {
                            string response = await rs.MakePostRequestByHttpClient("api/Company/GetProfile", null, true, true);
                            fullresult = rs.fullresult;
                            if (rs.fullresult.Success)
                                ret = JsonConvert.DeserializeObject<List<Profile>>(response);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(ex.Message);
                        }
                    }
                    return ret;
                }
                else
                    throw new Exception("no internet connection");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the joined Arabic and English messages on success and an empty string otherwise.
        /// </summary>
        public async Task<string> UpdateProfile(string ArName, string OwnerName, string Logo, string email)
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    string ret = "";
                    using (MRestService rs = new MRestService())
                    {
                        try
                        {
                            // The anonymous object's member names come from the parameter names,
                            // so renaming a parameter renames that member. ArName is sent twice,
                            // once as ArName and once as CompanyName.
                            var ParamList = MRestService.SerializeContent(new
                            {
                                ArName,

                                email,
                                CompanyName= ArName,
                                OwnerName,
                                
                                Logo = Logo
                            });

                            await rs.MakePostRequestByHttpClient("api/Company/EditProfile", ParamList, true, true);
                            fullresult = rs.fullresult;
                            if (rs.fullresult.Success)
                                ret = rs.fullresult.ArabicMessage + "\n" + rs.fullresult.EnglishMessage;
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(ex.Message);
                        }
                    }
                    return ret;
                }
                else
                    throw new Exception("no internet connection");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same flow as UpdateProfile against a different endpoint, with the country, category and
        /// employee-count ids sent as integers and Daily as a boolean.
        /// </summary>
        public async Task<string> UpdateCompany(string EnName, string ArName, int contID, int catID, int numEmp, string Logo, string HRmail, bool Daily)
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    string ret = "";
                    using (MRestService rs = new MRestService())
                    {
                        try
                        {
                            var ParamList = MRestService.SerializeContent(new
                            {
                                EnName,
                                HRmail,
                                ArName,
                                contID,
                                catID,
                                numEmp,
                                Logo,
                                Daily
                            });

                            await rs.MakePostRequestByHttpClient("api/Company/EditCompanyProfile", ParamList, true, true);
                            fullresult = rs.fullresult;
                            if (rs.fullresult.Success)
                                ret = rs.fullresult.ArabicMessage + "\n" + rs.fullresult.EnglishMessage;
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(ex.Message);
                        }
                    }
                    return ret;
                }
                else
                    throw new Exception("no internet connection");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Unlike the other methods, this one does not check connectivity and does not rewrap
        /// request exceptions. It returns the ArabicMessage read from the raw reply whether the
        /// change succeeded or not.
        /// </summary>
        public async Task<string> ChangePassword(string NewPassword,string oldpass)
        {
            try
            {
                string ret = "";
                SQlLiteDataSource getdata = SQlLiteDataSource.SQlLiteDataSourceTon;
                // MRestService.Token is static, so this assignment uses the stored user's access
                // token for this request and any other service instance created afterwards.
                MRestService.Token = Utilities.SQlLiteMobileUser.AccessToken;
                using (MRestService rs = new MRestService())
                {
                    string response = await rs.MakePostRequestByHttpClient("api/Company/ChangePassword", MRestService.SerializeContent(new { NewPassword,oldpass}), true, true);
                    fullresult = rs.fullresult;
                    // A failed response containing "404" is treated as an expired token: log in
                    // again, store the new token, then repeat the same request once. Any other
                    // response returns its ArabicMessage directly.
                    if (!rs.fullresult.Success && response.Contains("404"))
                    {
                        // Logs in again with the phone number and password stored for the mobile
                        // user.
                        var login = await rs.LogIn(Utilities.SQlLiteMobileUser.PhoneNumber, Utilities.SQlLiteMobileUser.StrPassword);
                        // The success check and the new token come from the login's result.
                        if (login.Result.Count > 0)
                        {
                            // Writes the fresh token into the stored user and persists it, so
                            // later calls and later app sessions use it instead of the old one.
                            var muser = Utilities.SQlLiteMobileUser;
                            muser.AccessToken = login.Result[0].AccessToken;
                            getdata.UpdateMobileuser(muser);
                        }
                        // The retry happens exactly once, even when the login returned no entries
                        // and no new token was stored.
                        MRestService.Token = Utilities.SQlLiteMobileUser.AccessToken;
                        response = await rs.MakePostRequestByHttpClient("api/Company/ChangePassword", MRestService.SerializeContent(new { NewPassword ,  oldpass }), true, true);
                        fullresult = rs.fullresult;
                        // The retry's message is returned even if the retry also fails, and there
                        // is no further attempt.
                        ret = new DynamicData(response).ArabicMessage;
                    }
                    else
                        ret = new DynamicData(response).ArabicMessage;
                }
                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the order-state list deserialized from the reply when Success is true, and null
        /// otherwise.
        /// </summary>
        public async Task<List<OrderInfo>> GetStatistics()
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    List<OrderInfo> ret = null;
                    SQlLiteDataSource getdata = SQlLiteDataSource.SQlLiteDataSourceTon;
                    using (MRestService rs = new MRestService())
                    {
                        try
                        {
                            string response = await rs.MakePostRequestByHttpClient("api/order/GetOrderStateForOwner", null, true, true);
                            fullresult = rs.fullresult;
                            if (rs.fullresult.Success)
                                ret = JsonConvert.DeserializeObject<List<OrderInfo>>(response);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(ex.Message);
                        }
                    }
                    return ret;
                }
                else
                    throw new Exception("no internet connection");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Posts the company, contact and package details together with compid. On success it
        /// returns the joined Arabic and English messages; otherwise it returns an empty string.
        /// </summary>
        public async Task<string> SendRequest(string Encom, string Arcom, string EnName, string ArName, int contID, int catID, int pacID, int numEmp, string Phone, string HRmail, string notes, int compid)
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    string ret = "";
                    using (MRestService rs = new MRestService())
                    {
                        try
                        {
                            // As in the other payloads, the member names are taken from the
                            // parameter names, so compid, pacID and Phone are sent under exactly
                            // those names.
                            var ParamList = MRestService.SerializeContent(new
                            {
                                compid,
                                Arcom,
                                Encom,
                                ArName,
                                notes,
                                EnName,
                                HRmail,
                                pacID,
                                contID,
                                catID,
                                numEmp,
                                Phone,
                            });

                            await rs.MakePostRequestByHttpClient("api/AddRequest", ParamList, true, true);
                            fullresult = rs.fullresult;
                            if (rs.fullresult.Success)
                                ret = rs.fullresult.ArabicMessage + "\n" + rs.fullresult.EnglishMessage;
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(ex.Message);
                        }
                    }
                    return ret;
                }
                else
                    throw new Exception("no internet connection");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
