/*
 * Loads the active character and world scenes, runs the land and relaunch loop, and keeps lasting
 * progress in SaveGame. Awake starts Load, which picks a character, steps LoadCharacterCoroutine
 * and LoadMilestonesCoroutine inline, and then waits for the saved platform to exist before it
 * sets Ready and OnPlatform. Lander events drive play: OnLand advances the combo, coins, loop
 * count and best progress, saves, and recentres coordinates. Replay takes back coins grabbed since
 * the last landing and resets the lander. Update polls for timed arrivals and wraps the lander
 * across the loop bounds. Offset is the integer shift between local x and game x, so a game
 * position is Offset plus local x.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Achievements;
using Fabric.Crashlytics;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;

/// <summary>
/// Persistent state lives in SaveGame, which is saved after each landing on a platform, each replay
/// and each combo recovery.
/// </summary>
public class Game : SingletonMonoBehaviour<Game>
{
    /// <summary>
    /// Reoffset shifts only when the lander's absolute local x is greater than this. With 1, a
    /// lander at x 0.8 stays put and one at x 1.4 shifts by 1.
    /// </summary>
    public const int ReoffsetThreshold = 1;

    public Lander CurrentLander;

    /// <summary>
    /// Coins grabbed since the last landing. OnLand clears it, which keeps them. A replay before
    /// that resets each coin and deducts CoinsPerGrab for it.
    /// </summary>
    [NonSerialized]
    public List<Coin> coinsPickedUp = new List<Coin>(100);

    private WorldCustomizer currentCustomizer;
    /// <summary>
    /// Every assignment, even of the same value or null, runs PropertyCustomizer.CustomizeAll.
    /// </summary>
    public WorldCustomizer CurrentCustomizer
    {
        get { return currentCustomizer; }
        set
        {
            currentCustomizer = value;
            PropertyCustomizer.CustomizeAll();
        }
    }

    public GameObject DefaultPlatform;
    public GameObject DefaultCoin;
    public GameObject DefaultFloat;
    public GameObject DefaultPlant;
    public GameObject DefaultSmallPlant;

    public MainCamera MainCamera;
    public Transform StartPosition;
    public Flare DefaultSunFlare;

    public Camera CurrentSelfieCamera;
    public Camera ComposeCamera;
    public Camera CharacterCamera;

    /// <summary>
    /// Read by Load, which clears the saved flag after using it, so a trial character lasts only
    /// until the next start.
    /// </summary>
    public bool IsTryingCharacter
    {
        get
        {
            return SaveGame.Instance.IsTryingCharacter;
        }
    }

    public AudioMixer Mixer;

    /// <summary>
    /// Set true by landing and by the end of Load, and false by OnLaunch. It gates arrivals in
    /// Update and the choice in RecoverCombo.
    /// </summary>
    [HideInInspector]
    public bool OnPlatform;

    /// <summary>
    /// Time.time of the last OnLand call, including calls with a null platform.
    /// </summary>
    [HideInInspector]
    public float LandTime;

    /// <summary>
    /// A default Scene is not valid, so IsValid stays false until a lander or world scene is
    /// assigned.
    /// </summary>
    private Scene CurrentLanderScene = new Scene();
    private Scene CurrentWorldScene = new Scene();

    [NonSerialized]
    public bool Ready;

    /// <summary>
    /// One-shot request flag. DoTicketTutorial clears both flags whether or not it shows anything.
    /// </summary>
    [NonSerialized]
    public bool TicketTutorial;

    [NonSerialized]
    public bool ArriveNowTutorial;

    [NonSerialized]
    public string OneSignalId;

    public AudioSource Bounce;

    /// <summary>
    /// Deaths since the last landing. ReplayCoroutine raises it, OnLand reports it on reaching a
    /// new platform and then zeroes it.
    /// </summary>
    private int landTries;

    /// <summary>
    /// Combo restored by the next replay when RecoverCombo is called in flight. Otherwise it is 0,
    /// so a replay drops the combo to 0.
    /// </summary>
    private int recoverCombo;

    /// <summary>
    /// Set when Update wraps the lander forward past LoopEnd and cleared when it wraps back. The
    /// next landing uses it to count one completed loop.
    /// </summary>
    private bool loop;

    /// <summary>
    /// Pending amount shown on the credit counter at the end of the next character load, then
    /// zeroed.
    /// </summary>
    public int CreditCounterCoins;

    public int Offset;

    protected override void Awake()
    {
        // Registered before base.Awake, so errors logged during the rest of Awake are also
        // forwarded.
        Application.logMessageReceived += ApplicationLog;

        base.Awake();

        // StartCoroutine runs Load at once up to its first yield. Outside the editor, character
        // loading therefore begins before the remaining Awake lines.
        StartCoroutine(Load());

        Application.targetFrameRate = 60;        

        // Stored here, before any GameTime.Slow call from this class, so GameTime has the unscaled
        // physics step.
        GameTime.originalFixedDelta = Time.fixedDeltaTime;
        
        QualitySettings.antiAliasing = 4;

        UpdateSoundSetting();        
        
        Gui.RunOnInstance(this, () =>
        {
        });

        ComposeCamera.gameObject.SetActive(false);     
    }

    /// <summary>
    /// Forwards only Error and Exception entries to Crashlytics. Warnings and plain logs are
    /// ignored.
    /// </summary>
    private static void ApplicationLog(string logString, string stackTrace, LogType type)
    {
        if (type == LogType.Error || type == LogType.Exception)
        {
            Crashlytics.RecordCustomException("LogError", logString, stackTrace);
        }
    }

    protected override void Start()
    {
        base.Start();
        
        OneSignal.Init("YOUR_ONESIGNAL_APP_ID", "YOUR_GOOGLE_PROJECT_NUMBER", HandleNotification);

        // When ids arrive, keeps the device id and tags it with the number of owned characters.
        OneSignal.GetIdsAvailable((id, token) => {
            Debug.Log("OneSignal id: " + id + " token: " + token);
            OneSignalId = id;
            OneSignal.SendTag("characters", Characters.OwnedCount.ToString());
        });

        Offset = Instance.Offset;

        UpdateSoundSetting();        
    }

    void OnApplicationPause(bool paused)
    {
        // Only a resume (paused false) clears world generator state. Pausing does nothing here.
        if (!paused)
        {
            WorldGenerator.Instance.ClearOnPause();
        }
    }

    void OnApplicationFocus(bool hasFocus)
    {
        // The check is strictly greater, so a balance exactly equal to StandardLaunchCost logs
        // nothing.
        if (hasFocus && SaveGame.Instance.Coins > GameVars.StandardLaunchCost)
        {
            Analytics.LogEvent("ticket.gotfunds");
        }
    }

    /// <summary>
    /// Logs every payload entry. Any entry keyed "character" with a string value grants that
    /// character, saves, and shows the character view.
    /// </summary>
    void HandleNotification(string message, Dictionary<string, object> additionalData, bool isActive)
	{
		string text = "Received notification\n";
		text += message + "\n";
		text += "isActive=" + isActive + "\n";
		foreach (KeyValuePair<string, object> pair in additionalData)
		{
			text += string.Format("( {0}, {1} )", pair.Key, pair.Value);
            if (pair.Key == "character" && pair.Value is string)
            {
                string name = (string)pair.Value;
                // Read before SetCharacterOwned, so the view learns whether this grant was new or
                // a repeat.
                bool owned = SaveGame.Instance.CharacterOwned(name);
                SaveGame.Instance.SetCharacterOwned(name, true);
                SaveGame.Instance.Save();
                Gui.Views.CharacterGet.ShowAnimated(name, owned);
            }
		}
		Debug.Log(text);
	}

    IEnumerator Load()
    {
        if (Application.isEditor)
        {
            // In the editor, waits one frame so objects in scenes already open can be found and
            // adopted.
            yield return null;

            CurrentLander = FindObjectOfType<Lander>();
            CurrentCustomizer = FindObjectOfType<WorldCustomizer>();

            if (CurrentLander != null)
            {
                CurrentLanderScene = CurrentLander.gameObject.scene;
            }
            if (CurrentCustomizer != null)
            {
                CurrentWorldScene = CurrentCustomizer.gameObject.scene;
            }
        }

        string characterName;
        if (IsTryingCharacter)
        {
            characterName = SaveGame.Instance.PreviousCharacter;
            SaveGame.Instance.IsTryingCharacter = false;
        }
        else
        {
            characterName = SaveGame.Instance.CurrentCharacter;
        }

        // A lander scene open in the editor overrides the saved choice. Its name loses its first
        // nine characters, so "CharacterRobot" yields "Robot".
        if (CurrentLanderScene.IsValid())
        {
            characterName = CurrentLanderScene.name.Substring("Character".Length);
        }

        // Stepped by hand and not started as a coroutine, so Load waits one frame per inner step
        // and continues only after the load finishes.
        var loadCharacterCoroutine = LoadCharacterCoroutine(characterName);
        while (loadCharacterCoroutine.MoveNext())
        {
            yield return null;
        }

        // Marks milestones whose scenes are already loaded, so LoadMilestonesCoroutine does not
        // load them a second time.
        foreach (MilestoneDef milestone in Milestones.List)
        {
            milestone.Loaded = (SceneManager.GetSceneByName(milestone.SceneName).isLoaded);
        }
        
        var loadMilestones = LoadMilestonesCoroutine(true);
        while (loadMilestones.MoveNext())
        {
            yield return null;
        }

        // The generator creates platforms on its own schedule. Ready is not set until the saved
        // platform's instance exists.
        while (WorldGenerator.Instance.PlatformGenerator.GetInstance(SaveGame.Instance.LanderPlatform) == null)
        {
            Debug.Log("Waiting...  " + SaveGame.Instance.LanderPlatform);
            yield return null;
        }

        OnPlatform = true;
        Ready = true;
    }

    /// <summary>
    /// Scans every scene SceneManager currently holds, matching by name.
    /// </summary>
    private bool IsLoadedScene(string name)
    {
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            if (SceneManager.GetSceneAt(i).name == name)
            {
                return true;
            }
        }
        return false;
    }

    public void OnLand(Platform platform)
    {        
        LandTime = Time.time;

        // A landing without a platform only marks the lander as on a platform. Nothing is saved
        // and the combo is unchanged.
        if (platform == null)
        {
            OnPlatform = true;
            return;
        }

        // Only a platform beyond the saved one counts as progress. Relanding on the same or an
        // earlier platform skips combo and skip-over rewards.
        if (SaveGame.Instance.LanderPlatform < platform.Index)
        {
            Analytics.LogLandPlatform(platform.Index, landTries);
            if (SaveGame.Instance.SupplyBoxCount > 0)
            {
                // Example: BestCombo 10 and Combo 10 gives 11, which beats the best. Plain "Count"
                // plays if the best was already beaten this run or is under 5, otherwise
                // "HighScoreCount" plays once. ReplayCoroutine clears BestedCombo.
                if (SaveGame.Instance.Combo + 1 > SaveGame.Instance.BestCombo)
                {
                    Gui.Views.ComboCounter.Play(SaveGame.Instance.BestedCombo || SaveGame.Instance.BestCombo < 5 ? "Count" : "HighScoreCount");
                    SaveGame.Instance.BestedCombo = true;
                }
                SaveGame.Instance.Combo++;

                // On reaching the target, it moves to the first larger comboTargets entry, for
                // example 24 to 60. If none is larger, as at 360, the target is still equal and
                // doubles to 720. Coins follow after a delay.
                if (SaveGame.Instance.Combo == SaveGame.Instance.TargetCombo)
                {
                    foreach (int combo in comboTargets)
                    {
                        if (combo > SaveGame.Instance.TargetCombo)
                        {
                            SaveGame.Instance.TargetCombo = combo;
                            break;
                        }
                    }
                    if (SaveGame.Instance.Combo == SaveGame.Instance.TargetCombo)
                    {
                        SaveGame.Instance.TargetCombo *= 2;
                    }
                    SaveGame.Instance.TargetStartCombo = SaveGame.Instance.Combo;
                    Gui.Views.ComboCounter.Play("AchievementCount");
                    StartCoroutine(ComboAchievementCoins());
                }
                
                // Achievements fire only on these exact values, which match comboTargets.
                if (SaveGame.Instance.Combo == 6)
                {
                    AchievementManager.Instance.Combo6();
                }
                else if (SaveGame.Instance.Combo == 12)
                {
                    AchievementManager.Instance.Combo12();
                }
                else if (SaveGame.Instance.Combo == 24)
                {
                    AchievementManager.Instance.Combo24();
                }
                else if (SaveGame.Instance.Combo == 60)
                {
                    AchievementManager.Instance.Combo60();
                }
                else if (SaveGame.Instance.Combo == 120)
                {
                    AchievementManager.Instance.Combo120();
                }
                else if (SaveGame.Instance.Combo == 360)
                {
                    AchievementManager.Instance.Combo360();
                }

                Leaderboard.PostComboScore(SaveGame.Instance.Combo);

                List<int> skipOverPlatforms = SaveGame.Instance.SkipOverPlatforms;
                var oldLaunchedPlatform = SaveGame.Instance.LanderPlatform;
                // Pays when landing two or more platforms past a launch platform that has not paid
                // before. The message and achievement show even if no distance tier matches.
                if (!skipOverPlatforms.Contains(oldLaunchedPlatform) && platform.Index > oldLaunchedPlatform + 1)
                {
                    Gui.Views.AchievementMessage.ShowSkipOver();
                    AchievementManager.Instance.SkipOver();
                    // Tiers are tried in order. The first whose open range contains the horizontal
                    // distance pays, and the origin platform is recorded so it never pays again.
                    for (int i = 0; i < GameVars.CoinsPerSkipOver.Length; i++)
                    {
                        var skipOver = GameVars.CoinsPerSkipOver[i];
                        var oldPos = CurrentLander.GetPositionInPlatform(oldLaunchedPlatform);
                        var newPos = CurrentLander.GetPositionInPlatform(platform.Index);
                        var deltaX = newPos.x - oldPos.x;
                        if (skipOver.Range.Min < deltaX && deltaX < skipOver.Range.Max)
                        {
                            SaveGame.Instance.Coins += skipOver.Coins;
                            Gui.Views.CreditCounter.Count(skipOver.Coins);
                            skipOverPlatforms.Add(oldLaunchedPlatform);
                            SaveGame.Instance.SkipOverPlatforms = skipOverPlatforms;
                            break;
                        }
                    }
                }
            }
        }
        // Reset on every landing on a platform, new or not.
        landTries = 0;
        if (CurrentLander.BounceCount > 0)
        {
            AchievementManager.Instance.BounceAndLand();
        }
        // The saved platform always becomes the landed one, even when it is lower.
        SaveGame.Instance.LanderPlatform = platform.Index;
        // Landing after a forward wrap counts a loop, grants the win achievement and resets
        // LastAdRewardPlatform to 1.
        if (loop)
        {
            SaveGame.Instance.Loop++;
            loop = false;
            AchievementManager.Instance.WinGame();
            SaveGame.Instance.LastAdRewardPlatform = 1;
        }
        // Best progress is compared by loop first, then platform. Example: best (1, 300) and a
        // landing at loop 2, platform 5 makes the best (2, 5). A multiple of 100 shows a message.
        if (SaveGame.Instance.Loop > SaveGame.Instance.MaxLoop ||
            (SaveGame.Instance.Loop == SaveGame.Instance.MaxLoop && SaveGame.Instance.LanderPlatform > SaveGame.Instance.MaxLanderPlatform))
        {
            SaveGame.Instance.MaxLanderPlatform = SaveGame.Instance.LanderPlatform;
            SaveGame.Instance.MaxLoop = SaveGame.Instance.Loop;
            if (SaveGame.Instance.MaxLanderPlatform % 100 == 0)
            {
                Gui.Views.AchievementMessage.ShowPlatforms();
            }
        }

        if (SaveGame.Instance.LanderPlatform == 1)
        {
            Gui.Views.Intro.ShowAnimated();
        }

        OnPlatform = true;
        // Saved before Arrival and the platform are notified.
        SaveGame.Instance.Save();
        Arrival.Instance.OnLand(platform);
        platform.OnLand();

        // Coins from this flight are now kept, so a later replay must not deduct them.
        coinsPickedUp.Clear();

        // Recentres on the new position, then loads nearby milestones without waiting for them.
        Reoffset();
        StartCoroutine(LoadMilestonesCoroutine(false));

        CurrentLander.InfiniteFuel = (platform.Index == GameVars.LastPlatform);
        
        DoTicketTutorial();

        PositionServer.Instance.SendPosition();
        PositionServer.Instance.UpdateFriends();
    }

    /// <summary>
    /// Runs as its own coroutine, so OnLand returns at once and the reward lands 1.3 seconds later.
    /// </summary>
    IEnumerator ComboAchievementCoins()
    {
        yield return new WaitForSeconds(1.3f);
        SaveGame.Instance.Coins += GameVars.CoinsPerComboTarget;
        Gui.Views.CreditCounter.Count(GameVars.CoinsPerComboTarget);
    }

    public void DoTicketTutorial()
    {        
        // The ticket tutorial takes precedence. The arrive-now tutorial shows only when the ticket
        // one does not apply.
        if (TicketTutorial && !SaveGame.Instance.OnRoute && SaveGame.Instance.TicketAvailable)
        {
            if (Gui.TV)
            {
                Gui.Views.TutorialTicketAppleTV.DoTutorial();
            }
            else
            {
                Gui.Views.TutorialTicket.DoTutorial();                
            }
        }
        else if (ArriveNowTutorial && SaveGame.Instance.ArriveNowAvailable)
        {
            Gui.Views.ArriveHurryMessage.DoTutorial();
        }
        ArriveNowTutorial = TicketTutorial = false;
    }

    public void OnLaunch()
    {
        Instance.OnPlatform = false;
        // The start tutorial is shown only for launches from platform 1 in the first loop.
        if (SaveGame.Instance.LanderPlatform == 1 && SaveGame.Instance.Loop == 0)
        {
            Gui.RunOnInstance(this, () =>
            {
                if (Gui.AndroidTV)
                {
                    Gui.Views.StartTutorialAndroidTV.DoTutorial();
                }
                else if (Gui.AppleTV)
                {
                    Gui.Views.StartTutorialAppleTV.DoTutorial();
                }
                else
                {
                    Gui.Views.StartTutorial.DoTutorial();
                }
            });
        }
        if (Gui.Views.AdReward.Visible)
        {
            Gui.Views.AdReward.HideAnimated();
        }
    }

    public void Replay(float wait)
    {
        // A wait of 0 skips the revive offer and leaves CanRevive unchanged.
        StartCoroutine(ReplayCoroutine(wait));
    }

    /// <summary>
    /// Freezes lander and camera while the screen fades out. The optional onFade runs while the
    /// screen is covered. The lander is released only after the fade-in finishes.
    /// </summary>
    public IEnumerator ResetCharacterAndCamera(IEnumerator onFade = null)
    {
        CurrentLander.CustomMovement = true;
        MainCamera.CustomMovement = true;

        Gui.Views.Fade.ShowAnimated();
        while (Gui.Views.Fade.IsPlaying)
        {
            yield return null;
        }

        if (onFade != null)
        {
            yield return StartCoroutine(onFade);
        }

        CurrentLander.Reset();
        MainCamera.JumpToTarget();
        MainCamera.CustomMovement = false;

        // Fades back in only once the saved platform exists and the terrain is ready, so the
        // player never sees an empty world.
        while (WorldGenerator.Instance.PlatformGenerator.GetInstance(SaveGame.Instance.LanderPlatform) == null ||
            !WorldGenerator.Instance.TerrainReady())
        {
            yield return null;
        }

        Gui.Views.Fade.HideAnimated();
        while (Gui.Views.Fade.IsPlaying)
        {
            yield return null;
        }

        CurrentLander.CustomMovement = false;
    }

    private IEnumerator ReplayCoroutine(float wait)
    {
        // Example: BestCombo 30 needs Combo 12, since min(12, 15) is 12. BestCombo 10 needs 5
        // through integer division. An offer uses up CanRevive, and the next death with a wait
        // sets it again, so offers never come on two deaths in a row.
        if (wait > 0f && SaveGame.Instance.BestCombo >= 8 &&
            SaveGame.Instance.Combo >= Mathf.Min(12, SaveGame.Instance.BestCombo / 2) &&
            SaveGame.Instance.CanRevive && !Gui.Views.ReviveMessage.Visible && !Gui.TV && SupersonicManager.Instance.VRAvailable)
        {            
            Gui.Views.ReviveMessage.DoReviveMessage();
            SaveGame.Instance.CanRevive = false;
            SaveGame.Instance.Save();
        }
        else if (wait > 0f)
        {
            SaveGame.Instance.CanRevive = true;
        }

        // The death takes effect only after the wait, while any revive message is showing.
        yield return new WaitForSeconds(wait);

        landTries++;
        SaveGame.Instance.Deaths++;
        if (SaveGame.Instance.Combo > 1)
        {
            Analytics.LogCombo(SaveGame.Instance.Combo);
        }

        // A combo-target window that began above the restored combo is cleared. For example,
        // TargetStartCombo 12 with recoverCombo 0 becomes 0.
        if (SaveGame.Instance.TargetStartCombo > recoverCombo)
        {
            SaveGame.Instance.TargetStartCombo = 0;
        }
        SaveGame.Instance.BestedCombo = false;
        SaveGame.Instance.Combo = recoverCombo;
        recoverCombo = 0;
 
        // Every coin grabbed since the last landing is reset in the world and its value taken
        // back.
        foreach (Coin coin in coinsPickedUp)
        {
            coin.Reset();
            SaveGame.Instance.Coins -= GameVars.CoinsPerGrab;
        }
        coinsPickedUp.Clear();
        SaveGame.Instance.Save();

        // A camera more than 100 units from its target, or a platform that is not generated yet,
        // needs the full fade reset. Otherwise the lander resets in place.
        if (Vector3.Distance(MainCamera.Target(), MainCamera.transform.position) > 100f ||
            WorldGenerator.Instance.PlatformGenerator.GetInstance(SaveGame.Instance.LanderPlatform) == null)
        {
            yield return StartCoroutine(ResetCharacterAndCamera());
        }
        else
        {
            CurrentLander.Reset();
        }
    }

    /// <summary>
    /// Recorded so that a replay before the next landing can take the coin back.
    /// </summary>
    public void PickedUpCoin(Coin coin)
    {
        SaveGame.Instance.Coins += GameVars.CoinsPerGrab;
        coinsPickedUp.Add(coin);
        Gui.Views.CreditCounter.Count(0);
    }

    public void PickedUpCow()
    {
        SaveGame.Instance.Cows++;
    }

    public void LoadCharacter(string name)
    {
        // Unlike in Load, this runs as an independent coroutine, so callers do not wait for it.
        StartCoroutine(LoadCharacterCoroutine(name));
    }

    private IEnumerator LoadMilestonesCoroutine(bool waitForLoad)
    {
        List<AsyncOperation> operations = null;
        if (waitForLoad)
        {
            operations = new List<AsyncOperation>();
        }

        foreach (MilestoneDef milestone in Milestones.List)
        {
            // Distance from the lander to the milestone centre in local coordinates. Adding the
            // loop length also catches milestones just past the wrap point.
            float milestoneDist = milestone.Bounds.center.x - Offset - CurrentLander.transform.position.x;
            int loopDelta = GameVars.LoopEnd - GameVars.LoopStart;
            if (!milestone.Loaded)
            {
                // Each Clamp equality is an inclusive range check from -500 to 2000. Example: with
                // a loop 3000 units long, a distance of -2400 fails, but -2400 plus 3000 gives
                // 600, which passes.
                if (milestoneDist == Mathf.Clamp(milestoneDist, -500f, 2000f) ||
                    (milestoneDist + loopDelta) == Mathf.Clamp(milestoneDist + loopDelta, -500f, 2000f))
                {
                    AsyncOperation operation = SceneManager.LoadSceneAsync(milestone.SceneName, LoadSceneMode.Additive);
                    if (operations != null && operation != null)
                    {
                        operations.Add(operation);
                    }
                    // Marked loaded even when no operation comes back, so each milestone loads at
                    // most once. Nothing here unloads milestones.
                    milestone.Loaded = true;
                }                
            }
        }

        // Only when waitForLoad is set does this wait until every collected operation reports
        // done.
        while (operations != null && operations.Find(o => !o.isDone) != null)
        {
            yield return null;
        }
    }

    public IEnumerator LoadCharacterCoroutine(string name)
    {
        // Input stays off for the whole swap and is turned back on only after the lander and
        // camera are placed.
        GameInput.Instance.Enabled = false;

        Character character = Characters.ByName(name);
        if (character == null)
        {            
            Debug.LogError("Character " + name + " not found");
            // In the editor, with the lander's own scene open, builds a character around that
            // scene with the default's name and world, so the open scene is kept.
            if (Application.isEditor && CurrentLanderScene.IsValid() && CurrentLander != null && CurrentLanderScene.name == CurrentLander.gameObject.scene.name)
            {
                character = new Character()
                {
                    Name = Characters.ByName(Characters.Instance.DefaultCharacter).Name,
                    Scene = CurrentLander.gameObject.scene.name,
                    World = Characters.ByName(Characters.Instance.DefaultCharacter).World,
                    Enabled = true
                };
            }
            else
            {
                character = Characters.ByName(Characters.Instance.DefaultCharacter);
            }
        }

        // Logs the requested name, not the fallback chosen.
        Analytics.LogCharacterLoad(name);

        SaveGame.Instance.CurrentCharacter = character.Name;
        string scenename = character.SceneName;
        if (!CurrentLanderScene.IsValid() || CurrentLanderScene.name != scenename)
        {
            if (!IsLoadedScene(scenename))
            {
                // An additive LoadScene finishes on the next frame, so the frame is yielded before
                // the scene is looked up.
                SceneManager.LoadScene(scenename, LoadSceneMode.Additive);                
                yield return null;
            }
    
            if (CurrentLander != null)
            {
                if (CurrentLanderScene.IsValid())
                {
                    SceneManager.UnloadScene(CurrentLanderScene.name);
                }

                CurrentLanderScene = SceneManager.GetSceneByName(scenename);
                // The lander is taken from the scene's first root object, so that object must
                // carry a Lander.
                CurrentLander = CurrentLanderScene.GetRootGameObjects()[0].GetComponent<Lander>();
            }
            else
            {
                CurrentLanderScene = SceneManager.GetSceneByName(scenename);
                CurrentLander = CurrentLanderScene.GetRootGameObjects()[0].GetComponent<Lander>();
            }
        }

        // Swaps the world scene only when the character's world differs from the current
        // customizer's scene.
        if (CurrentCustomizer == null || CurrentCustomizer.gameObject.scene.name != character.World)
        {
            if (!IsLoadedScene(character.World))
            {
                SceneManager.LoadScene(character.World, LoadSceneMode.Additive);                
            }
            yield return null;
            
            if (CurrentWorldScene.IsValid())
			{
				SceneManager.UnloadScene(CurrentWorldScene.name);
            }
            CurrentWorldScene = SceneManager.GetSceneByName(character.World);
            // Assigning through the property runs CustomizeAll before the generator's prefabs are
            // cleared.
            CurrentCustomizer = CurrentWorldScene.GetRootGameObjects()[0].GetComponent<WorldCustomizer>();
			Debug.Log("Load customizer " + CurrentCustomizer);
            WorldGenerator.Instance.ClearPrefabs();
        }

        // The lander is placed on the saved platform and stopped, and the camera snaps to it.
        CurrentLander.transform.position = CurrentLander.GetPositionInPlatform(SaveGame.Instance.LanderPlatform);
        CurrentLander.Rigidbody.velocity = Vector3.zero;

        MainCamera.JumpToTarget();
        GameInput.Instance.Enabled = true;

        if (CreditCounterCoins > 0)
        {
            Gui.Views.CreditCounter.Count(CreditCounterCoins);
            CreditCounterCoins = 0;
        }
    }

    public void Reoffset()
    {
        if (Mathf.Abs(CurrentLander.transform.position.x) > ReoffsetThreshold)
        {
            // Example: lander x 37.6 rounds to 38. Offset grows by 38, the camera moves by -38,
            // and the world generator and every registered object receive 38.
            int delta = Mathf.RoundToInt(CurrentLander.transform.position.x);
            Offset += delta;

            MainCamera.transform.AbsoluteTranslate(-delta, 0f, 0f);

            WorldGenerator.Instance.Reoffset(delta);
            foreach (ReoffsetObject reoffset in ReoffsetObject.ReoffsetObjects)
            {
                reoffset.Reoffset(delta);
            }
        }
    }

    /// <summary>
    /// Changes Offset and the registered objects only. Unlike Reoffset, it does not touch the
    /// camera or WorldGenerator.
    /// </summary>
    private void LoopReoffset(int delta)
    {
        Offset += delta;
        foreach (ReoffsetObject reoffset in ReoffsetObject.ReoffsetObjects)
        {
            reoffset.Reoffset(delta);
        }
    }

    /// <summary>
    /// Ascending list. OnLand picks the first entry above the current target.
    /// </summary>
    private int[] comboTargets = { 6, 12, 24, 60, 120, 360 };

    void Update()
    {
        SaveGame.Instance.Update();
        // An arrival happens only while the lander sits on a platform after the launch arrival
        // time, in local clock time.
        if (SaveGame.Instance.WaitingArrival && DateTime.Now > SaveGame.Instance.LaunchArrivalTime && OnPlatform)
        {
            Character arrivalCharacter = ChooseRandomCharacter();
            SaveGame.Instance.ArrivalCharacter = arrivalCharacter.Name;
            SaveGame.Instance.ArrivalPlatform = SaveGame.Instance.MaxLanderPlatform + GameVars.ArrivalPlatformsAhead;
            // Wraps past the last platform. Example: LastPlatform 500, best 495 and 10 ahead gives
            // 505, which becomes 5.
            if (SaveGame.Instance.ArrivalPlatform > GameVars.LastPlatform)
            {
                SaveGame.Instance.ArrivalPlatform -= GameVars.LastPlatform;
            }
            SaveGame.Instance.WaitingArrival = false;
            LocalNotifications.Instance.ReScheduleAll();
            if (Gui.Views.OnRouteMessage.Visible && !Gui.Views.OnRouteMessage.Hiding)
            {
                Gui.Views.OnRouteMessage.HideAnimated();
            }
            SaveGame.Instance.Save();

            Analytics.LogEvent("ticket.arrive");
        }

        if (CurrentLander != null)
        {
            // At or past LoopEnd in game x, Offset drops by the loop length, so game x continues
            // near LoopStart.
            if (Offset + CurrentLander.transform.position.x >= GameVars.LoopEnd)
            {
                LoopReoffset(GameVars.LoopStart - GameVars.LoopEnd);
                loop = true;                
            }
        }
        if (CurrentLander != null)
        {
            // The 5-unit margin below LoopStart keeps a lander near the boundary from flipping
            // between wraps on successive frames.
            if (Offset + CurrentLander.transform.position.x < GameVars.LoopStart - 5)
            {
                LoopReoffset(GameVars.LoopEnd - GameVars.LoopStart);
                loop = false;
            }
        }
    }

    /// <summary>
    /// Reused and cleared on each call, so choosing does not allocate a new list each time.
    /// </summary>
    private List<Character> choosableCharacters;
    public Character ChooseRandomCharacter()
    {
        
        int ownedCharacters = Characters.List.Count(c => SaveGame.Instance.CharacterOwned(c.Name));        
        
        if (choosableCharacters == null)
        {
            choosableCharacters = new List<Character>();
        }
        choosableCharacters.Clear();

        foreach (Character c in Characters.List)
        {
            if (!Characters.IsSpecial(c.Name) &&
                c.Name != Characters.Instance.DefaultCharacter &&
                c.MinPreviousCharacters <= ownedCharacters)
            {
                choosableCharacters.Add(c);
            }
        }

        // Example: 8 owned with streak 2 gives false. 12 owned with streak 2 gives true. Any
        // streak above 2 gives false.
        bool allowReplay = ownedCharacters > 5 &&
            (ownedCharacters > 10 || SaveGame.Instance.CharacterRepeatStreak <= 1) &&
            SaveGame.Instance.CharacterRepeatStreak <= 2;

        // Makes up to ten draws per candidate, looking for one outside the current lander scene,
        // allowed by the replay rule, and neither the double-coin nor the instant-arrival
        // character.
        for (int i = 0; i < 10 * choosableCharacters.Count; i++)
        {
            Character randomCharacter = choosableCharacters[UnityEngine.Random.Range(0, choosableCharacters.Count)];
            if (randomCharacter.SceneName != CurrentLanderScene.name &&
                (allowReplay || !SaveGame.Instance.CharacterOwned(randomCharacter.Name)))
            {
                if (randomCharacter.Name != Characters.Instance.DoubleCoinCharacter && randomCharacter.Name != Characters.Instance.InstantArrivalCharacter)
                {
                    return randomCharacter;
                }
            }
        }
        // If every draw fails, any candidate is returned, including ones the draws rejected.
        return choosableCharacters[UnityEngine.Random.Range(0, choosableCharacters.Count)];
    }

    public void GoBackToPlatform(int platform)
    {
        // Moving to a higher platform while Loop is above 0 counts as going back into the previous
        // loop.
        if (platform > SaveGame.Instance.LanderPlatform && SaveGame.Instance.Loop > 0)
        {
            SaveGame.Instance.Loop--;
        }
        SaveGame.Instance.LanderPlatform = platform;

        SelfieTrigger[] selfieTriggers = FindObjectsOfType<SelfieTrigger>();
        foreach (SelfieTrigger selfieTrigger in selfieTriggers)
        {
            selfieTrigger.Reset();
        }

        // A wait of 0 replays at once with no revive offer.
        Game.Instance.Replay(0);
    }

    public void ShowAd()
    {
        StartCoroutine(ShowAdCoroutine());
    }

    public void ShowAdForArriveNow()
    {
        StartCoroutine(ShowAdForArriveNowCoroutine());
    }

    private IEnumerator ShowAdCoroutine()
    {
        Gui.Views.StoreProcessing.ShowAnimated();
        IEnumerator video = SupersonicManager.Instance.ShowVideo();
        // Stepped one frame at a time while the processing view shows. The success view appears
        // only if the reward was granted.
        while (video.MoveNext())
        {
            yield return null;
        }
        Gui.Views.AdReward.HideAnimated();
        Gui.Views.StoreProcessing.HideAnimated();
        if (SupersonicManager.Instance.GotReward)
        {
            Gui.Views.AdRewardSuccess.ShowAnimated();
        }
    }

    private IEnumerator ShowAdForArriveNowCoroutine()
    {
        IEnumerator video = SupersonicManager.Instance.ShowVideo();
        while (video.MoveNext())
        {
            yield return null;
        }
        Gui.Views.OnRouteMessage.HideAnimated();
        if (SupersonicManager.Instance.GotReward)
        {
            // Setting the arrival time to now lets Update's arrival check pass on the next frame
            // the lander is on a platform.
            SaveGame.Instance.LaunchArrivalTime = DateTime.Now;
            SaveGame.Instance.Save();
        }
    }

    public void UpdateSoundSetting()
    {
        // 0 dB is full volume and -100 dB is effectively silent.
        Mixer.SetFloat("masterVolume", SaveGame.Instance.SoundSetting ? 0 : -100);
    }

    /// <summary>
    /// Uses real time, so the fade progresses while the time scale itself slows. Time scale and
    /// pitch ease from their current values. With length 0 or less, the targets apply at once.
    /// </summary>
    public IEnumerator FadeTime(float targetTimeScale, float targetPitch, float length)
    {
        AudioMixer mixer = CurrentLander.ExplosionSound.outputAudioMixerGroup.audioMixer;
        float startTime = Time.realtimeSinceStartup;
        float startPitch;        
        mixer.GetFloat("masterPitch", out startPitch);
        float startTimeScale = GameTime.GetTimeScale(SlowMoPriority.Tutorial);
        while (Time.realtimeSinceStartup - startTime < length)
        {
            float t = (Time.realtimeSinceStartup - startTime) / length;
            t = Tween.CubicEaseInOut(t, 0f, 1f, 1f);
            GameTime.Slow(Mathf.Lerp(startTimeScale, targetTimeScale, t), SlowMoPriority.Tutorial);
            mixer.SetFloat("masterPitch", Mathf.Lerp(startPitch, targetPitch, t));
            yield return null;
        }
        // Sets the exact targets, because the last eased frame stops short of t = 1.
        GameTime.Slow(targetTimeScale, SlowMoPriority.Tutorial);
        mixer.SetFloat("masterPitch", targetPitch);
    }

    public void RecoverCombo(int combo)
    {
        // On a platform the combo applies at once. In flight it is held until the next replay
        // restores it.
        if (OnPlatform)
        {
            SaveGame.Instance.Combo = combo;
        }
        else
        {
            recoverCombo = combo;
        }
        // A recovered combo also blocks the next revive offer.
        SaveGame.Instance.CanRevive = false;
        SaveGame.Instance.Save();
    }
}
