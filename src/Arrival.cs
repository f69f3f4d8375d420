/*
 * On each landing, settles a ticket whose arrival platform was reached, and gives the first supply
 * box once the platform index is high enough. Each change is saved before its view is shown.
 */
using System;

/// <summary>
/// Hands over what waits on a platform: the traveller of a ticket, and the first supply box.
/// </summary>
public class Arrival : SingletonMonoBehaviour<Arrival>
{
    public void OnLand(Platform platform)
    {
        SaveGame save = SaveGame.Instance;
        // An ArrivalPlatform of -1 means no ticket is waiting; it is set back to -1 below once the
        // ticket is handed over.
        if (save.ArrivalPlatform >= 0 && platform.Index == save.ArrivalPlatform)
        {
            string name = save.ArrivalCharacter;
            bool owned = save.CharacterOwned(name);
            save.SetCharacterOwned(name, true);
            // The streak counts repeats in a row: getting an owned character twice in a row gives
            // 2, and a new character resets it to 0.
            save.CharacterRepeatStreak = owned ? save.CharacterRepeatStreak + 1 : 0;
            save.ArrivalPlatform = -1;
            save.ArrivalCharacter = "";
            save.Save();
            Gui.Views.CharacterGet.ShowAnimated(name, owned);
            Analytics.LogEvent("ticket.landed");
        }
        // A count of 0 means no box has been given yet; platform 9 does not qualify, and 10 and
        // above do.
        if (save.SupplyBoxCount == 0 && platform.Index >= GameVars.SupplyBoxStartPlatform)
        {
            save.SupplyBoxCount = 1;
            save.SupplyBoxLandingTime = DateTime.Now;
            save.Save();
            Gui.Views.SuppliesArrivalMessage.ShowAnimated();
        }
    }
}
