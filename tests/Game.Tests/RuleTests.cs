/*
 * These tests check single rules directly: XP and level-up arithmetic, upgrade choice and
 * stacking, bullet caps, shields, timers across restarts, menu precedence and input filtering.
 * Most tests drive a fresh game through Driver, but the Progression, catalog and MenuInput tests
 * call those types on their own. Each test sets up the one condition that reaches a branch and
 * asserts its exact outcome.
 */
using System.Collections.Generic;
using System.Linq;
using Godot;
using Xunit;

namespace Groids.Tests;

/// <summary>The rules and branches that the jobs rest on, where a fault would really show.</summary>
public class RuleTests
{
    [Fact]
    public void XpGrantCarriesLeftoverAcrossLevelsAndIgnoresZeroOrLess()
    {
        var progression = new Progression();
        int changes = 0;
        // The counter records every Changed raise, to show that a grant of zero or less neither
        // levels up nor raises Changed.
        progression.Changed += (_, _, _) => changes++;

        Assert.False(progression.Grant(0));
        Assert.False(progression.Grant(-5));
        Assert.Equal(0, changes);

        // 73 XP fills 28 and then 40, leaving 5 toward level 3's 52, with two level-ups pending;
        // Grant returns true because a level was gained.
        Assert.True(progression.Grant(28 + 40 + 5));
        Assert.Equal((3, 5, 52, 2), (progression.Level, progression.Xp, progression.XpToNext, progression.PendingLevelUps));
    }

    [Fact]
    public void ChoicesAreOnlyUpgradesBelowTheirCap()
    {
        var catalog = UpgradeCatalog.CreateDefault();
        var caps = catalog.Upgrades.ToDictionary(upgrade => upgrade.Id, upgrade => upgrade.MaxStacks);
        // Every upgrade is reported at its cap except Magnet and Shield, which are one stack below
        // it.
        int Stacks(UpgradeId id) => id is UpgradeId.Magnet or UpgradeId.Shield ? caps[id] - 1 : caps[id];

        var picks = catalog.PickChoices(3, Stacks);

        // Asking for 3 returns only the 2 upgrades still below their cap, not a padded list.
        Assert.Equal(new[] { UpgradeId.Shield, UpgradeId.Magnet }, picks.Select(pick => pick.Id).OrderBy(id => id));
        // With nothing stacked, the 3 choices must be 3 distinct upgrades.
        Assert.Equal(3, catalog.PickChoices(3, _ => 0).Select(pick => pick.Id).Distinct().Count());
    }

    [Fact]
    public void EachUpgradeChangesTheLoadout()
    {
        var game = new Driver();
        var loadout = game.Player.Loadout;
        foreach (var id in System.Enum.GetValues<UpgradeId>()) UpgradeEffects.Apply(id, game.Player, game.Game);

        Assert.All(System.Enum.GetValues<UpgradeId>(), id => Assert.Equal(1, loadout.GetStack(id)));
        // Applying each upgrade once includes one that grants an extra life, taking 3 lives to 4.
        Assert.Contains("LIVES  4", game.Screen);
        Assert.Equal(1.2f, loadout.MaxSpeedMultiplier, 3);
        Assert.Equal(1.2f, loadout.ThrustMultiplier, 3);
        Assert.Equal(0.82f, loadout.FireCooldownMultiplier, 3);
        Assert.Equal((2, 2), (loadout.ProjectileCount, loadout.BulletDamage));
        Assert.Equal(1.35f, loadout.BulletScale, 3);
        Assert.Equal(1.25f, loadout.BulletSpeedMultiplier, 3);
        Assert.Equal(165f, loadout.MagnetRadius, 3);

        // Deflector charges stop at 3.
        for (int i = 0; i < 3; i++) UpgradeEffects.Apply(UpgradeId.Shield, game.Player, game.Game);
        // One Shield application was already made in the loop above, so four in all still leave 3
        // charges.
        Assert.Equal(3, loadout.ShieldCharges);
    }

    [Fact]
    public void AVolleyThatWouldPassTheCapIsRefusedWhole()
    {
        var game = new Driver();
        game.KeepOneRock(new Vector2(60, 60));
        // Two bullets a volley under a cap of 3 + 4: the fourth volley would make 8.
        game.Player.MaxBullets = 3;
        game.Player.Loadout.ExtraBulletStacks = 1;
        // 50 frames of fire at 0.22 s per volley allows more than four volleys, so the count is
        // limited only by the cap.
        game.Tap(Godot.Key.Space, 50);

        // Three volleys make 6 bullets. A fourth would make 8, over the cap of 7, so the whole
        // volley is refused rather than firing one bullet.
        Assert.Equal(6, game.World.GetChildren().OfType<Bullet>().Count());
    }

    [Fact]
    public void AShieldChargeOrInvulnerabilityTakesTheHitInsteadOfALife()
    {
        var game = new Driver();
        var rock = game.KeepOneRock(new Vector2(60, 60));
        // At the start the ship is invulnerable, so a rock placed on it for a frame costs nothing.
        rock.GlobalPosition = game.Player.GlobalPosition;
        game.Frames(1);
        Assert.True(game.Player.IsAlive);
        rock.GlobalPosition = new Vector2(60, 60);

        game.Player.GrantShield();
        game.HitShip(rock);
        // The shield charge absorbs the hit: no life is lost, the charge is used up, and the ship
        // stays alive and turns invulnerable.
        Assert.Equal((3, 0), (game.Game.Lives, game.Player.Loadout.ShieldCharges));
        Assert.True(game.Player.IsAlive && game.Player.IsInvulnerable);

        game.HitShip(rock);
        Assert.Equal(2, game.Game.Lives);
    }

    [Fact]
    public void ARespawnTimerFromBeforeARestartSpawnsNothing()
    {
        var game = new Driver();
        // The ship dies, which starts a respawn timer, and then the run is restarted before that
        // timer ends.
        game.HitShip(game.KeepOneRock(new Vector2(60, 60)));
        game.Tap(Godot.Key.Escape);
        game.Click("PauseMenu/Root/Panel/Buttons/Restart");
        var away = new Vector2(100, 500);
        game.Player.GlobalPosition = away;

        // 130 frames is longer than the 125-frame respawn seen in LoseALife, so if the old timer
        // still acted, it would move the ship back to the centre.
        game.Frames(130);

        Assert.Equal(away, game.Player.GlobalPosition);
    }

    [Fact]
    public void PauseStaysOutOfTheWayOfAnUpgradeChoice()
    {
        var game = new Driver();
        game.Tap(Godot.Key.Escape);
        // The XP arrives while the game is already paused, with exactly 28, one level-up.
        game.Game.NotifyXpCollected(28);
        game.Frames(1);

        // Resume closes the pause menu but leaves the game paused under the upgrade menu.
        game.Click("PauseMenu/Root/Panel/Buttons/Resume");
        Assert.True(game.Tree.Paused);
        Assert.Contains("LEVEL UP", game.Screen);

        game.Tap(Godot.Key.Escape);
        Assert.DoesNotContain("PAUSED", game.Screen);
        // With an upgrade choice open, Escape does not open the pause menu.
        Assert.True(game.Game.IsSelectingUpgrade);
    }

    [Fact]
    public void UpgradeMenuIgnoresKeysPastItsCardsAndWraps()
    {
        var game = new Driver();
        var menu = game.Game.GetNode<UpgradeMenu>("UpgradeMenu");
        var chosen = new List<int>();
        menu.UpgradeChosen += chosen.Add;
        // Only two cards are shown, each at 0 stacks.
        menu.Present(UpgradeCatalog.CreateDefault().Upgrades.Take(2).ToList(), _ => 0);

        // Key3 names a third card that is not there, so nothing is chosen.
        game.Tap(Godot.Key.Key3);
        Assert.Empty(chosen);
        // Left from the first card wraps to the last, so Enter chooses index 1.
        game.Tap(Godot.Key.Left);
        game.Tap(Godot.Key.Enter);
        Assert.Equal(new[] { 1 }, chosen);
    }

    [Fact]
    public void EveryHitTakesAHitPointAndARockScoresOnce()
    {
        var game = new Driver();
        var rock = game.Rocks.First();
        rock.TakeHit(0);
        rock.TakeHit(-2);
        // Two hits with zero or negative damage do not break a Large rock, so nothing is scored
        // yet.
        Assert.Equal(0, game.Game.Score);

        rock.TakeHit(0);
        rock.TakeHit(1);
        // After two more hits the rock has scored 20, the Large value, exactly once.
        Assert.Equal(20, game.Game.Score);
    }

    [Fact]
    public void PickupsArePulledOnlyWithinTheAttractorRange()
    {
        var game = new Driver();
        var start = game.Centre + new Vector2(150, 0);
        // The pickup is 150 px from the ship, beyond pickup range without the Attractor, so it
        // stays put.
        var pickup = game.DropPickup(5, start);
        game.Frames(1);
        Assert.Equal(start, pickup.GlobalPosition);

        game.Player.Loadout.MagnetStacks = 1;
        game.Frames(1);
        // One MagnetStacks gives a radius of 165, which reaches 150, so within one frame the
        // pickup is pulled closer.
        Assert.True(pickup.GlobalPosition.DistanceTo(game.Centre) < 150);
    }

    [Fact]
    public void MenuInputRejectsEchoesAndUnknownActions()
    {
        var enter = new InputEventKey { Keycode = Godot.Key.Enter, Pressed = true };
        Assert.True(MenuInput.IsConfirm(enter));
        // An echoed key repeat of Enter does not count as a confirm.
        Assert.False(MenuInput.IsConfirm(new InputEventKey { Keycode = Godot.Key.Enter, Pressed = true, Echo = true }));
        // An action name that is not defined returns false.
        Assert.False(MenuInput.IsActionPressed(enter, "no_such_action"));
    }
}
