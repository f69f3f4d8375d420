using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// The notice at the traveller's arrival. No notification service here, so it only keeps the schedule.
/// </summary>
public class LocalNotifications : SingletonMonoBehaviour<LocalNotifications>
{
    public List<DateTime> Scheduled = new List<DateTime>();

    public void ReScheduleAll()
    {
        SaveGame save = SaveGame.Instance;
        Scheduled.Clear();
        if (save.WaitingArrival && save.LaunchArrivalTime > DateTime.Now)
        {
            Scheduled.Add(save.LaunchArrivalTime);
        }
        save.AndroidNotifications = Scheduled.Count > 0 ? Scheduled[0].ToString(CultureInfo.InvariantCulture) : string.Empty;
    }
}
