namespace iXProcess.UiInfo
{
    /// <summary>
    /// Content of a tab that wants to know when its tab is shown or hidden.
    /// </summary>
    public interface ITabViewModel
    {
        void OnVisible();
        void OnInvisible();
    }
}
