/*
 * Wraps the server's to-do and review endpoints for a team member. Most methods check
 * connectivity, post a small JSON body through a new MRestService that is disposed after the call,
 * copy the service's result into the shared fullresult field and return the server message.
 * Callers must read fullresult after awaiting to learn whether the call succeeded, because a
 * failed call still returns normally with an empty string. Errors from the request are rethrown as
 * a plain Exception carrying only the original message. RemoveUserFromTask differs: it skips the
 * connectivity check and can log in again and retry.
 */
namespace ObreRel.DataSource
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net.Http;
	using System.Net.Http.Headers;
	using System.Threading.Tasks;
	using Newtonsoft.Json.Linq;
	using Plugin.Connectivity;
	using Plugin.Connectivity.Abstractions;
	using ObreRel.Helper;
	using ObreRel.Model;
	using ObreRel.SQLite;
	using ZXing;
	using ZXing.Net.Mobile.Forms;
	public partial class TeamMemberDS
	{
		/// <summary>
		/// Posts the to-do id and new text. On success it returns the Arabic and English messages
		/// joined by a newline; when the server reports failure it returns an empty string.
		/// </summary>
		public async Task<string> EditToDo(int todoid, string text)
		{
			// The offline exception is thrown outside the try, so it reaches the caller as thrown
			// rather than rewrapped.
			if (CrossConnectivity.Current.IsConnected)
			{
				string backMessage = "";
				try
				{
					using (var RestService = new MRestService())
					{
						await RestService.MakePostRequestByHttpClient("api/Company/EditToDo", MRestService.SerializeContent(new { id = todoid , todo = text }), true, true);
						// Copied before the Success test so that fullresult reflects this call
						// even when it failed and the returned string is empty.
						fullresult = RestService.fullresult;
						if (RestService.fullresult.Success)
						{
							backMessage = RestService.fullresult.ArabicMessage + "\n" + RestService.fullresult.EnglishMessage;
						}

					}
					return backMessage;
				}
				catch (Exception ex)
				{
					// Rewrapping drops the original exception type and stack trace, so callers can
					// tell failures apart only by message text.
					throw new Exception(ex.Message);
				}
			}
			else
			{
				throw new Exception("no internet connection");
			}
		}
		public async Task<string> RemoveToDo( int todoid)
		{
			if (CrossConnectivity.Current.IsConnected)
			{
				string backMessage = "";
				try
				{
					using (var RestService = new MRestService())
					{
						await RestService.MakePostRequestByHttpClient("api/Company/RemoveToDo", MRestService.SerializeContent(new { todoid = todoid }), true, true);
						fullresult = RestService.fullresult;
						if (RestService.fullresult.Success)
						{
							backMessage = RestService.fullresult.ArabicMessage + "\n" + RestService.fullresult.EnglishMessage;
						}

					}
					return backMessage;
				}
				catch (Exception ex)
				{
					throw new Exception(ex.Message);
				}
			}
			else
			{
				throw new Exception("no internet connection");
			}
		}

		public async Task<string> AddToDo(int taskid, string text)
		{
			if (CrossConnectivity.Current.IsConnected)
			{
				string backMessage = "";
				try
				{
					using (var RestService = new MRestService())
					{
						await RestService.MakePostRequestByHttpClient("api/Company/AddToDo", MRestService.SerializeContent(new { taskId = taskid, Todo = text, remidateDate = text }), true, true);
						fullresult = RestService.fullresult;
						if (RestService.fullresult.Success)
						{
							backMessage = RestService.fullresult.ArabicMessage + "\n" + RestService.fullresult.EnglishMessage;
						}

					}
					return backMessage;
				}
				catch (Exception ex)
				{
					throw new Exception(ex.Message);
				}
			}
			else
			{
				throw new Exception("no internet connection");
			}
		}

		/// <summary>
		/// Same body as AddToDo plus a userId, posted to the AddNewToDoToUser endpoint.
		/// </summary>
		public async Task<string> AddToDoToTask(int taskid , string text , int userid)
		{
			if (CrossConnectivity.Current.IsConnected)
			{
				string backMessage = "";
				try
				{
					using (var RestService = new MRestService())
					{
						await RestService.MakePostRequestByHttpClient("api/Company/AddNewToDoToUser", MRestService.SerializeContent(new {taskId = taskid,Todo = text, userId = userid , remidateDate = text }), true, true);
						fullresult = RestService.fullresult;
						if (RestService.fullresult.Success)
						{
							backMessage = RestService.fullresult.ArabicMessage + "\n" + RestService.fullresult.EnglishMessage;
						}

					}
					return backMessage;
				}
				catch (Exception ex)
				{
					throw new Exception(ex.Message);
				}
			}
			else
			{
				throw new Exception("no internet connection");
			}
		}

		/// <summary>
		/// Sends a to-do id, a user id and a state value; stateval is passed through without any
		/// check in this method.
		/// </summary>
		public async Task<string> UpdateTodo(int todoId, int userid, int stateval)
		{
			if (CrossConnectivity.Current.IsConnected)
			{
				string backMessage = "";
				try
				{
					using (var RestService = new MRestService())
					{
						await RestService.MakePostRequestByHttpClient("api/Company/UpdateTodoState", MRestService.SerializeContent(new { id = todoId , userId = userid , stateVal =  stateval }), true, true);
						fullresult = RestService.fullresult;
						if (RestService.fullresult.Success)
						{
							backMessage = RestService.fullresult.ArabicMessage + "\n" + RestService.fullresult.EnglishMessage;
						}

					}
					return backMessage;
				}
				catch (Exception ex)
				{
					throw new Exception(ex.Message);
				}
			}
			else
			{
				throw new Exception("no internet connection");
			}
		}

		public async Task<string> RemoveToDoOfUser(int todoId)
		{
			if (CrossConnectivity.Current.IsConnected)
			{
				string backMessage = "";
				try
				{
					using (var RestService = new MRestService())
					{
						await RestService.MakePostRequestByHttpClient("api/Company/RemoveToDoOfUser", MRestService.SerializeContent(new { todoId = todoId }), true, true);
						fullresult = RestService.fullresult;
						if (RestService.fullresult.Success)
						{
							backMessage = RestService.fullresult.ArabicMessage + "\n" + RestService.fullresult.EnglishMessage;
						}

					}
					return backMessage;
				}
				catch (Exception ex)
				{
					throw new Exception(ex.Message);
				}
			}
			else
			{
				throw new Exception("no internet connection");
			}
		}

		/// <summary>
		/// Removes a user from a task. Unlike the other methods, both paths return only the Arabic
		/// message, and they return it whether or not the call succeeded.
		/// </summary>
		public async Task<string> RemoveUserFromTask(int taskid, int userid)
		{
			try
			{
				using (var RestService = new MRestService())
				{
					ObreRel.SQLite.SQlLiteDataSource SQlLiteDataSource = SQlLiteDataSource.SQlLiteDataSourceTon;
					string backMessage = "";
					// The stored token is placed on the static MRestService.Token before the first
					// request, so it is shared by every MRestService instance.
					MRestService.Token = Utilities.SQlLiteMobileUser.AccessToken;
					// A failed response containing "404" is treated as an expired access token. Only
					// in that case is the token renewed and the request retried once.
					if ((await RestService.MakePostRequestByHttpClient("api/Company/RemoveUserfromTask", MRestService.SerializeContent(new { taskId = taskid, UserId = userid }), true, true)).Contains("404") && !RestService.fullresult.Success)
					{
						// Logs in again with the phone number, password, key and type kept in the
						// local SQLite user record.
						var response = await RestService.MakePostRequestByHttpClient("api/Company/Login", MRestService.SerializeContent(new { userPhoneNumber = Utilities.SQlLiteMobileUser.PhoneNumber, userPassword = Utilities.SQlLiteMobileUser.StrPassword, Key = Utilities.SQlLiteMobileUser.MobileKey, Type = Utilities.SQlLiteMobileUser.MobileType }), true, false);
						DynamicData data = new DynamicData(response);
						// Success arrives as a string and is compared case-insensitively to
						// "true". Only then is the new access token written back to SQLite.
						if (data.Success.ToLower().Equals("true"))
						{
							SQLite.SQlLiteMobileUser mobileUser = Utilities.SQlLiteMobileUser;
							mobileUser.AccessToken = data.List.SelectToken("AccessToken").ToString();
							SQlLiteDataSource.UpdateMobileuser(mobileUser);
						}
						// Runs whether or not the login succeeded; if the login failed, the old
						// token is reused for the retry.
						MRestService.Token = Utilities.SQlLiteMobileUser.AccessToken;
						var res = await RestService.MakePostRequestByHttpClient("api/Company/RemoveUserfromTask", MRestService.SerializeContent(new { taskId = taskid, UserId = userid }), true, true);
						fullresult = RestService.fullresult;
						// The retry's raw response is parsed with DynamicData to read its message,
						// while fullresult already holds the service's result for the retry.
						DynamicData d = new DynamicData(res);
						backMessage = d.ArabicMessage;

					}
					else
					{
						// Any other first response is the answer: its result and Arabic message.
						fullresult = RestService.fullresult;
						backMessage = RestService.fullresult.ArabicMessage;
					}
					return backMessage;
				}
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message);
			}

		}

		/// <summary>
		/// Deletes a review by id, using the same connectivity check, result copy and message
		/// format as the to-do methods.
		/// </summary>
		public async Task<string> DeleteReview(int id)
		{
			if (CrossConnectivity.Current.IsConnected)
			{
				string backMessage = "";
				try
				{
					using (var RestService = new MRestService())
					{
						await RestService.MakePostRequestByHttpClient("api/Company/DeleteReview", MRestService.SerializeContent(new { reviewId = id }), true, true);
						fullresult = RestService.fullresult;
						if (RestService.fullresult.Success)
						{
							backMessage = RestService.fullresult.ArabicMessage + "\n" + RestService.fullresult.EnglishMessage;
						}

					}
					return backMessage;
				}
				catch (Exception ex)
				{
					throw new Exception(ex.Message);
				}
			}
			else
			{
				throw new Exception("no internet connection");
			}
		}

		/// <summary>
		/// Posts a rating, a comment and a user id for a task; rate is sent as a double with no
		/// range check in this method.
		/// </summary>
		public async Task<string> AddReview(int taskid,double rate, string comm,int userid)
		{
			if (CrossConnectivity.Current.IsConnected)
			{
				string backMessage = "";
				try
				{
					using (var RestService = new MRestService())
					{
						await RestService.MakePostRequestByHttpClient("api/Company/AddReview", MRestService.SerializeContent(new
						{
							taskId = taskid,
							rate = rate,
							comment = comm,
							userId = userid
						}), true, true);
						fullresult = RestService.fullresult;
						if (RestService.fullresult.Success)
						{
							backMessage = RestService.fullresult.ArabicMessage + "\n" + RestService.fullresult.EnglishMessage;
						}

					}
					return backMessage;
				}
				catch (Exception ex)
				{
					throw new Exception(ex.Message);
				}
			}
			else
			{
				throw new Exception("no internet connection");
			}
		}
	}

}
