using System;

namespace Groids;

/// <summary>XP and level tracking for the player.</summary>
public sealed class Progression
{
	public int Level { get; private set; } = 1;
	public int Xp { get; private set; } = 0;
	/// <summary>
	/// Level 1 needs 16 + 12 = 28 XP.
	/// </summary>
	public int XpToNext { get; private set; } = XpRequiredFor(1);
	public int PendingLevelUps { get; private set; }

	/// <summary>Emitted with (current_xp, xp_to_next, level).</summary>
	public event Action<int, int, int>? Changed;

	/// <summary>Adds XP and returns true when at least one level-up happened.</summary>
	public bool Grant(int amount)
	{
		// Zero or negative XP is ignored and raises no Changed event.
		if (amount <= 0)
		{
			return false;
		}

		Xp += amount;
		bool levelledUp = false;
		// Loops so one large grant can cross several levels, carrying leftover XP each time.
		while (Xp >= XpToNext)
		{
			Xp -= XpToNext;
			Level += 1;
			PendingLevelUps += 1;
			XpToNext = XpRequiredFor(Level);
			levelledUp = true;
		}

		RaiseChanged();
		return levelledUp;
	}

	public void ConsumePending()
	{
		// Never drops below zero, so extra calls do nothing.
		if (PendingLevelUps > 0)
		{
			PendingLevelUps -= 1;
		}
	}

	public void Reset()
	{
		Level = 1;
		Xp = 0;
		PendingLevelUps = 0;
		XpToNext = XpRequiredFor(Level);
		RaiseChanged();
	}

	public static int XpRequiredFor(int level)
	{
		return 16 + (level * 12);
	}

	private void RaiseChanged()
	{
		Changed?.Invoke(Xp, XpToNext, Level);
	}
}
