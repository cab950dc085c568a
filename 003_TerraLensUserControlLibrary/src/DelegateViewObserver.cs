using SolviZa;

/// <summary>
/// Called from the observer thread after each render wait, never on the UI thread; hasMoreTiles is
/// false only when the wait returned 1.
/// </summary>
public delegate void DelegateViewObserver(Viewport theViewport, bool hasMoreTiles);
