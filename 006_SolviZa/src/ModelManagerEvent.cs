/*
 * Event argument types for model manager notifications. Add and remove events carry the Model
 * concerned, while update, destroy and no-event leave EventModel null.
 */
using System;
using InterMAPhics;

namespace SolviZa
{
public class ModelManagerEvent : EventArgs
	{
	/// <summary>
	/// Set only by the constructor, so it stays null when the parameterless constructor is used.
	/// </summary>
	private Model eventModel;
	public Model EventModel
		{
		get { return eventModel; }
		}
	public ModelManagerEvent()
		{
		}
	public ModelManagerEvent(Model model)
		{
		eventModel = model;
		}
	}
public class AddModelEvent : ModelManagerEvent
	{
	public AddModelEvent(Model model)
	: base(model)
		{
		}
	}
public class RemoveModelEvent : ModelManagerEvent
	{
	public RemoveModelEvent(Model model)
	: base(model)
		{
		}
	}
public class DestroyModelManagerEvent : ModelManagerEvent
	{
	public DestroyModelManagerEvent()
		{
		}
	}
public class UpdateModelManagerEvent : ModelManagerEvent
	{
	public UpdateModelManagerEvent()
		{
		}
	}
public class NoEvent : ModelManagerEvent
	{
	public NoEvent()
		{
		}
	}
}
