/*
 * Checks Facebook login together with the position server it triggers, plus Facebook requests,
 * invites and pictures, save-game storage and rules, and the Google Play cloud save. Tests log in
 * through the Login helper, which sets the account and runs frames until the position server has
 * finished registering and updating friends, so later asserts see the server's answers.
 * Persistence is checked across TestGame.Restart, which rebuilds the SaveGame instance from the
 * same folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Facebook.Unity;
using GooglePlayGames;
using UnityEngine;
using Xunit;
using ApiState = Pomelo.Facebook.ApiState;

public class ServiceTests
{
    /// <summary>
    /// Runs frames until busy turns false, then asserts it. A wait that reaches TestGame.Until's
    /// 400-frame limit therefore fails the test instead of letting it go on with unfinished work.
    /// </summary>
    static void Run(Func<bool> busy)
    {
        TestGame.Until(() => !busy());
        Assert.False(busy());
    }

    /// <summary>
    /// Names are "N" plus the id, which tests expect back from the server and from Facebook
    /// lookups. A null friend gives an account with no friends.
    /// </summary>
    static void Login(string id, string friend)
    {
        var account = new FB.Account { Id = id, Name = "N" + id };
        if (friend != null) account.Friends.Add(new KeyValuePair<string, string>(friend, "N" + friend));
        FB.SetAccount(account);
        Pomelo.Facebook.Instance.StartCoroutine(Pomelo.Facebook.Instance.LoginCoroutine());
        Run(() => PositionServer.Instance.Registering || PositionServer.Instance.UpdatingFriends);
    }

    [Fact]
    public void LoginRegistersSendsThePositionAndRanksTheFriends()
    {
        TestGame.Start();
        Pomelo.Facebook fb = Pomelo.Facebook.Instance;
        PositionServer ps = PositionServer.Instance;
        // Fresh GUID ids keep each run's players apart on the position server.
        string me = Guid.NewGuid().ToString(), friend = Guid.NewGuid().ToString();
        // The friend logs in first with best platform 7 and lists me as a friend. Logging out then
        // returns the state to Initialized and empties the stored server token.
        SaveGame.Instance.MaxLanderPlatform = 7;
        Login(friend, me);
        Assert.NotEqual("", SaveGame.Instance.PositionServerToken);
        fb.Logout();
        Assert.Equal(ApiState.Initialized, fb.State);
        Assert.Equal("", SaveGame.Instance.PositionServerToken);

        // me logs in with best platform 3. The friend's record comes back with the friend's
        // platform 7, character Max, the game's OneSignal id and the Facebook name.
        SaveGame.Instance.MaxLanderPlatform = 3;
        Login(me, friend);
        PositionServer.PlayerPosition pos = ps.FindFriend(friend);
        Assert.Equal(new object[] { ApiState.LoggedIn, me, 7, "Max", Game.Instance.OneSignalId, "N" + friend },
            new object[] { fb.State, fb.Me.Id, pos.Position, pos.Character, pos.PushId, pos.Name });
        // A lookup at 7 finds the friend, while 3, the player's own platform, finds no friend.
        // FindFriend for the player's own id gives a record whose Id is null.
        Assert.Equal(friend, ps.FindFriendPlatform(7));
        Assert.Null(ps.FindFriendPlatform(3));
        Assert.Null(ps.FindFriend(me).Id);
        Assert.Equal("1 friends playing", Gui.Views.FriendsRanking.FriendsPlayingCounter.text);

        TestGame.Restart();
        Assert.Equal(ApiState.LoggedIn, Pomelo.Facebook.Instance.State);
        Assert.Equal(me, Pomelo.Facebook.Instance.Me.Id);
    }

    [Fact]
    public void FacebookKeepsStateOnCancelAndSendsRequestsInvitesAndPictures()
    {
        TestGame.Start();
        Pomelo.Facebook fb = Pomelo.Facebook.Instance;
        string me = Guid.NewGuid().ToString(), friend = Guid.NewGuid().ToString();
        // Starting login before any account is set leaves the state at Initialized with Me null
        // and no registration. An app request sent then adds nothing to FB.Requests.
        fb.StartCoroutine(fb.LoginCoroutine());
        Engine.Frame();
        Assert.Equal(ApiState.Initialized, fb.State);
        Assert.Null(fb.Me);
        Assert.False(PositionServer.Instance.Registering);
        fb.SendAppRequest(friend, 5);
        Assert.Empty(FB.Requests);

        Login(me, friend);
        // After login the app request records exactly one request carrying platform 5 in its title
        // and message. InviteFriends records an invite but no request.
        fb.SendAppRequest(friend, 5);
        fb.InviteFriends();
        FB.Request request = Assert.Single(FB.Requests);
        Assert.Equal(new[] { friend }, request.To);
        Assert.Equal("I reached platform 5! Can you go further?", request.Message);
        Assert.Equal("Platform 5", request.Title);
        Assert.Single(FB.Invites);
        // For an id that is not a friend, GetFriendName gives an empty string and GetFriend gives
        // null.
        Assert.Equal(new[] { "N" + friend, "" }, new[] { fb.GetFriend(friend).Name, fb.GetFriendName(me) });
        Assert.Null(fb.GetFriend(me));

        // With no cached picture the renderer keeps its texture for two frames and no Crashlytics
        // record is added. Once a file under the friend's id exists in profilecache, LoadUserImage
        // replaces the texture.
        Renderer renderer = new GameObject().AddComponent<Renderer>();
        Texture kept = renderer.material.mainTexture = new Texture2D();
        int errors = Fabric.Crashlytics.Crashlytics.Records.Count;
        fb.StartCoroutine(fb.LoadUserImage(friend, renderer));
        Engine.Frames(2);
        Assert.Same(kept, renderer.material.mainTexture);
        Assert.Equal(errors, Fabric.Crashlytics.Crashlytics.Records.Count);
        File.WriteAllBytes(Application.persistentDataPath + "/profilecache/" + friend, new byte[] { 1 });
        fb.StartCoroutine(fb.LoadUserImage(friend, renderer));
        Run(() => renderer.material.mainTexture == kept);
    }

    [Fact]
    public void PositionServerSendsNothingUnneededAndForgetsARefusedToken()
    {
        TestGame.Start();
        PositionServer ps = PositionServer.Instance;
        string me = Guid.NewGuid().ToString(), friend = Guid.NewGuid().ToString();
        ps.SendPosition();
        ps.UpdateFriends();
        Login(me, null);
        // With no friends UpdateFriends does not start. One added friend starts it, and once that
        // update is done, a repeat call with the same friends does not start again.
        ps.UpdateFriends();
        Assert.False(ps.UpdatingFriends);
        Pomelo.Facebook.Instance.Friends.Add(new Pomelo.Facebook.User { Id = friend });
        ps.UpdateFriends();
        Assert.True(ps.UpdatingFriends);
        Run(() => ps.UpdatingFriends);
        ps.UpdateFriends();
        Assert.False(ps.UpdatingFriends);

        Pomelo.Facebook.Instance.Logout();
        // The stored token is replaced with one the server does not accept. After the next login
        // it is empty.
        SaveGame.Instance.PositionServerToken = "refused";
        Login(me, friend);
        Assert.Equal("", SaveGame.Instance.PositionServerToken);

        WWWForm form = new WWWForm();
        form.AddField("user", me);
        Dictionary<string, string> headers = form.headers;
        // A register request signed with HMAC-SHA1 under another key, as lowercase hex in
        // X-SIGNATURE, is answered with 403.
        headers["X-SIGNATURE"] = Convert.ToHexString(HMACSHA1.HashData(Encoding.ASCII.GetBytes("other"), form.data)).ToLowerInvariant();
        WWW www = new WWW(PositionServer.host + "/register", form.data, headers);
        Run(() => !www.isDone);
        Assert.StartsWith("403", www.error);
    }

    [Fact]
    public void SaveGameFallsBackToDefaultsAndKeepsValuesAcrossRestarts()
    {
        TestGame.Start();
        // A save that does not parse does not block start-up: SaveGame falls back to the defaults
        // the next assertion lists.
        PlayerPrefs.SetString("savegame", "not json {");
        PlayerPrefs.Save();
        TestGame.Restart();
        SaveGame s = SaveGame.Instance;
        Assert.Equal(new object[] { 0, 6, true, -1, 9999, true, false, 0 },
            new object[] { s.Coins, s.TargetCombo, s.CanRevive, s.ArrivalPlatform, s.LaunchArrivalTime.Year, s.CharacterOwned("Max"), s.CharacterOwned("Flash"), s.SkipOverPlatforms.Count });

        // Saving under German culture must still load back the same date, coins, characters and
        // platform list after a restart. The finally restores the culture even when an assertion
        // fails, so later tests are unaffected.
        CultureInfo culture = CultureInfo.CurrentCulture;
        DateTime at = new DateTime(2024, 3, 5, 13, 4, 5);
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            s.LaunchTime = at;
            s.Coins = 120;
            s.SkipOverPlatforms = new List<int> { 3, 7 };
            s.SetCharacterOwned("Flash", true);
            s.Save();
            // PlayTime adds the time since the last save: one second of frames adds about 1, and
            // two saves in a row add next to nothing.
            float played = s.PlayTime;
            TestGame.Seconds(1);
            s.Save();
            s.Save();
            Assert.InRange(s.PlayTime, played + 0.9f, played + 1.1f);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        TestGame.Restart();
        s = SaveGame.Instance;
        Assert.Equal(new object[] { at, 120, true, "3,7" },
            new object[] { s.LaunchTime, s.Coins, s.CharacterOwned("Flash"), string.Join(",", s.SkipOverPlatforms) });
    }

    [Fact]
    public void SaveGameRulesForTicketsRoutesAdsAndCombos()
    {
        TestGame.Start();
        SaveGame s = SaveGame.Instance;
        Game game = Game.Instance;
        // 100 coins is the ticket threshold: at 100 a ticket is available and the ticket tutorial
        // shows, and at 99 the tutorial is off.
        Assert.True(s.NeedsCoinsForTicket && !s.TicketAvailable);
        s.Coins = 100;
        Assert.True(s.TicketAvailable && game.TicketTutorial && !s.NeedsCoinsForTicket && !s.OnRoute);
        s.Coins = 99;
        Assert.False(game.TicketTutorial);

        // A 4-hour trip with 1 hour gone gives OnRouteTrip 1/4 = 0.25 and an arrive-now cost of
        // 38. Arrive now is unavailable at 20 coins and available at 50.
        s.WaitingArrival = true;
        s.LaunchTime = DateTime.Now.AddHours(-1);
        s.LaunchArrivalTime = DateTime.Now.AddHours(3);
        Assert.True(s.OnRoute && !s.TicketAvailable && !s.NeedsCoinsForTicket && !s.OnRouteAd);
        Assert.Equal(38, s.OnRouteCost);
        Assert.Equal(0.25, s.OnRouteTrip, 3);
        s.Coins = 20;
        Assert.False(s.ArriveNowAvailable);
        s.Coins = 50;
        Assert.True(game.ArriveNowTutorial && s.ArriveNowAvailable);
        s.Coins = 20;
        Assert.False(game.ArriveNowTutorial);
        // With 3 launches and one hour left the cost falls to 13, so 20 coins now cover it and the
        // on-route ad is offered. Once the arrival time has passed the cost is 5.
        s.Launches = 3;
        s.LaunchArrivalTime = DateTime.Now.AddHours(1);
        Assert.Equal(13, s.OnRouteCost);
        Assert.True(s.OnRouteAd && s.ArriveNowAvailable);
        s.LaunchArrivalTime = DateTime.Now.AddHours(-1);
        Assert.Equal(5, s.OnRouteCost);

        // Ad spacing switches to the short interval once AdFrequencyCounter is 1. Owning Flash
        // turns on instant arrival.
        Assert.Equal(GameVars.MinTimeSinceAd, s.TimeBetweenAds);
        s.AdFrequencyCounter = 1;
        Assert.Equal(GameVars.ShortMinTimeSinceAd, s.TimeBetweenAds);
        Assert.False(s.InstantArrival);
        s.SetCharacterOwned("Flash", true);
        Assert.True(s.InstantArrival);

        // BestCombo keeps the highest combo. The event fires once, when 5 sets a new best, and
        // dropping to 3 leaves the best at 5.
        int changed = 0;
        s.OnBestComboChanged += () => changed++;
        s.Combo = 5;
        s.Combo = 3;
        Assert.Equal(new[] { 3, 5, 1 }, new[] { s.Combo, s.BestCombo, changed });
    }

    [Fact]
    public void CloudSaveIsWrittenAndANewerOneIsTakenAndCleared()
    {
        TestGame.Start();
        SaveGame s = SaveGame.Instance;
        GooglePlayManager gp = GooglePlayManager.Instance;
        byte[] slot = null;
        // After LoginAndLoad has run a frame, Save writes the save JSON to the cloud slot, where
        // coins reads 30. Loading that same save again is not counted as newer.
        gp.StartCoroutine(gp.LoginAndLoad());
        Engine.Frame();
        s.Coins = 30;
        s.Save();
        PlayGamesPlatform.Instance.OpenAndRead((ok, bytes, time) => slot = bytes);
        Assert.Equal(30, SimpleJSON.JSON.Parse(Encoding.UTF8.GetString(slot))["coins"].AsInt);
        gp.StartCoroutine(gp.LoginAndLoad());
        Engine.Frame();
        Assert.False(s.ThereIsANewerSave);

        // A cloud save with more play time is flagged as newer but not applied until
        // LoadNewerSave. LoadNewerSave takes its coins and play time, and the local save then
        // keeps them across a restart.
        PlayGamesPlatform.Instance.CommitWrite(Encoding.UTF8.GetBytes("{\"coins\":77,\"PlayTime\":5000}"), TimeSpan.FromSeconds(5000), null);
        gp.StartCoroutine(gp.LoginAndLoad());
        Engine.Frame();
        Assert.True(s.ThereIsANewerSave);
        Assert.Equal(30, s.Coins);
        s.LoadNewerSave();
        Assert.Equal(77, s.Coins);
        Assert.InRange(s.PlayTime, 5100f, 5101f);
        TestGame.Restart();
        Assert.Equal(77, SaveGame.Instance.Coins);

        // ClearSaveGame removes the save, so the next run starts at 0 coins with play time near
        // zero.
        SaveGame.ClearSaveGame();
        TestGame.Restart();
        Assert.Equal(0, SaveGame.Instance.Coins);
        Assert.InRange(SaveGame.Instance.PlayTime, 0f, 50f);
    }
}
