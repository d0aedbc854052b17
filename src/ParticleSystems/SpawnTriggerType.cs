/*
 * How particles are triggered to spawn; Stream is zero, the default.
 */
namespace BelbeVo.ParticleSystems
{
    public enum SpawnTriggerType
    {
        Stream,
        Burst
    }
}
