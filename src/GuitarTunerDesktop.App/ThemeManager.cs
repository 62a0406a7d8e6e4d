/*
 * Replaces entries under fixed keys in the application resource dictionary, so any element that
 * refers to those keys by dynamic resource reference follows the new colours or font size.
 */
using System.Windows;
using System.Windows.Media;

namespace GuitarTunerDesktop.App;

/// <summary>
/// Applies a theme by replacing the application's background and foreground brushes.
/// </summary>
public static class ThemeManager
{
    public static void Apply(AppTheme theme)
    {
        // The default arm covers BlackOnWhite and any undefined value.
        var (background, foreground) = theme switch
        {
            AppTheme.WhiteOnBlack => (Colors.Black, Colors.White),
            AppTheme.BlueOnYellow => (Color.FromRgb(0xFF, 0xFF, 0x00),
                                      Color.FromRgb(0x00, 0x00, 0xA0)),
            AppTheme.YellowOnBlack => (Colors.Black, Color.FromRgb(0xFF, 0xFF, 0x00)),
            _ => (Colors.White, Colors.Black),
        };

        var resources = Application.Current.Resources;
        // Each call stores a new brush in the entry rather than changing the old one.
        resources["AppBackgroundBrush"] = new SolidColorBrush(background);
        resources["AppForegroundBrush"] = new SolidColorBrush(foreground);
    }

    public static void ApplyFontSize(double pointSize)
    {
        Application.Current.Resources["AppFontSize"] = pointSize;
    }
}
