/*
 * Choices for how an attacker decides when to attack, held in AttackAIData.Algorithm.
 */
namespace FENRELIX.Code.DataStructures
{
    public enum AttackAlgorithm
    {
        ON_SIGHT,
        RANDOM,
        INTERVAL
    }
}
