using System.IO;

internal sealed partial class FileHeader
{
    private FileStream stream;
    private long updatePosition = -1;

    internal FileHeader(FileStream stream_)
    {
        stream = stream_;
        if (!Seek())
        {
            SetVersion(1);
            SetUpdatePosition(-1);
            SetCount(0);
            Save();
        }
    }

}
