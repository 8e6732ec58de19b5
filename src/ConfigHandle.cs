using raksha;

/// <summary>
/// A handle for content that is a message of type T: Set parses the bytes as T and hands the
/// result to the game's CMSHandle.
/// </summary>
public class ConfigHandle<T> : ConfigHandleBase where T : ProtoItem, new()
{
    public ConfigHandle(string name, string cacheFile, CMSHandle<T> handle)
        : base(name, cacheFile, bytes =>
        {
            T config = new T();
            config.Merge(bytes);
            handle.Populate(config);
        })
    {
    }
}
