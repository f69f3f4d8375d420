// Stand-in for Google Play Games (sign-in, scores, achievements, one cloud save slot), kept in persistentDataPath/playgames.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public class State
        {
            public bool SignedIn { get; set; }
            public Dictionary<string, long> Scores { get; set; } = new Dictionary<string, long>();
            public HashSet<string> Achievements { get; set; } = new HashSet<string>();
            public string Slot { get; set; }
            public double PlayTimeSeconds { get; set; }
        }

        public static readonly PlayGamesPlatform Instance = new PlayGamesPlatform();
        public string ShownUI;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playgames.json"); } }

        State Load()
        {
            return File.Exists(FilePath) ? JsonSerializer.Deserialize<State>(File.ReadAllText(FilePath)) : new State();
        }

        void Save(State s)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(s));
        }

        void Change(Action<State> change, Action<bool> cb)
        {
            var s = Load();
            if (s.SignedIn) { change(s); Save(s); }
            if (cb != null) cb(s.SignedIn);
        }

        public Dictionary<string, long> Scores { get { return Load().Scores; } }
        public HashSet<string> Achievements { get { return Load().Achievements; } }
        public bool IsAuthenticated() { return Load().SignedIn; }

        /// <summary>
        /// Sign-in succeeds at once with no account prompt, and the callback always gets true,
        /// while the plugin may fail or be cancelled.
        /// </summary>
        public void Authenticate(Action<bool> cb)
        {
            var s = Load();
            s.SignedIn = true;
            Save(s);
            if (cb != null) cb(true);
        }

        public void SignOut()
        {
            var s = Load();
            s.SignedIn = false;
            Save(s);
        }

        public void ReportScore(long score, string board, Action<bool> cb)
        {
            Change(s => { long old; if (!s.Scores.TryGetValue(board, out old) || score > old) s.Scores[board] = score; }, cb);
        }

        public void ReportProgress(string achievementId, double progress, Action<bool> cb)
        {
            Change(s => { if (progress >= 100.0) s.Achievements.Add(achievementId); }, cb);
        }

        /// <summary>
        /// No screen is shown; ShownUI only records what was asked for, and the callback runs at
        /// once, while the plugin shows the Play Games screen and calls back when it closes.
        /// </summary>
        public void ShowAchievementsUI(Action cb)
        {
            ShownUI = "achievements";
            if (cb != null) cb();
        }

        public void ShowLeaderboardUI(string board) { ShownUI = board; }

        public void OpenAndRead(Action<bool, byte[], TimeSpan> cb)
        {
            var s = Load();
            if (!s.SignedIn) cb(false, null, TimeSpan.Zero);
            else cb(true, s.Slot == null ? null : Convert.FromBase64String(s.Slot), TimeSpan.FromSeconds(s.PlayTimeSeconds));
        }

        public void CommitWrite(byte[] data, TimeSpan playTime, Action<bool> cb)
        {
            Change(s => { s.Slot = data == null ? null : Convert.ToBase64String(data); s.PlayTimeSeconds = playTime.TotalSeconds; }, cb);
        }
    }
}
