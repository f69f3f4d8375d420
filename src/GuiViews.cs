using System;
using System.Linq;

/// <summary>
/// The views of the screen, one field each.
/// </summary>
[Serializable]
public class GuiViews
{
	public FuelBarView FuelBar;
	public IntroView Intro;
	public LaunchMenu LaunchMenu;
	public MenuPlatform MenuPlatform;
	public FriendsRankingView FriendsRanking;
	public CreditCounterView CreditCounter;
	public CharacterGetView CharacterGet;
	public AchievementMessageView AchievementMessage;
	public ReviveMessageView ReviveMessage;
	public ArrivalHUDView ArrivalHUD;
	public TutorialView TutorialFuelBar, TutorialTicket, TutorialTicketAppleTV, ArriveHurryMessage, StartTutorial, StartTutorialAppleTV, StartTutorialAndroidTV;
	public GuiView ComboCounter, OnRouteMessage, AdReward, AdRewardSuccess, StoreProcessing, Fade, CharacterSelect, SelfieGallery, SelfieArea, ArrivalMessage, SuppliesArrivalMessage, CharactersMenuMessage1, CharactersMenuMessage2;

	GuiView[] all;

	/// <summary>
	/// The views set in the fields above, gathered on first use.
	/// </summary>
	public GuiView[] All
	{
		get
		{
			if(all == null)
			{
				all = GetType().GetFields().Select(f => f.GetValue(this) as GuiView).Where(v => v != null).ToArray();
			}
			return all;
		}
	}
}
