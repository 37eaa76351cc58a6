namespace ObreRel.Services
{
    /// <summary>
    /// Platform service: downloads a file from imgurl and saves it on the device as name + exten
    /// (exten carries its dot, e.g. ".jpg").
    /// </summary>
    public interface IPicture
    {
        void DownloadImage(string name, string imgurl, string exten);
    }
}
