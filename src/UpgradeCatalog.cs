/*
 * Keeps the list of upgrades that can be offered and draws a random set of choices from it.
 * CreateDefault fills in eight built-in definitions. PickChoices uses a caller-supplied stack
 * lookup.
 */
using System;
using System.Collections.Generic;
using Godot;
using Godot.Collections;

namespace Groids;

[GlobalClass]
public partial class UpgradeCatalog : Resource
{
	[Export]
	public Array<UpgradeDefinition> Upgrades { get; set; } = new();

	public static UpgradeCatalog CreateDefault()
	{
		var catalog = new UpgradeCatalog();
		foreach (var upgrade in new[]
		{
			new UpgradeDefinition(UpgradeId.MoveSpeed, "Afterburners", "+20% thrust and top speed.", 5),
			new UpgradeDefinition(UpgradeId.FireRate, "Rapid Fire", "Shoot 18% faster.", 5),
			new UpgradeDefinition(UpgradeId.SpreadShot, "Spread Shot", "Fire an extra projectile in a fan.", 4),
			new UpgradeDefinition(UpgradeId.BiggerBullets, "Heavy Rounds", "Larger bullets that deal +1 damage.", 3),
			new UpgradeDefinition(UpgradeId.ExtraLife, "Spare Hull", "Gain 1 extra life.", 8),
			new UpgradeDefinition(UpgradeId.Shield, "Deflector", "Block the next hit. Stacks up to 3 charges.", 3),
			new UpgradeDefinition(UpgradeId.Magnet, "Attractor", "Pull XP pickups toward the ship.", 4),
			new UpgradeDefinition(UpgradeId.ProjectileSpeed, "Overcharge", "+25% projectile speed.", 5),
		})
		{
			catalog.Upgrades.Add(upgrade);
		}

		return catalog;
	}

	/// <summary>
	/// Only non-null upgrades below their MaxStacks are eligible. The pool is shuffled and then cut
	/// down to count, so fewer choices come back when fewer are eligible. For example, 5 eligible
	/// with a count of 3 returns 3.
	/// </summary>
	public List<UpgradeDefinition> PickChoices(int count, Func<UpgradeId, int> getStacks)
	{
		var pool = new List<UpgradeDefinition>();
		foreach (var upgrade in Upgrades)
		{
			if (upgrade != null && getStacks(upgrade.Id) < upgrade.MaxStacks)
			{
				pool.Add(upgrade);
			}
		}

		Shuffle(pool);
		if (pool.Count > count)
		{
			pool.RemoveRange(count, pool.Count - count);
		}

		return pool;
	}

	private static void Shuffle(List<UpgradeDefinition> list)
	{
		// This is a Fisher–Yates shuffle. GD.RandRange includes both ends, so an element can stay
		// where it is.
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = GD.RandRange(0, i);
			(list[i], list[j]) = (list[j], list[i]);
		}
	}
}
