// Stand-in for the maker's key decryption (SymmetricEncriptionService), which is not available
// here: keys are stored as they are, so Decrypt gives its input back.
namespace Dratara.Infrastructure.Cryptography
{
    public static class SymmetricEncriptionService
    {
        public static string Decrypt(string encryptedText)
        {
            return encryptedText;
        }
    }
}
