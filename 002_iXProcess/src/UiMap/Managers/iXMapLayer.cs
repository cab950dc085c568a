/*
 * Wraps a map source, presentation or map as a layer exposing its source information, title and
 * visibility through IMapLayer. An empty or null title falls back to the source's title.
 */
using ImageEngine;
using SolviZa;

namespace iXProcess.UiMap.Managers
{
	class IXMapLayer : MapLayer, IMapLayer

	{
		public IXMapLayer(MapSource mapSource, string title = "") : base(mapSource)
		{
			SourceInformation = mapSource.SourceInformation;

			if (string.IsNullOrEmpty(title))
			{
				Title = SourceInformation.Title;
			}
			else
			{
				Title = title;
			}
		}

		public IXMapLayer(MapPresentation mapPresentation, string title = "")
		{
			SourceInformation = mapPresentation.Source.SourceInformation;

			if (string.IsNullOrEmpty(title))
			{
				Title = SourceInformation.Title;
			}
			else
			{
				Title = title;
			}

			// Unlike the MapSource overload, the presentation goes to the inherited add, not the
			// base constructor.
			add(mapPresentation);
		}

		public IXMapLayer(Map map, string title = "")
		{
			SourceInformation = map.Source.SourceInformation;

			if (string.IsNullOrEmpty(title))
			{
				Title = SourceInformation.Title;
			}
			else
			{
				Title = title;
			}

			add(map);
			// Only this constructor sets Map; the other constructors leave it null.
			Map = map;
		}

        public MapSourceInfo SourceInformation { get; }

        public Map Map { get; }

        public string Title { get; }

        public DisplayObject DisplayObject => this;

        public bool IsActive { get; set; }

		/// <summary>
		/// Forwards to the inherited Visibility.
		/// </summary>
		bool IMapLayer.Visibility
		{
			get
			{
				return Visibility;
			}
			set
			{
				Visibility = value;
			}
		}
	}
}
