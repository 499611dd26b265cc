/*
 * Android implementation of IClipBoard, registered with the Xamarin.Forms DependencyService, that
 * puts the given text on the system clipboard.
 */
using Android.Content;
using ElvaTor.Dependency;

[assembly: Xamarin.Forms.Dependency(typeof(ElvaTor.Droid.ClipBoard))]
namespace ElvaTor.Droid
{
    public class ClipBoard : IClipBoard
    {
        public void CopyToClipboard(string text)
        {
            var clipboardManager = (ClipboardManager)Android.App.Application.Context.GetSystemService(Context.ClipboardService);
            clipboardManager.Text = text;
        }
    }
}
