/*
 * Holds how many times each upgrade has been taken and turns those counts into the ship's gameplay
 * numbers. The counters are plain settable ints, and every multiplier, radius and count is
 * computed on each read, so a change to a counter shows up at the next read. GetStack maps an
 * upgrade id to its counter, and Clear sets every counter back to zero.
 */
namespace Groids;

/// <summary>Meta-state of the player: upgrades accumulated so far.</summary>
public sealed class PlayerLoadout
{
	public int MoveSpeedStacks { get; set; }
	public int FireRateStacks { get; set; }
	public int ExtraBulletStacks { get; set; }
	public int BulletSizeStacks { get; set; }
	public int ProjectileSpeedStacks { get; set; }
	public int MagnetStacks { get; set; }
	public int ExtraLifeStacks { get; set; }
	public int ShieldCharges { get; set; }

	/// <summary>
	/// Both movement multipliers grow linearly and always match, e.g. 3 stacks gives 1.6.
	/// </summary>
	public float MaxSpeedMultiplier => 1.0f + 0.20f * MoveSpeedStacks;
	public float ThrustMultiplier => 1.0f + 0.20f * MoveSpeedStacks;

	/// <summary>Cooldown multiplier for firing. Lower = faster.</summary>
	public float FireCooldownMultiplier => Pow(0.82f, FireRateStacks);

	/// <summary>Number of projectiles emitted per shot.</summary>
	public int ProjectileCount => 1 + ExtraBulletStacks;

	/// <summary>Damage per projectile impact.</summary>
	public int BulletDamage => 1 + BulletSizeStacks;

	/// <summary>
	/// Bullet size drives both damage and scale, e.g. 2 stacks gives damage 3 and scale 1.7.
	/// </summary>
	public float BulletScale => 1.0f + 0.35f * BulletSizeStacks;
	public float BulletSpeedMultiplier => 1.0f + 0.25f * ProjectileSpeedStacks;

	public float CollectRadius => 26.0f;
	/// <summary>
	/// With no stacks the radius is 0, which turns pulling off. Two stacks give 220.
	/// </summary>
	public float MagnetRadius => MagnetStacks > 0 ? 110.0f + 55.0f * MagnetStacks : 0.0f;
	/// <summary>
	/// Pull speed has a base of 240 even at zero stacks.
	/// </summary>
	public float MagnetPullSpeed => 240.0f + 90.0f * MagnetStacks;

	public int GetStack(UpgradeId id)
	{
		// Shield reads ShieldCharges. Any id not listed returns 0.
		return id switch
		{
			UpgradeId.MoveSpeed => MoveSpeedStacks,
			UpgradeId.FireRate => FireRateStacks,
			UpgradeId.SpreadShot => ExtraBulletStacks,
			UpgradeId.BiggerBullets => BulletSizeStacks,
			UpgradeId.ExtraLife => ExtraLifeStacks,
			UpgradeId.Shield => ShieldCharges,
			UpgradeId.Magnet => MagnetStacks,
			UpgradeId.ProjectileSpeed => ProjectileSpeedStacks,
			_ => 0,
		};
	}

	public void Clear()
	{
		MoveSpeedStacks = 0;
		FireRateStacks = 0;
		ExtraBulletStacks = 0;
		BulletSizeStacks = 0;
		ProjectileSpeedStacks = 0;
		MagnetStacks = 0;
		ExtraLifeStacks = 0;
		ShieldCharges = 0;
	}

	private static float Pow(float value, int exp)
	{
		float result = 1.0f;
		for (int i = 0; i < exp; i++)
		{
			result *= value;
		}

		return result;
	}
}
