/*
 * Signs in to Play Games and moves the save between the cloud slot and SaveGame. LoginAndLoad
 * waits a frame at a time on the sign-in callback, then on the read callback, and hands any save
 * it read, with its play time, to SaveGame.NewerGame; a failed sign-in ends it before the read.
 * Save commits only while signed in, and only when the text differs from the last one it
 * committed, unless forced.
 */
using System;
using System.Collections;
using System.Text;
using GooglePlayGames;

/// <summary>
/// Play Games sign-in and the cloud save slot.
/// </summary>
public class GooglePlayManager : SingletonMonoBehaviour<GooglePlayManager>
{
    /// <summary>
    /// The last text Save committed; it starts null, so the first save while signed in always
    /// writes.
    /// </summary>
    string lastData;

    public bool LoggedIn
    {
        get { return PlayGamesPlatform.Instance.IsAuthenticated(); }
    }

    public void Logout()
    {
        PlayGamesPlatform.Instance.SignOut();
    }

    // Signs in, then offers the cloud save to SaveGame, which keeps it when it has more play time.
    public IEnumerator LoginAndLoad()
    {
        bool done = false, ok = false;
        PlayGamesPlatform.Instance.Authenticate(success => { ok = success; done = true; });
        while (!done)
        {
            yield return null;
        }
        if (!ok)
        {
            yield break;
        }

        done = false;
        byte[] data = null;
        TimeSpan playTime = TimeSpan.Zero;
        PlayGamesPlatform.Instance.OpenAndRead((success, bytes, time) => { data = bytes; playTime = time; done = true; });
        while (!done)
        {
            yield return null;
        }
        if (data != null)
        {
            SaveGame.Instance.NewerGame(Encoding.UTF8.GetString(data), playTime);
        }
    }

    public void Save(string data, TimeSpan playTime, bool force)
    {
        if (LoggedIn && (force || data != lastData))
        {
            lastData = data;
            PlayGamesPlatform.Instance.CommitWrite(Encoding.UTF8.GetBytes(data), playTime, ok => { });
        }
    }
}
