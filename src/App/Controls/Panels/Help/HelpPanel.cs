/*
 * Shows a keyboard command reference whose row of category buttons is built at construction from
 * the Category enum. A category is selected either by one of those buttons or by a key clicked on
 * the keyboard panel, and SelectCategory pushes it to that panel and updates the buttons' checked
 * state. Becoming visible resets the selection to None and claims focus from the ActionManager,
 * and hiding releases it. While focused, the panel swallows every key except the few that close it
 * or the application.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using PelreLia.App.Actions;

namespace PelreLia.App.Controls.Panels.Help;
 
internal sealed partial class HelpPanel : Panel, IPanel, ITickable, IFocus
{
    private ActionManager actionManager;
    private FunctionButton[] buttons;

    public event Action<Action> Interact;
    /// <summary>
    /// Forwards the manager to the keyboard panel, so Start must run before that panel can resolve
    /// actions.
    /// </summary>
    internal ActionManager ActionManager { get => actionManager; set { actionManager = value; pnlKeyboard.ActionManager = value; } }
    public bool RetainFocus => true;
    public bool PropagateNativeKeyDown => false;
    public Rectangle FocusRectangle => RectangleToScreen(ClientRectangle);
    string ITickable.Name => Name;

    public HelpPanel()
    {
        InitializeComponent();
        pnlKeyboard.KeyClicked += HandleKeyClicked;
        // These characters only render correctly once OnResize assigns the Fonts.FontAwesome font
        // to these labels.
        lblAbout.Text = "\uF05A";
        lblClose.Text = "\uF00D";
        AddModeButtons();
    }

    private void AddModeButtons()
    {
        var categories = (Category[])Enum.GetValues(typeof(Category));
        // The first enum value gets no button, so with five values there are four columns, each
        // 25% wide.
        int columns = categories.Length - 1;
        buttons = new FunctionButton[columns];

        SuspendLayout();
        modeLayout.SuspendLayout();
        modeLayout.ColumnCount = columns;
 
        float width = 100f / columns;

        for (int column = 0; column < columns; column++)
        {
            var category = categories[column + 1];
            var button = new FunctionButton
            {
                HighlightColour = HighlightColour,
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                Font = new System.Drawing.Font("Consolas", 10f),
                Icon = category.Icon(),
                Name = "btnCategory" + category,
                Tag = category,
                Text = category.DisplayName(),
                UseVisualStyleBackColor = false,
            };
            button.MouseUp += HandleCategoryButton;
            buttons[column] = button;
            modeLayout.Controls.Add(button);
            modeLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, width));
        }

        modeLayout.ResumeLayout(false);
        ResumeLayout(false);
    }
        
    private void ShowTooltip(object sender, PopupEventArgs e)
    {
        tooltip.BackColor = this.BackColor;
        tooltip.ForeColor = this.ForeColor;
    }
        
    private void DrawTooltip(object sender, DrawToolTipEventArgs e)
    {
        e.DrawBackground();
        e.DrawBorder();
        e.DrawText();
    }
    private void HandleCategoryButton(object sender, MouseEventArgs e)
    {
        var button = (FunctionButton)sender;
        SelectCategory((Category)button.Tag);
    }

    private void HandleKeyClicked(System.Windows.Forms.Keys key, Category category)
    {
        SelectCategory(category);
    }

    private void SelectCategory(Category category)
    {
        pnlKeyboard.Category = category;
        // Because HasFlag is used, a combined category checks every button whose flag it contains,
        // while None unchecks all of them.
        foreach (var button in buttons)
            button.Checked = category != Category.None && category.HasFlag((Category)button.Tag);
    }
        
        
    public void Start(Core core) => ActionManager = core.ActionManager;
 
    public void OnTick()
    {
    }

    protected override void OnResize(EventArgs eventargs)
    {
        base.OnResize(eventargs);
        // Below 32 pixels the fonts are left as they are. Otherwise a 400-pixel height gives
        // 20-pixel title and about glyphs and a 12-pixel close glyph.
        if (ClientSize.Height < 32)
            return;
        lblTitle.Font = new System.Drawing.Font(lblTitle.Font.FontFamily, ClientSize.Height * 0.05f, FontStyle.Regular, GraphicsUnit.Pixel);
        lblAbout.Font = new System.Drawing.Font(Fonts.FontAwesome, ClientSize.Height * 0.05f, FontStyle.Regular, GraphicsUnit.Pixel);
        lblClose.Font = new System.Drawing.Font(Fonts.FontAwesome, ClientSize.Height * 0.03f, FontStyle.Regular, GraphicsUnit.Pixel);
    }

    protected override void OnVisibleChanged(EventArgs e)
    {
        base.OnVisibleChanged(e);
        // Each show or hide starts again with no category selected.
        SelectCategory(Category.None);
        if (ActionManager == null)
            return;

        if (Visible)
            ActionManager.Focus = this;
        else
            ActionManager.UnFocus(this);
    }

    public FocusResult HandleAction(IActionContext context, IActionSource source, KeyEventArgs e, ActionState state)
    {
        // Anything not cancelled is consumed unless it is Escape, F1 or Alt+F4, which pass through
        // so the panel or the application can still close.
        if (state == ActionState.Cancel)
            return FocusResult.CancelPass;
        if (e.KeyCode != Keys.Escape
            && e.KeyCode != Keys.F1
            && (e.KeyCode != Keys.F4 || !e.Alt))
            return FocusResult.Consume;
        return FocusResult.Pass;
    }

    private void HandleAboutClicked(object sender, MouseEventArgs e)
    {
        OnInteract(Action.ShowSplash);
    }

    private void HandleCloseClicked(object sender, MouseEventArgs e)
    {
        // Hiding the panel runs OnVisibleChanged, which hands focus back to the ActionManager.
        Visible = false;
    }

    /// <summary>
    /// Subscribers to Interact receive the request, for example ShowSplash when the about glyph is
    /// clicked.
    /// </summary>
    private void OnInteract(Action action) => Interact?.Invoke(action);

    internal enum Action
    {
        ShowSplash,
    }
}
