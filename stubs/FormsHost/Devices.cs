// Stands in for the phone platform project's classes behind the app's interfaces: ISpecific (the
// app's folders and files, hashing, version), IDocumentViewer (opening, sharing and printing files)
// and ISMedia (microphone and speaker). The device parts print what they are asked to do; a
// recording writes a real (silent) sound file.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using MasterApp;

namespace FormsHost
{
    class Specific : ISpecific
    {
        // The phone's shared storage (what other apps can open), beside the app's own folder.
        readonly string shared;

        public Specific(string shared) => this.shared = shared;

        public bool OpenExternalApp(string scheme, string packageName)
        {
            // Every app counts as not installed here. Nothing is launched, and the method always
            // returns false whatever scheme or package it gets.
            Console.WriteLine("[phone] open app " + scheme + " (" + packageName + "): not installed");
            return false;
        }

        public string GetLocalDirectoryPath() => PCLStorage.FileSystem.LocalStoragePath;

        public string GetLocalDirectoryPath(string dir) => Directory.CreateDirectory(Path.Combine(GetLocalDirectoryPath(), dir)).FullName;

        public string GetLocalDirectoryPictures() => GetLocalDirectoryPath("photos");

        public string GetLocalDirectoryVideos() => GetLocalDirectoryPath("videos");

        public string GetSharedDirectory() => Directory.CreateDirectory(shared).FullName;

        public bool copyFileToUserDir(string srcPath, string destPath)
        {
            try
            {
                File.Copy(srcPath, destPath, true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string copyFileToExternalStorage(string filePath, string filename)
        {
            var target = Path.Combine(GetSharedDirectory(), filename);
            File.Copy(filePath, target, true);
            return target;
        }

        public string HMACSHA1(byte[] keyBytes, byte[] messageBytes) => Convert.ToBase64String(System.Security.Cryptography.HMACSHA1.HashData(keyBytes, messageBytes));

        public string getSHA512(string unencoded) => Convert.ToHexString(SHA512.HashData(Encoding.UTF8.GetBytes(unencoded))).ToLowerInvariant();

        public byte[] ASCIIEncoding(string input) => Encoding.ASCII.GetBytes(input);

        public bool saveTextToFile(string text, string filename)
        {
            File.WriteAllText(Path.Combine(GetLocalDirectoryPath(), filename), text);
            return true;
        }

        public string readTextFromFile(string filename)
        {
            var path = Path.Combine(GetLocalDirectoryPath(), filename);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public bool fileExists(string path) => File.Exists(path);

        // As on the phone, a file that is not there has the size 0.
        public long filesize(string path) => File.Exists(path) ? new FileInfo(path).Length : 0;

        public bool deleteFile(string path)
        {
            if (!File.Exists(path))
                return false;
            File.Delete(path);
            return true;
        }

        public string GetAppVersion() => typeof(App).Assembly.GetName().Version.ToString();
    }

    class DocumentViewer : IDocumentViewer
    {
        public void ShowDocumentFile(string filepath, string mimeType) => Console.WriteLine("[viewer] opens " + filepath + " (" + mimeType + ")" + (File.Exists(filepath) ? "" : " - no such file"));

        public Task ShowShareEssential(string title, string message, string filePath) => ShowShare(title, message, filePath);

        public Task ShowShare(string title, string message, string filePath)
        {
            Console.WriteLine("[share] " + title + ": " + message + " (" + filePath + ")");
            return Task.CompletedTask;
        }

        public void PrintFile(string filePath) => Console.WriteLine("[print] " + filePath);
    }

    class Media : ISMedia
    {
        string recordPath;
        DateTime recordStart;

        public void playSound(string filepath) => Console.WriteLine("[speaker] plays " + filepath + (File.Exists(filepath) ? "" : " - no such file"));

        public void stopPlay() => Console.WriteLine("[speaker] stops");

        public Task<string> initAudioRecordAsync(string filepath)
        {
            recordPath = filepath;
            return Task.FromResult(filepath);
        }

        public void startRecord()
        {
            recordStart = DateTime.Now;
            Console.WriteLine("[microphone] records to " + recordPath);
        }

        // The recording so far as a silent WAV file (8 kHz, 8 bit, mono), at least a second long.
        public void stopRecord()
        {
            // The microphone hears nothing here, so the file holds only the silent middle value
            // 128. Its length follows the time since startRecord, capped at 60 seconds however
            // long the recording ran.
            int samples = 8000 * Math.Clamp((int)(DateTime.Now - recordStart).TotalSeconds, 1, 60);
            using (var writer = new BinaryWriter(File.Create(recordPath)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + samples);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(8000);
                writer.Write(8000);
                writer.Write((short)1);
                writer.Write((short)8);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(samples);
                for (int i = 0; i < samples; i++)
                    writer.Write((byte)128);
            }
            Console.WriteLine("[microphone] saved " + recordPath + " (" + samples / 8000 + " s)");
        }

        public string getFileExtAudio() => "wav";
    }
}
