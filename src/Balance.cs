/*
 * Clamps skill levels and percentages, turns a Sailing level into speed, force and hull endurance
 * multipliers, and decides whether timed position samples look like real travel. NaN or infinite
 * inputs become a neutral value instead of spreading.
 */
using System;

namespace SailingProgression;

public static class Balance
{
    public static float Level(float value)
    {
        return float.IsNaN(value) || float.IsInfinity(value) ? 0f : Math.Max(0f, Math.Min(100f, value));
    }

    public static float BonusPercent(float value)
    {
        return float.IsNaN(value) || float.IsInfinity(value) ? 0f : Math.Max(0f, Math.Min(100f, value));
    }

    /// <summary>
    /// Each level up to 50 adds 1.5% of the bonus and each level above 50 adds 0.5%, so level 50
    /// reaches 75% of it. With the default 40, level 50 gives 1 + 0.75 * 0.4 = 1.3 and level 100
    /// gives 1 + 1.0 * 0.4 = 1.4.
    /// </summary>
    public static float SpeedTarget(float level, float maximumPercent = 40f)
    {
        var value = Level(level);
        return 1f + ((0.015f * Math.Min(value, 50f)) + (0.005f * Math.Max(value - 50f, 0f))) * BonusPercent(maximumPercent) / 100f;
    }

    /// <summary>
    /// Squares the speed factor, so 1.3 becomes a force factor of 1.69.
    /// </summary>
    public static float SailForce(float level, float maximumPercent = 40f)
    {
        var speed = SpeedTarget(level, maximumPercent);
        return speed * speed;
    }

    // Scales with skill; Maximum percent is the fully maxed bonus (default 30: +15% at 50, +30% at 100).
    public static float Endurance(float level, float maximumPercent = 30f)
    {
        return 1f + BonusPercent(maximumPercent) / 100f * Level(level) / 100f;
    }

    public static bool ValidSample(float seconds, float distance)
    {
        // Accepts one sample of 0.75 to 2 seconds that covers no more than 20 units per second;
        // zero distance passes.
        return seconds >= 0.75f && seconds <= 2f && distance >= 0f && distance <= 20f * seconds;
    }

    // Clamped against a bad config value.
    public static float ExperienceMultiplier(float value)
    {
        return float.IsNaN(value) || float.IsInfinity(value) ? 1f : Math.Max(1f, Math.Min(10f, value));
    }

    public static bool ValidJourney(float seconds, float netDistance)
    {
        // Net displacement must average between 1 and 20 units per second, so a 10-second journey
        // needs 10 to 200 units.
        return seconds >= 10f && netDistance >= seconds && netDistance <= 20f * seconds &&
            !float.IsNaN(netDistance) && !float.IsInfinity(netDistance);
    }

    public static bool ValidTravel(float seconds, float horizontalDistance, float speed)
    {
        return seconds >= 0.75f && seconds <= 2f &&
            horizontalDistance >= 0.75f * seconds && horizontalDistance <= 20f * seconds &&
            Math.Abs(speed) >= 0.75f && !float.IsNaN(horizontalDistance) && !float.IsInfinity(horizontalDistance);
    }
}
