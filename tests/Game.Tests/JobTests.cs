/*
 * Each test builds a fresh Driver, which starts the game the way the program does, then plays one
 * job through keys, clicks or direct calls and reads the result back from the shown texts and node
 * state. The tests share no state, because every Driver owns its own tree. Frame counts in the
 * assertions assume 60 frames per second, so time limits in seconds become frame counts. Most
 * tests call KeepOneRock first, so that no other rock drifts into the ship or the bullets.
 */
using System.Linq;
using Godot;
using Xunit;

namespace Groids.Tests;

/// <summary>One short test for each of the game's jobs, played through the program's own start.</summary>
public class JobTests
{
    [Fact]
    public void StartARun()
    {
        var game = new Driver();

        // Superset only requires these texts to be present, so other shown labels do not break it;
        // "0/28" is the XP bar at level 1, showing 0 of the 28 points needed.
        Assert.Superset(new[] { "SCORE  0000", "LIVES  3", "WAVE  1", "LV  1", "0/28" }.ToHashSet(), game.Screen.ToHashSet());
        Assert.Equal(game.Centre, game.Player.GlobalPosition);
        Assert.True(game.Player.IsInvulnerable);
        Assert.Equal(4, game.Rocks.Count(rock => rock.Name.ToString() == "LargeAsteroid"));
        // The opening wave must spawn at least 150 px from the ship's start at the centre, and
        // every rock must sit on a screen edge (x 0 or 1152, y 0 or 648).
        Assert.All(game.Rocks, rock => Assert.True(rock.GlobalPosition.DistanceTo(game.Centre) >= 150));
        Assert.All(game.Rocks, rock => Assert.True(rock.GlobalPosition.X is 0 or 1152 || rock.GlobalPosition.Y is 0 or 648));
    }

    [Fact]
    public void Fly()
    {
        var game = new Driver();
        game.KeepOneRock(new Vector2(60, 600));
        game.Tap(Godot.Key.Right, 15);
        // Holding Right for 15 frames at 4.2 rad/s gives 4.2 × 15 / 60 = 1.05 rad, checked to
        // three decimal places.
        Assert.Equal(4.2f * 15 / 60, game.Player.Rotation, 3);

        game.Key(Godot.Key.Up, true);
        // 90 frames of thrust is long enough to reach the speed cap, so the next check finds
        // exactly 420 and not some partial speed.
        game.Frames(90);
        Assert.True(game.Player.GetNode<Polygon2D>("Flame").Visible);
        game.Key(Godot.Key.Up, false);
        var velocity = game.Player.Velocity;
        Assert.Equal(420f, velocity.Length(), 1);
        // The velocity must point along Forward, so thrust pushes only in the direction the ship
        // faces.
        Assert.Equal(0f, velocity.Normalized().DistanceTo(game.Player.Forward), 3);

        // There is no drag, and the ship wraps around the screen's edges.
        game.Frames(20);
        Assert.Equal(velocity, game.Player.Velocity);
        game.Player.GlobalPosition = new Vector2(1150, 646);
        game.Player.Velocity = new Vector2(300, 300);
        game.Frames(1);
        // From (1150, 646), moving 300 px/s on each axis for one frame (5 px) passes both far
        // edges, so the ship must reappear near the top-left corner.
        Assert.True(game.Player.GlobalPosition.X < 10 && game.Player.GlobalPosition.Y < 10);
    }

    [Fact]
    public void Shoot()
    {
        var game = new Driver();
        game.KeepOneRock(new Vector2(60, 60));
        game.Key(Godot.Key.Space, true);
        game.Frames(1);
        var first = game.World.GetChildren().OfType<Bullet>().Single();
        // The ship starts at the centre facing up, so the first bullet appears 18 px above it, at
        // y 324 − 18 = 306.
        Assert.Equal(new Vector2(576, 306), first.GlobalPosition);
        Assert.Equal(560f, first.Velocity.Length(), 1);

        // One shot every 0.22 s, and no more than 4 bullets live at once.
        game.Frames(13);
        // 13 more frames (about 0.217 s) is still under the 0.22 s cooldown, so the first frame
        // after that adds the second bullet.
        Assert.Single(game.World.GetChildren().OfType<Bullet>());
        game.Frames(1);
        Assert.Equal(2, game.World.GetChildren().OfType<Bullet>().Count());
        game.Frames(50);
        game.Key(Godot.Key.Space, false);
        // Holding fire for 50 more frames would allow many more shots, so a count of exactly 4
        // shows the live-bullet limit.
        Assert.Equal(4, game.World.GetChildren().OfType<Bullet>().Count());

        // A bullet lives 1.15 s.
        game.Frames(4);
        // 69 frames have passed in all (1 + 13 + 1 + 50 + 4), about 1.15 s, and the first bullet
        // still exists; by 72 frames it has been freed.
        Assert.True(GodotObject.IsInstanceValid(first));
        game.Frames(3);
        Assert.False(GodotObject.IsInstanceValid(first));
    }

    [Fact]
    public void BreakRocks()
    {
        var game = new Driver();
        var rock = game.KeepOneRock(new Vector2(576, 200));
        bool flashed = false;
        game.Key(Godot.Key.Space, true);
        // The loop stops at the first score, or after 60 frames. Each frame it checks whether the
        // rock's green channel has dropped, which is the hit flash.
        for (int i = 0; i < 60 && game.Game.Score == 0; i++)
        {
            game.Frames(1);
            flashed |= rock.GetNode<Polygon2D>("Visual").Modulate.G < 1;
        }
        game.Key(Godot.Key.Space, false);

        Assert.True(flashed);
        Assert.Contains("SCORE  0020", game.Screen);
        // A Large rock, which scores 20, splits into two Medium rocks and drops one pickup worth
        // 18 XP.
        Assert.Equal(new[] { AsteroidSize.Medium, AsteroidSize.Medium }, game.Rocks.Select(r => r.Size));
        Assert.Equal(18, game.World.GetChildren().OfType<XpPickup>().Single().Amount);
    }

    [Fact]
    public void ClearAWave()
    {
        var game = new Driver();
        // Bounded, as 4 Large rocks break in three rounds.
        for (int round = 0; round < 3; round++)
        {
            // TakeHit(3) is enough to break a rock of any size, so each round breaks every rock in
            // play. This is 4 Large, then their 8 Medium, then their 16 Small.
            foreach (var rock in game.Rocks) rock.TakeHit(3);
        }
        game.Frames(1);

        Assert.Equal(2, game.Game.Wave);
        Assert.Contains("WAVE  2", game.Screen);
        // 4 Large at 20, 8 Medium at 50 and 16 Small at 100 give 80 + 400 + 1600 = 2080.
        Assert.Equal(4 * 20 + 8 * 50 + 16 * 100, game.Game.Score);
        // Wave 2 spawns one more Large rock than wave 1's four.
        Assert.Equal(5, game.Rocks.Count(rock => rock.Size == AsteroidSize.Large));
    }

    [Fact]
    public void CollectXpAndLevelUp()
    {
        var game = new Driver();
        // The pickup is dropped 20 px from the ship at the centre, close enough to be collected
        // within one frame.
        game.DropPickup(20, game.Centre + new Vector2(20, 0));
        game.Frames(1);
        Assert.Contains("20/28", game.Screen);

        // 8 finishes level 1 (28), 40 fills level 2, and 3 is left over toward level 3's 52, so
        // two level-ups are pending.
        game.DropPickup(8 + 40 + 3, game.Centre + new Vector2(25, 0));
        game.Frames(1);

        Assert.True(game.Tree.Paused);
        Assert.Contains("LEVEL UP", game.Screen);
        Assert.Contains("LV  3", game.Screen);
        Assert.Contains("3/52", game.Screen);
        // Three cards each show a rank starting at 1, and the keys 1, 2 and 3 appear as the card
        // labels.
        Assert.Equal(3, game.Screen.Count(text => text.StartsWith("RANK  1/")));
        Assert.Superset(new[] { "1", "2", "3" }.ToHashSet(), game.Screen.ToHashSet());
    }

    [Fact]
    public void ChooseAnUpgrade()
    {
        var game = new Driver();
        // 28 + 40 XP is exactly two level-ups, so a choice is still pending after the first pick.
        game.DropPickup(28 + 40, game.Centre);
        game.Frames(1);

        // A second pending level-up shows a new menu at once.
        game.Tap(Godot.Key.Key1);
        Assert.True(game.Tree.Paused);
        Assert.Contains("LEVEL UP", game.Screen);

        game.Click("UpgradeMenu/Root/Panel/Cards/Card2");
        Assert.False(game.Tree.Paused);
        Assert.DoesNotContain("LEVEL UP", game.Screen);
        Assert.Equal(2, System.Enum.GetValues<UpgradeId>().Sum(id => game.Player.Loadout.GetStack(id)));

        // A level-up still pending when the last pick leaves nothing to offer closes the menu too.
        game.Game.Catalog = new UpgradeCatalog { Upgrades = { new UpgradeDefinition(UpgradeId.Magnet, "Attractor", "", 1) } };
        game.DropPickup(52 + 64, game.Centre);
        game.Frames(1);
        game.Tap(Godot.Key.Key1);
        Assert.False(game.Tree.Paused);
        Assert.DoesNotContain("LEVEL UP", game.Screen);
    }

    [Fact]
    public void LoseALife()
    {
        var game = new Driver();
        var rock = game.KeepOneRock(new Vector2(60, 60));
        game.Player.GlobalPosition = new Vector2(300, 300);
        // The rock is parked far away, and the ship is moved to (300, 300) first, so that the
        // respawn at the centre can be seen.
        game.HitShip(rock);

        Assert.Contains("LIVES  2", game.Screen);
        Assert.False(game.Player.IsAlive);
        Assert.False(game.Player.IsShown());
        // The ship is still dead after 100 frames and alive after 125, which brackets the respawn
        // delay. It comes back invulnerable at the centre.
        game.Frames(100);
        Assert.False(game.Player.IsAlive);
        game.Frames(25);
        Assert.True(game.Player.IsAlive);
        Assert.True(game.Player.IsInvulnerable);
        Assert.Equal(game.Centre, game.Player.GlobalPosition);
    }

    [Fact]
    public void GameOverAndRestart()
    {
        var game = new Driver();
        var rock = game.KeepOneRock(new Vector2(60, 60));
        var pickup = game.DropPickup(5, new Vector2(100, 500));
        // A FireRateStacks upgrade is set so that the restart can be shown to reset the loadout to
        // zero.
        game.Player.Loadout.FireRateStacks = 2;
        // HitShip waits out invulnerability each time, so each of the three hits costs one of the
        // three starting lives.
        for (int i = 0; i < 3; i++) game.HitShip(rock);
        Assert.True(game.Game.IsGameOver);
        Assert.True(game.GameOverShown);

        // After game over the pause menu has no run to resume.
        game.Tap(Godot.Key.Escape);
        Assert.Contains("GAME OVER", game.Screen);
        Assert.DoesNotContain("RESUME", game.Screen);
        // The second Escape closes the pause menu, so that R reaches the game-over restart.
        game.Tap(Godot.Key.Escape);

        game.Tap(Godot.Key.R);
        Assert.Superset(new[] { "SCORE  0000", "LIVES  3", "WAVE  1", "LV  1" }.ToHashSet(), game.Screen.ToHashSet());
        Assert.False(game.GameOverShown);
        Assert.False(GodotObject.IsInstanceValid(rock));
        Assert.False(GodotObject.IsInstanceValid(pickup));
        Assert.Equal(4, game.Rocks.Count);
        Assert.Equal(0, game.Player.Loadout.FireRateStacks);
    }

    [Fact]
    public void Pause()
    {
        var game = new Driver();
        var rock = game.Rocks[0];
        game.Tap(Godot.Key.Escape);
        Assert.Superset(new[] { "PAUSED", "RESUME", "RESTART", "QUIT" }.ToHashSet(), game.Screen.ToHashSet());
        var frozen = rock.GlobalPosition;
        game.Frames(10);
        // While paused, the rock does not move over 10 frames.
        Assert.Equal(frozen, rock.GlobalPosition);

        game.Tap(Godot.Key.Escape);
        Assert.False(game.Tree.Paused);
        Assert.DoesNotContain("PAUSED", game.Screen);

        // Down and Enter pick Restart, a fresh run.
        game.Tap(Godot.Key.P);
        // P also opens the pause menu. Selection starts on Resume, so one Down selects Restart.
        game.Tap(Godot.Key.Down);
        game.Tap(Godot.Key.Enter);
        Assert.False(game.Tree.Paused);
        Assert.False(GodotObject.IsInstanceValid(rock));

        // Up wraps from Resume to Quit.
        game.Tap(Godot.Key.P);
        game.Tap(Godot.Key.Up);
        game.Tap(Godot.Key.Enter);
        Assert.True(game.Tree.QuitRequested);
    }
}
