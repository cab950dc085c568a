using SolviZa;

namespace iXProcess.UiMap.Managers
{
	/// <summary>
	/// A layer the map layers manager lists by title, shows or hides, and reorders through its
	/// display object.
	/// </summary>
	interface IMapLayer
	{
		string Title { get; }

		DisplayObject DisplayObject { get; }

		bool Visibility { get; set; }
	}
}
