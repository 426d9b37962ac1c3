/*
 * Exposes Facebook login, profile and friend data, and link sharing through static methods that
 * forward to a single instance registered in Start. Login asks for read permissions, or goes
 * straight to the data request if a session already exists. On success, RequestBasicData fetches
 * the player's name. Its callback then requests the player's picture and the friend list, and the
 * friend-list callback queues one picture request per friend. Sharing first asks for publish
 * permission if it is not yet held, then a coroutine waits up to five seconds for it before
 * posting a feed story.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Facebook;
using Facebook.MiniJSON;
using UnityEngine;

public class Facebook_Mgr : MonoBehaviour 
{
	/// <summary>
	/// Set in Start; until then every static accessor returns its default (false, 0, empty string
	/// or null) and every static action does nothing.
	/// </summary>
	public static Facebook_Mgr instance;             // Static instance
	
	#region Facebook Login Related Member Variables
	//Class Variables
    private static bool PrintDebugOutput = false;
		
	// Protected Class Variables
    bool m_IsInit;
    /// <summary>
    /// Set just before FB.Login and cleared at the top of LoginCallback, whatever the login result.
    /// </summary>
    bool m_IsLoginPending;
    /// <summary>
    /// Together with m_IsDataReady, this gates RequestBasicData so that only one data fetch runs at
    /// a time.
    /// </summary>
    bool m_IsDataRequestPending;
	bool m_IsDataReady;
	/// <summary>
	/// Set only by a publish login that returns no error; nothing shown clears it, so later shares
	/// skip the permission request.
	/// </summary>
	bool m_HasPublishRights;
    #endregion
	
	#region Facebook Login Structures
	//Facebook Friend Data
    public class FB_FriendData
    {
        /// <summary>
        /// One entry per friend returned by the friend-list request; the picture stays null until
        /// its own API call answers.
        /// </summary>
        public string                   m_userId;
        public string                   m_userName;
        public Texture2D                m_userPicture;

        public FB_FriendData(string userId, string userName)
        {
            m_userId = userId;
            m_userName = userName;
            m_userPicture   = null;
        }

        /// <summary>
        /// Passed as the callback of this friend's picture request; it stores result.Texture
        /// without checking result.Error.
        /// </summary>
        public void FB_ImageCallback(FBResult userPicture)
        {
            if (PrintDebugOutput)
            {
                Debug.Log("Received Picture Callback for " + m_userName);
            }

            m_userPicture = userPicture.Texture;
        }
    }
    #endregion	
	
	#region Facebook Login Class Variables
	// Local Player Data
    Texture2D                       m_LocalPlayer_UserPicture;
    /// <summary>
    /// Filled from the "name" field in PlayerData_Callback; empty until that response arrives.
    /// </summary>
    string                          m_LocalPlayer_Name = string.Empty;

    // Friend Data
    List<FB_FriendData>             m_FB_Friends = new List<FB_FriendData>();
	#endregion
	
	/// <summary>
	/// Reads the SDK directly, so unlike the other accessors it works even when no instance exists.
	/// </summary>
	public static bool IsLoggedIn()
	{
		return FB.IsLoggedIn;
	}
	
	public static bool IsLoginPending()
	{
		if (instance != null)
		{
			return instance.m_IsLoginPending;
		}
		return false;
	}
	
	public static string GetLocalPlayerUserID()
	{
		return FB.UserId;
	}
	
	public static string GetLocalPlayerName()
	{
		if (instance != null)
		{
			return instance.m_LocalPlayer_Name;
		}
		return string.Empty;
	}
	
	public static Texture2D GetLocalPlayerUserPicture()
	{
		if (instance != null)
		{
			return instance.m_LocalPlayer_UserPicture;
		}
		return null;
	}
	
	public static bool IsDataRequestPending()
	{
		if (instance != null)
		{
			return instance.m_IsDataRequestPending;
		}
		return false;
	}
	
	public static bool IsDataReady()
	{
		if (instance != null)
		{
			return instance.m_IsDataReady;
		}
		return false;
	}
	
	public static int GetFriendCount()
	{
		if (instance != null)
		{
			return instance.m_FB_Friends.Count();
		}
		return 0;
	}
	
	public static string GetFriendName(int index)
	{
		if (instance != null)
		{
			// Out-of-range indexes return an empty string instead of throwing; with 3 friends,
			// indexes -1 and 3 both give "".
			if ((index < 0)||(index >= instance.m_FB_Friends.Count()))
			{
				return string.Empty;
			}
			return instance.m_FB_Friends[index].m_userName;
		}
		return string.Empty;
	}
	
	public static string GetFriendUserID(int index)
	{
		if (instance != null)
		{
			if ((index < 0)||(index >= instance.m_FB_Friends.Count()))
			{
				return string.Empty;
			}
			return instance.m_FB_Friends[index].m_userId;
		}
		return string.Empty;
	}
	
	public static Texture2D GetFriendUserPicture(int index)
	{
		if (instance != null)
		{
			if ((index < 0)||(index >= instance.m_FB_Friends.Count()))
			{
				return null;
			}
			return instance.m_FB_Friends[index].m_userPicture;
		}
		return null;
	}
		
	/// <summary>
	/// Registers this component as the shared instance, then starts SDK initialization.
	/// </summary>
	void Start () 
	{
		instance = this;
		
        Facebook_Init();
    }
	
	/// <summary>
	/// m_IsInit becomes true only in OnInitComplete, so a call made before initialization finishes
	/// reaches FB.Init again.
	/// </summary>
	public static void Init()
	{
		if (instance != null)
		{
			instance.Facebook_Init();
		}
	}
	
	private void Facebook_Init()
	{
		// Initialize FB intarface + request for application init.
        if (!m_IsInit)
        {
            if (PrintDebugOutput)
            {
                Debug.Log("FB.Init() called with " + FBSettings.AppId);
            }

            // OnHideUnity is the SDK's hide callback; here it only logs whether the game is shown.
            FB.Init(OnInitComplete, OnHideUnity, null);
        }
	}
	
    private void OnInitComplete()
    {
        m_IsInit = true;
        if (PrintDebugOutput)
        {
            Debug.Log("FB.Init completed: Is user logged in? " + FB.IsLoggedIn);
        }
    }

    private void OnHideUnity(bool isGameShown)
    {
        if (PrintDebugOutput)
        {
            Debug.Log("Is game showing? " + isGameShown);
        }
    }

	public static void Login()
	{
		if (instance != null)
		{
			instance.Facebook_Login();
		}
	}

    /// <summary>
    /// An existing session skips the login dialog and goes straight to the profile request.
    /// </summary>
    private void Facebook_Login()
    {
		if(FB.IsLoggedIn)
		{
			RequestBasicData();
		}
		else
		{
            m_IsLoginPending = true;

	        if (PrintDebugOutput)
	        {
	            Debug.Log("Facebook Login called.");
	        }

	        FB.Login("public_profile, user_friends", LoginCallback);
        }
    }

	private void Facebook_Login_ForPublish()
    {
        if (PrintDebugOutput)
        {
	        Debug.Log("Attempting to gain publish rights" );
        }
		
		// Handled by LoginPublishCallback, which leaves m_IsLoginPending and the PlayerPrefs flag
		// untouched.
		FB.Login("publish_actions", LoginPublishCallback);
    }

    private void LoginPublishCallback(FBResult result)
    {
        if (PrintDebugOutput)
        {
            Debug.Log("Login Publish Callback called");
        }
        
		if (result.Error != null)
        {
            if (PrintDebugOutput)
            {
                Debug.Log("Error Response:\n" + result.Error);
            }
		}
        else
		{
            m_HasPublishRights = true;
        }
    }
	
    private void LoginCallback(FBResult result)
    {
        if (PrintDebugOutput)
        {
            Debug.Log("Login Callback called");
        }

        // Cleared before the result is examined, so error, cancel and success all end the pending
        // state.
        m_IsLoginPending = false;

        if (result.Error != null)
        {
            if (PrintDebugOutput)
            {
                Debug.Log("Error Response:\n" + result.Error);
            }
            // The "FacebookAuthorized" PlayerPrefs key becomes 0 on error or cancel and 1 on
            // success.
            PlayerPrefs.SetInt("FacebookAuthorized", 0);
		}
        else if (!FB.IsLoggedIn)
        {
            if (PrintDebugOutput)
            {
                Debug.Log("Login cancelled by Player");
            }
            PlayerPrefs.SetInt("FacebookAuthorized", 0);
        }
        else
        {
            if (PrintDebugOutput)
            {
                Debug.Log("Login was successful!");
            }
            PlayerPrefs.SetInt("FacebookAuthorized", 1);
            RequestBasicData();
	    } 
    }
	
	// Request Basic Data From Local Player
	private void RequestBasicData()
	{
		// Ignore extra requests.
		if ((m_IsDataReady)||(m_IsDataRequestPending))
		{
			// Once m_IsDataReady is true it is never set back to false, because the reset below
			// runs only after this check has passed, so a successful fetch is never repeated.
			return;
		}
		
		if (PrintDebugOutput)
		{
			Debug.Log("Now requesting some basic data");
		}
		
		// Query player name and ID	
		m_FB_Friends.Clear();
		
		// The friend list is emptied before refetching, so friends are not duplicated if an
		// earlier attempt already added some.
		m_IsDataReady = false;
		m_IsDataRequestPending = true;
		// The response goes to PlayerData_Callback, which either ends the request or chains two
		// more requests.
		FB.API("/v2.0/me?fields=name", Facebook.HttpMethod.GET, PlayerData_Callback); 
	}
	
	protected void PlayerData_Callback(FBResult result) 
	{
        if (result.Error != null)
        {
            if (PrintDebugOutput)
            {
                Debug.Log("Error Response:\n" + result.Error);
            }
			// Clearing the pending flag on error lets a later Login call start a fresh request.
			m_IsDataRequestPending = false;
        }
        else if (result.Text != null)
        {
            if (PrintDebugOutput)
            {
                Debug.Log("Success Response:\n" + result.Text);
            }
			
			// After the name is parsed, the picture and friend-list requests start together; the
			// request stays pending until FriendData_Callback runs, and the picture may arrive
			// before or after the friends.
			IDictionary dict = Json.Deserialize(result.Text) as IDictionary;
			m_LocalPlayer_Name = dict["name"].ToString();
			
			if (PrintDebugOutput)
			{
			    Debug.Log("Facebook Name: " + m_LocalPlayer_Name);
			}
			
			// User Picture Request
			FB.API ("/v2.3/" + FB.UserId + "/picture", Facebook.HttpMethod.GET, 
				LocalPlayerPicture_Callback);  
			
			// Friend List Request
			FB.API("/v2.0/me/friends", Facebook.HttpMethod.GET, FriendData_Callback);
		}
        else
        {
            if (PrintDebugOutput)
            {
                Debug.Log("Empty Response\n");
            }
			m_IsDataRequestPending = false;
        }
	}
	 
	protected void FriendData_Callback(FBResult result)
    {
        if (result.Error != null)
        {
            if (PrintDebugOutput)
            {
                Debug.Log("Error Response:\n" + result.Error);
            }
        }
        else if (result.Text != null)
        {
            if (PrintDebugOutput)
            {
                Debug.Log("Success Response:\n" + result.Text);
            }
			
			IDictionary dict = Json.Deserialize(result.Text) as IDictionary;
			// Friends
            if (dict != null)
            {
                // Each element of "data" is an object with "name" and "id"; the id is used to
                // build that friend's picture request.
                IList userFriends = dict["data"] as IList;
                int count = userFriends.Count;

                for (int i = 0; i < count; i++)
                {
                    IDictionary friend = userFriends[i] as IDictionary;

                    string userName = friend["name"].ToString();
                    string userId = friend["id"].ToString();

                    // Create Friend Data
                    FB_FriendData fData = new FB_FriendData(userId, userName);
                    // The friend is added before its picture is requested, so the entry already
                    // exists in the list when FB_ImageCallback fills it in.
                    m_FB_Friends.Add(fData);            
                
                    // Start User Picture Request
                    FB.API("/v2.3/" + userId + "/picture", Facebook.HttpMethod.GET, fData.FB_ImageCallback);
				
					if (PrintDebugOutput)
			        {
                        Debug.Log("Facebook Friend Found: " + userName + " (" + userId + ")");
			        }
                }
				// Data becomes ready only when the JSON parsed; error, texture and empty responses
				// leave it false so a later Login retries.
				m_IsDataReady = true;
            }
        }
        else if (result.Texture != null)
        {
            if (PrintDebugOutput)
            {
                Debug.Log("Texture Response\n");
            }
        }
        else
        {
            if (PrintDebugOutput)
            {
                Debug.Log("Empty Response\n");
            }
        }
		// Cleared on every branch, ending the chain started by RequestBasicData.
		m_IsDataRequestPending = false;
    }
	
 	protected void LocalPlayerPicture_Callback(FBResult result) 
	{           
		// Stored without checking for an error.
		m_LocalPlayer_UserPicture = result.Texture;
	}
	
	/// <summary>
	/// Returns silently when no instance has been registered yet.
	/// </summary>
	public static void ShareOnFacebook(string linkCaption, string linkDescription, string linkName, string link, string picture)
	{
		if (instance == null)
		{
			return;
		}
		instance.ShareOnFacebook_Internal(linkCaption, linkDescription,  linkName,link,  picture);
	}

	// Private Members used by the Share function
	private string m_linkCaption = string.Empty;
	/// <summary>
	/// These fields hold the latest share arguments between ShareOnFacebook_Internal and
	/// CallFBFeed; a timeout resets them to empty.
	/// </summary>
	private string m_linkDescription = string.Empty;
	private string m_linkName = string.Empty;
    private string m_link = string.Empty;
	private string m_picture = string.Empty;		
	// Data used to populate the wall (these don't need to be modified for now)
	private string FeedToId = string.Empty;
	/// <summary>
	/// These feed fields stay empty strings in the shown code and are passed unchanged to FB.Feed.
	/// </summary>
	private string FeedMediaSource = string.Empty;
	private string FeedActionName = string.Empty;
	private string FeedActionLink = string.Empty;
	private string FeedReference = string.Empty;

	private void ShareOnFacebook_Internal(string linkCaption, string linkDescription, string linkName, string link, string picture)
    {
		// Stopping by name cancels any share still waiting, so only the most recent call is
		// posted, using arguments that overwrite the earlier ones.
		StopCoroutine("QueueShareOnFacebook");
		if (!m_HasPublishRights)
		{
    		// The publish login runs asynchronously; the coroutine started below polls
    		// m_HasPublishRights.
    		Facebook_Login_ForPublish();
		}
    	m_linkCaption = linkCaption;
		m_linkDescription = linkDescription;
		m_linkName = linkName;
		m_link = link;
		m_picture = picture;
		StartCoroutine("QueueShareOnFacebook");
    }

    private IEnumerator QueueShareOnFacebook()
    {	
		if (PrintDebugOutput)
        {
			Debug.Log("Share On Facebook Queued");
		}
		
		// Counted down by frame time, so at 60 fps the wait lasts about 300 frames before giving
		// up.
		float timeOut = 5.0f;
		while (!m_HasPublishRights && timeOut > 0.0f)
		{
			timeOut -= Time.deltaTime;
			yield return null;
		}
		// A timeout drops the share; rights granted afterwards do not post it, and the caller must
		// call ShareOnFacebook again.
		if (!m_HasPublishRights)
		{
			if (PrintDebugOutput)
			{
				Debug.Log("Aborting Facebook Sharing");
			}
			m_linkCaption = string.Empty;
			m_linkDescription = string.Empty;
			m_linkName = string.Empty;
			m_link = string.Empty;
			m_picture = string.Empty;
			yield break;
		}
		if (PrintDebugOutput)
        {
			Debug.Log("We have publishing rights, now sharing");
		}
    	CallFBFeed();
    }

	private void CallFBFeed()
	{
        // Null because no extra properties are attached to the story.
        Dictionary<string, string[]> feedProperties = null;
		FB.Feed(
			toId: FeedToId,
			link: m_link,
			linkName: m_linkName,
			linkCaption: m_linkCaption,
			linkDescription: m_linkDescription,
			picture: m_picture,
			mediaSource: FeedMediaSource,
			actionName: FeedActionName,
			actionLink: FeedActionLink,
			reference: FeedReference,
			properties: feedProperties,
			callback: Share_Callback
    	);                                
	}	
	        
    /// <summary>
    /// Only logs the outcome; success or failure is not stored or reported to callers.
    /// </summary>
    private void Share_Callback(FBResult result)
    {
		if (result.Error != null)
        {
            if (PrintDebugOutput)
            {
                Debug.Log("Facebook Sharing Error: " + result.Error.ToString());
            }
		}
		else
		{
			if (PrintDebugOutput)
			{
				Debug.Log("Facebook Sharing Response: " + result.Text);
			}
		}
    }
}
