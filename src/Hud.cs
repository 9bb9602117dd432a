/*
 * Shows game state on a canvas layer: on ready it looks up its labels, XP bar and game-over panel
 * under the Root node, hides the panel and subscribes to the parent GameManager's events, so each
 * event rewrites one element. The node must be a direct child of a GameManager, because GetParent
 * casts the parent to that type.
 */
using Godot;

namespace Groids;

public partial class Hud : CanvasLayer
{
    private Label _scoreLabel = null!;
    private Label _livesLabel = null!;
    private Label _waveLabel = null!;
    private Label _levelLabel = null!;
    private ProgressBar _xpBar = null!;
    private Control _gameOver = null!;

    public override void _Ready()
    {
        _scoreLabel = GetNode<Label>("Root/ScoreLabel");
        _livesLabel = GetNode<Label>("Root/LivesLabel");
        _waveLabel = GetNode<Label>("Root/WaveLabel");
        _levelLabel = GetNode<Label>("Root/LevelLabel");
        _xpBar = GetNode<ProgressBar>("Root/XpBar");
        _gameOver = GetNode<Control>("Root/GameOver");
        // Stays hidden until GameOverChanged reports true.
        _gameOver.Visible = false;
        var manager = GetParent<GameManager>();
        manager.ScoreChanged += OnScoreChanged;
        manager.LivesChanged += OnLivesChanged;
        manager.WaveChanged += OnWaveChanged;
        manager.GameOverChanged += OnGameOverChanged;
        manager.XpChanged += OnXpChanged;
    }

    /// <summary>
    /// D4 pads to at least four digits, so 42 shows as "SCORE  0042" and 12345 shows in full.
    /// </summary>
    private void OnScoreChanged(int score) => _scoreLabel.Text = $"SCORE  {score:D4}";
    private void OnLivesChanged(int lives) => _livesLabel.Text = $"LIVES  {lives}";
    private void OnWaveChanged(int wave) => _waveLabel.Text = $"WAVE  {wave}";
    private void OnGameOverChanged(bool isGameOver) => _gameOver.Visible = isGameOver;

    private void OnXpChanged(int current, int required, int level)
    {
        _levelLabel.Text = $"LV  {level}";
        // Clamped to at least 1 so that a required value of 0 or less still leaves the bar a
        // nonzero range.
        _xpBar.MaxValue = Mathf.Max(1, required);
        _xpBar.Value = current;
    }
}
