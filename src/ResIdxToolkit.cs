/*
 * Folds freshly unpacked index files from a download into the copies kept in the cache folder, and
 * writes single entries into a config index. Each Merge method loads its local file and its server
 * file with the matching file type, merges the server contents into the local object, and saves
 * over the local path. Each returns false if either file is missing or any step fails.
 * ResIdxFilesMergeAndUpdate runs these merges for five index names and deletes each server copy
 * once it is merged, then moves every remaining file from the unpack folder into the cache.
 * GetFileChecksum produces the checksum stored in index lines.
 */
using UnityEngine;
using System.IO;
using System.Security.Cryptography;

namespace Nova.Resource
{
    public class ResIdxToolkit
    {
        /// <summary>
        /// filePath1 is the local file and receives the result; filePath2 is only read. Both must
        /// exist, otherwise nothing is touched and false is returned.
        /// </summary>
        public static bool MergeConfigIndexFile(string filePath1, string filePath2)
        {
            if (!File.Exists(filePath1) || !File.Exists(filePath2))
            {
                return false;
            }

            ResIdxFile resIdxFile1 = new ResIdxFile();
            if (!resIdxFile1.Load(filePath1))
            {
                Debug.Log("ERROR:MergeConfigIndexFile, load config index file error! file path = " + filePath1);
                return false;
            }
            ResIdxFile resIdxFile2 = new ResIdxFile();
            if (!resIdxFile2.Load(filePath2))
            {
                Debug.Log("ERROR:MergeConfigIndexFile, load config index file error! file path = " + filePath2);
                return false;
            }
            // The merge goes into the first file's object, so on success only filePath1 changes on
            // disk.
            resIdxFile1.MergeWith(resIdxFile2, true);
            if (!resIdxFile1.Save(filePath1))
            {
                Debug.Log("ERROR:OnCompletedDownload, save config index file error! file path = " + filePath1);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Follows the same load, merge and save sequence as MergeConfigIndexFile, using the asset
        /// map file type. local_file ends up holding the merged contents that are written back to
        /// filePath1.
        /// </summary>
        public static bool MergeAssetMapFile(string filePath1, string filePath2)
        {
            if (!File.Exists(filePath1) || !File.Exists(filePath2))
            {
                return false;
            }
            ResAssetMapFile local_file = new ResAssetMapFile();
            if (!local_file.Load(filePath1))
            {
                Debug.Log("ERROR:MergeAssetMapFile, load asset map file error! file path = " + filePath1);
                return false;
            }
            ResAssetMapFile server_file = new ResAssetMapFile();
            if (!server_file.Load(filePath2))
            {
                Debug.Log("ERROR:MergeAssetMapFile, load asset map file error! file path = " + filePath2);
                return false;
            }
            local_file.MergeWith(server_file, true);
            if (!local_file.Save(filePath1))
            {
                Debug.Log("ERROR:MergeAssetMapFile, save asset map file error! file path = " + filePath1);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Follows the same load, merge and save sequence for bundle map files. The server file is
        /// read only, and the local path is overwritten on success.
        /// </summary>
        public static bool MergeBundleMapFile(string filePath1, string filePath2)
        {
            if (!File.Exists(filePath1) || !File.Exists(filePath2))
            {
                return false;
            }
            ResBundleMapFile local_file = new ResBundleMapFile();
            if (!local_file.Load(filePath1))
            {
                Debug.Log("ERROR:MergeBundleMapFile, load bundle map file error! file path = " + filePath1);
                return false;
            }
            ResBundleMapFile server_file = new ResBundleMapFile();
            if (!server_file.Load(filePath2))
            {
                Debug.Log("ERROR:MergeBundleMapFile, load bundle map file error! file path = " + filePath2);
                return false;
            }
            local_file.MergeWith(server_file, true);
            if (!local_file.Save(filePath1))
            {
                Debug.Log("ERROR:MergeBundleMapFile, save bundle map file error! file path = " + filePath1);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Follows the same sequence for bundle met files. ResIdxFilesMergeAndUpdate also uses it
        /// for the bundle anim file, so that file is read and written with the met file type.
        /// </summary>
        public static bool MergeBundleMetFile(string filePath1, string filePath2)
        {
            if (!File.Exists(filePath1) || !File.Exists(filePath2))
            {
                return false;
            }
            ResBundleMetFile local_file = new ResBundleMetFile();
            if (!local_file.Load(filePath1))
            {
                Debug.Log("ERROR:MergeBundleMetFile, load bundle met file error! file path = " + filePath1);
                return false;
            }

            ResBundleMetFile server_file = new ResBundleMetFile();
            if (!server_file.Load(filePath2))
            {
                Debug.Log("ERROR:MergeBundleMetFile, load bundle map met error! file path = " + filePath2);
                return false;
            }
            local_file.MergeWith(server_file, true);
            if (!local_file.Save(filePath1))
            {
                Debug.Log("ERROR:MergeBundleMetFile, save bundle met file error! file path = " + filePath1);
                return false;
            }
            return true;
        }

        /// <summary>
        /// cachePath holds the live local files and uncompressPath the newly unpacked ones; each
        /// index name is joined to both folders to build the local path and the server path. The
        /// merges must run before the final copy loop, because that loop moves every remaining
        /// unpacked file over its cached namesake.
        /// </summary>
        public static void ResIdxFilesMergeAndUpdate(string cachePath, string uncompressPath,
            string configIndexFile, string assetMapFile, string bundleMapFile, string bundleMetFile, string bundleAnimFile)
        {
            string localConfigIndex = cachePath + "/" + configIndexFile;
            string serverConfigIndex = uncompressPath + "/" + configIndexFile;
            // An index file that the download does not contain is left as it is in the cache.
            if (File.Exists(serverConfigIndex))
            {
                // When a merge fails, the server copy stays in uncompressPath, so the copy loop
                // below moves it over the local file.
                if (!ResIdxToolkit.MergeConfigIndexFile(localConfigIndex, serverConfigIndex))
                {
                    Debug.Log("ERROR:OnCompletedDownload, merge config index file error!");
                    Debug.Log("ERROR:old file = " + localConfigIndex);
                    Debug.Log("ERROR:new file = " + serverConfigIndex);
                }
                else
                {
                    // Deleting the merged server copy keeps the copy loop from replacing the
                    // merged local file.
                    File.Delete(serverConfigIndex);
                }
            }

            string localAssetMap = cachePath + "/" + assetMapFile;
            string serverAssetMap = uncompressPath + "/" + assetMapFile;
            if (File.Exists(serverAssetMap))
            {
                if (!ResIdxToolkit.MergeAssetMapFile(localAssetMap, serverAssetMap))
                {
                    Debug.Log("ERROR:OnCompletedDownload, merge asset map file error!");
                    Debug.Log("ERROR:old file = " + localAssetMap);
                    Debug.Log("ERROR:new file = " + serverAssetMap);
                }
                else
                {
                    File.Delete(serverAssetMap);
                }
            }

            string localBundleMap = cachePath + "/" + bundleMapFile;
            string serverBundleMap = uncompressPath + "/" + bundleMapFile;
            if (File.Exists(serverBundleMap))
            {
                if (!ResIdxToolkit.MergeBundleMapFile(localBundleMap, serverBundleMap))
                {
                    Debug.Log("ERROR:OnCompletedDownload, merge bundle map file error!");
                    Debug.Log("ERROR:old file = " + localBundleMap);
                    Debug.Log("ERROR:new file = " + serverBundleMap);
                }
                else
                {
                    File.Delete(serverBundleMap);
                }
            }

            string localBundleMet = cachePath + "/" + bundleMetFile;
            string serverBundleMet = uncompressPath + "/" + bundleMetFile;
            if (File.Exists(serverBundleMet))
            {
                if (!ResIdxToolkit.MergeBundleMetFile(localBundleMet, serverBundleMet))
                {
                    Debug.Log("ERROR:OnCompletedDownload, merge bundle met file error!");
                    Debug.Log("ERROR:old file = " + localBundleMet);
                    Debug.Log("ERROR:new file = " + serverBundleMet);
                }
                else
                {
                    File.Delete(serverBundleMet);
                }
            }

            string localBundleAnim = cachePath + "/" + bundleAnimFile;
            string serverBundleAnim = uncompressPath + "/" + bundleAnimFile;
            if (File.Exists(serverBundleAnim))
            {
                // The anim index goes through the met file merge, the same as bundleMetFile.
                if (!ResIdxToolkit.MergeBundleMetFile(localBundleAnim, serverBundleAnim))
                {
                    Debug.Log("ERROR:OnCompletedDownload, merge bundle anim file error!");
                    Debug.Log("ERROR:old file = " + localBundleAnim);
                    Debug.Log("ERROR:new file = " + serverBundleAnim);
                }
                else
                {
                    File.Delete(serverBundleAnim);
                }
            }
            // Only top-level files are moved; subfolders of uncompressPath and their contents stay
            // where they are. Each file overwrites a cache file of the same name and is then
            // deleted, so the unpack folder ends with no top-level files.
            foreach (string f in Directory.GetFiles(uncompressPath))
            {
                string fileName = Path.GetFileName(f);
                string sourceFilePath = uncompressPath + "/" + fileName;
                string destFilePath = cachePath + "/" + fileName;

                File.Copy(sourceFilePath, destFilePath, true);
                File.Delete(f);
            }
        }
        /// <summary>
        /// Makes an empty file at filePath and creates its folder first if that folder is missing.
        /// An existing file is left untouched.
        /// </summary>
        public static void CreateNewBlankFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                string directory = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                // Opening a StreamWriter creates the file with zero length. Flush and Close
                // release it at once.
                StreamWriter fs = new StreamWriter(filePath);
                if (fs == null)
                {
                    Debug.Log("ERROR:CreateNewBlankFile, file path = " + filePath);
                    return;
                }
                fs.Flush();
                fs.Close();
            }
        }


        /// <summary>
        /// Adds an index line for containFilePath to the config index at configFilePath and saves
        /// it, unless the index already contains that path. A failed load is only logged, and the
        /// method goes on with whatever the index object holds, so the save can still write a new
        /// file.
        /// </summary>
        public static void SetConfigIndexLineWithFile(string configFilePath, string containFilePath)
        {
            ResIdxFile resIdx = new ResIdxFile();
            if (!resIdx.Load(configFilePath))
            {
                Debug.Log("ERROR:SetConfigIndexLineWithFile, load error file path = " + configFilePath);
            }
            if (!resIdx.Contains(containFilePath))
            {
                ResIdxLine line = new ResIdxLine();
                // The line is keyed by the bare file name, so the folder part of containFilePath
                // is not stored.
                line.name = Path.GetFileName(containFilePath);
                line.checksum = GetFileChecksum(containFilePath);
                // Only the ".pck" extension marks a file as compressed.
                if (containFilePath.EndsWith(".pck"))
                {
                    line.compressed = true;
                }
                else
                {
                    line.compressed = false;
                }
                resIdx.SetLine(line.name, line);
                if (!resIdx.Save(configFilePath))
                {
                    Debug.Log("ERROR:SetConfigIndexLineWithFile, save error file path = " + configFilePath);
                }
            }
        }
        /// <summary>
        /// Returns the file's MD5 as 32 lowercase hex digits, or a fixed marker string when MD5 use
        /// is switched off in ResIdxFile.
        /// </summary>
        public static string GetFileChecksum(string filePath)
        {
            if (!ResIdxFile.IsUseMD5)
                return "NO_MD5_NOW";

            MD5 md5 = MD5.Create();

            FileStream fs = File.OpenRead(filePath);
            if (fs == null)
            {
                return null;
            }
            byte[] retVal = md5.ComputeHash(fs);
            fs.Close();
            // BitConverter gives text such as "AB-01"; removing the dashes and lowering the case
            // gives "ab01".
            return System.BitConverter.ToString(retVal).Replace("-", "").ToLower();
        }

    }
}
