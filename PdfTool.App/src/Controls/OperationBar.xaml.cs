/*
 * Code-behind for a control whose action caption and command come from the ActionText and
 * ActionCommand dependency properties, so each page binding it supplies its own action. The CLR
 * properties only wrap GetValue and SetValue, and the constructor loads the markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PdfTool.App.Controls;

/// <summary>Source, pages, output, the action and its result, for a tool that works on one PDF.</summary>
public partial class OperationBar : UserControl
{
    public static readonly DependencyProperty ActionTextProperty = DependencyProperty.Register(
        nameof(ActionText), typeof(string), typeof(OperationBar));

    public static readonly DependencyProperty ActionCommandProperty = DependencyProperty.Register(
        nameof(ActionCommand), typeof(ICommand), typeof(OperationBar));

    public OperationBar() => InitializeComponent();

    public string? ActionText
    {
        get => (string?)GetValue(ActionTextProperty);
        set => SetValue(ActionTextProperty, value);
    }

    public ICommand? ActionCommand
    {
        get => (ICommand?)GetValue(ActionCommandProperty);
        set => SetValue(ActionCommandProperty, value);
    }
}
