// Written by hand for the Godot engine stand-in: what Godot's C# source generators would add to the
// game's classes. Each [Signal] delegate XEventHandler gets an event X and a SignalName.X, and
// GameManager gets the MethodName entries that it passes to CallDeferred.
using Godot;

namespace Groids;

public partial class GameManager
{
    public event ScoreChangedEventHandler? ScoreChanged;
    public event LivesChangedEventHandler? LivesChanged;
    public event WaveChangedEventHandler? WaveChanged;
    public event GameOverChangedEventHandler? GameOverChanged;
    public event XpChangedEventHandler? XpChanged;

    public static class SignalName
    {
        public static readonly StringName ScoreChanged = "ScoreChanged";
        public static readonly StringName LivesChanged = "LivesChanged";
        public static readonly StringName WaveChanged = "WaveChanged";
        public static readonly StringName GameOverChanged = "GameOverChanged";
        public static readonly StringName XpChanged = "XpChanged";
    }

    public static class MethodName
    {
        public static readonly StringName CheckWaveClear = "CheckWaveClear";
        public static readonly StringName OpenUpgradeMenuIfNeeded = "OpenUpgradeMenuIfNeeded";
    }
}

public partial class Player
{
    public event DiedEventHandler? Died;

    public static class SignalName
    {
        public static readonly StringName Died = "Died";
    }
}

public partial class UpgradeMenu
{
    public event UpgradeChosenEventHandler? UpgradeChosen;

    public static class SignalName
    {
        public static readonly StringName UpgradeChosen = "UpgradeChosen";
    }
}

public partial class PauseMenu
{
    public event ResumeRequestedEventHandler? ResumeRequested;
    public event RestartRequestedEventHandler? RestartRequested;
    public event QuitRequestedEventHandler? QuitRequested;

    public static class SignalName
    {
        public static readonly StringName ResumeRequested = "ResumeRequested";
        public static readonly StringName RestartRequested = "RestartRequested";
        public static readonly StringName QuitRequested = "QuitRequested";
    }
}
