/*
 * Declares platform operations for opening a file with a given MIME type, sharing it, and printing
 * it.
 */
using System.Threading.Tasks;

namespace MasterApp
{
    public interface IDocumentViewer
    {
        void ShowDocumentFile(string filepath, string mimeType);

        Task ShowShareEssential(string title, string message, string filePath);
        Task ShowShare(string title, string message, string filePath);

        void PrintFile(string filePath);
    }
}
