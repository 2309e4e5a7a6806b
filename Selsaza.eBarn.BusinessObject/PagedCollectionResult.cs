namespace Selsaza.eBarn.BusinessObject
{
    /// <summary>
    /// The outcome of an operation that returns many records a page at a time.
    /// </summary>
    public class PagedCollectionResult<T> : CollectionResult<T>
    {
    }
}
