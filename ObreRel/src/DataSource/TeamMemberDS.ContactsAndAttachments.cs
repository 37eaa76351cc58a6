/*
 * Fetches team contacts, attachments, leave balances and to-do items from a REST backend. For
 * contacts and attachments it also mirrors the server list into the local SQLite store. Each
 * method opens its own MRestService in a using block, posts to an "api/..." endpoint, and copies
 * the service's fullresult onto the shared fullresult field so callers can read success and
 * messages afterwards. The JSON body is deserialized with Newtonsoft only when fullresult.Success
 * is true. The sync methods upsert each returned item through the SQlLiteDataSourceTon singleton,
 * then delete local rows whose IDs the server did not send.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObreRel.Helper;
using ObreRel.Model;

using ObreRel.SQLite;

namespace ObreRel.DataSource
{
    public partial class TeamMemberDS
    {
        /// <summary>
        /// Posts to the dashboard endpoint with no body and retries once after a token refresh when
        /// the response text contains "404". The response is never deserialized and nothing is
        /// added to listofItems, so every path returns an empty collection.
        /// </summary>
        public async Task<ObservableCollection<UserContact>> GetContactsList()
        {
            try
            {
                using (MRestService restService = new MRestService())
                {
                    SQlLiteDataSource _DBContext = SQlLiteDataSource.SQlLiteDataSourceTon;
                    ObservableCollection<UserContact> listofItems = new ObservableCollection<UserContact>();


                    var result = await restService.MakePostRequestByHttpClient("api/Stuff/DashBoard", null);

                    // fullresult is taken from the first request only; the retry below does not
                    // update it, so callers see the pre-refresh outcome.
                    fullresult = restService.fullresult;

                    // This is a substring test on the whole response text, so "404" appearing
                    // anywhere in the content also triggers the refresh and retry.
                    if (result.Contains("404"))
                    {
                        await restService.RefreshToken();

                        result = await restService.MakePostRequestByHttpClient("api/Stuff/DashBoard", null);


                    }
                    else
                    {
                        return listofItems;

                    }

                    return listofItems;

                }
            }
            catch(Exception ex)
            { throw new Exception(ex.Message); }
        }
        /// <summary>
        /// Downloads the full team list (page 0), syncs it into local SQLite and returns it. The
        /// method returns null when the server reports failure. It throws when the device is
        /// offline.
        /// </summary>
        public async Task<List<UserContact>> GetAllTeamMember()
        {

                if (CrossConnectivity.Current.IsConnected == true)
                {
                    using (MRestService restService = new MRestService())
                    {


                        try
                        {
                            SQlLiteDataSource _DBContext = SQlLiteDataSource.SQlLiteDataSourceTon;

                            var result = await restService.MakePostRequestByHttpClient("api/Company/GetTeamMemebr", MRestService.SerializeContent(new { page = 0 }));

                            fullresult = restService.fullresult;

                            // On a non-success response the method returns null rather than an
                            // empty list, so callers must treat null as a server failure and an
                            // empty list as "no members".
                            if (restService.fullresult.Success == true)
                            {
                                var list = JsonConvert.DeserializeObject<List<UserContact>>(result);
                                // An empty server list skips both the upsert and the pruning loop,
                                // so an empty response leaves all locally stored contacts in
                                // place.
                                if (list.Count != 0)
                                {
                                    foreach (var item in list )
                                    {
                                        // The lookup by Contact_ID decides between insert and
                                        // update. New contacts start unpinned. Existing ones take
                                        // the locally stored IsPin, so a user's pin survives each
                                        // sync whatever the server item carries.
                                        UserContact Axist = _DBContext.FindIDContact(item.Contact_ID);
                                        if (Axist == null)
                                        {
                                            item.IsPin = false;
                                            _DBContext.AddAPiContacts(item);
                                        }
                                        else
                                        {
                                            item.IsPin = Axist.IsPin;
                                            _DBContext.UpdateAPiContacts(item);
                                        }
                                       
                                    }
                                    // Removes local contacts the server no longer returns. For
                                    // example, if the server sends IDs 1 and 2 and the store holds
                                    // 1, 2 and 3, only contact 3 is cleared.
                                    foreach (var item in _DBContext.GetContacts())
                                    {

                                        if (!list.Any(t => t.Contact_ID == item.Contact_ID))
                                        {
                                            _DBContext.ClearContact(item);
                                        }
                                    }


                                }




                                return list;

                            }
                            return null;

                        }
                        catch (Exception )
                        {

                            // Any failure inside the try, whether network, JSON or database,
                            // surfaces as an Exception with an empty message.
                            throw new Exception("");
                        }

                    }
                }
                else
                {
                    // The offline case also throws with an empty message, unlike the later
                    // methods, which say "no internet connection".
                    throw new Exception("");
                }
            
        }
        /// <summary>
        /// Uses the same endpoint and page-0 payload as GetAllTeamMember and has the same
        /// null-on-failure and pruning behaviour. The differences are in the local writes: every
        /// stored item gets IsCommon set to false, and a stored IsPin of null is written as false.
        /// </summary>
        public async Task<List<UserContact>> GetContactsListByDepartment()
        {

            if (CrossConnectivity.Current.IsConnected == true)
            {
                using (MRestService restService = new MRestService())
                {


                    try
                    {
                        SQlLiteDataSource _DBContext = SQlLiteDataSource.SQlLiteDataSourceTon;

                        var result = await restService.MakePostRequestByHttpClient("api/Company/GetTeamMemebr", MRestService.SerializeContent(new { page = 0 }));

                        fullresult = restService.fullresult;

                        if (restService.fullresult.Success == true)
                        {
                            var list = JsonConvert.DeserializeObject<List<UserContact>>(result);

                            if (list.Count != 0)
                            {
                                foreach (var item in list)
                                {
                                    UserContact Axist = _DBContext.FindIDContact(item.Contact_ID);
                                    if (Axist == null)
                                    {
                                        item.IsPin = false;
                                        item.IsCommon = false;
                                        _DBContext.AddAPiContacts(item);
                                    }
                                    else
                                    {
                                        // IsPin is nullable, so an existing row may have no pin
                                        // value; only a real true or false is carried over.
                                        if (Axist.IsPin.HasValue)
                                        {
                                            item.IsPin = Axist.IsPin;
                                        }
                                        else
                                        {
                                            item.IsPin = false;

                                        }
                                        item.IsCommon = false;

                                        _DBContext.UpdateAPiContacts(item);
                                    }

                                }
                                foreach (var item in _DBContext.GetContacts())
                                {

                                    if (!list.Any(t => t.Contact_ID == item.Contact_ID))
                                    {
                                        _DBContext.ClearContact(item);
                                    }
                                }


                            }




                            return list;

                        }
                        return null;

                    }
                    catch (Exception)
                    {

                        throw new Exception("");
                    }

                }
            }
            else
            {
                throw new Exception("");
            }

        }

        /// <summary>
        /// Fetches the attachments for the given id and syncs them into SQLite by attachment Id. It
        /// returns the server list, or null when the server reports failure. It throws when
        /// offline.
        /// </summary>
        public async Task<List<AttatchTask>> GetAttachments(int id)
        {

            // list stays null unless the response succeeds, and that is what the method returns in
            // that case.
            List<AttatchTask> list = null;
            if (CrossConnectivity.Current.IsConnected == true)
            {
                using (MRestService restService = new MRestService())
                {

                    try
                    {
                        SQlLiteDataSource _DBContext = SQlLiteDataSource.SQlLiteDataSourceTon;

                        var result = await restService.MakePostRequestByHttpClient("api/Company/GetAttachments", MRestService.SerializeContent(new { ID = id }));

                        fullresult = restService.fullresult;

                        if (restService.fullresult.Success == true)
                        {
                            list = JsonConvert.DeserializeObject<List<AttatchTask>>(result);
                            if (list.Count != 0)
                            {
                                foreach (var item in list)
                                {
                                    // The lookup by Id decides between insert and update, so an
                                    // attachment already stored is overwritten with the server's
                                    // copy.
                                    if (_DBContext.FindIDAttachment(item.Id) == null)
                                    {
                                        _DBContext.AddAttachment(item);
                                    }
                                    else
                                    {
                                        _DBContext.UpdateAttachment(item);
                                    }

                                }
                                // ToList takes a snapshot of the local attachments for this id
                                // before ClearAttatchTask deletes rows, so deleting does not
                                // disturb the enumeration. Only attachments under this id are
                                // pruned; rows belonging to other ids are untouched.
                                foreach (var item in _DBContext.GetAttachment(id).ToList())
                                {

                                    if (!list.Any(t => t.Id == item.Id))
                                    {
                                        _DBContext.ClearAttatchTask(item);
                                    }
                                }


                            }




                        }

                        return list;

                    }
                    catch (Exception ex)
                    {

                        // Only the original message is kept; the new Exception replaces the
                        // original type and stack.
                        throw new Exception(ex.Message);
                    }

                }
            }
            else
            {


                throw new Exception("no internet connection");
            }


        }

        /// <summary>
        /// Asks the server to delete one attachment and returns its messages. On success this is
        /// the Arabic and English messages joined by a newline, for example "A" and "B" give
        /// "A\nB". Otherwise it returns an empty string. The local SQLite copy is not changed here.
        /// </summary>
        public async Task<string> DeleteAttachments(int AttachId)
        {


            if (CrossConnectivity.Current.IsConnected == true)
            {
                using (MRestService restService = new MRestService())
                {

                    try
                    {
                        var message = "";
                        var result = await restService.MakePostRequestByHttpClient("api/Company/DeleteAttachments", MRestService.SerializeContent(new { ID = AttachId }));

                        fullresult = restService.fullresult;

                        if (restService.fullresult.Success == true)
                        {
                            message = restService.fullresult.ArabicMessage + "\n" + restService.fullresult.EnglishMessage;

                        }

                        return message;


                    }
                    catch (Exception ex)
                    {

                        throw new Exception(ex.Message);
                    }

                }
            }
            else
            {


                throw new Exception("no internet connection");
            }


        }

        /// <summary>
        /// Posts the from and to dates and returns the deserialized UserContact list for the
        /// sub-team, or null when the server reports failure. Nothing is written to SQLite.
        /// </summary>
        public async Task<IEnumerable<UserContact>> GetSubTeamLeaveBalance(DateTime from, DateTime to)
        {
            if (CrossConnectivity.Current.IsConnected == true)
            {
                using (MRestService restService = new MRestService())
                {

                    try
                    {
                        SQlLiteDataSource.SQlLiteDataSourceTon.GetSQlLiteMobileUser();
                        var result = await restService.MakePostRequestByHttpClient("api/Stuff/DashBoardForStAff", MRestService.SerializeContent(new { from = from,to= to }));
                        
                        fullresult = restService.fullresult;

                        // The body is parsed only on success; a failed response yields null
                        // instead of throwing, so callers must check for null.
                        return restService.fullresult.Success == true ? JsonConvert.DeserializeObject<List<UserContact>>(result) : null;
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }

                }
            }
            else
            {
                throw new Exception("no internet connection");
            }
        }

        /// <summary>
        /// Same pattern as GetSubTeamLeaveBalance, but it sends no payload and targets the current
        /// user's dashboard endpoint. It returns null on failure and throws when offline.
        /// </summary>
        public async Task<IEnumerable<UserContact>> GetLogedinUserBalance()
        {
            if (CrossConnectivity.Current.IsConnected == true)
            {
                using (MRestService restService = new MRestService())
                {

                    try
                    {
                        SQlLiteDataSource.SQlLiteDataSourceTon.GetSQlLiteMobileUser();
                        var result = await restService.MakePostRequestByHttpClient("api/Stuff/DashBoardForCurUser", null);

                        fullresult = restService.fullresult;

                        return restService.fullresult.Success == true ? JsonConvert.DeserializeObject<List<UserContact>>(result) : null;
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }

                }
            }
            else
            {
                throw new Exception("no internet connection");
            }
        }

        /// <summary>
        /// Posts ID and UserID and returns the user's to-do items, or null when the server reports
        /// failure. The result is not cached locally.
        /// </summary>
        public async Task<List<ToDoItem>> GetAllUserToDoListAsync(int id ,int userid)
        {

            List<ToDoItem> list = null;
            if (CrossConnectivity.Current.IsConnected == true)
            {
                using (MRestService restService = new MRestService())
                {

                    try
                    {
                        var result = await restService.MakePostRequestByHttpClient("api/Company/GetUserTodoList", MRestService.SerializeContent(new { ID = id, UserID = userid }));

                        fullresult = restService.fullresult;

                        if (restService.fullresult.Success == true)
                        {
                            list = JsonConvert.DeserializeObject<List<ToDoItem>>(result);
                         


                        }

                        return list;

                    }
                    catch (Exception ex)
                    {

                        throw new Exception(ex.Message);
                    }

                }
            }
            else
            {


                throw new Exception("no internet connection");
            }


        }

    }
}
