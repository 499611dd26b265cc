/*
 * Contract for a service that returns a string identifying the device.
 */
namespace ElvaTor.Dependency
{
    public interface IDevice
    {
        string GetIdentifier();
    }
}
