namespace ObreRel.Model
{
    /// <summary>
    /// What the last request reported: the reply envelope's success flag and its messages.
    /// </summary>
    public class DataServiceResponse
    {
        public bool Success { get; set; }
        public string EnglishMessage { get; set; }
        public string ArabicMessage { get; set; }
    }
}
