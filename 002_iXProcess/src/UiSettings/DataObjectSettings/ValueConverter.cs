/*
 * Bundles four conversion delegates between a presentation type TP and an underlying type TU:
 * conversions in both directions, parsing TP from a string, and formatting TP as a string.
 */
namespace iXProcess.UiSettings.DataObjectSettings;

/// <summary>
/// Value converter for <see cref="DataObjectDictionaryEntry"/>
/// </summary>
/// <typeparam name="TP">presentation type</typeparam>
/// <typeparam name="TU">underlying type</typeparam>
internal class ValueConverter<TP, TU>
{
    public delegate TU              ToUnderlyingDelegate        (TP from);
    public delegate TP              ToPresentationDelegate      (TU from);

    public delegate TP              ToPresentationFromStringDelegate(string value);

    /// <summary>
    /// Under composite formatting, the default format keeps at most two decimals, e.g. 3.14159
    /// gives 3.14 and 2.0 gives 2.
    /// </summary>
    public delegate string          ToPresentationStringDelegate(TP value, string format = "{0:0.##}");

    /// <summary>
    /// These fields start out null; invoking one that was never assigned throws
    /// NullReferenceException.
    /// </summary>
    public ToPresentationDelegate   ToPresentation;
    public ToUnderlyingDelegate     ToUnderlying;

    public ToPresentationFromStringDelegate ToPresentationFromString;
    public ToPresentationStringDelegate     ToPresentationString;
}
