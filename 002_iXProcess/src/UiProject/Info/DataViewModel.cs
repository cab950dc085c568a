/*
 * Immutable entry holding a data item's name, info text and validity.
 */
using Caliburn.Micro;

namespace iXProcess.UiProject.Info
{
  internal class DataViewModel : PropertyChangedBase
  {
    public DataViewModel(bool isValid, string name, string info)
    {
      IsValid = isValid;
      DataName = name;
      Info = info;

      // A valid item gives 1 and an invalid one gives -1, the value that SourceViewModel.Update
      // looks for.
      State = IsValid ? 1 : -1;
    }

    public bool IsValid { get; }

    public string DataName { get; }

    public string Info { get; }

    public int State { get; }
  }
}
