using Godot;

namespace Groids;

public partial class PauseMenu : CanvasLayer
{
    [Signal]
    public delegate void ResumeRequestedEventHandler();

    [Signal]
    public delegate void RestartRequestedEventHandler();

    [Signal]
    public delegate void QuitRequestedEventHandler();

    // Resume comes first, so that index 0 is the button that game over hides.
    private static readonly string[] ButtonNames = { "Resume", "Restart", "Quit" };

    private Label _title = null!;
    private readonly Button[] _buttons = new Button[ButtonNames.Length];
    private int _selectedIndex;

    public bool IsOpen { get; private set; }

    public override void _Ready()
    {
        // Runs while the tree is paused, so the menu takes input during the pause it opens in.
        ProcessMode = ProcessModeEnum.Always;
        // Above the upgrade menu's layer 20, so the pause menu is never drawn under it.
        Layer = 30;
        _title = GetNode<Label>("Root/Panel/Title");
        for (var i = 0; i < _buttons.Length; i++)
        {
            // Copied per iteration so each lambda captures its own button index rather than the
            // loop variable.
            var index = i;
            _buttons[i] = GetNode<Button>($"Root/Panel/Buttons/{ButtonNames[i]}");
            _buttons[i].Text = ButtonNames[i].ToUpperInvariant();
            MenuStyles.Apply(_buttons[i]);
            _buttons[i].Pressed += () => OnButtonPressed(index);
            _buttons[i].MouseEntered += () => SelectIndex(index);
        }

        HideMenu();
    }

    public override void _Input(InputEvent @event)
    {
        // A hidden menu must not consume arrow or confirm keys; cancel is left to GameManager,
        // which toggles the menu with it.
        if (!Visible)
            return;

        var step = MenuInput.VerticalStep(@event);
        if (step != 0)
        {
            // Steps over hidden buttons, wrapping both ways, so after game over Resume is skipped.
            var index = _selectedIndex;
            do
            {
                index = Mathf.PosMod(index + step, _buttons.Length);
            } while (!_buttons[index].Visible);
            SelectIndex(index);
            GetViewport().SetInputAsHandled();
            return;
        }

        if (MenuInput.IsConfirm(@event))
        {
            OnButtonPressed(_selectedIndex);
            GetViewport().SetInputAsHandled();
        }
    }

    public void Open(bool gameOver)
    {
        // After game over there is no run to resume, so only Restart and Quit are offered.
        _title.Text = gameOver ? "GAME OVER" : "PAUSED";
        _buttons[0].Visible = !gameOver;
        Visible = true;
        IsOpen = true;
        _selectedIndex = gameOver ? 1 : 0;
        RefreshHighlight();
    }

    public void HideMenu()
    {
        Visible = false;
        IsOpen = false;
        _selectedIndex = 0;
    }

    private void SelectIndex(int index)
    {
        if (index < 0 || index >= _buttons.Length || !_buttons[index].Visible)
            return;
        _selectedIndex = index;
        RefreshHighlight();
    }

    private void RefreshHighlight()
    {
        for (var i = 0; i < _buttons.Length; i++)
            MenuStyles.SetSelected(_buttons[i], i == _selectedIndex);

        // Focus follows the keyboard selection so mouse and keys stay in step.
        _buttons[_selectedIndex].GrabFocus();
    }

    private void OnButtonPressed(int index)
    {
        // Guards against presses after the menu hides or on the hidden Resume button.
        if (!Visible || !_buttons[index].Visible)
            return;
        SelectIndex(index);
        switch (index)
        {
            case 0:
                EmitSignal(SignalName.ResumeRequested);
                break;
            case 1:
                EmitSignal(SignalName.RestartRequested);
                break;
            default:
                EmitSignal(SignalName.QuitRequested);
                break;
        }
    }
}
