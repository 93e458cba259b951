namespace Dratara.Infrastructure.Licensing.Validation
{
    /// <summary>
    /// Answers whether the licence allows the terminals to operate; the caller hands it in.
    /// </summary>
    public interface ILicenseValidator
    {
        bool IsValid();
    }
}
