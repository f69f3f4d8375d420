/*
 * Each public unlock method passes its key to Unlock. Unlock writes the achievement to the save
 * only once and, when Play Games is signed in, reports it at full progress. AchievedCount and
 * Total read back the nine listed keys.
 */
using System;
using System.Linq;
using GooglePlayGames;

namespace Achievements
{
    /// <summary>
    /// Unlocks achievements in the save and reports them to Play Games when signed in.
    /// </summary>
    public class AchievementManager : SingletonMonoBehaviour<AchievementManager>
    {
        /// <summary>
        /// The same strings serve as save keys and as report ids. Only keys in this array are
        /// counted in AchievedCount and Total.
        /// </summary>
        static readonly string[] Keys = { "Combo6", "Combo12", "Combo24", "Combo60", "Combo120", "Combo360", "SkipOver", "BounceAndLand", "WinGame" };

        public int AchievedCount
        {
            get { return Keys.Count(key => SaveGame.Instance.HasAchieved(key)); }
        }

        public int Total
        {
            get { return Keys.Length; }
        }

        public void Combo6() { Unlock("Combo6"); }
        public void Combo12() { Unlock("Combo12"); }
        public void Combo24() { Unlock("Combo24"); }
        public void Combo60() { Unlock("Combo60"); }
        public void Combo120() { Unlock("Combo120"); }
        public void Combo360() { Unlock("Combo360"); }
        public void SkipOver() { Unlock("SkipOver"); }
        public void BounceAndLand() { Unlock("BounceAndLand"); }
        public void WinGame() { Unlock("WinGame"); }

        void Unlock(string key)
        {
            // A repeat unlock does nothing: no second save and no second report. An unlock made
            // while signed out is not reported later by this method.
            if (!SaveGame.Instance.HasAchieved(key))
            {
                SaveGame.Instance.SetAchievement(key);
                if (PlayGamesPlatform.Instance.IsAuthenticated())
                {
                    // Progress 100 marks the achievement complete. The callback's result is
                    // ignored.
                    PlayGamesPlatform.Instance.ReportProgress(key, 100, ok => { });
                }
            }
        }

        public void ShowAchievementUI(Action callback)
        {
            PlayGamesPlatform.Instance.ShowAchievementsUI(callback);
        }
    }
}
