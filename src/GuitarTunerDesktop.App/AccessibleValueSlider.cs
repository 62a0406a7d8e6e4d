/*
 * Extends the WPF Slider with a unit and a numeric format so UI Automation clients get its value
 * as text such as "-12.5 dB". Its peer answers the Value pattern in place of RangeValue and parses
 * text set through it back into Value. When the slider reports a change, the peer raises a
 * Value-changed event with the old and new values formatted the same way.
 */
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace GuitarTunerDesktop.App;

public class AccessibleValueSlider : Slider
{
    public static readonly DependencyProperty UnitProperty =
        DependencyProperty.Register(nameof(Unit), typeof(string), typeof(AccessibleValueSlider),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty ValueFormatProperty =
        DependencyProperty.Register(nameof(ValueFormat), typeof(string), typeof(AccessibleValueSlider),
            new PropertyMetadata("0.##"));

    public string Unit
    {
        get => (string)GetValue(UnitProperty);
        set => SetValue(UnitProperty, value);
    }

    public string ValueFormat
    {
        get => (string)GetValue(ValueFormatProperty);
        set => SetValue(ValueFormatProperty, value);
    }

    /// <summary>
    /// Trim drops the joining space when Unit is empty, so a value of 3 with no unit reads "3" and
    /// not "3 ". The number uses the current culture's decimal separator.
    /// </summary>
    public string FormattedValue => (Value.ToString(ValueFormat) + " " + Unit).Trim();

    protected override AutomationPeer OnCreateAutomationPeer() => new AccessibleValueSliderPeer(this);

    /// <summary>
    /// FromElement returns only a peer that already exists, so no event is raised until an
    /// automation client has caused one to be created.
    /// </summary>
    protected override void OnValueChanged(double oldValue, double newValue)
    {
        base.OnValueChanged(oldValue, newValue);
        (UIElementAutomationPeer.FromElement(this) as AccessibleValueSliderPeer)?.RaiseValueChanged(oldValue, newValue);
    }

    internal string Format(double value) => (value.ToString(ValueFormat) + " " + Unit).Trim();
}

internal sealed class AccessibleValueSliderPeer : SliderAutomationPeer, IValueProvider
{
    private readonly AccessibleValueSlider _owner;

    public AccessibleValueSliderPeer(AccessibleValueSlider owner) : base(owner) => _owner = owner;

    /// <summary>
    /// Returning null for RangeValue leaves clients only the Value pattern, whose text carries the
    /// unit and the format.
    /// </summary>
    public override object GetPattern(PatternInterface patternInterface) => patternInterface switch
    {
        PatternInterface.Value => this,
        PatternInterface.RangeValue => null,
        _ => base.GetPattern(patternInterface)
    };

    public bool IsReadOnly => false;
    public string Value => _owner.FormattedValue;

    public void SetValue(string value)
    {
        // Keeps only digits, '.', '-' and the current culture's decimal separator and minus sign,
        // which FormattedValue writes, so "-12.5 dB" parses as -12.5, and so does "-12,5 dB" where
        // the comma is the separator; a '.' there is no group separator and leaves the value, as
        // does text with no such characters.
        var format = CultureInfo.CurrentCulture.NumberFormat;
        var digits = new string(value.Where(c => char.IsDigit(c) || c == '.' || c == '-' ||
            format.NumberDecimalSeparator.Contains(c) || format.NegativeSign.Contains(c)).ToArray());
        if (double.TryParse(digits, NumberStyles.Float, format, out var parsed))
        {
            // RangeBase coerces the parsed number into Minimum..Maximum. The resulting change runs
            // OnValueChanged, which raises the Value-changed event.
            _owner.Value = parsed;
        }
    }

    public void RaiseValueChanged(double oldValue, double newValue) =>
        RaisePropertyChangedEvent(ValuePatternIdentifiers.ValueProperty,
            _owner.Format(oldValue), _owner.Format(newValue));
}
