/*
 * Holds plain data objects for main-window menus and tabs. WindowsObjects and TagObject carry
 * display text; TagObject adds a tag, a key and the kind of menu action. TabItem wraps a tab's
 * content view model with a header, an enable flag and a fixed group, and passes visibility
 * changes on to that content.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Caliburn.Micro;

using iXProcess.UiInfo;
using iXProcess.UiSettings.DataObjectSettings;

using DalveRix.DataEvents;
using DalveRix.DataObjects;
using DalveRix.Logging;

using P1WindowsFoundation;
using P1WindowsFoundation.Window;

namespace iXProcess.UiMainWindow
{
	//*************************************************************************

	class WindowsObjects
	{
		public string Title { get; set; }
		public string ToolTip { get; set; }
	}

	//*************************************************************************

	internal class TagObject
	{
		public enum MenuType
		{
			SetTag,
			ClearTag,

			SelectTag,
			SelectNotTag,

			ExcludeTag,
			ExcludeNotTag,

			AddTag
		}

		public string Title { get; set; }
		public string ToolTip { get; set; }

		public string Tag { get; set; }
		public string Key { get; set; }
		public MenuType Type { get; set; }
	}

	//*************************************************************************

	internal class TabItem : PropertyChangedBase
	{
		private bool _isEnabled = true;

		public TabItem(TabGroup tabGroupNo)
		{
			TabGroupNo = tabGroupNo;
		}

		public string  Header   { get; set; }
		public string  ToolTip  { get; set; }
		/// <summary>
		/// Does nothing when Content is null or does not implement ITabViewModel; OnInvisible
		/// behaves the same way.
		/// </summary>
		public void OnVisible()
		{
			(Content as ITabViewModel)?.OnVisible();
		}

		public void OnInvisible()
		{
			(Content as ITabViewModel)?.OnInvisible();
		}

		/// <summary>
		/// Header, ToolTip and Content raise no change notification, so later assignments are not
		/// signalled to bindings.
		/// </summary>
		public PropertyChangedBase Content  { get; set; }

		/// <summary>
		/// Only this property notifies, through Set, so enabling or disabling a tab updates the
		/// view live.
		/// </summary>
		public bool TabEnabled
		{
			get => _isEnabled;
			set => Set(ref _isEnabled, value);
		}

		public TabGroup TabGroupNo	{ get; }
	}
}
