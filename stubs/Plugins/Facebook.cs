// Stand-in for the Facebook SDK (a sign-in service, not rebuilt): it holds an account (the player's
// id, name, score, friends and posts) that the example or a test sets. With no account, as by
// default, Login answers as cancelled. API answers the graph paths that the game calls from the
// account as JSON text, at once.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

public class FBAccount
{
	public string Id;
	public string Name;
	public int Score;
	public List<FBAccount> Friends = new List<FBAccount>();
	public List<string> Feed = new List<string>();
}

public class FBResult
{
	public string Error;
	public string Text;
	public Texture2D Texture;

	public FBResult(string text, string error = null)
	{
		Text = text;
		Error = error;
	}
}

public delegate void FacebookDelegate(FBResult result);
public delegate void InitDelegate();
public delegate void HideUnityDelegate(bool isUnityShown);

public static class FBSettings
{
	public static string AppId = "0";
}

public static class FB
{
	public static FBAccount Account;
	public static bool IsLoggedIn { get; private set; }
	public static string UserId { get { return IsLoggedIn ? Account.Id : string.Empty; } }

	/// <summary>
	/// onInitComplete runs before Init returns, and the player is always left logged out. The SDK
	/// initializes asynchronously and can restore an earlier session.
	/// </summary>
	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
	{
		IsLoggedIn = false;
		if (onInitComplete != null)
		{
			onInitComplete();
		}
	}

	/// <summary>
	/// scope is ignored, and the callback runs before Login returns. The SDK shows a login dialog
	/// for the requested permissions and answers later.
	/// </summary>
	public static void Login(string scope, FacebookDelegate callback)
	{
		IsLoggedIn = Account != null;
		callback(new FBResult(IsLoggedIn ? "{\"access_token\":\"" + Account.Id + "\"}" : "{\"cancelled\":true}"));
	}

	private static FBAccount Find(string id)
	{
		if (id == "me" || id == Account.Id)
		{
			return Account;
		}
		return Account.Friends.Find(f => f.Id == id);
	}

	public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback, Dictionary<string, string> formData = null)
	{
		if (!IsLoggedIn)
		{
			callback(new FBResult(null, "Not logged in"));
			return;
		}
		string path = query.Split('?')[0];
		string[] parts = path.Trim('/').Split('/');
		int first = parts[0].StartsWith("v") && parts[0].Contains(".") ? 1 : 0;
		FBAccount who = parts.Length > first ? Find(parts[first]) : null;
		string edge = parts.Length > first + 1 ? parts[first + 1] : string.Empty;
		if (who == null)
		{
			callback(new FBResult(null, "Unknown user"));
		}
		else if (edge.Length == 0)
		{
			callback(new FBResult(JsonSerializer.Serialize(new Dictionary<string, object> { { "id", who.Id }, { "name", who.Name } })));
		}
		else if (edge == "picture")
		{
			callback(new FBResult(null) { Texture = new Texture2D { name = who.Id } });
		}
		else if (edge == "friends")
		{
			List<object> data = new List<object>();
			foreach (FBAccount f in who.Friends)
			{
				data.Add(new Dictionary<string, object> { { "id", f.Id }, { "name", f.Name } });
			}
			callback(new FBResult(JsonSerializer.Serialize(new Dictionary<string, object> { { "data", data } })));
		}
		else if (edge == "scores" && method == Facebook.HttpMethod.POST)
		{
			who.Score = int.Parse(formData["score"]);
			callback(new FBResult("{\"success\":true}"));
		}
		else if (edge == "scores")
		{
			Dictionary<string, object> user = new Dictionary<string, object> { { "id", who.Id }, { "name", who.Name } };
			List<object> data = new List<object> { new Dictionary<string, object> { { "score", who.Score }, { "user", user } } };
			callback(new FBResult(JsonSerializer.Serialize(new Dictionary<string, object> { { "data", data } })));
		}
		else
		{
			callback(new FBResult(null, "Unknown path " + query));
		}
	}

	/// <summary>
	/// The post is stored and answered at once, with the feed count as its id. Arguments other than
	/// linkName, linkDescription and callback are ignored, where the SDK opens a share dialog.
	/// </summary>
	public static void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "", string linkDescription = "", string picture = "", string mediaSource = "", string actionName = "", string actionLink = "", string reference = "", Dictionary<string, string[]> properties = null, FacebookDelegate callback = null)
	{
		if (!IsLoggedIn)
		{
			callback?.Invoke(new FBResult(null, "Not logged in"));
			return;
		}
		Account.Feed.Add(linkName + ": " + linkDescription);
		callback?.Invoke(new FBResult("{\"id\":\"" + Account.Feed.Count + "\"}"));
	}
}

namespace Facebook
{
	public enum HttpMethod
	{
		GET,
		POST,
		DELETE,
	}
}

namespace Facebook.MiniJSON
{
	/// <summary>
	/// Hands on to System.Text.Json; objects come back as IDictionary, arrays as IList, whole
	/// numbers as long.
	/// </summary>
	public static class Json
	{
		/// <summary>
		/// A null string throws here, where MiniJSON's Deserialize returns null.
		/// </summary>
		public static object Deserialize(string json)
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				return Convert(doc.RootElement);
			}
		}

		private static object Convert(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject())
					{
						dict[p.Name] = Convert(p.Value);
					}
					return dict;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in e.EnumerateArray())
					{
						list.Add(Convert(item));
					}
					return list;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}
	}
}
