// Stands in for Xamarin.Essentials' DeviceInfo and Share: the kind of device (set by the host)
// and the phone's share sheet, which prints what it is asked to share.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum DeviceIdiom
    {
        Phone,
        Tablet
    }

    public static class DeviceInfo
    {
        public static DeviceIdiom Idiom { get; set; } = DeviceIdiom.Phone;
    }

    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            Console.WriteLine("[share] " + request.Title + ": " + request.File.FullPath);
            return Task.CompletedTask;
        }
    }
}
