/*
 * Starts a platform session from the query parameters gathered by InitApiInfo and from user JSON
 * supplied by the caller. It also builds app and user links, parses user lists, and forwards
 * loads, purchases and invites through the external-call delegate. InitApi must run on a
 * SocialApiApiInfo already filled by InitApiInfo. It moves apiInfo.state from 1 to 9. On each
 * failed check it stores a SocialApiException, clears initApiParams and stops. appId and
 * currentUser are set only once every check has passed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Alnolix.Social
{
	public class MailRuApi : JSApi
	{
		public MailRuApi(ExternalCallAction externalCall) : base(externalCall) { apiType = SocialApiTypes.ML; }

		public override IEnumerator InitApi(string appID, SocialApiApiInfo apiInfo, params string[] args)
		{
			apiInfo.state = 1;

			apiInfo.exception = null;
			sslModeEnabled = apiInfo.sslModeEnabled;
			paramList = new Dictionary<string, string> ();
			// Splitting on '&' turns a=1&&b=2 into three pieces; the empty one has no '=' and is
			// skipped by the loop below.
			string[] paramArray = apiInfo.initApiParams["paramStr"].Split (new char[]{'&'});

			apiInfo.state = 2;
			yield return null;

			try
			{
				for (int i = 0; i < paramArray.Length; i++) 
				{
					// Text after the first '=' is joined without separators, so x=a=b stores the
					// value ab. A repeated key makes Add throw, and the catch ends init with
					// CantParseData.
					string[] parsdata = paramArray[i].Split (new char[]{'='});
					if (parsdata.Length > 1) 
					{
						string parsValue = "";
						for (int j = 1; j < parsdata.Length; j++) 
						{
							parsValue += parsdata [j];
						}
						paramList.Add (parsdata [0], parsValue);
					}    
				} 
				paramArray = null;
			} 
			catch(Exception ex) 
			{
				apiInfo.exception = new SocialApiException (
					SocialApiErrorType.CantParseData, 
					"paramArray: " + paramArray + "\n" + ex.Message
				);
				apiInfo.ClearParams ();
				yield break;
			}

			apiInfo.state = 3;
			yield return null;

			string paramAppID;
			paramList.TryGetValue("app_id", out paramAppID);
			// A missing app_id leaves paramAppID null, which never equals a non-null appID, so it
			// is reported as WrongAppID.
			if (paramAppID != appID)
			{
				apiInfo.exception = new SocialApiException (
						SocialApiErrorType.WrongAppID, 
						"[apiParams]: " + apiInfo.initApiParams["paramStr"] + 
						"\n[vkAppID]: " + appID + 
						"\n[paramAppID]: " + paramAppID
						);
				apiInfo.ClearParams ();
				yield break;
			}

			apiInfo.state = 4;
			string userID;
			paramList.TryGetValue("vid", out userID);
			paramList.TryGetValue("session_key", out accessToken);

			if(string.IsNullOrEmpty(userID))
			{
				apiInfo.exception = new SocialApiException (
						SocialApiErrorType.EmptyUserID, 
						"[apiParams]: " + apiInfo.initApiParams["paramStr"] + 
						"\n[userID]: " + userID
					);
				apiInfo.ClearParams ();
				yield break;
			}
			
			if(string.IsNullOrEmpty(accessToken))
			{
				apiInfo.exception = new SocialApiException (
						SocialApiErrorType.EmptyAccessToken, 
						"[apiParams]: " + apiInfo.initApiParams["paramStr"] + 
						"\n[accessToken]: " + accessToken
					);
				apiInfo.ClearParams ();
				yield break;
			}

			apiInfo.state = 5;
			try 
			{
				// Unlike TryGetValue, the indexer throws KeyNotFoundException when sig is absent;
				// the catch turns that into CantParseData.
				authHash = paramList["sig"];
			} 
			catch(Exception ex) 
			{
				apiInfo.exception = new SocialApiException (
						SocialApiErrorType.CantParseData, 
						"[apiParams]: " + apiInfo.initApiParams["paramStr"] + 
						"\n[auth_sig]: null " +
						"\n" + ex.Message
					);
				apiInfo.ClearParams ();
				yield break;
			}

			apiInfo.state = 6;
			yield return null;

			if (args.Length < 1)
			{
				apiInfo.exception = new SocialApiException (
					SocialApiErrorType.CantParseData, 
					"[apiParams]: args.Length < 1"
				);
				apiInfo.ClearParams ();
				yield break;
			}
			var uc = new UsersCollection ();
			// args[0] must be a JSON array of users, because it becomes the response list. uc is
			// read only after this yield, so the checks below depend on the nested enumerator
			// having run.
			yield return ParseUserInfo ("{\"response\": " + args[0] + " }", uc);
			apiInfo.state = 7;
			
			if (uc.exception != null)
			{
				apiInfo.exception = new SocialApiException (
					SocialApiErrorType.CantParseData, 
					"ParseUserInfo: {\"response\": " + args[0] + " }\n" + uc.exception.Message
				);
				apiInfo.ClearParams ();
				yield break;
			}

			if (uc.users.Length == 0)
			{
				apiInfo.exception = new SocialApiException (
					SocialApiErrorType.CantParseData, 
					"ParseUserInfo: {\"response\": " + args[0] + " }\nusers.Length == 0"
				);
				apiInfo.ClearParams ();
				yield break;
			}

			var user = uc.users[0];
			apiInfo.state = 8;

			// The first profile in args[0] must belong to the user named by vid in the query
			// string.
			if(userID != user.ID)
			{
				apiInfo.exception = new SocialApiException (
						SocialApiErrorType.WrongUserID, 
						"[userID]: " + userID + 
						"\n[uid]: " + user.ID + " - " + user.Name
						);
				apiInfo.ClearParams ();
				yield return null;
				yield break;
			}

			appId = appID;
			currentUser = user;
			apiInfo.state = 9;
		}

		public override string GetPrefixedId (string id)
		{
			return "ML" + id;
		}

		public override bool CheckIdPrefix (string prefixedID)
		{
			return prefixedID.StartsWith ("ML");
		}

		public override string GetAppLink ()
		{
			return (sslModeEnabled ? "https" : "http") + "://my.mail.ru/apps/" + appId;
		}

		public override string GetUserLink (UserInfo user)
		{
			// The scheme chosen by the flag from InitApiInfo is prepended to user.Link as the
			// parser stored it.
			return (sslModeEnabled ? "https" : "http") + "://" + user.Link;
		}

		// Load

		public override void LoadUserInfo(string extraData, params string[] users)
		{
			ExternalCall.Invoke(ExternalCallTypes.UserInfo, string.Join(",", users), extraData);
		}

		public override void LoadFriendsInfo(string userId, int offset, int count)
		{
			ExternalCall.Invoke(ExternalCallTypes.FriendsInfo, userId, offset, count);
		}

		// Helper

		public string GetJsonField(JSONObject jObj, string name, string defValue)
		{
			// A present field yields its str value and a missing one the default; callers that
			// int.Parse the result throw on non-numeric text.
			return jObj.HasField (name) ? jObj[name].str : defValue;
		}

		public override IEnumerator ParseUserInfo (string data, UsersCollection result)
		{
			JSONObject jObj;
			try
			{
				jObj = new JSONObject (data);
			}
			catch(Exception ex)
			{
				result.exception = ex;
				yield break;
			}

			yield return null;
			yield return null;

			int len = 0;
			int inAppLen = 0;

			List<JSONObject> users;
			try
			{
				users = jObj["response"].list;
				len = users.Count;
				// inAppLen, offset and count are read from the top-level object, and each defaults
				// to 0 when absent.
				inAppLen = int.Parse(GetJsonField(jObj, "inAppLen", "0"));
				result.offset = int.Parse(GetJsonField(jObj, "offset", "0"));
				result.count = int.Parse(GetJsonField(jObj, "count", "0"));
				result.users = new UserInfo[len];
			}
			catch(Exception ex)
			{
				result.exception = ex;
				yield break;
			}

			for (int i = 0; i < len; ++i) 
			{
				try
				{
					JSONObject jUser = users[i];

					string uid = GetJsonField(jUser, "uid", "");
					// When both names are missing, the result is a single space.
					string name = GetJsonField(jUser, "first_name", "") + " " + GetJsonField(jUser, "last_name", "");
					// A missing sex field defaults to "0". Only the exact value "0" maps to Male;
					// any other value maps to Female.
					string gender = GetJsonField(jUser, "sex", "0");

					// InApp counts positions across pages: with offset 50 and inAppLen 52, entries
					// 0 and 1 are true and entry 2 is false. Names are cut to 30 characters.
					result.users[i] = new UserInfo() {
						ID = uid,
						Name = name.Substring(0, Math.Min(name.Length, 30)),
						Gender = gender == "0" ? UserGender.Male : UserGender.Female,
						Ava = GetJsonField(jUser, "pic_big", ""),
						Link = GetJsonField(jUser, "link", ""),
						InApp = i + result.offset < inAppLen
					};
				}
				catch(Exception ex)
				{
					result.exception = ex;
					yield break;
				}
				// Yields after entries 0, 25, 50 and so on, so long lists are spread over several
				// steps.
				if (i % 25 == 0) yield return null;
			}
		}

		public override void ShowPurchaseBox(params object[] args)
		{
			ExternalCall.Invoke (ExternalCallTypes.PurchaseBox, args);
		}

		public override void InviteUsersInApp(string textMsg, string[] users)
		{
			ExternalCall.Invoke(ExternalCallTypes.InviteInApp, textMsg, string.Join(",", users));
		}
	}
}
