namespace SolviZa
{
    /// <summary>
    /// Wrappers for native objects that were made by the engine and have none yet.
    /// </summary>
    public partial class IVCCLIFactory
    {
        private static unsafe DisplayObject CreateCLIDisplayObject(InterMAPhics.DisplayObject* pObject)
        {
            return new DisplayObject(pObject);
        }

        private static unsafe BaseObject CreateCLIObject(InterMAPhics.Object* pObject)
        {
            return new DisplayObject((InterMAPhics.DisplayObject*)pObject);
        }
    }
}
