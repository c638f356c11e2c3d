/*
 * Streams a download's body into a file. The first chunk opens the file in append mode, so any
 * bytes already there are kept. Each chunk is written as it arrives, and the end of content closes
 * the file.
 */
using System.IO;
using UnityEngine.Networking;

/// <summary>
/// Writes the body of a download to a file as it arrives.
/// </summary>
public class DownloadHandlerFileRange : DownloadHandlerScript
{
    private string path;
    private FileStream stream;

    /// <summary>
    /// Unity fills this 64 KB buffer and passes each filled part to ReceiveData.
    /// </summary>
    public DownloadHandlerFileRange(string path, UnityWebRequest request) : base(new byte[64 * 1024])
    {
        this.path = path;
    }

    protected override bool ReceiveData(byte[] data, int dataLength)
    {
        if (stream == null)
        {
            stream = new FileStream(path, FileMode.Append, FileAccess.Write);
        }
        stream.Write(data, 0, dataLength);
        return true;
    }

    protected override void CompleteContent()
    {
        if (stream != null)
        {
            stream.Close();
            stream = null;
        }
    }
}
