using System.IO;

namespace ObreRel.Services
{
    /// <summary>
    /// Platform service: opens a file with the device's viewer, and reads a file back as a stream.
    /// </summary>
    public interface IOpenFiles
    {
        void OpenAnyfile(string path);
        MemoryStream GetFileStream();
    }
}
