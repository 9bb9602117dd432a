/*
 * A level-up overlay shows up to three upgrade cards and reports the player's pick through the
 * UpgradeChosen signal. _Ready binds the fixed card nodes and starts hidden. Present fills the
 * cards from the choices and current stack counts. After that, a mouse click, hover, arrow steps,
 * number keys or confirm move the selection and fire the signal. _choiceCount and _selectedIndex
 * are the shared state. HideMenu sets them to zero, so later input and presses are ignored until
 * the next Present.
 */
using System;
using System.Collections.Generic;
using Godot;

namespace Groids;

public partial class UpgradeMenu : CanvasLayer
{
    /// <summary>
    /// The argument is a position in the list passed to Present, not an UpgradeId.
    /// </summary>
    [Signal]
    public delegate void UpgradeChosenEventHandler(int index);

    private Label _title = null!;
    private Label _hint = null!;
    private HBoxContainer _cards = null!;
    /// <summary>
    /// All five arrays share the same index, which maps to node Card{i+1}; their length of three
    /// caps how many choices can be shown.
    /// </summary>
    private readonly Button[] _buttons = new Button[3];
    private readonly Label[] _titles = new Label[3];
    private readonly Label[] _descriptions = new Label[3];
    private readonly Label[] _ranks = new Label[3];
    private readonly Label[] _keyHints = new Label[3];
    /// <summary>
    /// Zero means the menu is inactive, and every guard below uses it as the upper bound for
    /// indexes.
    /// </summary>
    private int _choiceCount;
    private int _selectedIndex;

    public override void _Ready()
    {
        // Always keeps the menu processing input while the scene tree is paused.
        ProcessMode = ProcessModeEnum.Always;
        Layer = 20;
        _title = GetNode<Label>("Root/Panel/Title");
        _hint = GetNode<Label>("Root/Panel/Hint");
        _cards = GetNode<HBoxContainer>("Root/Panel/Cards");
        for (var i = 0; i < _buttons.Length; i++)
        {
            // A per-iteration copy, so each lambda captures its own index instead of the shared
            // loop variable, which would read 3 after the loop.
            var index = i;
            _buttons[i] = _cards.GetNode<Button>($"Card{i + 1}");
            _titles[i] = _buttons[i].GetNode<Label>("Layout/Title");
            _descriptions[i] = _buttons[i].GetNode<Label>("Layout/Description");
            _ranks[i] = _buttons[i].GetNode<Label>("Layout/Rank");
            _keyHints[i] = _buttons[i].GetNode<Label>("Layout/KeyHint");
            MenuStyles.Apply(_buttons[i]);
            _buttons[i].Pressed += () => OnCardPressed(index);
            // Hovering only moves the highlight; choosing still needs a press or confirm.
            _buttons[i].MouseEntered += () => SelectIndex(index);
        }

        HideMenu();
    }

    public override void _Input(InputEvent @event)
    {
        if (!Visible || _choiceCount <= 0)
            return;

        var numberIndex = MenuInput.NumberIndex(@event);
        // Keys beyond the visible count are ignored, e.g. pressing 3 when only two choices are
        // shown.
        if (numberIndex >= 0 && numberIndex < _choiceCount)
        {
            SelectIndex(numberIndex);
            OnCardPressed(numberIndex);
            GetViewport().SetInputAsHandled();
            return;
        }

        var step = MenuInput.HorizontalStep(@event);
        if (step != 0)
        {
            // PosMod wraps around: with three choices, stepping left from 0 gives 2.
            SelectIndex(Mathf.PosMod(_selectedIndex + step, _choiceCount));
            GetViewport().SetInputAsHandled();
            return;
        }

        if (MenuInput.IsConfirm(@event))
        {
            OnCardPressed(_selectedIndex);
            GetViewport().SetInputAsHandled();
        }
    }

    public void Present(IReadOnlyList<UpgradeDefinition> choices, Func<UpgradeId, int> getStacks)
    {
        // Five choices show only the first three; zero choices leave every card hidden and input
        // ignored.
        _choiceCount = Mathf.Min(_buttons.Length, choices.Count);
        _selectedIndex = 0;
        _title.Text = "LEVEL UP";
        _hint.Text = "← →  MOVE      ENTER  CONFIRM      1 2 3  PICK";
        Visible = true;

        for (var i = 0; i < _buttons.Length; i++)
        {
            var active = i < _choiceCount;
            _buttons[i].Visible = active;
            if (!active)
                continue;

            var definition = choices[i];
            var stacks = getStacks(definition.Id);
            _titles[i].Text = definition.Title.ToUpperInvariant();
            _descriptions[i].Text = definition.Description;
            // Shows the rank the pick would reach: with 2 stacks and a max of 5, it reads "RANK
            // 3/5".
            _ranks[i].Text = $"RANK  {stacks + 1}/{definition.MaxStacks}";
            _keyHints[i].Text = $"{i + 1}";
            _buttons[i].Disabled = false;
        }

        RefreshHighlight();
    }

    public void HideMenu()
    {
        Visible = false;
        _choiceCount = 0;
        _selectedIndex = 0;
    }

    private void SelectIndex(int index)
    {
        if (index < 0 || index >= _choiceCount)
            return;
        _selectedIndex = index;
        RefreshHighlight();
    }

    private void RefreshHighlight()
    {
        for (var i = 0; i < _buttons.Length; i++)
        {
            // Hidden cards and a hidden menu never get the highlight.
            var selected = Visible && i == _selectedIndex && _buttons[i].Visible;
            MenuStyles.SetSelected(_buttons[i], selected);
            _keyHints[i].Modulate = selected ? MenuStyles.SelectedBorder : new Color(0.65f, 0.65f, 0.68f);
        }

        // Moves keyboard focus to the highlighted card so the button's own focus handling follows
        // the selection.
        if (_choiceCount > 0 && _buttons[_selectedIndex].Visible)
            _buttons[_selectedIndex].GrabFocus();
    }

    /// <summary>
    /// Emitting does not hide the menu; only HideMenu clears its visibility and counts.
    /// </summary>
    private void OnCardPressed(int index)
    {
        if (!Visible || index < 0 || index >= _choiceCount)
            return;
        SelectIndex(index);
        EmitSignal(SignalName.UpgradeChosen, index);
    }
}
