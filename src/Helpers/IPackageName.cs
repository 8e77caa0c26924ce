/*
 * Gives shared code the app package name from platform-specific implementations.
 */
namespace FenneLin.Helpers
{
    public interface IPackageName
    {
        
        string PackageName { get; }
    }
}
