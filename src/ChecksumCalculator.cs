using System;
using System.Security.Cryptography;

/// <summary>
/// The checksum of content bytes: the lower-case hex string of their MD5 hash.
/// </summary>
public static class ChecksumCalculator
{
    public static string Calc(byte[] bytes)
    {
        using (MD5 md5 = MD5.Create())
        {
            return BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", "").ToLowerInvariant();
        }
    }
}
