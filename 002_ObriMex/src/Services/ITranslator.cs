namespace ObriMex.Services
{
    /// <summary>
    /// One source of texts; null means the source has no text for the key.
    /// </summary>
    public interface ITranslator
    {
        string Translate(string key);
    }
}
