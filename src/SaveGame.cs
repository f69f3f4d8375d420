/*
 * Keeps all persistent player state in one JSON object, stored in PlayerPrefs under "savegame" and
 * reached through a lazily created singleton. Each typed property reads or writes a single key
 * through the private Get/Set helpers, and every helper loads from PlayerPrefs on first use.
 * Changes stay in memory until Save serializes the object, writes it locally and hands it to
 * GooglePlayManager when one exists. A save arriving from the cloud is held by NewerGame and
 * applied only later by LoadNewerSave. Session time builds up in Update and is folded into the
 * stored "PlayTime" by SetPlayTime.
 */
using Prime31;
using Rewired;
using StansAssets.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public class SaveGame {
	/// <summary>
	/// Set by NewerGame when an incoming save has more play time than the local one, and cleared by
	/// LoadNewerSave.
	/// </summary>
	public bool ThereIsANewerSave;
	private static SaveGame instance;
	private string newerSave = String.Empty;
	/// <summary>
	/// False until the first Load, so the first Get or Set call reads PlayerPrefs before touching
	/// the JSON object.
	/// </summary>
	private bool loaded;
	private System.TimeSpan newerSavePlaytime;
	public event System.Action OnBestComboChanged;

	/// <summary>
	/// All saved values live here as top-level keys; booleans are stored as 0 or 1, and dates as
	/// invariant-culture strings.
	/// </summary>
	SimpleJSON.JSONNode json = new SimpleJSON.JSONClass ();
	/// <summary>
	/// Seconds played since the last SetPlayTime; this value is not saved until SetPlayTime adds it
	/// to "PlayTime".
	/// </summary>
	float currentPlayTime;


	/// <summary>
	/// Has to be called once per frame by its owner, or session play time never grows.
	/// </summary>
	public void Update()
	{
		currentPlayTime += Time.deltaTime;
	}

	public static SaveGame Instance {
		get {
			if (instance == null) {
				instance = new SaveGame ();
			}
			return instance;
		}
	}


	#region - Get/Set Player specific stuff below here -
	public string UserId
	{
		get
		{
			// On the first read a GUID is created and stored, but it is only written to disk by
			// the next Save.
			var id = this.GetString("userId", string.Empty);
			if (string.IsNullOrEmpty(id))
			{
				// Generate new guid and save it
				id = Guid.NewGuid().ToString();
				this.SetString("userId", id);
			}
			
			return id;
		}
	}

	public string PositionServerToken
	{
		get
		{
			return this.GetString("positionServerToken", string.Empty);
		}

		set
		{
			this.SetString("positionServerToken", value);
		}
	}

	public int LanderPlatform {
		get {
			return GetInt("landerPlatform", 1);
		}
		set {
			SetInt("landerPlatform", value);
		}
	}

	public int MaxLanderPlatform {
		get {
			return GetInt("maxLanderPlatform", 1);
		}
		set {
			SetInt("maxLanderPlatform", value);
		}
	}

	public int Loop {
		get {
			return GetInt("loop", 0);
		}
		set {
			SetInt("loop", value);
		}
	}

	public int MaxLoop {
		get {
			return GetInt("maxLoop", 0);
		}
		set {
			SetInt("maxLoop", value);
		}
	}

	public int Deaths {
		get {
			return GetInt("deaths", 0);
		}
		set {
			SetInt("deaths", value);
		}
	}

	public int Launches {
		get {
			return GetInt("launches", 0);
		}
		set {
			SetInt("launches", value);
		}
	}

	public int SupplyBoxCount {
		get {
			return GetInt("supplyBoxCount", 0);
		}
		set {
			SetInt("supplyBoxCount", value);
		}
	}	


    public int Coins {
        get { return GetInt("coins", 0); }
        set {
            // Tutorial flags change only when the balance crosses a cost threshold. Going up to
            // the hurry cost turns on ArriveNowTutorial only while OnRoute, but dropping below
            // that cost clears it in any state.
            int oldValue = this.Coins;
            if (oldValue < GameVars.StandardLaunchCost && value >= GameVars.StandardLaunchCost) {
                Game.Instance.TicketTutorial = true;
            }
            if (oldValue >= GameVars.StandardLaunchCost && value < GameVars.StandardLaunchCost) {
                Game.Instance.TicketTutorial = false;
            }

            if (this.OnRoute && oldValue < GameVars.HurryLaunchCost && value >= GameVars.HurryLaunchCost) {
                Game.Instance.ArriveNowTutorial = true;
            }
            if (oldValue >= GameVars.HurryLaunchCost && value < GameVars.HurryLaunchCost) {
                Game.Instance.ArriveNowTutorial = false;
            }
            SetInt("coins", value);
        }
    }

	public List<int> SkipOverPlatforms {
		get {
			string data = this.GetString("skipOverPlatforms", string.Empty);
			// Parses a comma-separated list, so "3,7" gives [3, 7] and an absent or empty key
			// gives an empty list.
			return new List<int>(data.Split(new string[]{ "," }, StringSplitOptions.RemoveEmptyEntries).Select(s => int.Parse(s)));
		}
		set {
			string data = string.Join(",", value.Select(i => i.ToString()).ToArray());
			SetString("skipOverPlatforms", data);
		}
	}

	public int Cows {
		get { return GetInt("cows", 0); }
		set {
			SetInt("cows", value);
		}
	}

	public int Combo {
		get {
			return GetInt("combo", 0);
		}
		set {
			// The new combo is stored first so that the Combo getter below reads it back. A new
			// best also raises OnBestComboChanged through the BestCombo setter.
			SetInt("combo", value);
			if (Combo > BestCombo) {
				BestCombo = Combo;
			}
		}
	}

	public int BestCombo {
		get {
			return GetInt("bestCombo", 0);
		}
		set {
			SetInt("bestCombo", value);
			if (this.OnBestComboChanged != null) {
				this.OnBestComboChanged();
			}
		}
	}

	public bool BestedCombo {
		get {
			return GetBool("bestedCombo", false);
		}
		set {
			SetBool("bestedCombo", value);
		}
	}

	public int TargetCombo {
		get {
			return GetInt("targetCombo", 6);
		}
		set {
			SetInt ("targetCombo", value);
		}
	}

	public int TargetStartCombo {
		get {
			return GetInt("targetStartCombo", 0);
		}
		set {
			SetInt ("targetStartCombo", value);
		}
	}


	public bool CanRevive {
		get { return GetBool("canRevive", true); }
		set {
			SetBool("canRevive", value);
		}
	}

	public DateTime LastAdRewardTime {
		get {
			return GetDate("lastAdRewardTime", DateTime.MinValue);
		}
		set {
			SetDate("lastAdRewardTime", value);
		}
	}

	public int LastAdRewardPlatform {
		get {
			return this.GetInt("lastAdRewardPlatform", 1);
		}
		set {
			this.SetInt("lastAdRewardPlatform", value);
		}
	}

	public int AdFrequencyCounter {
		get {
			return GetInt("adFrequencyCounter", 0);
		}
		set {
			SetInt("adFrequencyCounter", value);
		}
	}

	public TimeSpan TimeBetweenAds {
		get {
			// Any positive counter switches to the shorter interval.
			return AdFrequencyCounter > 0 ? GameVars.ShortMinTimeSinceAd : GameVars.MinTimeSinceAd;
		}
	}

	public DateTime LaunchArrivalTime {
		get {
			return GetDate("launchArrivalTime", DateTime.MaxValue);
		}
		set {
			SetDate("launchArrivalTime", value);
		}
	}

	public DateTime LaunchTime {
		get {
			return GetDate("launchTime", DateTime.MaxValue);
		}
		set {
			SetDate("launchTime", value);
		}
	}

	public bool SoundSetting {
		get {
			return GetBool("soundSetting", true);
		}
		set {
			SetBool("soundSetting", value);
		}
	}

	public bool WaitingArrival {
		get {
			return GetBool("waitingArrival", false);
		}
		set {
			SetBool("waitingArrival", value);
		}
	}

	public int ArrivalPlatform {
		get {
			return GetInt("arrivalPlatform", -1);
		}
		set {
			SetInt("arrivalPlatform", value);
		}
	}

	public string ArrivalCharacter {
		get {
			return GetString("arrivalCharacter", string.Empty);
		}
		set {
			SetString("arrivalCharacter", value);
		}
	}

	private string CharacterKey (string character) {
		return "CharacterOwned["+character+"]";
	}

	public bool CharacterOwned (string character) {
		// With no stored record, only "Max" counts as owned.
		return GetBool(CharacterKey(character), character == "Max");
	}

	public void SetCharacterOwned (string character, bool value) {
		SetBool(CharacterKey(character), value);
	}

	public DateTime FirstArrivalTime {
		get {
			return GetDate("firstArrivalTime", DateTime.MaxValue);
		}
		set {
			SetDate("firstArrivalTime", value);
		}
	}

	public bool DisableCharacterChangeView {
		get {
			return GetBool("disableCharacterChangeView", false);
		}
		set {
			SetBool ("disableCharacterChangeView", value);
		}
	}

	public bool DisableRateUsView {
		get {
			return GetBool("disableRateUsView", false);
		}
		set {
			SetBool("disableRateUsView", value);
		}
	}

	public bool DisableFacebookPrompt {
		get {
			return GetBool("disableFacebookPrompt", false);
		}
		set {
			SetBool("disableFacebookPrompt", value);
		}
	}

	public int LastShowRateUsPlatform {
		get {
			return GetInt("lastShowRateUsPlatform", -1000);
		}
		set {
			SetInt("lastShowRateUsPlatform", value);
		}
	}

	public int LastFacebookPromptPlatform {
		get {
			return GetInt("lastFacebookPromptPlatform", -1000);
		}
		set {
			SetInt("lastFacebookPromptPlatform", value);
		}
	}

	public DateTime SupplyBoxLandingTime {
		get {
			return GetDate("supplyBoxLandingTime", DateTime.Now);
		}
		set {
			SetDate("supplyBoxLandingTime", value);
		}
	}

	public bool CharacterArrived {
		get {
            // True once a pending arrival time has passed, or when ArrivalPlatform has reached
            // MaxLanderPlatform. With the defaults (-1 and 1), the second test is false.
            return (WaitingArrival && DateTime.Now > LaunchArrivalTime) || !(ArrivalPlatform < MaxLanderPlatform);
		}
	}

	public string CurrentCharacter {
		get {
			return GetString("currentCharacter", Characters.Instance.DefaultCharacter);
		}
		set {
			SetString("currentCharacter", value);
		}
	}

	public string PreviousCharacter {
		get {
			return GetString("previousCharacter", Characters.Instance.DefaultCharacter);
		}
		set {
			SetString("previousCharacter", value);
		}
	}

	public bool IsTryingCharacter {
		get {
			return GetBool("isTryingCharacter", false);
		}
		set {
			SetBool("isTryingCharacter", value);
		}
	}

	public string LastTryCharacter {
		get {
			return GetString("lastTryCharacter", Characters.Instance.DefaultCharacter);
		}
		set {
			SetString("lastTryCharacter", value);
		}
	}

	public DateTime NextTryCharacterAt {
		get {
			return GetDate("nextTryCharacterAt", DateTime.Now);
		}
		set {
			SetDate("nextTryCharacterAt", value);
		}
	}

	public int CharacterRepeatStreak {
		get {
			return GetInt("characterRepeatStreak", 0);
		}
		set {
			SetInt("characterRepeatStreak", value);
		}
	}

	public string AndroidNotifications {
		get {
			return GetString("androidNotifications", string.Empty);
		}
		set {
			SetString("androidNotifications", value);
		}
	}

	string keyForAchievement (string achievement) {
		return string.Format("Achievement[{0}]", achievement);
	}

	public void SetAchievement (string key) {
		SetBool(keyForAchievement(key), true);
	}

	public bool HasAchieved (string key) {
		return GetBool(keyForAchievement(key), false);
	}

	public bool TicketAvailable {
		get {
			// TicketAvailable and NeedsCoinsForTicket test the same state and differ only on which
			// side of the launch cost the coins fall.
			return Coins >= GameVars.StandardLaunchCost
				&& !WaitingArrival
				&& ArrivalPlatform < 0;
		}
	}

	public bool OnRoute {
		get {
			return WaitingArrival && ArrivalPlatform < 0;
		}
	}

	public bool NeedsCoinsForTicket {
		get {
			return Coins < GameVars.StandardLaunchCost
				&& !WaitingArrival
				&& ArrivalPlatform < 0;
		}
	}

	public bool ArriveNowAvailable {
		get {
			return OnRoute && (Coins >= OnRouteCost || OnRouteAd);
		}
	}

	public bool OnRouteAd {
		get {
			// Requires more than two launches, a cost no higher than one ad reward, and a video ad
			// reported as available.
			return Launches > 2 && OnRouteCost <= GameVars.CoinsPerAd && SupersonicManager.Instance.VRAvailable;
		}
	}

	public float OnRouteTrip {
		get {
			// The elapsed share of the trip, 0 at LaunchTime and 1 at LaunchArrivalTime; it goes
			// above 1 once arrival time has passed.
			return (float)((DateTime.Now - LaunchTime).TotalSeconds / (LaunchArrivalTime - LaunchTime).TotalSeconds);
		}
	}

	public int OnRouteCost {
		get {
			// Remaining time is scaled by the last and longest launch duration. For example, with
			// half of that duration left and a hurry cost of 20, ceil(20 × 0.5) gives 10, and the
			// result is never below 5.
			float time = (float)((LaunchArrivalTime - DateTime.Now).TotalSeconds / GameVars.LaunchTime[GameVars.LaunchTime.Length - 1].TotalSeconds);
			return Mathf.Max(5, Mathf.CeilToInt(GameVars.HurryLaunchCost * time));
		}
	}

	public float PlayTime {
		get {
			float playTime = GetFloat("PlayTime", 0);
			return currentPlayTime + playTime;
		}
	}

	public void SetPlayTime()
	{
		// Adds the session time to the stored total and resets the counter, so PlayTime keeps the
		// same value while it is not counted twice.
		SetFloat ("PlayTime", PlayTime);
		currentPlayTime=0;
	}

	public bool DoubleCoins {
		get {
			return false;
		}
	}

	public int CoinMultiplier {
		get {
			return this.DoubleCoins ? 2 : 1;
		}
	}

	public bool InstantArrival {
		get {
			return CharacterOwned(Characters.Instance.InstantArrivalCharacter);
		}
	}

	public bool SelfieTutorialDone {
		get {
			return GetBool("selfieTutorialDone", false);
		}
		set {
			SetBool("selfieTutorialDone", value);
		}
	}
	#endregion

	Vector3 GetVector3(string name, Vector3 defaultValue) {
		// A vector is stored as three float keys, name.x, name.y and name.z.
		return new Vector3(GetFloat(name+".x", defaultValue.x), GetFloat(name+".y", defaultValue.y), GetFloat(name+".z", defaultValue.z));
	}

	void SetVector3(string name, Vector3 value) {
		SetFloat(name+".x", value.x);
		SetFloat(name+".y", value.y);
		SetFloat(name+".z", value.z);
	}

	public void Save(bool force=false) {
		// Play time is folded in first, so both the serialized JSON and the play time sent to the
		// cloud include the current session.
		SetPlayTime();
		string serialized = json.ToString();
		SaveLocal (serialized);
		if (GooglePlayManager.HasInstance ()) {
			GooglePlayManager.Instance.Save (serialized, TimeSpan.FromSeconds (PlayTime),force);
		}

	}

	public void NewerGame(string save, TimeSpan playTime)
	{
		var inJson = SimpleJSON.JSON.Parse (save);

		if (!loaded)
			Load ();
		
		// An incoming save is held for later only if its stored "PlayTime" is larger than local
		// play time including the session.
		if (this.PlayTime < inJson ["PlayTime"].AsFloat)  {
			Debug.Log("greater playtime from internet "+this.PlayTime+" "+ inJson ["PlayTime"].AsFloat + " "+ playTime.TotalSeconds);
			newerSave = save;
			newerSavePlaytime = playTime;
			ThereIsANewerSave = true;
		}
	}

	public void LoadNewerSave()
	{
		this.Load (newerSave, newerSavePlaytime);
		ThereIsANewerSave = false;
	}

	public void Load(string save, TimeSpan playTime)
	{
		var inJson = SimpleJSON.JSON.Parse (save);

		if (!loaded) 
			Load ();

		Debug.Log ("greater playtime from internet");
		json = inJson;
		// The stored play time becomes the given span plus 100 seconds, and the result is written
		// to PlayerPrefs at once.
		SetFloat("PlayTime", (float)playTime.TotalSeconds+100);
		loaded = true;
		SaveLocal (inJson.ToString());
	}

	public void SaveLocal(string serialized)
	{
		PlayerPrefs.SetString("savegame", serialized);
		PlayerPrefs.Save ();
	}

	public void Load() {
		// A missing key or an unparsable string leaves an empty object, so the getters return
		// their defaults.
		string serialized = "{}";
		if (PlayerPrefs.HasKey("savegame")) {
			serialized = PlayerPrefs.GetString("savegame");
		}
		json = SimpleJSON.JSON.Parse(serialized);
		if (json == null) {
			json = new SimpleJSON.JSONClass();
		}
		loaded = true;

	}

	public static void ClearSaveGame()
	{
		P31Prefs.removeAll();
		P31Prefs.synchronize();
		Instance.Load();
	}

	int GetInt(string name, int defaultValue) {

		if (!loaded) Load();
			// Under SimpleJSON, a missing key yields a placeholder that compares equal to null, so
			// the default is returned.
			if (json[name] != null) {
			return json[name].AsInt;
		}
			return defaultValue;
	}

	void SetInt(string name, int value) {
		if (!loaded) Load();
		// Assigning through the indexer creates the key when it is missing.
		json[name].AsInt = value;
	}

	public bool GetBool(string name, bool defaultValue) {
		// The default is turned into 1 or 0 so that it takes the same path as a stored value.
		int i = GetInt(name, defaultValue ? 1 : 0);
		return i != 0;
	}

	public void SetBool(string name, bool value) {
		SetInt(name, value ? 1 : 0);
	}


	float GetFloat(string name, float defaultValue) {
		if (!loaded) Load();
			if (json[name] != null) {
			return json[name].AsFloat;
		}
			return defaultValue;
	}

	void SetFloat(string name, float value) {
		if (!loaded) Load();
		json[name].AsFloat = value;
	}

	string GetString(string name, string defaultValue) {
		if (!loaded) Load();
			if (json[name] != null) {
			return json[name];
		}
			return defaultValue;
	}

	void SetString(string name, string value) {
		if (!loaded) Load();
		json[name] = value;
	}

	void SetDate(string key, DateTime dateTime) {
		SetString (key, dateTime.ToString(CultureInfo.InvariantCulture));
	}

	DateTime GetDate(string key, DateTime dateTime) {
		// The default goes through the same format as stored dates. The invariant general format
		// keeps only whole seconds, so DateTime.MaxValue comes back as 23:59:59 on its last day.
		string dt = GetString (key, dateTime.ToString(CultureInfo.InvariantCulture));
		return DateTime.Parse(dt, CultureInfo.InvariantCulture);
	}
}
