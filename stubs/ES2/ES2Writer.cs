// Stand-in for Easy Save 2's ES2Writer: gathers tagged values for one file and writes them on Save(), keeping the
// file's other tags.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class ES2Writer : IDisposable
{
    string path;
    JObject data;

    // The key may carry a tag ("file?tag=…"); only its file is used, tags come with each Write.
    public static ES2Writer Create(string key)
    {
        ES2Writer writer = new ES2Writer();
        string tag;
        writer.path = ES2.PathOf(key, out tag);
        JObject existing = ES2.ReadFile(writer.path);
        writer.data = existing == null ? new JObject() : (JObject)existing.DeepClone();
        return writer;
    }

    public void Write<T>(T data, string tag) { this.data[tag] = ES2.ToToken(data, 0); }

    public void Write<T>(List<T> data, string tag) { this.data[tag] = ES2.ToToken(data, 0); }

    public void Save() { ES2.WriteFile(path, data); }

    public void Dispose() { }
}
