/*
 * Drives the game's screens by tapping views and running frames, then checks what each view shows
 * and how it animates. Each test starts from a fresh save folder with TestGame.Start, or with
 * MenuOn, which starts and lands twice. It moves the lander with TestGame.Land and advances time
 * with TestGame.Seconds, which runs 60 frames per second, so every timed assertion depends on that
 * rate. Views are read through the shared Gui.Views registry. Several tests call TestGame.Restart
 * partway through to check that a change survives a second run on the same save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using GooglePlayGames;
using UnityEngine;
using Xunit;

public class ScreenTests
{
    /// <summary>
    /// Reads Gui.Views on each access, so after TestGame.Restart the tests fetch a view again
    /// through V instead of reusing a local.
    /// </summary>
    static GuiViews V { get { return Gui.Views; } }

    /// <summary>
    /// Taps the component's GameObject and then runs one second (60 frames), so the show or hide
    /// the next assertion checks has had time to play.
    /// </summary>
    static void Tap(Component c)
    {
        Engine.Tap(c.gameObject);
        TestGame.Seconds(1f);
    }

    /// <summary>
    /// Starts a new game, lands on via and then on platform, and waits four seconds (240 frames)
    /// for the landing screens to settle. Landing on via first sets how far the lander has been,
    /// which is why MenuOn(12, 11) later reads "Back to platform 12".
    /// </summary>
    static MenuPlatform MenuOn(int via, int platform)
    {
        TestGame.Start();
        TestGame.Land(via);
        TestGame.Land(platform);
        TestGame.Seconds(4f);
        return V.MenuPlatform;
    }

    [Fact]
    public void FuelGaugeShowsBlinksRefillsAndHides()
    {
        TestGame.Start();
        TestGame.Land(2);
        Game.Instance.OnLaunch();
        Lander lander = Game.Instance.CurrentLander;
        // The gauge clip runs opposite to the fuel level, with 100 as a full tank: Fuel 25 samples
        // the clip at 1 − 25/100 = 0.75, and a full tank samples it at 0.
        lander.Fuel = 25;
        TestGame.Seconds(0.5f);
        FuelBarView bar = V.FuelBar;
        Assert.True(bar.Visible && !V.CreditCounter.Visible);
        Assert.Equal(0.75f, bar.FuelAnimation.clip.sampledTime, 3);
        // At zero fuel the bar starts NoFuelIntro within 6 frames alongside the fuel tutorial. By
        // 0.4 s it has moved to NoFuelLoop and stays there.
        lander.Fuel = 0;
        TestGame.Seconds(0.1f);
        Assert.True(bar.IsPlayingSequence("NoFuelIntro") && V.TutorialFuelBar.Visible);
        TestGame.Seconds(0.3f);
        Assert.True(bar.IsPlayingSequence("NoFuelLoop"));
        TestGame.Seconds(1f);
        Assert.True(bar.IsPlayingSequence("NoFuelLoop"));
        // Landing refills the tank, and the clip animates toward 0 instead of jumping: 9 frames in
        // it sits between 0.25 and 0.75, and 18 frames later it is at 0.
        TestGame.Land(1);
        TestGame.Seconds(0.15f);
        Assert.InRange(bar.FuelAnimation.clip.sampledTime, 0.25f, 0.75f);
        TestGame.Seconds(0.3f);
        Assert.Equal(0f, bar.FuelAnimation.clip.sampledTime);
        // The bar stays shown for a moment after the refill and then hides on its own within the
        // next three seconds.
        TestGame.Seconds(0.5f);
        Assert.True(bar.Visible && !bar.Hiding);
        TestGame.Seconds(3f);
        Assert.False(bar.Visible);
        // With a full tank, landing on 1 after 12 shows none of the fuel bar, credit or combo
        // counters, while landing on 2 shows all three.
        lander.Fuel = 100;
        TestGame.Land(12);
        TestGame.Land(1);
        TestGame.Seconds(1f);
        Assert.False(bar.Visible || V.CreditCounter.Visible || V.ComboCounter.Visible);
        TestGame.Land(2);
        TestGame.Seconds(0.5f);
        Assert.True(bar.Visible && V.CreditCounter.Visible && V.ComboCounter.Visible);
    }

    [Fact]
    public void IntroShowsTitleBlinksTapAndHidesOnLaunch()
    {
        // The AndroidTV flag is set only around Start, yet the label stays "Click to start" after
        // it is cleared. The Restart that follows, with the flag off, builds the touch label,
        // which is expected with a leading space.
        Gui.AndroidTV = true;
        TestGame.Start();
        Gui.AndroidTV = false;
        Assert.Equal("Click to start", V.Intro.Tap.text);
        TestGame.Restart();
        IntroView intro = V.Intro;
        Assert.Equal(" Tap to start", intro.Tap.text);
        // After a landing the title shows at once, but the Tap prompt only starts blinking later:
        // not yet at one second, and blinking by four and a half.
        TestGame.Land(1);
        TestGame.Seconds(1f);
        Assert.True(intro.Visible && !intro.IsPlayingSequence("Tap"));
        Assert.Equal("MARS", intro.Title.text);
        TestGame.Seconds(3.5f);
        Assert.True(intro.IsPlayingSequence("Tap"));
        Game.Instance.OnLaunch();
        TestGame.Seconds(0.5f);
        Assert.False(intro.Visible);
        // With Loop set to 2 the title shows three copies joined by colons, one more than Loop,
        // where before it was a single MARS.
        SaveGame.Instance.Loop = 2;
        TestGame.Land(1);
        TestGame.Seconds(5f);
        Assert.True(intro.Visible && !intro.IsPlayingSequence("Tap"));
        Assert.Equal("MARS:MARS:MARS", intro.Title.text);
    }

    [Fact]
    public void LaunchMenuSpendsCoinsAndStartsTheTrip()
    {
        MenuPlatform menu = MenuOn(12, 12);
        SaveGame.Instance.Coins = 150;
        Tap(menu.MenuButton);
        Tap(menu.TicketButton);
        LaunchMenu launch = V.LaunchMenu;
        Assert.True(launch.Visible && !menu.Visible);
        Assert.Equal(new[] { "You have 150 coins", "100 coins", "15 minutes" }, new[] { launch.CurrentCoins.text, launch.StandardCost.text, launch.StandardTime.text });
        // Launching takes the 100-coin cost off the 150 (the credit counter reads 50), schedules
        // exactly one local notification at the arrival time, and switches to the on-route
        // message.
        Tap(launch.StandardLaunch);
        Assert.True(!launch.Visible && V.OnRouteMessage.Visible);
        Assert.Equal("50", V.CreditCounter.Text.text);
        Assert.Equal(SaveGame.Instance.LaunchArrivalTime, LocalNotifications.Instance.Scheduled.Single());
        TestGame.Restart();
        SaveGame save = SaveGame.Instance;
        Assert.True(save.WaitingArrival && save.Coins == 50 && save.Launches == 1);
        // The trip is 15 minutes from LaunchTime. Arrival is checked against the clock with half a
        // minute of slack for the time the test itself takes.
        Assert.InRange((save.LaunchArrivalTime - save.LaunchTime).TotalMinutes, 14.99, 15.01);
        Assert.InRange((save.LaunchArrivalTime - DateTime.Now).TotalMinutes, 14.5, 15);
        launch = V.LaunchMenu;
        // With one launch made the standard time reads 1 hour. With 50 coins and a trip under way,
        // tapping launch leaves the menu open and changes neither coins nor launches.
        launch.ShowAnimated();
        Assert.Equal("1 hours", launch.StandardTime.text);
        Tap(launch.StandardLaunch);
        Assert.True(launch.Visible && save.Coins == 50 && save.Launches == 1);
        Tap(launch.Close);
        Assert.False(launch.Visible);
        // The trip length grows with the launch count: 15 minutes at 0 launches, 1 hour at 1, and
        // 4 hours at 5. The back key closes the menu as Close does.
        save.Launches = 5;
        launch.ShowAnimated();
        Assert.Equal("4 hours", launch.StandardTime.text);
        Engine.PressBack();
        TestGame.Seconds(1f);
        Assert.False(launch.Visible);
        // Owning the instant-arrival character replaces the duration with NOW.
        save.SetCharacterOwned(Characters.Instance.InstantArrivalCharacter, true);
        launch.ShowAnimated();
        Assert.Equal("NOW", launch.StandardTime.text);
    }

    [Fact]
    public void PlatformMenuShowsFromPlatformTenOrWithSupplyBox()
    {
        // Having reached only platform 9 (via 2), no menu shows. Landing on 10 shows it, launching
        // hides it, landing back on 2 shows it again, and opening character select hides it.
        MenuPlatform menu = MenuOn(2, 9);
        Assert.False(menu.Visible);
        TestGame.Land(10);
        TestGame.Seconds(1f);
        Assert.True(menu.Visible);
        Game.Instance.OnLaunch();
        TestGame.Seconds(1f);
        Assert.False(menu.Visible);
        TestGame.Land(2);
        TestGame.Seconds(1f);
        Assert.True(menu.Visible);
        V.CharacterSelect.ShowAnimated();
        TestGame.Seconds(1f);
        Assert.False(menu.Visible);
    }

    [Fact]
    public void PlatformMenuOpensOneTicketButtonAndClosesInReverse()
    {
        MenuPlatform menu = MenuOn(12, 11);
        List<GuiButton> order = new List<GuiButton>();
        // Taps without Tap's one-second wait, so the buttons' staggered appearance can be recorded
        // frame by frame.
        Engine.Tap(menu.MenuButton.gameObject);
        // Over 60 frames, each button is appended the first frame it is visible and never again,
        // which gives the order of appearance.
        for (int i = 0; i < 60; i++)
        {
            order.AddRange(menu.AllButtons.Where(b => b.Visible && !order.Contains(b)));
            Engine.Frame();
        }
        // At the starting 0 coins the to-go button stands in the ticket slot, and its text reads
        // 100 − 0 = 100 coins to go. The character count shows one owned out of Characters.Total.
        Assert.Equal(new[] { menu.CharacterButton, menu.TicketToGoButton, menu.SelfieButton, menu.BackToPlatformButton, menu.AchievementsButton,
            menu.LeaderboardButton, menu.FacebookButton, menu.GooglePlayButton, menu.SoundButton }, order);
        Assert.Equal(new[] { "100 coins to go", "Back to platform 12", "1/" + Characters.Total + " characters" },
            new[] { menu.CreditsToGoText.text, menu.BackToText.text, menu.CharactersText.text });
        // Closing runs in reverse: one frame after Back, the last button to appear (Sound) is
        // already hiding while the first (Character) is not.
        Engine.Tap(menu.BackButton.gameObject);
        Engine.Frame();
        Assert.True(menu.SoundButton.Hiding && !menu.CharacterButton.Hiding);
        TestGame.Seconds(1f);
        Assert.DoesNotContain(menu.AllButtons, b => b.Visible);
        // At exactly 100 coins the ticket button takes the to-go button's place.
        SaveGame.Instance.Coins = 100;
        Tap(menu.MenuButton);
        Assert.True(menu.TicketButton.Visible && !menu.TicketToGoButton.Visible);
        Engine.PressBack();
        TestGame.Seconds(1f);
        Assert.False(menu.TicketButton.Visible);
        // While a trip is under way the on-route button takes the ticket's place with a countdown:
        // arrival 91 seconds ahead reads 00:01:30, or 00:01:29 once another second has passed.
        SaveGame.Instance.WaitingArrival = true;
        SaveGame.Instance.LaunchArrivalTime = DateTime.Now.AddSeconds(91);
        Tap(menu.MenuButton);
        Assert.True(menu.OnRouteButton.Visible && !menu.TicketButton.Visible);
        Assert.Matches("^Arrives in 00:01:(29|30)$", menu.TimerText.text);
        Tap(menu.OnRouteButton);
        Assert.True(V.OnRouteMessage.Visible && !menu.Visible);
    }

    [Fact]
    public void PlatformMenuButtonsDoTheirJobs()
    {
        MenuPlatform menu = MenuOn(12, 11);
        Tap(menu.MenuButton);
        Tap(menu.CharacterButton);
        Assert.True(V.CharacterSelect.Visible && !menu.Visible);
        V.CharacterSelect.HideAnimated();
        TestGame.Seconds(1f);
        Tap(menu.MenuButton);
        Tap(menu.SelfieButton);
        Assert.True(V.SelfieGallery.Visible && !menu.Visible);
        V.SelfieGallery.HideAnimated();
        TestGame.Seconds(1f);
        Tap(menu.MenuButton);
        // The first Achievements tap signs in to Google Play. After that, Leaderboard opens the
        // leaderboard UI by its id and Achievements opens the achievements UI.
        Tap(menu.AchievementsButton);
        Assert.True(GooglePlayManager.Instance.LoggedIn);
        Tap(menu.LeaderboardButton);
        Assert.Equal("YOUR_LEADERBOARD_ID", PlayGamesPlatform.Instance.ShownUI);
        Tap(menu.AchievementsButton);
        Assert.Equal("achievements", PlayGamesPlatform.Instance.ShownUI);
        // Back to platform returns the lander to 12, the platform reached before 11, and puts it
        // at that platform's x position.
        Tap(menu.BackToPlatformButton);
        TestGame.Seconds(1f);
        Assert.Equal(12, SaveGame.Instance.LanderPlatform);
        Assert.Equal(Game.Instance.CurrentLander.GetPositionInPlatform(12).x, Game.Instance.CurrentLander.transform.position.x);
    }

    [Fact]
    public void SoundButtonTurnsTheSoundOffAndOn()
    {
        MenuPlatform menu = MenuOn(12, 12);
        Tap(menu.MenuButton);
        SoundButton sound = (SoundButton)menu.SoundButton;
        Tap(sound);
        // The sound setting is saved and applied on the next run: when it is off, the mixer's
        // masterVolume is -100, and turning it on sets 0 and swaps the button's On and Off
        // children.
        TestGame.Restart();
        float volume;
        Game.Instance.Mixer.GetFloat("masterVolume", out volume);
        Assert.True(!SaveGame.Instance.SoundSetting && volume == -100f);
        menu = V.MenuPlatform;
        sound = (SoundButton)menu.SoundButton;
        Tap(menu.MenuButton);
        Assert.True(sound.Off.activeSelf && !sound.On.activeSelf);
        Tap(sound);
        Game.Instance.Mixer.GetFloat("masterVolume", out volume);
        Assert.True(SaveGame.Instance.SoundSetting && volume == 0f && sound.On.activeSelf && !sound.Off.activeSelf);
    }

    [Fact]
    public void GooglePlayButtonSignsInAndOut()
    {
        MenuPlatform menu = MenuOn(12, 12);
        GooglePlayButton button = (GooglePlayButton)menu.GooglePlayButton;
        Tap(menu.MenuButton);
        Assert.True(button.Login.activeSelf && !button.Logout.activeSelf);
        // Taps without waiting to catch the menu hiding at once. The sign-in has finished after
        // the one second that follows.
        Engine.Tap(button.gameObject);
        Assert.True(menu.Hiding);
        TestGame.Seconds(1f);
        Assert.True(GooglePlayManager.Instance.LoggedIn);
        Tap(menu.MenuButton);
        Assert.True(button.Logout.activeSelf && !button.Login.activeSelf);
        Tap(button);
        Assert.False(GooglePlayManager.Instance.LoggedIn);
    }

    [Fact]
    public void FacebookButtonShowsTheFriendsRanking()
    {
        TestGame.Start();
        // Two accounts register their own positions first: b at platform 50 and a at 150. Each one
        // logs out so the next can sign in.
        foreach (string friend in new[] { "b", "a" })
        {
            TestGame.Land(friend == "b" ? 50 : 150);
            FB.SetAccount(new FB.Account { Id = friend, Name = friend });
            Pomelo.Facebook.Instance.StartCoroutine(Pomelo.Facebook.Instance.LoginCoroutine());
            // A condition that never holds makes Until run its full 400 frames, giving the login's
            // network requests time to finish.
            TestGame.Until(() => false);
            Pomelo.Facebook.Instance.Logout();
        }
        TestGame.Land(100);
        TestGame.Seconds(4f);
        MenuPlatform menu = V.MenuPlatform;
        FB.SetAccount(new FB.Account { Id = "me", Name = "me", Friends = { new KeyValuePair<string, string>("a", "a"), new KeyValuePair<string, string>("b", "b") } });
        Tap(menu.MenuButton);
        Tap(menu.FacebookButton);
        // Waits until the position server has returned both friends.
        TestGame.Until(() => PositionServer.Instance.FriendsList.Count == 2);
        FriendsRankingView ranking = V.FriendsRanking;
        Assert.True(ranking.Visible && !menu.Visible);
        Assert.Equal("2 friends playing", ranking.FriendsPlayingCounter.text);
        // Rows are ordered by platform, highest first: a at 150, Me at 100, b at 50. Only the
        // player's own row shows the yo border.
        Assert.Equal(new[] { "1 a 150 False", "2 Me 100 True", "3 b 50 False" }, ranking.Scroll.GetComponentsInChildren<FriendRankingItem>(false)
            .Select(i => i.PositionText.text + " " + i.NameText.text + " " + i.PlatformText.text + " " + i.YoBorder.activeSelf));
        Assert.Equal(-ranking.PlatformToX(100), ranking.Scroll.TargetOffset.x);
        // Markers label every 500 platforms, from 500 up to 10000, twenty in all.
        Assert.Equal(Enumerable.Range(1, 20).Select(i => (i * 500).ToString()),
            UnityEngine.Object.FindObjectsOfType<FriendRankingPlatformMarker>().Select(m => m.PlatformText.text));
        Tap(ranking.BackButton);
        Assert.False(ranking.Visible);
        // After the player reaches 160, above a's 150, the player's row moves to the top.
        TestGame.Land(160);
        TestGame.Seconds(1f);
        Tap(menu.MenuButton);
        Tap(menu.FacebookButton);
        Assert.Equal("Me", ranking.Scroll.GetComponentsInChildren<FriendRankingItem>(false)[0].NameText.text);
        // Inviting keeps the ranking open and records one invite. Logging out closes the ranking
        // and ends the Facebook session.
        Tap(ranking.InviteButton);
        Assert.True(ranking.Visible && FB.Invites.Count == 1);
        Tap(ranking.LogoutButton);
        Assert.True(!ranking.Visible && !FB.IsLoggedIn);
    }
}
