/*
 * Code-behind for a control that shows a UserMessage. Message and DismissCommand are dependency
 * properties so that markup can bind them, and the CLR properties only read and write those
 * values. The constructor loads the control's markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PdfTool.App.Services;

namespace PdfTool.App.Controls;

/// <summary>Shows a <see cref="UserMessage"/> with its open and dismiss buttons.</summary>
public partial class MessageBanner : UserControl
{
    public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
        nameof(Message), typeof(UserMessage), typeof(MessageBanner));

    public static readonly DependencyProperty DismissCommandProperty = DependencyProperty.Register(
        nameof(DismissCommand), typeof(ICommand), typeof(MessageBanner));

    public MessageBanner() => InitializeComponent();

    public UserMessage? Message
    {
        get => (UserMessage?)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    public ICommand? DismissCommand
    {
        get => (ICommand?)GetValue(DismissCommandProperty);
        set => SetValue(DismissCommandProperty, value);
    }
}
