/*
 * Applies a chosen upgrade by adding one to its loadout counter. Extra life also adds a life in
 * the game. Shield is passed to the player instead of a counter.
 */
namespace Groids;

/// <summary>Applies a rolled upgrade to the player.</summary>
public static class UpgradeEffects
{
	public static void Apply(UpgradeId id, Player player, GameManager game)
	{
		var loadout = player.Loadout;
		switch (id)
		{
			case UpgradeId.MoveSpeed:
				loadout.MoveSpeedStacks += 1;
				break;
			case UpgradeId.FireRate:
				loadout.FireRateStacks += 1;
				break;
			case UpgradeId.SpreadShot:
				loadout.ExtraBulletStacks += 1;
				break;
			case UpgradeId.BiggerBullets:
				loadout.BulletSizeStacks += 1;
				break;
			case UpgradeId.ExtraLife:
				loadout.ExtraLifeStacks += 1;
				game.AddLife();
				break;
			case UpgradeId.Shield:
				player.GrantShield();
				break;
			case UpgradeId.Magnet:
				loadout.MagnetStacks += 1;
				break;
			case UpgradeId.ProjectileSpeed:
				loadout.ProjectileSpeedStacks += 1;
				break;
		}

		// This runs for every id, including unmatched ones, so the player picks up the new derived
		// values.
		player.RefreshFromLoadout();
	}
}
