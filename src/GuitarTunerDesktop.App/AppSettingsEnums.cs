/*
 * Choices for the colour theme and the guided advance behaviour, stored in AppSettings.
 */
namespace GuitarTunerDesktop.App;

public enum AppTheme
{
    BlackOnWhite,
    WhiteOnBlack,
    BlueOnYellow,
    YellowOnBlack,
}

public enum AdvanceBehavior
{
    Manual,
    AutoOnLock,
    AutoOnConfirm,
}
