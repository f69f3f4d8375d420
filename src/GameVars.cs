using System;

/// <summary>
/// Tuning values of the game: costs, rewards, times and the size of the platform loop.
/// </summary>
public static class GameVars
{
    [Serializable]
    public struct Range
    {
        public float Min, Max;
    }

    [Serializable]
    public struct SkipOverReward
    {
        public Range Range;
        public int Coins;
    }

    public const int LastPlatform = 10000;
    public const int SupplyBoxStartPlatform = 10;
    public const int StandardLaunchCost = 100;
    public const int HurryLaunchCost = 50;
    public static readonly TimeSpan[] LaunchTime = { TimeSpan.FromMinutes(15), TimeSpan.FromHours(1), TimeSpan.FromHours(4) };
    public const int CoinsPerAd = 25;
    public const int CoinsPerGrab = 1;
    public const int CoinsPerComboTarget = 10;
    // Ranges are world units of x between the platform launched from and the one landed on.
    public static readonly SkipOverReward[] CoinsPerSkipOver =
    {
        new SkipOverReward { Range = new Range { Min = 15f, Max = 25f }, Coins = 5 },
        new SkipOverReward { Range = new Range { Min = 25f, Max = 35f }, Coins = 10 },
        new SkipOverReward { Range = new Range { Min = 35f, Max = 100000f }, Coins = 20 }
    };
    // Platforms stand 10 units apart, platform 1 at LoopStart.
    public const int LoopStart = 0;
    public const int LoopEnd = LoopStart + LastPlatform * 10;
    public const int ArrivalPlatformsAhead = 20;
    public static readonly TimeSpan MinTimeSinceAd = TimeSpan.FromMinutes(10);
    public static readonly TimeSpan ShortMinTimeSinceAd = TimeSpan.FromMinutes(3);
}
