using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GuitarTunerDesktop.App;

/// <summary>
/// Plain Help window with a section list, one text block for the selected
/// section's body, and a focusable button back to the main window. Every control
/// is stock WPF, so Narrator reads it natively with no extra code.
/// </summary>
public partial class HelpWindow : Window
{
    public HelpWindow()
    {
        InitializeComponent();
        // Selecting index 0 here fires SelectionChanged, which fills the title and body before the
        // window shows.
        SectionList.ItemsSource = HelpContent.Sections;
        if (HelpContent.Sections.Count > 0)
        {
            SectionList.SelectedIndex = 0;
        }
        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Posted at Input priority so the item containers are generated before focus is attempted;
        // during Loaded they may not exist yet.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, () =>
        {
            // Land on the topics, not the Close button at the bottom of the window. Focus
            // the selected item itself as Narrator's keyboard focus, not just the
            // ListBox's internal focus.
            if (SectionList.ItemContainerGenerator.ContainerFromIndex(SectionList.SelectedIndex)
                is ListBoxItem selectedItem)
            {
                selectedItem.Focus();
                System.Windows.Input.Keyboard.Focus(selectedItem);
            }
            else
            {
                // Fallback for when no container exists, such as an empty list or an unrealised
                // item.
                SectionList.Focus();
            }
        });
    }

    private void SectionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (SectionList.SelectedItem is HelpSection section)
        {
            TitleText.Text = section.Title;
            // The title is set first because the body box takes its accessible name from
            // TitleText.
            BodyText.Text = BuildBodyText(section.Body);
            // Put the caret and scroll at the top, so what reads first is the start
            // of the section rather than wherever the body text happens to end.
            BodyText.CaretIndex = 0;
            BodyText.ScrollToHome();
        }
    }

    // Split the body on blank-line paragraph breaks and join each paragraph's
    // wrapped source lines into one unbroken line, so it reads as one paragraph
    // and a screen reader doesn't pause at the wrapped source lines.
    private static string BuildBodyText(string body)
    {
        var paragraphs = body
            .Replace("\r\n", "\n")
            .Replace("\r", "\n")
            .Split(new[] { "\n\n" }, System.StringSplitOptions.RemoveEmptyEntries)
            .Select(p => p.Replace("\n", " ").Trim())
            .Where(p => p.Length > 0);
        // Paragraphs are joined with one CRLF, so the box shows no blank lines between them.
        return string.Join("\r\n", paragraphs);
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
