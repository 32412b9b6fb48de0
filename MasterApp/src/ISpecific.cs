/*
 * Declares platform-specific services for the shared code: launching external apps, resolving
 * local, picture, video and shared directories, copying files, HMAC-SHA1 and SHA-512 hashing,
 * ASCII encoding, saving and reading text files, file existence, size and deletion, and the app
 * version.
 */
using System;

namespace MasterApp
{
    public interface ISpecific
    {
        bool OpenExternalApp(String scheme, String packageName);

        String GetLocalDirectoryPath();
        String GetLocalDirectoryPath(String dir);
        String GetLocalDirectoryPictures();
        String GetLocalDirectoryVideos();
        String GetSharedDirectory();

        bool copyFileToUserDir(String srcPath, String destPath);

        String copyFileToExternalStorage(String filePath, String filename);

        String HMACSHA1(byte[] keyBytes, byte[] messageBytes);
        String getSHA512(String unencoded);
        byte[] ASCIIEncoding(string input);

        bool saveTextToFile(String text, String filename);
        String readTextFromFile(String filename);

        bool fileExists(String path);
        long filesize(String path);
        bool deleteFile(String path);

        String GetAppVersion();
    }
}
