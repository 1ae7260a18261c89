/*
 * A disk cache keyed by category, id and hash. Each CacheType maps a category name to a folder
 * under Unity's persistent data path and creates that folder if it is missing. An entry is one
 * file: the UTF-8 bytes of the hash followed by the content. A lookup is a hit only when the file
 * starts with the expected hash, and an optional callback can then check or consume the remaining
 * bytes. The public static methods are the entry points, and each call builds a fresh CacheType
 * and Cache.
 */
using System.IO;
using System;
using System.Text;
using UnityEngine;

namespace Utils.Cache{
    class CacheType{
        private CacheType(string type){
            try{
                directoryPath = Path.Combine(Application.persistentDataPath, type);
                directoryInfo = new DirectoryInfo(directoryPath);
                this.type = type;
                if(!directoryInfo.Exists){
                    Directory.CreateDirectory(directoryPath);
                }
                // Stays false on any failure, which makes HitCache report a miss and SaveCache do
                // nothing.
                isInit = true;
            }catch(Exception e){
                Debug.LogError(e);
                Debug.LogError("");
                isInit = false;
            }
        }

        public static CacheType FromString(string type){
            return new CacheType(type);
        }

        /// <summary>
        /// The id becomes the file name inside the category folder.
        /// </summary>
        public FileInfo GetCacheFileById(string id){
            if(isInit){
                return new FileInfo(Path.Combine(directoryPath, id));
            }else{
                throw new Exception("CacheType is no Initial");
            }
        }

        public string type;
        public string directoryPath;
        public DirectoryInfo directoryInfo;
        public bool isInit = false;
    }

    public class Cache{
        /// <summary>
        /// Receives the bytes after the hash; returning false turns a hash match into a miss.
        /// </summary>
        public delegate bool AfterReadingCache(byte[] c);

        private string id;
        private string hash;
        private byte[] content;
        private CacheType cacheType;
        private bool hasLoaded;
        private AfterReadingCache afterReadingCache;

        private Cache(CacheType cacheType, string id, string hash, byte[] content, bool hasLoaded){
            this.id = id;
            this.hash = hash;
            this.content = content;
            this.hasLoaded = hasLoaded;
            this.cacheType = cacheType;
        }

        private Cache(CacheType cacheType, string id, string hash){
            this.cacheType = cacheType;
            this.id = id;
            this.hash = hash;
            this.hasLoaded = false;
        }

        public void SetValidateFunc(AfterReadingCache f){
            afterReadingCache = f;
        }

        public void ResetValidateFunc(){
            afterReadingCache = null;
        }

        /// <summary>
        /// Only entries built with content, as SaveCache builds them, are written.
        /// </summary>
        private void SaveToDisk(){
            if(!hasLoaded){
                return;
            }
            FileInfo fileInfo = cacheType.GetCacheFileById(id);
            byte[] buffer = content;
            try{
                using(FileStream fileStream = fileInfo.OpenWrite()){
                    byte[] bufferhash = Encoding.UTF8.GetBytes(hash);
                    fileStream.Write(bufferhash, 0, bufferhash.Length);
                    fileStream.Write(buffer, 0, buffer.Length);
                    // OpenWrite keeps any bytes of an older, longer file past the new end, and
                    // setting the length drops them. For example, a 3-byte hash and 10 content
                    // bytes leave a 13-byte file.
                    fileStream.SetLength(bufferhash.Length + buffer.Length);
                }
            }catch(Exception e){
                Debug.LogError(e);
            }
        }

        private void ReadFromDisk(){
            FileInfo fileInfo = cacheType.GetCacheFileById(id);
            this.hasLoaded = false;
            try{
                if(fileInfo.Exists){
                    // The expected hash only sizes the read buffer here; the file's prefix
                    // overwrites those bytes before the comparison.
                    byte[] bufferhash = Encoding.UTF8.GetBytes(hash);
                    using(FileStream fileStream = fileInfo.OpenRead()){
                        int readCount = fileStream.Read(bufferhash, 0, bufferhash.Length);
                        string readedHash = Encoding.UTF8.GetString(bufferhash);
                        if(readCount == bufferhash.Length && readedHash == hash){
                            // Without a callback the body is not read: a matching hash alone is a
                            // hit, and content stays null.
                            if(afterReadingCache == null){
                                content = null;
                                this.hasLoaded = true;
                                return;
                            }
                            // Body length is the file length minus the hash length, for example 13
                            // - 3 = 10 bytes.
                            byte[] buffer = new byte[fileStream.Length - bufferhash.Length];
                            fileStream.Read(buffer, 0, buffer.Length);
                            content = buffer;
                            this.hasLoaded = true;
                        }

                    }
                }
            }catch(Exception e){
                Debug.LogError(e);
                this.hasLoaded = false;
            }
        }

        private bool FetchFromCache(){
            ReadFromDisk();
            if(hasLoaded && afterReadingCache != null){
                // An exception thrown by the callback is logged and counts as a miss.
                try{
                    return afterReadingCache(content);
                }catch(Exception e){
                    Debug.LogError(e);
                    return false;
                }

            }else{
                return hasLoaded;
            }
        }

        /// <summary>
        /// Each call builds a new CacheType, so every lookup checks for the folder and creates it
        /// if it is missing.
        /// </summary>
        private static bool HitCache(string type, string id, string hash, AfterReadingCache f = null){
            CacheType cacheType = CacheType.FromString(type);
            if(!cacheType.isInit){
                return false;
            }

            Cache c = new Cache(cacheType, id, hash);
            c.SetValidateFunc(f);
            if(c.FetchFromCache()){
                return true;
            }
            return false;
        }

        private static void SaveCache(string type, string id, string hash, byte[] bs){
            CacheType cacheType = CacheType.FromString(type);
            if(!cacheType.isInit){
                return;
            }

            Cache c = new Cache(cacheType, id, hash, bs, true);
            c.SaveToDisk();
        }

        public static bool GetRoadFromCache(string id, string hash, AfterReadingCache f = null){
            return HitCache("Road", id, hash, f);

        }
        public static void SaveRoadCache(string id, string hash, byte[] bs){
            SaveCache("Road", id, hash, bs);
        }

        /// <summary>
        /// Road entries share the Road folder, while image entries use the caller's file type as
        /// the folder name.
        /// </summary>
        public static bool GetImageFromCache(string fileType, string fileId, string fileHash, AfterReadingCache f = null){
            return HitCache(fileType, fileId, fileHash, f);
        }
        public static void SaveImageCache(string fileType, string fileId, string fileHash, byte[] bs){
            SaveCache(fileType, fileId, fileHash, bs);
        }

    }
}
