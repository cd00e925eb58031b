namespace Rendario.Applications.Perseus.Licensing
{
    /// <summary>
    /// Marks a provider of an official customer licence: when no provider is valid, LicenseService
    /// reports the state of the last such provider it asked.
    /// </summary>
    public interface ICustomerOfficialProvider
    {
    }
}
