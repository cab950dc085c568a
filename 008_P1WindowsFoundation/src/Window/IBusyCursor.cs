namespace P1WindowsFoundation.Window
{
    /// <summary>A busy indicator (wait cursor or spinner window) that is shown and closed.</summary>
    public interface IBusyCursor
    {
        void Show();
        void Close();
    }
}
