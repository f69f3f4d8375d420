using System;
using System.Collections;

/// <summary>
/// Stands in for a rewarded video ad service: it plays no video and completes each with a reward.
/// </summary>
public class SupersonicManager : SingletonMonoBehaviour<SupersonicManager>
{
    public bool GotReward;

    public bool VRAvailable
    {
        get { return true; }
    }

    public IEnumerator ShowVideo()
    {
        GotReward = false;
        yield return null;
        GotReward = true;
        SaveGame.Instance.LastAdRewardTime = DateTime.Now;
    }
}
