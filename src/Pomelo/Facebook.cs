namespace Pomelo
{
    using UnityEngine;
    using System;
    using System.Linq;
    using System.Collections;
    using System.Collections.Generic;
	using global::Facebook.Unity;
	using Rewired;
	using I2.Loc;

    /// <summary>
    /// Handles calls to the Facebook API.
    /// </summary>
    public class Facebook : SingletonMonoBehaviour<Facebook>
    {
		/// <summary>
		/// Represents Facebook API state.
		/// </summary>
		public enum ApiState
		{
			Uninitialized,
			Initialized,
			LoggedIn,
			Unrecoverable,
		}

		/// <summary>
		/// Represents Facebook user.
		/// </summary>
		[Serializable]
		public class User
		{
			public string Name;
			public string Id;
		}

		/// <summary>
		/// The current API state.
		/// </summary>
		[NonSerialized]
		public ApiState State = ApiState.Uninitialized;

		/// <summary>
		/// The current Facebook user.
		/// </summary>
		[NonSerialized]
		public User Me;

		/// <summary>
		/// The friends of the current Facebook user.
		/// </summary>
		[NonSerialized]
		public List<User> Friends = new List<User>();

		/// <summary>
		/// Gets the friends identifiers.
		/// </summary>
		/// <value>The friends identifiers.</value>
		public string[] FriendsIds
		{
			get
			{
				// A fresh array is built on every read, in the same order as Friends; it is empty
				// when there are no friends.
				string[] ids = new string[Friends.Count];
				for (int i = 0; i < Friends.Count; i++) 
				{
					ids[i] = Friends[i].Id;
				}
				return ids;
			}
		}

		/// <summary>
		/// Initialize the Facebook SDK and then get the basic data if user already logged.
		/// </summary>
		protected override void Start ()
		{
			StartCoroutine(Initialize());
		}

		/// <summary>
		/// Initialize Facebook API
		/// </summary>
		public IEnumerator Initialize()
		{
			if (!FB.IsInitialized) 
			{
				bool done = false;
				// The init callback only signals that the attempt finished, so the loop polls once
				// per frame until it fires.
				FB.Init(() => { done = true; }, null);
				while(!done) yield return null;

                // A finished callback does not prove success, so IsInitialized is checked again;
                // on failure the state stays Unrecoverable and no login check runs.
                if (!FB.IsInitialized)
                {
                    State = ApiState.Unrecoverable;
                    yield break;
                }
			}
			State = ApiState.Initialized;
			
            // This also runs when the SDK was already initialized, so a session restored by the
            // SDK is picked up without a new login.
            if (FB.IsLoggedIn)
            {
                State = ApiState.LoggedIn;
                // The nested routine is stepped by hand instead of through StartCoroutine, so this
                // routine ends only after the basic data is loaded.
                IEnumerator coroutine = GetBasicData();
                while (coroutine.MoveNext()) yield return null;
            }
		}

		/// <summary>
		/// Converts a Facebook query result to a User object
		/// </summary>
		public static User DictToUser(IDictionary<string, object> userDict)
		{
			return new User 
			{
				Name = (string) userDict["name"],
				Id = (string) userDict["id"]
			};
		}
			
		/// <summary>
		/// Get the basic user data.
		/// </summary>
		public IEnumerator GetBasicData()
		{ 
			bool meDone = false, friendsDone = false;
			// Both requests run at once. Each callback sets its done flag before the success
			// check, so the wait below also ends on error or cancel.
			FB.API("/me", HttpMethod.GET, (result) => 
			{
				meDone = true;
				if (!Success(result)) 
				{
					return; 
				}

				Debug.Log(result.RawResult);
				Me = DictToUser(result.ResultDictionary);
				Debug.Log("Facebook me: " + Me.Name);

			}, null);
            FB.API("/me/friends", HttpMethod.GET, (result) => 
            {
                friendsDone = true;
                if (!Success(result)) 
                {
                    return; 
                }

                // The list is replaced only on success, so a failed request keeps the previous
                // friends.
                Friends = new List<User>();
                // These casts throw if the response does not have this shape.
                List<object> data = (List<object>) result.ResultDictionary["data"];
                foreach (object obj in data)
                {
                    Friends.Add(DictToUser((Dictionary<string, object> )obj));
                }

            }, null);

			while (!meDone || !friendsDone) 
			{
				yield return null;
			}

			// Register with the server
			if (Me != null && !string.IsNullOrEmpty(Me.Id))
			{
				PositionServer.Instance.Register(delegate() 
				{
					PositionServer.Instance.SendPosition();
					PositionServer.Instance.UpdateFriends();				
				});
			}
		}

		/// <summary>
		/// Logins the process, then get the basic data if succes.
		/// </summary>
		/// <returns>The coroutine.</returns>
		public IEnumerator LoginCoroutine()
		{
			// Being already logged in skips both the login and the data refresh.
			if (State == ApiState.LoggedIn)
				yield break;

			var perms = new List<string>() {"public_profile", "user_friends"};

			bool done = false;
			FB.LogInWithReadPermissions(perms, (ILoginResult result) => 
			{
				done = true;

				// A cancelled or failed login leaves State unchanged, so no data is queried.
				if (!Success(result)) 
				{
					return; 
				}

				State = ApiState.LoggedIn;
			});

			// Wait for login to complete
			while (!done) yield return null;

			// If we are logged in, query for more data
			if (State == ApiState.LoggedIn) 
			{
				IEnumerator coroutine = GetBasicData();
				while (coroutine.MoveNext()) yield return null;
			} 
		}

		/// <summary>
		/// Sends a app request to the friend.
		/// </summary>
		/// <param name="id">Friend identifier.</param>
		public void SendAppRequest(string id, int platform)
		{
			// Nothing is sent while the friend list is empty. The {Platform} token in both texts
			// becomes the platform number.
			if (Friends.Count == 0) return;
			
			Debug.Log("Sending app request to " + Friends.First().Name);
            FB.AppRequest(
				ScriptLocalization.FacebookRequestMessage.Replace("{Platform}", platform.ToString()), 
				new string [] { id }, 
				null, 
				null, 
				null, 
				string.Empty, 
				ScriptLocalization.FacebookRequestTitle.Replace("{Platform}", platform.ToString()), 
				(IAppRequestResult result) => 
				{
					if (!Success(result)) 
					{
						return;
					}
					Debug.Log("Facebook App Request success");
				}
				);
		}

        public void InviteFriends()
        {
            FB.Mobile.AppInvite(
                new System.Uri("https://fb.me/APP_LINK_ID"), 
                new System.Uri("http://www.game.example/game-files/facebook-link.png")
            );
        }

		/// <summary>
		/// Logout from the Facebook API.
		/// </summary>
		public void Logout()
		{
			// Only a logged-in session is logged out; the state falls back to Initialized, not
			// Uninitialized.
			if (State != ApiState.LoggedIn) return;
			
			FB.LogOut();
			State = ApiState.Initialized;
			Me = null;
			Friends = new List<User>();
			
			if (PositionServer.HasInstance ())
			{
				PositionServer.Instance.UnRegister ();
			}
		}

		/// <summary>
		/// Check if the Facebook API call was succesful.
		/// </summary>
		/// <param name="result">Result.</param>
		private bool Success(IResult result)
		{
			// Some platforms return the empty string instead of null
			if (!string.IsNullOrEmpty(result.Error))
			{
				Debug.Log("Facebook error: " + result.Error);
				return false;
			} 
			// A cancellation without an error also counts as failure.
			return !result.Cancelled;
		}

		/// <summary>
		/// Finds the friend's name.
		/// </summary>
		/// <returns>The friend name.</returns>
		/// <param name="id">Friend identifier.</param>
		public string GetFriendName(string id)
		{
			if (Friends != null)
			{
				foreach (User user in Friends)
				{
					if (user.Id == id)
					{
						return user.Name;
					}
				}
			}
			// Returns an empty string, not null, for unknown ids.
			return string.Empty;
		}

		/// <summary>
		/// Finds the friend by its id.
		/// </summary>
		/// <returns>The friend.</returns>
		/// <param name="id">Friend identifier.</param>
		public User GetFriend(string id)
		{
			if (Friends != null)
			{
				foreach (User user in Friends)
				{
					if (user.Id == id)
					{
						return user;
					}
				}
			}
			return null;
		}

        public IEnumerator LoadUserImage(string userId, Renderer renderer)
        {
            // Pictures are cached per user id with no expiry, so a cached file is used for as long
            // as it exists.
            string cacheDir = Application.persistentDataPath + "/profilecache/";
            string localName = cacheDir + userId;
            if (!System.IO.Directory.Exists(cacheDir))
            {
                System.IO.Directory.CreateDirectory(cacheDir);
            }

            bool fromCache = false;
            WWW url;
            if (System.IO.File.Exists(localName))
            {
                fromCache = true;
                url = new WWW("file://" + localName);
            } 
            else
            {
                url = new WWW("https://graph.facebook.com/" + userId + "/picture?width=128&height=128");
            }

            while (!url.isDone)
                yield return null;

            // On error nothing is cached and the renderer keeps its current texture.
            if (url.error != null)
            {
                url.Dispose();
                yield break;
            }

            if (!fromCache)
            {
                // Only downloaded pictures are written, so cached files are never rewritten.
                System.IO.File.WriteAllBytes(localName, url.bytes);
            }

            renderer.material.mainTexture = url.texture;
            url.Dispose();

        }	
	}
}
