/*
 * A titled text note tied to a list of GeoPoint values, with a colour whose every change is
 * broadcast to subscribers.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Windows.Media;
using SolviZa;
using Color = System.Windows.Media.Color;
using iXProcess.JsonConverters;

namespace iXProcess.Project;

[JsonConverter(typeof(GeoCommentJsonConverter))]
internal class GeoComment
{
    /// <summary>
    /// Defaults to pure green until a colour is assigned.
    /// </summary>
    private Color _color = Color.FromRgb(0, 255, 0);

    public GeoComment()
    {
    }

    public GeoComment(int id, List<GeoPoint> points)
    {
        Id = id;
        // Stores the caller's list itself, so later edits to that list show here.
        GeoPoints = points;
    }

    public int Id { get; private set; }
    public string Title { get; set; }
    public string Comment { get; set; }
    public List<GeoPoint> GeoPoints { get; private set; }

    public Color Color
    {
        get => _color;
        set
        {
            _color = value;
            // Fires on every set, even when the new colour equals the old one.
            OnColorChanged?.Invoke(_color);
        }
    }

    public event Action<Color> OnColorChanged;
}
