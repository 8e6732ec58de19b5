using System;
using System.IO;

/// <summary>
/// The game's side of one content type: the bytes it holds, applied, and their cache file. A
/// handle whose cache file exists starts with those bytes applied. Version and PreferredVariant
/// are the game's to set; Version is the version of the bytes held.
/// </summary>
public class ConfigHandleBase
{
    private readonly string _cacheFile;
    private readonly Action<byte[]> _apply;
    private byte[] _bytes;

    /// <summary>
    /// apply, when given, is run on the bytes by Set before they are held.
    /// </summary>
    public ConfigHandleBase(string name, string cacheFile, Action<byte[]> apply = null)
    {
        Name = name;
        Version = string.Empty;
        PreferredVariant = string.Empty;
        _cacheFile = cacheFile;
        _apply = apply;
        if (File.Exists(cacheFile))
        {
            Set(File.ReadAllBytes(cacheFile));
        }
    }

    public string Name { get; private set; }
    public string Version { get; set; }
    public string PreferredVariant { get; set; }

    /// <summary>
    /// The checksum of the bytes held; empty when none.
    /// </summary>
    public string Checksum
    {
        get { return _bytes == null ? string.Empty : ChecksumCalculator.Calc(_bytes); }
    }

    public byte[] DataBytes()
    {
        return _bytes;
    }

    public void Save(byte[] bytes)
    {
        File.WriteAllBytes(_cacheFile, bytes);
    }

    public void Set(byte[] bytes)
    {
        if (_apply != null)
        {
            _apply(bytes);
        }
        _bytes = bytes;
    }
}
