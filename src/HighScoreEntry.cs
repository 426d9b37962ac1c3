/*
 * Fills a row either from the local profile or from a friend's Facebook data. A friend's score
 * comes back later through the OnScoreReceived callback of a Graph API request, while the local
 * player's XP is applied at once. SetScore turns the XP into a rank and title and lowers the
 * counter shared with ChallengeScreen.
 */
using UnityEngine;
using System.Collections;
using Facebook.MiniJSON;

/// <summary>
/// One row of the challenge screen's friends' list: name, picture, rank and title. Each entry
/// counts ChallengeScreen.m_WaitingForFBScores down once, when its score is known or its request
/// failed.
/// </summary>
public class HighScoreEntry : MonoBehaviour
{
	public UILabel		m_NameLabel;
	public UILabel		m_RankLabel;
	public UILabel		m_TitleLabel;
	public UITexture	m_Picture;

	public int			m_Rank = 0;
	public bool			m_IsPlayer = false;

	public void InitLocalPlayer()
	{
		m_IsPlayer = true;
		m_NameLabel.text = Facebook_Mgr.GetLocalPlayerName();
		m_Picture.mainTexture = Facebook_Mgr.GetLocalPlayerUserPicture();

		SetScore(Player.GetPlayerChallengeModeXP());
	}

	public void InitFriend(int index)
	{
		m_IsPlayer = false;
		m_NameLabel.text = Facebook_Mgr.GetFriendName(index);
		m_Picture.mainTexture = Facebook_Mgr.GetFriendUserPicture(index);

		FB.API("/" + Facebook_Mgr.GetFriendUserID(index) + "/scores", Facebook.HttpMethod.GET, OnScoreReceived);
	}

	private void OnScoreReceived(FBResult result)
	{
		if (result.Error != null)
		{
			Debug.LogWarning("Score request failed: " + result.Error);
			ChallengeScreen.m_WaitingForFBScores--;
			return;
		}

		// The reply must be a JSON object with a "data" list. The score is read from the first
		// entry of that list, and an empty list counts as 0 XP.
		IList data = (Json.Deserialize(result.Text) as IDictionary)["data"] as IList;
		int score = data.Count > 0 ? System.Convert.ToInt32((data[0] as IDictionary)["score"]) : 0;
		SetScore(score);
	}

	private void SetScore(int xp)
	{
		m_Rank = ChallengeScreen.GetRankForXP(xp);
		m_RankLabel.text = m_Rank.ToString();
		// A rank of 0 shows dashes. Any other rank looks up the localized key "Title_" followed by
		// the title index for that rank.
		m_TitleLabel.text = (m_Rank > 0) ? Localization.Get("Title_" + ChallengeScreen.GetTitleIdxLevelForRank(m_Rank)) : " - - -";

		ChallengeScreen.m_WaitingForFBScores--;
	}
}
