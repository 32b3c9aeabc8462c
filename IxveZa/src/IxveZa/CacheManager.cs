/*
 * Persists objects as JSON files in the application's isolated storage. Each payload is wrapped in
 * a container that records a user name and a format version, so a file written for another user or
 * an older format reads back as null. Store calls build the container and write it through ToJson.
 * Load calls parse it with ParseJson and return Data only when IsCompatible matches the caller's
 * user name and CacheUtils.CurrentFormatVersion. Files sit under one directory named from
 * ClEnvironment.Prod, which the static constructor creates. Exceptions during load or store are
 * caught, so a failed load returns null and a failed store is silent.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using Newtonsoft.Json.Linq;

namespace IxveZa {
  // ========================================================================
  // INTERNAL WRAPPER CLASSES

  /// <summary>
  /// An object wrapper class that contains extra information for more basic
  /// cache compatibility concerns.
  /// </summary>
  public class CacheContainer<T> {

    /// <summary>
    /// Custom json serializer for CacheContainer objects.
    /// </summary>
    public class JsonConverter : Newtonsoft.Json.JsonConverter {

      public JsonConverter() {
      }

      public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer) {
        var container = value as CacheContainer<T>;
        container.ToJson(writer, serializer);
      }

      public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer) {
        return CacheContainer<T>.ParseJson(reader, serializer);
      }

      public override bool CanRead { get { return true; } }
      /// <summary>
      /// Matches only the exact closed type CacheContainer&lt;T&gt;, so each payload type needs its
      /// own converter instance.
      /// </summary>
      public override bool CanConvert(Type objectType) { return objectType == typeof(CacheContainer<T>); }
    }

    // =========
    // PUBLIC INTERFACE

    public string UserName;
    public string Version;
    public T Data;

    // =========
    // CONSTRUCTORS

    public CacheContainer() {}

    // =========
    // PUBLIC INTERFACE

    public bool IsCompatible(string username, string version) {
      // Plain string equality, so a null stored user name matches a null caller user name; entries
      // saved without a user load again for a caller with no user.
      return (UserName == username &&
              Version == version);
    }

    // =========
    // SERIALIZATION

    public static CacheContainer<T> ParseJson(Newtonsoft.Json.JsonReader reader, Newtonsoft.Json.JsonSerializer serializer) {
      // tokenType should already be set here...

      if (reader.TokenType == Newtonsoft.Json.JsonToken.None) {
        // A fresh reader starts at None; one Read moves it onto the first token, and empty input
        // returns null here.
        if (!reader.Read()) { return null; } // also, advance!
      }

      if (reader.TokenType != Newtonsoft.Json.JsonToken.StartObject) {
        { return null; } 
      }

      var container = new CacheContainer<T>();
      // Each pass consumes one token; the first EndObject returns the filled container, while
      // running out of input first falls through to return null.
      while (reader.Read()) {
        switch (reader.TokenType) {
          case Newtonsoft.Json.JsonToken.EndObject:
            return container;
          case Newtonsoft.Json.JsonToken.PropertyName:
            switch (reader.Value.ToString()) {
              case "UserName": 
                 if (!reader.Read()) { return null; }
                 // A null UserName value leaves the field null, which still passes IsCompatible
                 // for a null caller.
                 if (reader.Value != null) { container.UserName = reader.Value.ToString(); }
                break;
              case "Version":
                 if (!reader.Read()) { return null; }
                 // Unlike UserName, a null Version rejects the whole container.
                 if (reader.Value == null) { return null; }
                container.Version = reader.Value.ToString();
                break;
              case "Data":
                if (!reader.Read()) { return null; }
                // Deserialize consumes the entire Data value, leaving the reader on its last token
                // so the next Read reaches the following property.
                container.Data = serializer.Deserialize<T>(reader);
                break;
            } 
            break; // switch
        } // switch
      } // while

      { return null; }
    }

    /// <summary>
    /// Property order is fixed, but ParseJson accepts them in any order. Data goes through the
    /// serializer so T's own converters apply.
    /// </summary>
    public void ToJson(Newtonsoft.Json.JsonWriter writer, Newtonsoft.Json.JsonSerializer serializer) {
      writer.WriteStartObject();
        writer.WritePropertyName("UserName");
        writer.WriteValue(UserName);
        writer.WritePropertyName("Version");
        writer.WriteValue(Version);
        writer.WritePropertyName("Data");
        serializer.Serialize(writer, Data);

      writer.WriteEndObject();
    }
  }

  // ========================================================================
  // CLASS: CacheManager

  /// <summary>
  /// Defines an internal class for manaing caching of read-only and other
  /// local files, in particular for files that don't change that often,
  /// such as user profile, user places, etc.
  /// </summary>
  public class CacheManager {

    /// <summary>
    /// One store handle shared by every load and store below.
    /// </summary>
    private static readonly IsolatedStorageFile sStorageFile;

    static CacheManager() {
      sStorageFile = IsolatedStorageFile.GetUserStoreForApplication();
      sStorageFile.CreateDirectory(GetBaseDir());
    }

    private static string GetBaseDir() {
      return ClEnvironment.Prod.ToString();
    }

    public static VersionedFileCache CreateVersionedFileCache(IClUser user, string name) {
      return new VersionedFileCache(sStorageFile, user, name);
    }

    // =========
    // INTERNAL CLEAR

    public static void Purge() {
      var basedir = GetBaseDir();
      var storage = IsolatedStorageFile.GetUserStoreForApplication();
      // GetFileNames returns bare names matching the pattern, so each is recombined with the base
      // directory before deletion; subdirectories are not touched.
      var fileNames = storage.GetFileNames(Path.Combine(basedir, "*"));
      foreach (var filename in fileNames) {
        var pathname = Path.Combine(basedir, filename);
        storage.DeleteFile(pathname);
      }
    }

    // =========
    // INTERNAL LOAD/STORE

    private static T LoadObjectInternal<T>(string username, string pathname) where T : class {
      
      // A missing file is a cache miss and returns null without opening anything.
      if (!sStorageFile.FileExists(pathname)) { return null; }

      try {
        using (var stream = sStorageFile.OpenFile(pathname, FileMode.Open)) {
          CacheContainer<T> cacheObj = null;
          bool success = CacheUtils.ReadFromStream(stream, delegate(StreamReader s) {
            using (var reader = new Newtonsoft.Json.JsonTextReader(s)) {
              cacheObj = CacheContainer<T>.ParseJson(reader, Serializer.DefaultSerializer);
              if (cacheObj == null) { return false; }
              // Returning false from the delegate marks the read unsuccessful, so an incompatible
              // container yields null even though it parsed.
              if (!cacheObj.IsCompatible(username, CacheUtils.CurrentFormatVersion)) { return false; }
            }
            return true;
          });
          // Data is returned only when parsing and the user/version check both succeeded;
          // otherwise null.
          return success ? cacheObj.Data : null;
        }
      } 
      catch (Exception e) { return null; } 
      finally {}

    }

    public static T LoadObject<T>(IClUser user, string filename) where T : class {
      // A null user is stored and matched under a null user name.
      string username = user == null ? null : user.UserName;
      string pathname = Path.Combine(GetBaseDir(), filename);
      return LoadObjectInternal<T>(username, pathname);
    }

    private static void StoreObjectInternal<T>(string username, string pathname, T data) where T : class {
      try {

        // Stamping the current format version means bumping CacheUtils.CurrentFormatVersion makes
        // every older file load as null.
        var cacheObj = new CacheContainer<T> {
          UserName = username,
          Version = CacheUtils.CurrentFormatVersion,
          Data = data
        };

        // CreateFile replaces any existing file of the same name.
        using (var stream = sStorageFile.CreateFile(pathname)) {
          CacheUtils.WriteToStream(stream, delegate(StreamWriter sw) {
            using (var writer = new Newtonsoft.Json.JsonTextWriter(sw)) {
              cacheObj.ToJson(writer, Serializer.DefaultSerializer);
            }
          });
        }
      }
      catch (Exception e) {
      } finally {}
    }

    public static void StoreEntity(IClUser user, string filename, string data) {
      string username = user == null ? null : user.UserName;
      string pathname = Path.Combine(GetBaseDir(), filename);
      // JRaw makes the serializer emit the string verbatim as the Data value, so data must already
      // be valid JSON text.
      var raw = new JRaw(data);
      StoreObjectInternal(username, pathname, raw);
    }

    public static void StoreObject<T>(IClUser user, string filename, T data) where T : class {
      string username = user == null ? null : user.UserName;
      string pathname = Path.Combine(GetBaseDir(), filename);
      StoreObjectInternal(username, pathname, data);
    }
  }
}
