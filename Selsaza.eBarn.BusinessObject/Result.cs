namespace Selsaza.eBarn.BusinessObject
{
    /// <summary>
    /// The outcome of a single operation, with the message to show for it.
    /// </summary>
    public class Result<T>
    {
        public bool Success { get; set; }

        public string SuccessMessage { get; set; }

        public string FailureMessage { get; set; }
    }
}
