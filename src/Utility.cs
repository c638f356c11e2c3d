/*
 * Hashes a file's whole contents with MD5 and returns the digest as a lowercase hex string.
 */
using System;
using System.IO;
using System.Security.Cryptography;

public static class Utility
{
    /// <summary>
    /// The file's MD5 as lowercase hex.
    /// </summary>
    public static string FileMD5(string path)
    {
        using (MD5 md5 = MD5.Create())
        using (FileStream stream = File.OpenRead(path))
        {
            // BitConverter writes dash-separated uppercase pairs, so bytes AB 01 become "AB-01",
            // then "ab01".
            return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
        }
    }
}
