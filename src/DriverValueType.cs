/*
 * Lists the values a driver can read: saber motion, direction and position, score, combo, energy,
 * misses, cut and swing timing, and six input drivers A to F. None is zero and the default. Each
 * member's integer follows its order in the list, so inserting or reordering members shifts the
 * integers of those after it.
 */
namespace BelbeVo
{
    public enum DriverValueType
    {
        None,
        TimeDependence,
        AngularVelocity,
        SwingsPerSecond,
        TipVelocity,
        TipAcceleration,
        ScorePercentage,
        Combo,
        Energy,
        Multiplier,
        CutsPerSecond,
        CutScore,
        CutAccScore,
        CutPreScore,
        CutPostScore,
        DirectionX,
        DirectionY,
        DirectionZ,
        Misses,
        TimeAfterCut,
        TimeAfterMiss,
        PositionX,
        PositionY,
        PositionZ,
        SaberType,
        TimeLoop,
        TipTravelLoop,
        InputDriverA,
        InputDriverB,
        InputDriverC,
        InputDriverD,
        InputDriverE,
        InputDriverF,
        SwingStartAngle,
        TimeBeforeCut,
        SwingCurve,
        SwingAngle
    }
}
