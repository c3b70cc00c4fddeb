/*
 * Implements the VK side of the JS-backed social API. InitApi is a coroutine that parses the
 * launch query string into paramList and checks the app id, viewer id and access token. It then
 * reads auth_key, decodes api_result and parses it as user JSON, and requires the first user to
 * match the viewer before storing currentUser and appId. apiInfo.state rises from 1 to 9 as steps
 * pass. On failure it sets apiInfo.exception, clears the params and stops early. The other methods
 * build links from appId and sslModeEnabled, or forward requests through ExternalCall.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Alnolix.Social
{
	public class VKApi : JSApi
	{
		public VKApi(SocialApi.ExternalCallAction externalCall)
			: base(externalCall)
		{
			apiType = SocialApi.SocialApiTypes.VK;
		}

		public override IEnumerator InitApi(string appID, SocialApi.SocialApiApiInfo apiInfo, params string[] args)
		{
			apiInfo.state = 1;
			apiInfo.exception = null;

			sslModeEnabled = apiInfo.sslModeEnabled;
			// The map is rebuilt on every init, so keys from an earlier call do not carry over.
			paramList = new Dictionary<string, string>();
			string[] paramArray = apiInfo.initApiParams["paramStr"].Split('&');

			apiInfo.state = 2;
			yield return null;
			try
			{
				for (int i = 0; i < paramArray.Length; i++)
				{
					// Only the first '=' separates key from value, and the remaining pieces are
					// joined without it, so "a=b=c" stores "bc" under "a". Pieces with no '=' are
					// skipped. A repeated key makes Add throw, which is reported as CantParseData.
					string[] pars = paramArray[i].Split('=');
					if (pars.Length > 1)
					{
						string parsValue = "";
						for (int j = 1; j < pars.Length; j++)
							parsValue += pars[j];

						paramList.Add(pars[0], parsValue);
					}
				}

				paramArray = null;
			}
			catch (Exception ex)
			{
				apiInfo.exception = new SocialApi.SocialApiException(SocialApi.SocialApiErrorType.CantParseData,
					"paramArray: " + paramArray + "\n" + ex.Message);
				apiInfo.ClearParams();
				yield break;
			}

			apiInfo.state = 3;
			yield return null;
			string paramAppID;
			paramList.TryGetValue("api_id", out paramAppID);
			// If api_id is missing, paramAppID stays null and fails this check against a non-null
			// appID.
			if (paramAppID != appID)
			{
				apiInfo.exception = new SocialApi.SocialApiException(SocialApi.SocialApiErrorType.WrongAppID,
					"[apiParams]: " + apiInfo.initApiParams["paramStr"] + "\n" +
						"[vkAppID]: " + appID + "\n" +
						"[paramAppID]: " + paramAppID);
				apiInfo.ClearParams();
				yield break;
			}

			apiInfo.state = 4;
			string userID;
			paramList.TryGetValue("viewer_id", out userID);
			paramList.TryGetValue("access_token", out accessToken);
			if (string.IsNullOrEmpty(userID))
			{
				apiInfo.exception = new SocialApi.SocialApiException(SocialApi.SocialApiErrorType.EmptyUserID,
					"[apiParams]: " + apiInfo.initApiParams["paramStr"] + "\n" +
						"[userID]: " + userID);
				apiInfo.ClearParams();
				yield break;
			}
			if (string.IsNullOrEmpty(accessToken))
			{
				apiInfo.exception = new SocialApi.SocialApiException(SocialApi.SocialApiErrorType.EmptyAccessToken,
					"[apiParams]: " + apiInfo.initApiParams["paramStr"] + "\n" +
						"[accessToken]: " + accessToken);
				apiInfo.ClearParams();
				yield break;
			}

			apiInfo.state = 5;
			string firstApiResult = "";
			string firstApiParam;
			paramList.TryGetValue("api_result", out firstApiParam);

			try
			{
				// The indexer throws if auth_key is absent, and UnescapeDataString throws on a
				// null api_result. Both cases end as CantParseData.
				authHash = paramList["auth_key"];
				firstApiResult = Uri.UnescapeDataString(firstApiParam);
			}
			catch (Exception ex)
			{
				apiInfo.exception = new SocialApi.SocialApiException(SocialApi.SocialApiErrorType.CantParseData,
					"[apiParams]: " + apiInfo.initApiParams["paramStr"] + "\n" +
						"[firstApiParam]: " + firstApiParam + "\n" + ex.Message);
				apiInfo.ClearParams();
				yield break;
			}

			apiInfo.state = 6;
			yield return null;
			SocialApi.UsersCollection uc = new SocialApi.UsersCollection();
			// The nested enumerator must finish before uc is read below, because its fields are
			// only filled as it runs.
			yield return ParseUserInfo(firstApiResult, uc);

			apiInfo.state = 7;
			if (uc.exception != null)
			{
				apiInfo.exception = new SocialApi.SocialApiException(SocialApi.SocialApiErrorType.CantParseData,
					"[firstApiParam]: " + firstApiParam + "\n" +
						"[firstApiResult]: " + firstApiResult + "\n" + uc.exception.Message);
				apiInfo.ClearParams();
				yield break;
			}

			// An empty "response" list holds no profile to check.
			if (uc.users.Length == 0)
			{
				apiInfo.exception = new SocialApi.SocialApiException(SocialApi.SocialApiErrorType.CantParseData,
					"[firstApiParam]: " + firstApiParam + "\n" +
						"[firstApiResult]: " + firstApiResult + "\nusers.Length == 0");
				apiInfo.ClearParams();
				yield break;
			}

			SocialApi.UserInfo user = uc.users[0];

			apiInfo.state = 8;
			// Both sides are plain strings. user.ID comes from "id", or from "uid" when "id" is
			// empty.
			if (userID != user.ID)
			{
				apiInfo.exception = new SocialApi.SocialApiException(SocialApi.SocialApiErrorType.WrongUserID,
					"[firstApiParam]: " + firstApiParam + "\n" +
						"[firstApiResult]: " + firstApiResult + "\n" +
						"[userID]: " + userID + "\n" +
						"[uid]: " + user.ID + " - " + user.Name);
				apiInfo.ClearParams();
				yield return null;
				yield break;
			}
			// appId is set only after every check passes, so GetAppLink uses it only after a
			// successful init.
			currentUser = user;
			appId = appID;

			apiInfo.state = 9;
		}

		public override string GetPrefixedId(string id)
		{
			return "VK" + id;
		}

		public override bool CheckIdPrefix(string prefixedID)
		{
			return prefixedID.StartsWith("VK");
		}

		public override string GetAppLink()
		{
			return (sslModeEnabled ? "https" : "http") + "://vk.com/app" + appId;
		}

		public override string GetUserLink(SocialApi.UserInfo user)
		{
			return (sslModeEnabled ? "https" : "http") + "://vk.com/id" + user.ID;
		}

		public override void LoadUserInfo(string extraData, params string[] users)
		{
			// Ids are sent as one comma-joined string, so ["1","2"] becomes "1,2", followed by
			// extraData.
			ExternalCall(SocialApi.ExternalCallTypes.UserInfo,
				new object[] { String.Join(",", users), extraData });
		}

		public override void LoadFriendsInfo(string userId, int offset, int count)
		{
			ExternalCall(SocialApi.ExternalCallTypes.FriendsInfo,
				new object[] { userId, offset, count });
		}

		public string GetJsonField(JSONObject jObj, string name, string defValue)
		{
			// Returns defValue only when the field is absent; a present field yields its str even
			// if that is empty.
			return jObj.HasField(name) ? jObj[name].str : defValue;
		}

		public override IEnumerator ParseUserInfo(string data, SocialApi.UsersCollection result)
		{
			JSONObject jObj;
			try
			{
				jObj = new JSONObject(data, -2, false, false);
			}
			catch(Exception ex)
			{
				result.exception = ex;
				yield break;
			}

			// Pauses twice after parsing before the response is read.
			yield return null;
			yield return null;
			
			int len = 0;
			int inAppLen = 0;
			List<JSONObject> users;
			try
			{
				users = jObj["response"].list;
				len = users.Count;
				// Missing counters default to "0". A non-numeric value makes Int32.Parse throw,
				// which ends the parse with result.exception set.
				inAppLen = Int32.Parse(GetJsonField(jObj, "inAppLen", "0"));
				result.offset = Int32.Parse(GetJsonField(jObj, "offset", "0"));
				result.count = Int32.Parse(GetJsonField(jObj, "count", "0"));
				result.users = new SocialApi.UserInfo[len];
			}
			catch (Exception ex)
			{
				result.exception = ex;
				yield break;
			}

			// InApp counts positions across pages. With offset 20 and inAppLen 25, i=4 gives 24<25
			// and is flagged, while i=5 is not.
			for (int i = 0; i < len; i++)
			{
				try
				{
					JSONObject jUser = users[i];
					string uid = GetJsonField(jUser, "id", "");
					if (String.IsNullOrEmpty(uid))
						uid = GetJsonField(jUser, "uid", "");

					// With both names missing this is a single space. Names are cut to 30
					// characters, and only sex 1 maps to gender 1; every other value maps to 0.
					string name = GetJsonField(jUser, "first_name", "") + " " + GetJsonField(jUser, "last_name", "");
					int gender = Int32.Parse(GetJsonField(jUser, "sex", "0"));

					result.users[i] = new SocialApi.UserInfo()
					{
						ID = uid,
						Name = name.Substring(0, Math.Min(name.Length, 30)),
						Gender = (SocialApi.UserGender)(gender == 1 ? 1 : 0),
						Ava = GetJsonField(jUser, "photo_200_orig", ""),
						InApp = i + result.offset < inAppLen
					};
				}
				catch (Exception ex)
				{
					// Users after the failing one stay null in result.users.
					result.exception = ex;
					yield break;
				}

				// Yields after entries 0, 25, 50 and so on, spreading large lists over several
				// steps.
				if (i % 25 == 0)
				{
					yield return null;
				}
			}
		}

		public override void ShowPurchaseBox(params object[] args)
		{
			// Arguments are forwarded unchanged.
			ExternalCall(SocialApi.ExternalCallTypes.PurchaseBox, args);
		}

		public override void InviteUsersInApp(string textMsg, string[] users)
		{
			// Only the comma-joined ids are passed on.
			ExternalCall(SocialApi.ExternalCallTypes.InviteInApp,
				new object[] { String.Join(",", users) });
		}
	}
}
