/*
 * Shows a horizontal ranking of friends in which each row sits along the scroll at an x position
 * set by its platform number. Start wires the buttons, places platform markers every 500 platforms
 * and calls the public UpdateFriends. That method gathers entries from PositionServer, adds the
 * local player, sorts the list by platform in descending order and passes it to the private
 * overload. The overload reuses or clones row items, records which row belongs to the local
 * player, sizes the scroll content and scrolls to that row through ShowMe. PlatformToX is the one
 * mapping from platform to x, used by both markers and rows.
 */
using Achievements;
using Facebook.Unity;
using I2.Loc;
using Pomelo;
using PlayerPosition = PositionServer.PlayerPosition;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class FriendsRankingView : GuiView
{
	public GuiScroll Scroll;
	public GuiButton BackButton;
	public GuiButton LogoutButton;
	public GuiButton InviteButton;
	public FriendRankingPlatformMarker PlatformMarkerTemplate;

	public TextMeshPro FriendsPlayingCounter;

	/// <summary>
	/// Row of the local player from the last refresh. It is null when no entry matched, and then
	/// ShowMe does nothing. MePosition is that row's 1-based rank.
	/// </summary>
	FriendRankingItem meItem;
	public int MePosition;

	protected override void Start()
	{
		base.Start();
		BackButton.Click = HideAnimated;
		LogoutButton.Click = () => {
			Pomelo.Facebook.Instance.Logout();
			HideAnimated();
		};
		if(InviteButton != null)
		{
			InviteButton.Click = () =>
			{
				Pomelo.Facebook.Instance.InviteFriends();
			};
		}

		// The template stays hidden and only serves as the source for clones. With
		// GameVars.LastPlatform at 1800, markers are made for 500, 1000 and 1500.
		PlatformMarkerTemplate.gameObject.SetActive(false);
		for(int i = 500; i <= GameVars.LastPlatform; i += 500)
		{
			FriendRankingPlatformMarker marker = Instantiate(PlatformMarkerTemplate.gameObject).GetComponent<FriendRankingPlatformMarker>();
			marker.transform.parent = PlatformMarkerTemplate.transform.parent;
			marker.transform.localScale = PlatformMarkerTemplate.transform.localScale;
			marker.PlatformText.text = i.ToString();
			marker.transform.localPosition = new Vector3(PlatformToX(i), PlatformMarkerTemplate.transform.localPosition.y, PlatformMarkerTemplate.transform.localPosition.z);
			marker.gameObject.SetActive(true);
		}

		UpdateFriends();
	}

	/// <summary>
	/// Update friends ranking, Friends from Facebook SDK will be replaced by ones from our server
	/// </summary>
	public void UpdateFriends()
	{		

		List<PlayerPosition> friends = new List<PlayerPosition>();

		if(PositionServer.HasInstance ()) {
			friends.AddRange (PositionServer.Instance.FriendsList);			
		}
		// Without a Game instance, fifty entries are added with random names, ids and platforms
		// from 1 to 10000, so the list has content.
		if(!Game.HasInstance()) {
			for(int i = 0; i < 50; i++)
			{
				string[] names = new string[] { "Player One", "Player Two", "Player Three", "Player Two", "Player Four", "Player Five Six Seven", "Player Eight", "Player Nine" };
				friends.Add(new PlayerPosition() { Position = Random.Range(1, 10001), Id = Random.Range(1, 1000000).ToString(), Name = names[Random.Range(0, names.Length)] }); 
			}
		}

		// The count is taken before the local player is appended, so it covers other players only.
		FriendsPlayingCounter.text = FriendsPlayingCounter.sceneText.Replace("{N}", friends.Count.ToString() ); 

		if(Pomelo.Facebook.HasInstance() && Pomelo.Facebook.Instance.Me != null) {
			friends.Add(new PlayerPosition() { Id = Pomelo.Facebook.Instance.Me.Id, Name= ScriptLocalization.Me, Position = SaveGame.Instance.LanderPlatform });
		}
		// Highest platform comes first, so index 0 gets rank 1.
		friends = friends.OrderByDescending(p => p.Position).ToList();

		UpdateFriends(friends);

	}

	void UpdateFriends(List<PlayerPosition> friends)
	{
		// Existing rows, including inactive ones, are hidden first and then reused in order. Rows
		// left over after the loop stay hidden.
		List<FriendRankingItem> oldFriends = Scroll.GetComponentsInChildren<FriendRankingItem>(true).ToList();
		foreach(FriendRankingItem item in oldFriends)
		{
			item.gameObject.SetActive(false);
		}

		int oldPos = 0;
		float maxFriendX = 0f;
		this.meItem = null;
		for(int i = 0; i < friends.Count; i++)
		{
			FriendRankingItem item;
			if(oldPos < oldFriends.Count)
			{
				item = oldFriends[oldPos];
				oldPos++;
			}
			else
			{
				// Extra rows are cloned from the first existing row, so the scroll must hold at
				// least one FriendRankingItem.
				item = Instantiate(oldFriends[0].gameObject).GetComponent<FriendRankingItem>();
				item.transform.parent = oldFriends[0].transform.parent;
				item.transform.localScale = oldFriends[0].transform.localScale;
			}

			// The local player is matched by Facebook id, which finds the entry appended in the
			// public UpdateFriends.
			bool me = Pomelo.Facebook.HasInstance() && Pomelo.Facebook.Instance.Me != null && friends[i].Id == Pomelo.Facebook.Instance.Me.Id;
			if(me)
			{
				this.meItem = item;
				this.MePosition = i + 1;
			}

			item.gameObject.SetActive(true);

			item.Friend = friends[i];
			item.NameText.text = friends[i].Name;
			item.PlatformText.text = friends[i].Position.ToString();
			item.PositionText.text = (i + 1).ToString();
			if(Pomelo.Facebook.HasInstance()) {
				StartCoroutine(Pomelo.Facebook.Instance.LoadUserImage(friends[i].Id, item.Picture));
			}
			item.YoBorder.SetActive(me);
			item.transform.localPosition = new Vector2(PlatformToX(friends[i].Position), 0f);
			maxFriendX = Mathf.Max(maxFriendX, item.transform.localPosition.x);
		}

		// Last platform friends can be hidden under the back button, so enable some extra space
		Scroll.ContentSize = new Vector2(maxFriendX + Scroll.Window.size.x, Scroll.ContentSize.y);

		ShowMe();
	}

	public float PlatformToX(int platform)
	{
		// Example: platform 500 in a window 30 wide gives 50 - 10 = 40. Platform 0 therefore sits
		// a third of the window width left of the origin.
		return platform / 10f - Scroll.Window.size.x / 3f;
	}

	public override void ShowAnimated()
	{
		base.ShowAnimated();
		UpdateFriends();

		ShowMe();
	}

	void ShowMe()
	{
		if(meItem == null)
		{
			return;
		}

		// The negated x shifts the content so the player's row comes into view. ClampOffset keeps
		// the offset within the content bounds.
		Scroll.TargetOffset = Scroll.ClampOffset(new Vector3(-meItem.transform.localPosition.x, 0f, 0f));
	}
}
