using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Pomelo;
using System.Security.Cryptography;
using I2.Loc;

/// <summary>
/// Handles Posistion Server API calls.
/// </summary>
public class PositionServer : SingletonMonoBehaviour<PositionServer>
{
    public struct PlayerPosition
    {
        public string Id;
        public int Position;
        public string Character;
        public string Name;
        public string PushId;
    }

    public static string host = "https://leaderboard.example";
    /// <summary>
    /// Every request body is signed with this key, and the server must verify with the same bytes.
    /// </summary>
    static byte[] key = System.Text.Encoding.ASCII.GetBytes("HMAC_KEY_PLACEHOLDER");
    public bool debugRequests = false;
    TimeSpan updateFriendPeriod = TimeSpan.FromMinutes(1.0);
    /// <summary>
    /// MinValue lets the first UpdateFriends call pass the throttle. UnRegister resets it to that
    /// value.
    /// </summary>
    DateTime lastUpdateFriends = DateTime.MinValue;
    public bool UpdatingFriends = false;
    public bool Registering = false;
    public List<PlayerPosition> FriendsList = new List<PlayerPosition>();

    bool LoggedIn()
    {
        // BuildRequest reads Me.Id, so every server call requires a logged-in user whose id has
        // loaded.
        return Pomelo.Facebook.Instance.State == Pomelo.Facebook.ApiState.LoggedIn && Pomelo.Facebook.Instance.Me != null && !string.IsNullOrEmpty(Pomelo.Facebook.Instance.Me.Id);
    }

    /// <summary>
    /// Registers with the position server so it can get authentication tokens.
    /// </summary>
    public void Register(Action callback)
    {
        StartCoroutine(RegisterRoutine(callback));
    }

    /// <summary>
    /// Logs out
    /// </summary>
    public void UnRegister()
    {
        // Clearing the token makes the next RegisterRoutine call /register again.
        SaveGame.Instance.PositionServerToken = string.Empty;
        lastUpdateFriends = DateTime.MinValue;
    }

    /// <summary>
    /// Executes the registration process.
    /// </summary>
    /// <param name="callback">Callback.</param>
    IEnumerator RegisterRoutine(Action callback)
    {
        Registering = true;

        // Should I register with the server again?
        if (string.IsNullOrEmpty(SaveGame.Instance.PositionServerToken))
        {
            WWWForm form = new WWWForm();
            WWW www = BuildRequest("/register", form);
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError("PositionServer.Register error: " + www.error + "\n" + www.text);
            }
            else
            {
                if (debugRequests)
                {
                    Debug.Log(www.text);
                }
                
                // Without a token header the saved token stays empty, and the next Register call
                // will try again.
                if (www.responseHeaders.ContainsKey("token"))
                {
                    SaveGame.Instance.PositionServerToken = www.responseHeaders["token"];
                }
            }
        }

        if (callback != null)
        {
            callback();
        }

        Registering = false;
    }

    /// <summary>
    /// Creates a web request with basic parameters filled.
    /// </summary>
    /// <returns>The request.</returns>
    /// <param name="path">Path at the server.</param>
    /// <param name="form">Additional data to transmit.</param>
    WWW BuildRequest(string path, WWWForm form)
    {
        // Me must be non-null here, and the SDK must hold a current access token.
        form.AddField("user", Pomelo.Facebook.Instance.Me.Id);
        form.AddField("access_token", Facebook.Unity.AccessToken.CurrentAccessToken.TokenString);
        form.AddField("version", Build.BundleVersion);
        form.AddField("platform", Application.platform.ToString());
        form.AddField("device", SystemInfo.deviceModel);
        // The first /register request goes without a token, because none has been saved yet.
        if (!string.IsNullOrEmpty(SaveGame.Instance.PositionServerToken))
        {
            form.AddField("token", SaveGame.Instance.PositionServerToken);
        }

        if (debugRequests)
        {
            Debug.Log("Request to " + host + path);
        }

        // Convert the form headers to a dictionary
        var headers = form.headers;
        // The signature covers exactly the encoded body, so every field must be added before this
        // line.
        headers["X-SIGNATURE"] = Sign(form.data, key);
        
        // Return the request
        return new WWW(host + path, form.data, headers);
    }

    /// <summary>
    /// Calculates an HMAC-SHA1 signature.
    /// </summary>
    /// <returns>The hex encoded signature.</returns>
    /// <param name="input">Byte array to sign.</param>
    string Sign(byte[] input, byte[] key)
    {
        HMACSHA1 hmac = new HMACSHA1(key);
        MemoryStream hashMS = new MemoryStream(input);
        // Lowercase hex with two characters per byte: a 20-byte SHA-1 digest gives 40 characters,
        // and a byte of 10 becomes "0a".
        return hmac.ComputeHash(hashMS).Aggregate(string.Empty, (s, e) => s + string.Format("{0:x2}", e), s => s);
    }

    /// <summary>
    /// Save the current position at the server.
    /// </summary>
    /// <param name="position">Platform number, starting at 0.</param>
    public void Save(PlayerPosition position, Action callback = null)
    {
        StartCoroutine(SaveRoutine(position, callback));
    }

    /// <summary>
    /// Executes the update process.
    /// </summary>
    /// <param name="position">Platform number, starting at 0.</param>
    IEnumerator SaveRoutine(PlayerPosition position, Action callback)
    {
        WWWForm form = new WWWForm();
        form.AddField("position", position.Position);
        form.AddField("character", position.Character);
        // When PushId is null, the push_id field is left out of the request.
        if (position.PushId != null) form.AddField("push_id", position.PushId);
        WWW www = BuildRequest("/update", form);
        yield return www;

        // Whenever the response carries a token header, it replaces the saved one.
        if (www.responseHeaders.ContainsKey("token"))
        {
            SaveGame.Instance.PositionServerToken = www.responseHeaders["token"];
        }

        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Updates all friends ranking from position server.
    /// </summary>
    /// <param name="ids">List of the friend identifiers.</param>
    /// <param name="callback">Callback that recieves the position of the friends.</param>
    public void Friends(string[] ids, Action<List<PlayerPosition>> callback)
    {
        StartCoroutine(FriendsRoutine(ids, callback));
    }

    /// <summary>
    /// Executes the friends update process.
    /// </summary>
    /// <param name="ids">List of the friend identifiers.</param>
    /// <param name="callback">Callback that recieves the position of the friends.</param>
    IEnumerator FriendsRoutine(string[] ids, Action<List<PlayerPosition>> callback)
    {
        UpdatingFriends = true;

        WWWForm form = new WWWForm();
        form.AddField("friends", string.Join(",", ids));
        WWW www = BuildRequest("/friends", form);
        yield return www;

        // A failed request clears the token, so the next Register call registers again, and
        // keeps the friends loaded before.
        if (www.error != null)
        {
            SaveGame.Instance.PositionServerToken = string.Empty;
            UpdatingFriends = false;
            yield break;
        }

        List<PlayerPosition> friends = new List<PlayerPosition>();
        try
        {
            // Bad JSON or a missing key throws and is caught below. Entries parsed before the
            // throw are still passed to the callback.
            var response = (List<System.Object>)PJSON.JsonDecode(www.text);
            if (debugRequests)
            {
                Debug.Log(www.text);
            }

            foreach (var friend in response)
            {
                Dictionary<string, System.Object> dict = (Dictionary<string, System.Object>)friend;
                PlayerPosition pos = new PlayerPosition();
                pos.Id = (string)dict["id"];
                // The position arrives as a string, e.g. "12" becomes 12.
                pos.Position = int.Parse((string)dict["position"]);
                pos.Character = (string)dict["character"];
                pos.PushId = (string)dict["push_id"];
                // The name comes from the local Facebook friend list and is empty for ids that are
                // not on it.
                pos.Name = Pomelo.Facebook.Instance.GetFriendName(pos.Id);
                friends.Add(pos);
            }

            // The token is updated only when the whole list parsed.
            if (www.responseHeaders.ContainsKey("token"))
            {
                SaveGame.Instance.PositionServerToken = www.responseHeaders["token"];
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Exception decoding friends list: " + ex);
        }

        if (callback != null)
        {
            callback(friends);
        }

        // The flag is cleared only after the callback has run.
        UpdatingFriends = false;
    }

    /// <summary>
    /// Sends the current position to the position server, used for friends leaderboard
    /// </summary>
    public void SendPosition()
    {
        if (!LoggedIn()) return;

        Save(new PlayerPosition
        {
            Id = Pomelo.Facebook.Instance.Me.Id,
            Position = SaveGame.Instance.MaxLanderPlatform,
            Character = SaveGame.Instance.CurrentCharacter,
			PushId = Game.Instance.OneSignalId
        });
    }

    /// <summary>
    /// Checks wether we should update friends, and calls the server if so
    /// </summary>
    public void UpdateFriends()
    {
        if (!LoggedIn()) return;

        // Should we update or wait?
        if ((DateTime.Now - lastUpdateFriends) < updateFriendPeriod) return;

        // Got any friend?
        if (Pomelo.Facebook.Instance.FriendsIds.Count() == 0) return;

        // Update!
        lastUpdateFriends = DateTime.Now;
        Friends(Pomelo.Facebook.Instance.FriendsIds, OnFriends);
    }
    
    /// <summary>
    /// Handles the friends information got from the position server.
    /// </summary>
    /// <param name="positions">Friends position.</param>
    void OnFriends(List<PlayerPosition> positions)
    {
        FriendsList = positions;
		Gui.Views.FriendsRanking.UpdateFriends();
	}
	
    /// <summary>
    /// Finds the name of the first friends in the given platform.
    /// </summary>
    /// <returns>The friend platform.</returns>
    /// <param name="platformIndex">Platform index, starting at 0.</param>
	public string FindFriendPlatform(int platformIndex)
	{
		// The first match in server order wins; null is returned when no friend is on that
		// platform.
		foreach (var friend in FriendsList)
		{
            if (friend.Position == platformIndex)
			{
				return friend.Id;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Gets the friend info.
	/// </summary>
	/// <returns>The friend.</returns>
	/// <param name="id">Friend identifier.</param>
	public PlayerPosition FindFriend(string id)
	{
		foreach (var friend in FriendsList)
		{
			if (friend.Id == id)
			{
				return friend;
			}
		}

		// A default value has a null Id and Position 0, the same position as the first platform.
		return new PlayerPosition();
	}
}
