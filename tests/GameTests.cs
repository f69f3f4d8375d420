using System;
using System.Collections.Generic;
using Fabric.Crashlytics;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Xunit;

public class GameTests
{
    const int Last = GameVars.LastPlatform;
    /// <summary>
    /// A property getter, not a stored field, so every use reads the current instance and never
    /// keeps a reference from before a restart.
    /// </summary>
    static SaveGame S { get { return SaveGame.Instance; } }
    static GuiViews V { get { return Gui.Views; } }
    static Game G { get { return Game.Instance; } }

    /// <summary>
    /// Save runs before Restart, and the restarted game is expected to start from these values; for
    /// example, At(10, 1) followed by Land(13) is a jump from 10 that skips 11 and 12.
    /// </summary>
    static void At(int platform, int box = 0)
    {
        TestGame.Start();
        S.LanderPlatform = platform;
        S.SupplyBoxCount = box;
        S.Save();
        TestGame.Restart();
    }

    static Platform P(int index)
    {
        return WorldGenerator.Instance.PlatformGenerator.GetInstance(index);
    }

    /// <summary>
    /// Moves the lander by teleporting rather than by steering: launch, place it at the position
    /// for platform to, then run three frames. When on is greater than 0 it also lands on that
    /// platform and runs one more frame.
    /// </summary>
    static void Fly(int to, int on)
    {
        G.OnLaunch();
        G.CurrentLander.transform.position = G.CurrentLander.GetPositionInPlatform(to);
        Engine.Frames(3);
        // 0 means stay airborne, so this helper can never land on platform 0; the loop fact uses
        // that to cross the wrap without landing.
        if (on > 0)
        {
            G.OnLand(P(on));
            Engine.Frame();
        }
    }

    [Fact]
    public void LandingAdvancesSavesAndShowsItsMessages()
    {
        TestGame.Start();
        TestGame.Land(1);
        Assert.True(V.Intro.Visible);
        TestGame.Land(2);
        Assert.Equal(10, G.Offset);
        Assert.Equal(P(2).transform.position.x, G.CurrentLander.transform.position.x);
        // The restart checks that the highest platform reached was kept in the save.
        TestGame.Restart();
        Assert.Equal(2, S.MaxLanderPlatform);
        // Fuel is emptied first, so a full tank after platform 100 shows that the landing refilled
        // it.
        G.CurrentLander.Fuel = 0f;
        TestGame.Land(100);
        Assert.Equal(G.CurrentLander.MaxFuel, G.CurrentLander.Fuel);
        Assert.True(V.AchievementMessage.Visible);
        Assert.Equal("100 platforms!", V.AchievementMessage.PlatformsText.text);
        // Infinite fuel is expected only after landing on Last, not at the platform-100 milestone.
        Assert.False(G.CurrentLander.InfiniteFuel);
        TestGame.Land(Last);
        Assert.True(G.CurrentLander.InfiniteFuel);
    }

    [Fact]
    public void LoopWrapsOnceAndCountsOnTheFirstLandingAfter()
    {
        At(Last);
        // Starts at 50, so when it later reads 1, that shows the first landing after the wrap set
        // it.
        S.LastAdRewardPlatform = 50;
        int offset = G.Offset;
        Fly(Last + 1, 0);
        // Crossing past Last shifts Offset by LoopStart − LoopEnd; with Offset 40, LoopStart 5 and
        // LoopEnd 25, for example, the expected value is 40 − 25 + 5 = 20.
        Assert.Equal(offset - GameVars.LoopEnd + GameVars.LoopStart, G.Offset);
        // flying back over the wrap cancels the pending loop
        Fly(0, 0);
        Assert.Equal(offset, G.Offset);
        // Landing on Last again after the cancelled crossing must not count a loop.
        G.OnLand(P(Last));
        Assert.Equal(0, S.Loop);
        // a crash just past the wrap puts the lander back on the built platform, which cancels the pending loop
        Fly(Last + 1, 0);
        G.Replay(0f);
        Engine.Frames(3);
        G.OnLand(P(Last));
        Assert.Equal(0, S.Loop);
        // Crossing the wrap and landing on platform 1 is the first landing after it, and this is
        // where the loop is expected to count.
        Fly(Last + 1, 1);
        Assert.Equal(1, S.Loop);
        Assert.Equal(1, S.LastAdRewardPlatform);
        Assert.True(S.HasAchieved("WinGame"));
        Assert.False(G.CurrentLander.InfiniteFuel);
        // A later landing must not count the loop a second time.
        TestGame.Land(2);
        Assert.Equal(1, S.Loop);

        // Going back to Last undoes the loop: Loop returns to 0, and after two seconds the lander
        // sits over Last.
        G.GoBackToPlatform(Last);
        TestGame.Seconds(2);
        Assert.Equal(0, S.Loop);
        Assert.Equal(Last, S.LanderPlatform);
        Assert.Equal(P(Last).transform.position.x, G.CurrentLander.transform.position.x);
    }

    [Fact]
    public void CombosCountTowardTheirTargetsWithTheSupplyBox()
    {
        // From 9 with no supply box, landing on 10 is expected to give one box and start no combo;
        // the landing on 11 then gives the first combo.
        At(9);
        TestGame.Land(10);
        Assert.Equal(1, S.SupplyBoxCount);
        Assert.Equal(0, S.Combo);
        TestGame.Land(11);
        Assert.Equal(1, S.BestCombo);
        Assert.True(V.ComboCounter.IsPlayingSequence("Count"));
        Assert.Empty(PlayGamesPlatform.Instance.Scores);

        PlayGamesPlatform.Instance.Authenticate(null);
        // With Combo at 5, the landing on 12 makes it 6, the first target, so TargetCombo moves on
        // to 12 and the target animation plays.
        S.Combo = 5;
        int coins = S.Coins;
        TestGame.Land(12);
        Assert.Equal(12, S.TargetCombo);
        Assert.True(V.ComboCounter.IsPlayingSequence("AchievementCount"));
        // The coin reward is expected between 1.2 and 1.3 seconds after the landing: unchanged at
        // 1.2, and paid at 1.3.
        TestGame.Seconds(1.2f);
        Assert.Equal(coins, S.Coins);
        TestGame.Seconds(0.1f);
        Assert.Equal(coins + GameVars.CoinsPerComboTarget, S.Coins);
        // Each pass sets Combo one below a target so that the next landing reaches it; for
        // example, i = 0 sets 11, the landing on 13 makes it 12, and TargetCombo must then be 24.
        int[] targets = { 12, 24, 60, 120, 360, 720, 1440 };
        for (int i = 0; i < 6; i++)
        {
            S.Combo = targets[i] - 1;
            TestGame.Land(13 + i);
            Assert.Equal(targets[i + 1], S.TargetCombo);
        }
        Assert.Subset(new HashSet<string> { "Combo6", "Combo12", "Combo24", "Combo60", "Combo120", "Combo360" }, PlayGamesPlatform.Instance.Achievements);
        Assert.Equal(720, PlayGamesPlatform.Instance.Scores["YOUR_LEADERBOARD_ID"]);

        // Combo equals the best at 1000, so the landing that makes 1001 beats it and plays
        // HighScoreCount. The landing after it is expected to play Count again, so the high-score
        // animation plays only once.
        S.Combo = S.BestCombo = 1000;
        S.BestedCombo = false;
        TestGame.Land(20);
        Assert.Equal(1001, S.BestCombo);
        Assert.True(V.ComboCounter.IsPlayingSequence("HighScoreCount"));
        TestGame.Land(21);
        Assert.True(V.ComboCounter.IsPlayingSequence("Count"));
    }

    [Fact]
    public void SkipOverPaysOncePerStartPlatformAndBounceUnlocks()
    {
        At(10, 1);
        // Landing on 13 from 10 skips two platforms; 10 coins and the SkipOver achievement are
        // expected, but not the bounce achievement.
        TestGame.Land(13);
        Assert.Equal(10, S.Coins);
        Assert.True(S.HasAchieved("SkipOver"));
        Assert.True(V.AchievementMessage.SkipOverText.gameObject.activeSelf);
        Assert.False(S.HasAchieved("BounceAndLand"));

        // Back on 10, the landing on 12 is still a skip from the same start platform, so coins
        // stay at 10. The landing from 12 to 14 starts from a new platform and adds 5.
        G.GoBackToPlatform(10);
        TestGame.Seconds(1);
        // Set before landing, so that this landing counts as a bounce followed by a landing.
        G.CurrentLander.BounceCount = 1;
        TestGame.Land(12);
        Assert.Equal(10, S.Coins);
        Assert.True(S.HasAchieved("BounceAndLand"));
        TestGame.Land(14);
        Assert.Equal(15, S.Coins);
    }

    [Fact]
    public void TicketAndHurryTutorialsShowOnceCoinsCoverThem()
    {
        TestGame.Start();
        S.Coins = 99;
        G.PickedUpCoin(new GameObject("Coin").AddComponent<Coin>());
        TestGame.Land(2);
        Assert.True(V.TutorialTicket.Visible);
        // After four seconds on screen, the ticket tutorial is expected to be gone by the next
        // landing.
        TestGame.Seconds(4);
        TestGame.Land(3);
        Assert.False(V.TutorialTicket.Visible);

        V.LaunchMenu.ShowAnimated();
        // Tapping StandardLaunch puts the lander on route; after a coin pickup, the hurry message
        // is expected on the next landing.
        Engine.Tap(V.LaunchMenu.StandardLaunch.gameObject);
        Assert.True(S.OnRoute);
        S.Coins = 49;
        G.PickedUpCoin(new GameObject("Coin").AddComponent<Coin>());
        TestGame.Land(4);
        Assert.True(V.ArriveHurryMessage.Visible);
    }

    [Fact]
    public void LaunchLeavesThePlatformAndAdsRunThroughTheAdService()
    {
        TestGame.Start();
        // An AdReward view left open is expected to start hiding on launch. StartTutorial shows
        // only on the first launch: after landing on 2 and four seconds, the second launch leaves
        // it hidden.
        V.AdReward.ShowAnimated();
        G.OnLaunch();
        Assert.False(G.OnPlatform);
        Assert.True(V.StartTutorial.Visible);
        Assert.True(V.AdReward.Hiding);
        TestGame.Land(2);
        TestGame.Seconds(4);
        G.OnLaunch();
        Assert.False(V.StartTutorial.Visible);

        V.AdReward.ShowAnimated();
        // StoreProcessing shows at once; two frames later, AdReward and StoreProcessing are both
        // expected to be hiding while AdRewardSuccess shows.
        G.ShowAd();
        Assert.True(V.StoreProcessing.Visible);
        Engine.Frames(2);
        Assert.True(V.AdReward.Hiding);
        Assert.True(V.StoreProcessing.Hiding);
        Assert.True(V.AdRewardSuccess.Visible);
    }

    [Fact]
    public void CrashReplaysTakesCoinsBackAndOffersReviveOnce()
    {
        TestGame.Start();
        Coin coin = new GameObject("Coin").AddComponent<Coin>();
        S.Combo = 10;
        G.OnLaunch();
        // The coin is deactivated as a pickup would do, so the later activeSelf check shows that
        // the replay put it back.
        coin.gameObject.SetActive(false);
        G.PickedUpCoin(coin);
        G.PickedUpCow();
        Assert.Equal("1", V.CreditCounter.Text.text);
        // The lander is placed far ahead, at platform 30's position, so the revive can be shown to
        // return it to platform 1 rather than to the crash site.
        G.CurrentLander.transform.position = G.CurrentLander.GetPositionInPlatform(30);
        G.Replay(1f);
        Assert.True(V.ReviveMessage.Visible);
        // After accepting the revive and waiting 2.5 seconds, the test expects one death counted,
        // the coin taken back (Coins 0, coin active again), the cow kept and the combo of 10 kept.
        Engine.Tap(V.ReviveMessage.ReviveButton.gameObject);
        TestGame.Seconds(2.5f);
        Assert.Equal(1, S.Deaths);
        Assert.Equal(0, S.Coins);
        Assert.Equal(1, S.Cows);
        Assert.True(coin.gameObject.activeSelf);
        Assert.Equal(10, S.Combo);
        Assert.Equal(P(1).transform.position.x, G.CurrentLander.transform.position.x);
        Assert.True(G.OnPlatform);

        // A second crash offers no revive, and 1.5 seconds later the combo drops to 0.
        G.Replay(1f);
        Assert.False(V.ReviveMessage.Visible);
        TestGame.Seconds(1.5f);
        Assert.Equal(0, S.Combo);
        TestGame.Land(2);
        G.RecoverCombo(7);
        Assert.Equal(7, S.Combo);
    }

    [Fact]
    public void TravellerArrivesAheadAndIsGivenOnItsPlatform()
    {
        TestGame.Start();
        // With these six owned and the streak at 3, Nova is the arrival the test expects, and
        // receiving it resets the streak to 0.
        foreach (string name in new[] { "Luna", "Rex", "Zoe", "Kai", "Ivy", "Bolt" })
        {
            S.SetCharacterOwned(name, true);
        }
        S.CharacterRepeatStreak = 3;
        S.Coins = 100;
        V.LaunchMenu.ShowAnimated();
        Engine.Tap(V.LaunchMenu.StandardLaunch.gameObject);
        // The launch with 100 coins schedules exactly one local notification; ShowAdForArriveNow
        // then ends the wait and is expected to remove it.
        Assert.Single(LocalNotifications.Instance.Scheduled);
        G.ShowAdForArriveNow();
        Engine.Frames(3);
        Assert.Equal("Nova", S.ArrivalCharacter);
        // The arrival is expected ArrivalPlatformsAhead beyond platform 1; with 5 ahead, for
        // example, it would be platform 6.
        Assert.Equal(1 + GameVars.ArrivalPlatformsAhead, S.ArrivalPlatform);
        Assert.False(S.WaitingArrival);
        Assert.Empty(LocalNotifications.Instance.Scheduled);
        S.Coins = 100;
        // The ticket stays unavailable while the character is still on its way, and becomes
        // available once Nova is received on its platform.
        Assert.False(S.TicketAvailable);
        TestGame.Land(1 + GameVars.ArrivalPlatformsAhead);
        Assert.True(S.CharacterOwned("Nova"));
        Assert.True(V.CharacterGet.Visible);
        Assert.True(S.TicketAvailable);
        Assert.Equal(0, S.CharacterRepeatStreak);

        // Last − 10 + ArrivalPlatformsAhead runs ArrivalPlatformsAhead − 10 past Last, and that
        // overshoot is the platform expected; the launch time one second in the past makes the
        // arrival overdue on the next frame.
        S.MaxLanderPlatform = Last - 10;
        S.WaitingArrival = true;
        S.LaunchArrivalTime = DateTime.Now.AddSeconds(-1);
        V.OnRouteMessage.ShowAnimated();
        Engine.Frame();
        Assert.Equal(GameVars.ArrivalPlatformsAhead - 10, S.ArrivalPlatform);
        Assert.True(V.OnRouteMessage.Hiding);
        // Nova is already owned, so landing on the arrival platform is expected to raise the
        // repeat streak from 0 to 1.
        S.ArrivalCharacter = "Nova";
        TestGame.Land(S.ArrivalPlatform);
        Assert.Equal(1, S.CharacterRepeatStreak);
    }

    [Fact]
    public void LoadCharacterSwapsScenesAndKeepsThePlatform()
    {
        TestGame.Start();
        TestGame.Land(2);
        // After three frames, loading Luna is expected to have WorldMoon loaded and WorldMars and
        // CharacterMax unloaded, with the lander still over platform 2.
        G.LoadCharacter("Luna");
        Engine.Frames(3);
        Assert.Equal("Luna", G.CurrentLander.name);
        Assert.True(SceneManager.GetSceneByName("WorldMoon").isLoaded);
        Assert.False(SceneManager.GetSceneByName("WorldMars").isLoaded);
        Assert.False(SceneManager.GetSceneByName("CharacterMax").isLoaded);
        Assert.Equal(P(2).transform.position.x, G.CurrentLander.transform.position.x);
    }

    [Fact]
    public void SoundSettingAndSlowMotionReachTheMixer()
    {
        TestGame.Start();
        // The setting is saved and the game restarted, so the −100 read next must come from
        // startup; turning sound on through UpdateSoundSetting should give 0.
        S.SoundSetting = false;
        S.Save();
        TestGame.Restart();
        AudioMixer mixer = G.Mixer;
        float volume, pitch;
        mixer.GetFloat("masterVolume", out volume);
        Assert.Equal(-100f, volume);
        S.SoundSetting = true;
        G.UpdateSoundSetting();
        mixer.GetFloat("masterVolume", out volume);
        Assert.Equal(0f, volume);

        // At 0.5 seconds the time scale must be part way, between 0.55 and 0.95. At 1.1 seconds,
        // past the third argument's one second, the scale must equal the first argument, 0.5, and
        // the mixer pitch the second, 0.8.
        G.StartCoroutine(G.FadeTime(0.5f, 0.8f, 1f));
        TestGame.Seconds(0.5f);
        Assert.InRange(Time.timeScale, 0.55f, 0.95f);
        TestGame.Seconds(0.6f);
        mixer.GetFloat("masterPitch", out pitch);
        Assert.Equal(0.8f, pitch);
        Assert.Equal(0.5f, Time.timeScale);
        G.StartCoroutine(G.FadeTime(1f, 1f, 0f));
    }

    [Fact]
    public void PushWithACharacterGivesIt()
    {
        TestGame.Start();
        // A push carrying a character field shows CharacterGet for Yuki without the Owned mark;
        // after a restart Yuki is owned, so the gift reached the save.
        OneSignal.Deliver("Gift", new Dictionary<string, object> { { "character", "Yuki" } }, true);
        Assert.True(V.CharacterGet.Visible);
        Assert.Equal("Yuki", V.CharacterGet.NameText.text);
        Assert.False(V.CharacterGet.Owned.activeSelf);
        TestGame.Restart();
        Assert.True(S.CharacterOwned("Yuki"));
    }

    [Fact]
    public void PauseFocusAndErrorsReachTheirServices()
    {
        TestGame.Start();
        List<string> log = new List<string>();
        Application.logMessageReceived += (message, stack, type) => log.Add(message);
        Engine.Pause(true);
        Assert.True(WorldGenerator.Instance.Paused);
        Engine.Pause(false);
        Assert.False(WorldGenerator.Instance.Paused);
        // At exactly StandardLaunchCost, focus logs nothing; one coin more and the ticket.gotfunds
        // event is expected, so only coins above the cost count.
        S.Coins = GameVars.StandardLaunchCost;
        Engine.Focus(true);
        Assert.DoesNotContain("Analytics: ticket.gotfunds", log);
        S.Coins++;
        Engine.Focus(true);
        Assert.Contains("Analytics: ticket.gotfunds", log);

        // Entries are read from the count taken here, so earlier records don't matter. Debug.Log
        // adds none, and LogError adds exactly one, prefixed "LogError: ".
        int count = Crashlytics.Records.Count;
        Debug.Log("fine");
        Debug.LogError("boom");
        Assert.Equal("LogError: boom", Crashlytics.Records[count]);
        Assert.Equal(count + 1, Crashlytics.Records.Count);
    }
}
