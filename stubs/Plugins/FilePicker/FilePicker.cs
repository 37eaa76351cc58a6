/*
 * Stands in for the Plugin.FilePicker package (CrossFilePicker). The file "picked" is the next
 * file the host gives through Stubs.HostFiles, read into memory; no file given means the user
 * cancelled (null).
 */
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;
using Stubs;

namespace Plugin.FilePicker.Abstractions
{
    public class FileData
    {
        public FileData(string fileName, byte[] dataArray)
        {
            FileName = fileName;
            DataArray = dataArray;
        }

        public string FileName { get; }
        public byte[] DataArray { get; }
    }

    public interface IFilePicker
    {
        Task<FileData> PickFile(string[] allowedTypes = null);
    }
}

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static IFilePicker Current { get; } = new FilePickerImplementation();
    }

    class FilePickerImplementation : IFilePicker
    {
        public Task<FileData> PickFile(string[] allowedTypes = null)
        {
            if (!HostFiles.TryTake(out var path))
                return Task.FromResult<FileData>(null);
            return Task.FromResult(new FileData(Path.GetFileName(path), File.ReadAllBytes(path)));
        }
    }
}
