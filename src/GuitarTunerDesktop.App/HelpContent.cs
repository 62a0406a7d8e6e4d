/*
 * Holds the Help window's topics as constant strings and assembles them once into an ordered,
 * read-only list of titled sections. Build fixes both which topics exist and the order the list
 * shows them in. Sections runs Build during static initialization and keeps that single result.
 * Each body separates paragraphs with a blank line ("\n\n") and has no other line breaks, which is
 * what the Help window splits on before joining each paragraph onto one line.
 */
using System.Collections.Generic;
using System.Linq;
using GuitarTunerDesktop.Core;

namespace GuitarTunerDesktop.App;

/// <summary>
/// The Help window's onboarding text, kept as plain strings in one place.
/// </summary>
public static class HelpContent
{
    /// <summary>
    /// Every section takes the default level 0, so none is indented. Giving one a higher level
    /// shifts it right by 22 units per level.
    /// </summary>
    private static List<HelpSection> Build() => new()
    {
        new HelpSection("Getting started", GettingStartedBody),
        new HelpSection("Chromatic tuning", ChromaticBody),
        new HelpSection("Speech and audio cues", FeedbackBody),
        new HelpSection("Reference pitch and tolerance", PitchToleranceBody),
        new HelpSection("Sound input", SoundInputBody),
        new HelpSection("Accessibility", AccessibilityBody),
        new HelpSection("Keyboard shortcuts", ShortcutsBody),
    };

    /// <summary>
    /// This works even though the body constants are declared below, because const strings are
    /// compile-time values. Static readonly fields placed below this line would still be null when
    /// Build runs.
    /// </summary>
    public static IReadOnlyList<HelpSection> Sections { get; } = Build();

    /// <summary>
    /// Adjacent literals are joined with + into one constant. Only an explicit "\n\n" marks a
    /// paragraph break, so splitting a long sentence across literals adds no break.
    /// </summary>
    private const string GettingStartedBody =
        "Welcome to Centsability. It listens to your instrument through a microphone or audio interface and tells you, note by note, how you're tuned — the note it hears and whether you're flat, sharp, or in tune — by speech, by audio cues, or both.\n\n" +
        "To start, connect your instrument or microphone. Centsability listens to your default Windows recording device, so often there's nothing to set up. The first time you run it, a short message asks you to allow microphone access if " +
        "Windows prompts you — choose Yes. If you ever get no detection, the cause is usually a blocked mic: in Windows Settings, under Privacy and security, then Microphone, turn on both " +
        "\"Microphone access\" and \"Let desktop apps access your microphone.\"\n\n" +
        "You'll know it's working when the status reads \"Listening, play a note.\" To stop without closing the app, press Pause tuning or Ctrl+Space, and again to resume. Open Settings with the " +
        "Settings button or Ctrl+Comma to change how Centsability sounds and looks — every change takes effect immediately.";

    /// <summary>
    /// The 440 hertz default stated here matches the initializer of AppSettings.ReferenceA4, so
    /// changing one means changing the other.
    /// </summary>
    private const string ChromaticBody =
        "Chromatic tuning is the default mode, and it's all of the Standard edition. You don't pick a string or a tuning — just play, and Centsability names whatever note it hears and tells you how far off you are. That " +
        "makes it work for any instrument in any tuning.\n\n" +
        "It never changes your sound — it only listens. From the pitch you play, it works out which note you're closest to, takes that to be the one you're aiming for, and tells you how many cents flat or sharp of it you are. " +
        "A cent is one hundredth of the step between two neighbouring notes.\n\n" +
        "Because it goes by whichever note is nearest, get your string into the ballpark first — roughly the right note in the right octave — and it will guide you in from there. If you cross the halfway point toward a neighbour, " +
        "it just names that note instead: tuning up from E2 toward F2, it reads E2 more and more sharp until halfway, then starts naming F2. \"In tune\" means you're within your chosen tolerance of the note it's reading.\n\n" +
        "The octave numbers use scientific pitch notation, where middle C is C4 and the A above it is A4. On that system a guitar's low string is E2 and a four-string bass's low string is E1. That A4 is 440 hertz by default, " +
        "but you can change the reference pitch (see Reference pitch and tolerance), and every note shifts with it. If you're used to a convention that calls middle C \"C3\" or \"C5,\" just keep in mind that here it's C4.";

    /// <summary>
    /// The two speech styles and the announcement interval described here correspond to the
    /// SpeechMode and AnnouncementInterval settings. AnnouncementInterval starts at 1.0 in
    /// AppSettings.
    /// </summary>
    private const string FeedbackBody =
        "Centsability shows your tuning three ways: on screen, by speech, and by audio cues. The on-screen display is always there — a large, high-contrast reading of the note name and how many cents off you are, in your chosen theme. Speech and audio " +
        "cues you turn on however you like under Settings, on the Feedback tab: speech and audio cues, speech only, audio cues only, or none.\n\n" +
        "Speech announces the note and how far off you are. Audio cues are a pattern of beeps — lower beeps mean flat, higher beeps mean sharp, they speed up as you close in, and a chime marks in tune — so you can tune with no speech at all. Many players keep both on and tune by the cues, using the spoken note as confirmation.\n\n" +
        "Speech style sets the cadence. Announce continuously speaks as you play; Announce only changes speaks a settled reading when its note, or whether you're flat, sharp, or in tune, differs from what it last said. The announcement interval controls how often it speaks while you hold a note, from quick updates to a calmer pace.";

    /// <summary>
    /// This repeats the same 440 hertz default as ChromaticBody and AppSettings.ReferenceA4.
    /// </summary>
    private const string PitchToleranceBody =
        "Two settings decide what \"in tune\" means and where the notes sit; both are in Settings.\n\n" +
        "Reference pitch, on the Tuning tab, sets the A4 the whole app tunes to — 440 hertz by default, with one-press choices for 432, 435, 440, 442, and 444 hertz. Change it and every note shifts with it.\n\n" +
        "In-tune tolerance, on the Tuning tab, is how close you have to be, in cents, before it calls you in tune. A wider tolerance is more forgiving; a narrow one is stricter. Set it to match your ear and your instrument.";

    /// <summary>
    /// Tab and control names here, such as the Tuning tab and the input threshold slider, are plain
    /// text with no link to the controls, so any rename must be copied in by hand.
    /// </summary>
    private const string SoundInputBody =
        "Input device, in Settings on the Tuning tab, picks which microphone or interface Centsability listens to. By default it follows your Windows default recording device; choose a specific one here if you'd rather.\n\n" +
        "The input threshold slider is on the main screen, measured in decibels. It sets how strong a sound has to be before the tuner reacts, so background noise doesn't set it off. If you keep hearing " +
        "\"too quiet,\" move it toward more negative values or raise your input level; if it reacts to noise when you're not playing, move it the other way.";

    /// <summary>
    /// The four themes named here are stated in prose only, and nothing checks them against the
    /// members of AppTheme.
    /// </summary>
    private const string AccessibilityBody =
        "Centsability is a fully accessible tuner. Accessibility isn't a mode you switch on, it's how the whole app works. It works with screen readers — NVDA, JAWS, and Narrator — and every control is reachable from the keyboard and properly " +
        "labeled: Tab moves between controls, arrow keys move within them, and every slider speaks its value and unit as you change it, so you're never lost.\n\n" +
        "For low vision there are four high-contrast themes — black on white, white on black, blue on yellow, and yellow on black — and an adjustable text size. Both are on the Display tab and apply instantly.\n\n" +
        "How you hear your tuning — speech, audio cues, or both — is covered under Speech and audio cues. Nothing here depends on seeing the screen.";

    /// <summary>
    /// Each shortcut is its own paragraph, so the Help window shows one shortcut per line.
    /// </summary>
    private const string ShortcutsBody =
        "F1 — Opens this Help window.\n\n" +
        "Ctrl+Comma — Opens the Settings window, where you set your theme, text size, feedback preferences, reference pitch, and input device.\n\n" +
        "Ctrl+Space — Pauses tuning if it is listening, or resumes it if it is paused. While paused the tuner stops listening and all feedback goes quiet.\n\n" +
        "Ctrl+F — Opens the feedback form at talretix.com in your default browser, with the app version, edition, and operating system already filled in.";
}

/// <summary>
/// Immutable topic record built from the primary constructor's parameters. Level feeds Indent,
/// which sets a left margin of Level times 22 and no other margins, so level 1 indents 22 and level
/// 2 indents 44.
/// </summary>
public sealed class HelpSection(string title, string body, int level = 0)
{
    public string Title { get; } = title;
    public string Body { get; } = body;
    public int Level { get; } = level;
    public System.Windows.Thickness Indent => new System.Windows.Thickness(Level * 22, 0, 0, 0);
}
