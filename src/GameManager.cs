/*
 * Runs a Godot asteroid-shooter session. _Ready resolves scenes and the catalog, wires the menu
 * and progression events, then calls StartGame, which resets run state, clears leftover nodes,
 * spawns or reuses the player and starts wave one. A destroyed asteroid adds score, drops an XP
 * pickup, splits into two smaller asteroids and queues a deferred wave-clear check. Collected XP
 * can open the upgrade menu, which pauses the tree until a choice is made. Deaths cost lives and
 * schedule a respawn through a token-checked timer, and the pause and upgrade menus share the
 * tree's pause flag.
 */
using System.Collections.Generic;
using Godot;

namespace Groids;

/// <summary>
/// Owns the gameplay loop: waves, score, lives, XP, and upgrade choices.
///
/// - Progression state lives in the Progression class.
/// - Upgrade menu presents three choices when the player levels up.
/// - Run state is exposed via Score/Lives/Wave/IsGameOver properties and
///   corresponding signals so HUD/menus stay decoupled.
/// </summary>
public partial class GameManager : Node2D
{
    [Signal] public delegate void ScoreChangedEventHandler(int score);
    [Signal] public delegate void LivesChangedEventHandler(int lives);
    [Signal] public delegate void WaveChangedEventHandler(int wave);
    [Signal] public delegate void GameOverChangedEventHandler(bool isGameOver);
    [Signal] public delegate void XpChangedEventHandler(int current, int required, int level);

    [Export] public PackedScene? PlayerScene { get; set; }
    [Export] public PackedScene? AsteroidScene { get; set; }
    [Export] public PackedScene? XpPickupScene { get; set; }
    [Export] public UpgradeCatalog? Catalog { get; set; }

    [Export] public int StartingLives { get; set; } = 3;
    [Export] public int StartingAsteroids { get; set; } = 4;
    [Export] public float RespawnDelay { get; set; } = 2.0f;
    [Export] public float SafeRadius { get; set; } = 150.0f;

    private Node2D? _world;
    private Player? _player;
    private UpgradeMenu? _upgradeMenu;
    private PauseMenu? _pauseMenu;
    private readonly Progression _progression = new();
    private readonly List<UpgradeDefinition> _offeredUpgrades = new();

    private int _score;
    private int _lives;
    private int _wave;
    /// <summary>
    /// Incremented by StartGame and by each scheduled respawn; a respawn timer captures the value
    /// and does nothing if it has changed by the time it fires.
    /// </summary>
    private int _respawnToken;
    private bool _gameOver;
    private bool _respawning;
    private bool _selectingUpgrade;

    public int Score => _score;
    public int Lives => _lives;
    public int Wave => _wave;
    public bool IsGameOver => _gameOver;
    public bool IsSelectingUpgrade => _selectingUpgrade;

    public override void _EnterTree()
    {
        AddToGroup("game");
    }

    public override void _Ready()
    {
        // This node keeps processing while the tree is paused, so cancel and restart input still
        // work; World is Pausable, so gameplay freezes under either menu.
        ProcessMode = ProcessModeEnum.Always;
        _world = GetNode<Node2D>("World");
        _world.ProcessMode = ProcessModeEnum.Pausable;

        PlayerScene ??= GD.Load<PackedScene>("res://scenes/player.tscn");
        AsteroidScene ??= GD.Load<PackedScene>("res://scenes/asteroid.tscn");
        XpPickupScene ??= GD.Load<PackedScene>("res://scenes/xp_pickup.tscn");
        Catalog ??= UpgradeCatalog.CreateDefault();
        // A catalog that is set but holds no upgrades is replaced by the default one, the same as
        // a missing catalog.
        if (Catalog.Upgrades.Count == 0)
        {
            Catalog = UpgradeCatalog.CreateDefault();
        }

        _upgradeMenu = GetNode<UpgradeMenu>("UpgradeMenu");
        _upgradeMenu.UpgradeChosen += OnUpgradeChosen;
        _pauseMenu = GetNode<PauseMenu>("PauseMenu");
        _pauseMenu.ResumeRequested += ClosePauseMenu;
        _pauseMenu.RestartRequested += OnPauseRestart;
        _pauseMenu.QuitRequested += OnPauseQuit;

        _progression.Changed += OnProgressionChanged;

        StartGame();
    }

    public override void _Process(double _delta)
    {
        // Restart is honoured only after game over and only while neither the upgrade menu nor the
        // pause menu is open.
        if (_gameOver && CanUseGameOverRestart() && Input.IsActionJustPressed("restart"))
        {
            StartGame();
        }
    }

    public override void _UnhandledInput(InputEvent @event)
    {
        if (MenuInput.IsCancel(@event))
        {
            // The event is marked handled only when the pause state actually toggled. The return
            // runs either way, so a cancel event is never also read as restart.
            if (TryTogglePause())
            {
                GetViewport().SetInputAsHandled();
            }
            return;
        }

        if (_gameOver && CanUseGameOverRestart() && @event.IsActionPressed("restart"))
        {
            StartGame();
            GetViewport().SetInputAsHandled();
        }
    }

    public void StartGame()
    {
        // Bumping the token makes any respawn timer from the previous run stale, so it cannot
        // respawn the player into this run.
        _respawnToken++;
        _score = 0;
        _lives = StartingLives;
        _wave = 0;
        _gameOver = false;
        _respawning = false;
        _selectingUpgrade = false;
        _offeredUpgrades.Clear();
        _progression.Reset();

        // Unpause first, because a restart from the pause menu arrives while the tree is paused.
        GetTree().Paused = false;
        _upgradeMenu!.HideMenu();
        _pauseMenu!.HideMenu();

        // Each node is taken out of its group as well as queued for freeing, so group counts taken
        // before the frame ends no longer include it.
        ClearGroup("asteroids");
        ClearGroup("bullets");
        ClearGroup("xp_pickups");

        // Reset existing player or create new one.
        if (_player is not null && GodotObject.IsInstanceValid(_player))
        {
            // An existing live player is reused. Its progression is cleared here, and
            // SpawnOrResetPlayer then recentres it.
            _player.ResetProgression();
        }

        SpawnOrResetPlayer();
        // _wave is 0 here, so this starts wave 1 with StartingAsteroids large asteroids.
        StartNextWave();

        EmitSignal(SignalName.ScoreChanged, _score);
        EmitSignal(SignalName.LivesChanged, _lives);
        EmitSignal(SignalName.GameOverChanged, false);
        EmitSignal(SignalName.XpChanged, _progression.Xp, _progression.XpToNext, _progression.Level);
    }

    public void NotifyAsteroidDestroyed(Asteroid asteroid)
    {
        AddScore(asteroid.PointValue);
        SpawnXpPickup(asteroid.GlobalPosition, asteroid.XpValue);

        // A Large asteroid splits into two Medium ones and a Medium into two Small ones, while a
        // Small one leaves nothing. Each child starts 12 units from the parent in a random
        // direction.
        if (asteroid.Size != AsteroidSize.Small)
        {
            var childSize = asteroid.Size == AsteroidSize.Large ? AsteroidSize.Medium : AsteroidSize.Small;
            for (int i = 0; i < 2; i++)
            {
                var offset = Vector2.FromAngle((float)GD.RandRange(0.0, Mathf.Tau)) * 12.0f;
                SpawnAsteroid(childSize, asteroid.GlobalPosition + offset);
            }
        }

        // Deferred so the asteroid group is counted after the current call chain has finished, not
        // in the middle of it.
        CallDeferred(MethodName.CheckWaveClear);
    }

    public void NotifyXpCollected(int amount)
    {
        if (_gameOver) return;
        // When Grant returns true, the menu check is deferred; OpenUpgradeMenuIfNeeded itself
        // decides from PendingLevelUps whether to show anything.
        if (_progression.Grant(amount))
        {
            CallDeferred(MethodName.OpenUpgradeMenuIfNeeded);
        }
    }

    public void AddLife()
    {
        _lives++;
        EmitSignal(SignalName.LivesChanged, _lives);
    }

    public void NotifyPlayerDied()
    {
        // Extra deaths reported while a respawn is pending, or after game over, cost no further
        // lives.
        if (_gameOver || _respawning) return;

        _lives--;
        EmitSignal(SignalName.LivesChanged, _lives);

        // With StartingLives 3, the first two deaths schedule respawns and the third reaches 0,
        // ending the game with no respawn scheduled.
        if (_lives <= 0)
        {
            _gameOver = true;
            _player?.SetControlsEnabled(false);
            EmitSignal(SignalName.GameOverChanged, true);
            return;
        }

        _respawning = true;
        _respawnToken++;
        // The local copy is captured by the lambda, so the callback compares the token at
        // scheduling time with the current one.
        int respawnToken = _respawnToken;
        GetTree().CreateTimer(RespawnDelay).Timeout += () => OnRespawnTimeout(respawnToken);
    }

    private void OnRespawnTimeout(int token)
    {
        if (token != _respawnToken || _gameOver) return;
        _respawning = false;
        SpawnOrResetPlayer();
    }

    private void SpawnOrResetPlayer()
    {
        // A new player is made only when none exists or the old one was freed. Died is subscribed
        // only then, so reusing a player never adds a second handler.
        if (_player is null || !GodotObject.IsInstanceValid(_player))
        {
            _player = PlayerScene!.Instantiate<Player>();
            _world!.AddChild(_player);
            _player.Died += OnPlayerDied;
        }

        _player.Reset(GetViewport().GetVisibleRect().GetCenter());
    }

    private void OnPlayerDied()
    {
        NotifyPlayerDied();
    }

    private void StartNextWave()
    {
        _wave++;
        // Wave n spawns StartingAsteroids + n − 1 large asteroids; with the default of 4, that is
        // 4, 5, 6 and so on.
        int count = StartingAsteroids + (_wave - 1);
        for (int i = 0; i < count; i++)
        {
            SpawnAsteroid(AsteroidSize.Large, PickEdgeSpawn());
        }
        EmitSignal(SignalName.WaveChanged, _wave);
    }

    private void CheckWaveClear()
    {
        if (_gameOver) return;
        if (GetTree().GetNodesInGroup("asteroids").Count == 0)
        {
            StartNextWave();
        }
    }

    private void SpawnAsteroid(AsteroidSize size, Vector2 position)
    {
        var asteroid = AsteroidScene!.Instantiate<Asteroid>();
        _world!.AddChild(asteroid);
        // The asteroid is initialised with zero velocity, and RandomizeMotion then sets its actual
        // motion.
        asteroid.Initialize(size, position, Vector2.Zero);
        asteroid.RandomizeMotion();
    }

    private void SpawnXpPickup(Vector2 position, int amount)
    {
        // No pickup is made without a scene or for a zero or negative amount.
        if (XpPickupScene is null || amount <= 0) return;
        var pickup = XpPickupScene.Instantiate<XpPickup>();
        _world!.AddChild(pickup);
        pickup.Initialize(amount, position);
    }

    private void OpenUpgradeMenuIfNeeded()
    {
        // Prevents re-entry while a choice is already on screen, and does nothing with no pending
        // level-up or no live player.
        if (_gameOver || _selectingUpgrade) return;
        if (_progression.PendingLevelUps <= 0) return;
        if (_player is null || !GodotObject.IsInstanceValid(_player)) return;

        // The player's current stack count for each upgrade id is passed both to the choice picker
        // and to the menu display.
        var picks = Catalog!.PickChoices(3, id => _player.Loadout.GetStack(id));
        // When the catalog offers nothing, all pending level-ups are discarded so later checks do
        // not keep retrying.
        if (picks.Count == 0)
        {
            while (_progression.PendingLevelUps > 0)
            {
                _progression.ConsumePending();
            }
            return;
        }

        _selectingUpgrade = true;
        _offeredUpgrades.Clear();
        _offeredUpgrades.AddRange(picks);
        GetTree().Paused = true;
        // The offered list is kept so OnUpgradeChosen can map the menu's index back to an upgrade.
        _upgradeMenu!.Present(picks, id => _player.Loadout.GetStack(id));
    }

    private void OnUpgradeChosen(int index)
    {
        if (!_selectingUpgrade || _player is null) return;
        // The index must refer to the offer currently on screen.
        if (index < 0 || index >= _offeredUpgrades.Count) return;

        UpgradeEffects.Apply(_offeredUpgrades[index].Id, _player, this);
        _progression.ConsumePending();
        _offeredUpgrades.Clear();

        if (_progression.PendingLevelUps > 0)
        {
            // Multiple pending level-ups; show next menu immediately, or close this one below when
            // nothing is left to offer.
            _selectingUpgrade = false;
            OpenUpgradeMenuIfNeeded();
            // If another menu was presented, _selectingUpgrade is true again, so the tree stays
            // paused and the menu stays up.
            if (_selectingUpgrade) return;
        }

        _selectingUpgrade = false;
        _upgradeMenu!.HideMenu();
        GetTree().Paused = false;
    }

    private bool CanUseGameOverRestart()
    {
        return !_selectingUpgrade && !_pauseMenu!.IsOpen;
    }

    private bool TryTogglePause()
    {
        // Returns false during upgrade selection so the cancel event stays unhandled and the
        // upgrade menu keeps control.
        if (_selectingUpgrade) return false;
        if (_pauseMenu!.IsOpen)
        {
            ClosePauseMenu();
            return true;
        }

        OpenPauseMenu();
        return true;
    }

    private void OpenPauseMenu()
    {
        GetTree().Paused = true;
        // The menu receives the game-over state so it can reflect whether the run has ended.
        _pauseMenu!.Open(_gameOver);
    }

    private void ClosePauseMenu()
    {
        _pauseMenu!.HideMenu();
        // The tree stays paused if an upgrade choice is still on screen underneath the pause menu.
        if (!_selectingUpgrade)
        {
            GetTree().Paused = false;
        }
    }

    private void OnPauseRestart()
    {
        StartGame();
    }

    private void OnPauseQuit()
    {
        GetTree().Quit();
    }

    private void OnProgressionChanged(int current, int required, int level)
    {
        // Forwards every progression change through XpChanged, the same signal StartGame emits for
        // the initial values.
        EmitSignal(SignalName.XpChanged, current, required, level);
    }

    private Vector2 PickEdgeSpawn()
    {
        var rect = GetViewport().GetVisibleRect();
        var center = rect.GetCenter();
        Vector2 point = center;
        int attempts = 0;
        do
        {
            float t = (float)GD.RandRange(0.0, 1.0);
            // The integer RandRange includes both ends. Cases 0 to 2 pick the top, bottom and left
            // edges and the default picks the right edge, with t placing the point along that
            // edge.
            switch (GD.RandRange(0, 3))
            {
                case 0: point = new Vector2(rect.Position.X + t * rect.Size.X, rect.Position.Y); break;
                case 1: point = new Vector2(rect.Position.X + t * rect.Size.X, rect.End.Y); break;
                case 2: point = new Vector2(rect.Position.X, rect.Position.Y + t * rect.Size.Y); break;
                default: point = new Vector2(rect.End.X, rect.Position.Y + t * rect.Size.Y); break;
            }
            attempts++;
        } while (point.DistanceTo(center) < SafeRadius && attempts < 16);
        return point;
    }

    private void AddScore(int amount)
    {
        _score += amount;
        EmitSignal(SignalName.ScoreChanged, _score);
    }

    private void ClearGroup(string group)
    {
        foreach (var node in GetTree().GetNodesInGroup(group))
        {
            // Removing the node from the group before queuing its freeing keeps it out of any
            // group count taken earlier than the actual free.
            node.RemoveFromGroup(group);
            node.QueueFree();
        }
    }
}
