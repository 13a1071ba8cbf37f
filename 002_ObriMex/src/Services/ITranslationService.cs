/*
 * Declares looking up the display text for a translation key.
 */
namespace ObriMex.Services
{
    public interface ITranslationService
    {
        string Translate(string key);
    }
}
