// Stand-in for Easy Save 2's ES2Reader: reads tagged values from one file as it was when the reader was created.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

public class ES2Reader : IDisposable
{
    string path;
    JObject data;

    // The key may carry a tag ("file?tag=…"); only its file is used. A missing file is an error, as in Easy Save.
    public static ES2Reader Create(string key)
    {
        ES2Reader reader = new ES2Reader();
        string tag;
        reader.path = ES2.PathOf(key, out tag);
        reader.data = ES2.ReadFile(reader.path);
        if (reader.data == null) throw new FileNotFoundException("Easy Save: no file to read", reader.path);
        return reader;
    }

    public T Read<T>(string tag) { return (T)ES2.FromToken(ES2.Find(data, tag, path), typeof(T)); }

    public List<T> ReadList<T>(string tag) { return (List<T>)ES2.FromToken(ES2.Find(data, tag, path), typeof(List<T>)); }

    public void Dispose() { }
}
