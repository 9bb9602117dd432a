/*
 * Lists the three asteroid size tiers, declared from largest to smallest.
 */
namespace Groids
{
    public enum AsteroidSize
    {
        Large,
        Medium,
        Small
    }
}
