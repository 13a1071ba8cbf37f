/*
 * Declares deriving a counter from a period, and a passcode from a seed and a counter.
 */
namespace ObriMex.Services
{
    public interface IPasscodeService
    {
        int GetCounter(int period);

        string GeneratePasscode(byte[] seed, int counter);
    }
}
