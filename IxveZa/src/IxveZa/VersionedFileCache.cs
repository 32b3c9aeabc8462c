using System;
using System.IO;

using System.Linq;
using System.IO.IsolatedStorage;

namespace IxveZa {
  public class VersionedFileCache {

    private const string IndexExt = "_index.json";

    // =========
    // MEMBERS

    private readonly IsolatedStorageFile mStorageFile;
    private readonly IClUser mUser;
    private readonly string mBaseName;
    private readonly string mBaseDir;
    private readonly string mIndexPath;

    private bool mIsInitialized = false;
    private CacheIndex mIndex;

    // =========
    // CONSTRUCTORS

    public VersionedFileCache(IsolatedStorageFile storageFile, IClUser user, string name) {
      mStorageFile = storageFile;
      mUser = user;
      mBaseName = name;
      mBaseDir = ClEnvironment.Prod.ToString();
      mIndexPath = Path.Combine(mBaseDir, name + IndexExt);
    }

    // =========
    // PRIVATE HELPERS

    private string GetFilePath(string filename) {
      return Path.Combine(mBaseDir, filename);
    }

    private void Init() {
      var index = ReadIndex();
      if (index == null) {
        index = CacheIndex.Create(0);
      }

      mIndex = index;
      mIsInitialized = true;
    }

    private void Purge() {
      try {
        // The glob also matches other caches whose names start with this base name.
        var glob = Path.Combine(mBaseDir, mBaseName + "*");
        foreach (var fileName in mStorageFile.GetFileNames(glob)) {
          mStorageFile.DeleteFile(Path.Combine(mBaseDir, fileName));
        }
      } catch (Exception e) {
      } finally {}
    }

    private CacheIndex ReadIndex() {
      try {
        
        CacheContainer<CacheIndex> container = null;

        if (mStorageFile.FileExists(mIndexPath)) {
          using (var stream = mStorageFile.OpenFile(mIndexPath, FileMode.Open)) {
            CacheUtils.ReadFromStream(stream, delegate(StreamReader sr) {
              using (var reader = new Newtonsoft.Json.JsonTextReader(sr)) {
                container = CacheContainer<CacheIndex>.ParseJson(reader, Serializer.DefaultSerializer);
              }
              return true;
            });
          }
        }
      
        if (container != null) {
          // An index belonging to another user or format version causes every file of this cache
          // to be deleted.
          if (container.IsCompatible(mUser.UserName, CacheUtils.CurrentFormatVersion)) {
            return container.Data;
          }
          else {
            Purge();
          }
        }

        return null;
        
      } catch (Exception e) {
        Purge();
        return null;
      } finally {}
    }

    private void WriteIndex(CacheIndex index) {
      try {

        var container = new CacheContainer<CacheIndex> {
          UserName = mUser.UserName,
          Version = CacheUtils.CurrentFormatVersion,
          Data = index
        };

        // FileMode.Create truncates, so the index is fully replaced on each write.
        using (var stream = mStorageFile.OpenFile(mIndexPath, FileMode.Create)) {
          CacheUtils.WriteToStream(stream, delegate(StreamWriter sw) {
            using (var writer = new Newtonsoft.Json.JsonTextWriter(sw)) {
              container.ToJson(writer, Serializer.DefaultSerializer);
            }
          });
        } 

      } finally {}
    }

    // =========
    // PUBLIC INTERFACES

    public void Load(Func<CacheIndex.Entry.HttpMethod, string, StreamReader, bool> readEntry) {

      // Lazily loads the index; with no index file it starts at version 0 with no entries.
      if (!mIsInitialized) { Init(); }

      try {
        foreach (var e in mIndex.Entries) {
          var path = GetFilePath(e.Filename);
          // Entries are replayed in order, and replay stops at the first missing file or the first
          // entry the callback rejects, since later patches depend on earlier ones.
          if (!mStorageFile.FileExists(path)) { break; }

          using (var stream = mStorageFile.OpenFile(path, FileMode.Open)) {
            var result = CacheUtils.ReadFromStream(stream, delegate(StreamReader s) {
              return readEntry(e.Method, e.Url, s);
            });

            if (!result) { break; }
          }
        } 
      } catch (Exception e) {
      } finally {}
    }
    
    public void StoreBaseline(CacheIndex.Entry.HttpMethod method, string url, string data) {
      try {
        // First, get the new version we're writing...
        var oldIndex = mIndex;
        var version = oldIndex.CurrentVersion + 1;

        // Next, get the name of the version zero path (baseline)
        var fileName = string.Format("{0}_{1}_{2}", mBaseName, version, 0);

        // Write the new index for this data file...
        mIndex = CacheIndex.Create(version);
        mIndex.Entries.Add(new CacheIndex.Entry {
          Method = method,
          Url = url,
          Filename = fileName
        });
        // The new index is written before its data file, so a failure in between leaves an index
        // pointing at a missing file, which Load stops at.
        WriteIndex(mIndex);

        // Finally, write out the contents to disk...
        var path = GetFilePath(fileName);
        using (var stream = mStorageFile.CreateFile(path)) {
          CacheUtils.WriteToStream(stream, delegate(StreamWriter sw) {    

            // Storing RAW version...
            sw.Write(data);
          });
        }

        // LASTLY, delete old entries
        foreach (var e in oldIndex.Entries) {
          mStorageFile.DeleteFile(GetFilePath(e.Filename));
        }
      } 
      catch (Exception e) {
      } 
      finally {}
    }

    public void StorePatch(CacheIndex.Entry.HttpMethod method, string url, string data) {
      try {

        // Next, get the name of the new patch
        var fileName = string.Format("{0}_{1}_{2}", mBaseName, mIndex.CurrentVersion, mIndex.Entries.Count);

        // Write the new index for this data file...
        mIndex.Entries.Add(new CacheIndex.Entry {
          Method = method,
          Url = url,
          Filename = fileName
        });

        // If the index can't be written, drop this patch...
        try {
          // If the index write throws, the data file is never created.
          WriteIndex(mIndex);

          // Finally, write out the contents to disk...
          var path = GetFilePath(fileName);
          using (var stream = mStorageFile.CreateFile(path)) {
            CacheUtils.WriteToStream(stream, delegate(StreamWriter sw) {    
              // Storing RAW version...
              sw.Write(data);
              }
            );
          }
        } catch (Exception e) {
          // Drop the entry, so the next index write does not save it. We don't even have to
          // remove the file, as it won't end up being associated with the cache entry index.
          mIndex.Entries.RemoveAt(mIndex.Entries.Count - 1);
        }
      } finally {}
    }
  }
}
