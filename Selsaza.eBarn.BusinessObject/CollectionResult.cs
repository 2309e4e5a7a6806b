namespace Selsaza.eBarn.BusinessObject
{
    /// <summary>
    /// The outcome of an operation that returns many records.
    /// </summary>
    public class CollectionResult<T>
    {
    }
}
