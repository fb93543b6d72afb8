namespace FENRELIX
{
    /// <summary>
    /// This class acts as a collection of global balancing numbers that will
    /// be applied to all enemies or levels.
    /// </summary>
    public class GlobalBalance
    {
        /// <summary>
        /// A value of 1 leaves the stat unscaled; as consts these are compiled into callers, so
        /// changes need a rebuild.
        /// </summary>
        public const float ENEMY_HEALTH_MULTIPLIER = 1f;
        public const float ENEMY_SPEED_MULTIPLIER = 1f;
        public const float LOOT_DROP_RATE_MULTIPLIER = 1f;
    }
}
