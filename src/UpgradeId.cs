/*
 * Names the eight upgrade kinds; the menu looks up stack counts by these values.
 */
namespace Groids;

public enum UpgradeId
{
    MoveSpeed,
    FireRate,
    SpreadShot,
    BiggerBullets,
    ExtraLife,
    Shield,
    Magnet,
    ProjectileSpeed
}
