/*
 * Contract for a service that places a given string on the clipboard.
 */
namespace ElvaTor.Dependency
{
    public interface IClipBoard
    {
        void CopyToClipboard(string text);
    }
}
