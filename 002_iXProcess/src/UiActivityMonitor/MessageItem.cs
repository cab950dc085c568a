/*
 * Holds one activity row for binding, keeping times in milliseconds and showing them as seconds
 * with three decimals, so a start of 1234 ms reads "1.234".
 */
using Caliburn.Micro;

namespace iXProcess.UiActivityMonitor;

class MessageItem : PropertyChangedBase
{
	private string _messageText;
	private bool _isCompleted;
	private long _durationMs;

	public MessageItem(int id, long startMs, string message, bool isCompleted)
	{
		Id = id;
		MessageText = message;
		IsCompleted = isCompleted;
		StartMs = startMs;
	}

	public string MessageText
	{
		get => _messageText;
		set => Set(ref _messageText, value);
	}

	public bool IsCompleted
	{
		get => _isCompleted;
		set => Set(ref _isCompleted, value);
	}

	public int Id { get; }
	public long StartMs { get; }

	public long DurationMs
	{
		get => _durationMs;
		set
		{
			Set(ref _durationMs, value);
			// Duration is computed from this field, so its change is raised here as well.
			NotifyOfPropertyChange(nameof(Duration));
		}
	}

	public string StartTime => (StartMs / 1000F).ToString("0.000");

	/// <summary>
	/// A zero duration shows as an empty cell rather than "0.000".
	/// </summary>
	public string Duration => _durationMs == 0 ? "" : (_durationMs / 1000F).ToString("0.000");
}
