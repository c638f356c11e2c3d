/*
 * Persistent singleton that talks to a remote API and keeps a local cache of rasklad zips in
 * persistentDataPath. DownloadRaskladsZip fetches the .md5 of the current archive name. When that
 * hash differs from the stored one, DownloadFile downloads the archive and checks its MD5, and
 * extractRaskladsFromZip repacks each entry into its own zip and records it in the comma-separated
 * index list.res. An entry named "next" in an archive sets the archive name used on the following
 * check. loadRandomRasklad picks an indexed zip at random and returns its text. sendRasklad PUTs a
 * Base64-encoded JSON body.
 */
using Ionic.Zip;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using SimpleDiskUtils;
using System.Text;
using UnityEngine.Networking;
using UnityEngine;

using ServerData = System.Collections.Generic.Dictionary<string, string>;

public class RemoteAPI : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key for the MD5 of the last archive that passed verification and was extracted.
    /// When the server hash equals it, the download is skipped.
    /// </summary>
    public const string API_ARCHIVE_MD5_KEY = "ArchiveMD5";
    /// <summary>
    /// PlayerPrefs key for the archive file name to fetch. It defaults to SERVER_RASKLADS_FILE and
    /// is replaced by the content of an archive's "next" entry.
    /// </summary>
    public const string PREFS_RASKLADS_KEY = "RaskladsKey";
    /// <summary>
    /// Index of cached zip names, stored in the cache folder and read and written by
    /// loadRaskladsList and saveRaskladsList.
    /// </summary>
    public const string RASKLADS_LIST_FILE = "list.res";
    public const string SERVER_RASKLADS_FILE = "rasklads.zip"; 

    /// <summary>
    /// Set in Awake by the first instance, which then survives scene loads.
    /// </summary>
    public static RemoteAPI instance;
    public string API_url {get; set;}
    /// <summary>
    /// Событие завершения PUT-запроса к апи
    /// </summary>
    public event MethodOnPutReady OnPutReady;
    /// <summary>
    /// Событие завершения скачивания файла
    /// </summary>
    public event MethodOnDownloadReady OnDownloadReady;

    public string getRaskladsFileUrl(string filename)
    {
        return API_url + "../raskladi/" + filename;
    }
    public string getRaskladsFolder()
    {
        // The trailing slash lets callers append file names directly.
        return Application.persistentDataPath + "/";
    }
    private string replaceJsonToZip(string filename)
    {
        // Replace changes every occurrence, so "a.json" becomes "a.zip".
        return filename.Replace(".json", ".zip");
    }
    private string replaceZipToJson(string filename)
    {
        return filename.Replace(".zip", ".json");
    }

    void Awake()
    {
        Debug.Log("RemoteAPI.Awake");
        // The first instance is kept across scene loads. Any later copy destroys its whole
        // GameObject.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Use this for initialization
    /// </summary>
    void Start ()
    {
        Debug.Log("RemoteAPI.Start");
	}

    /// <summary>
    /// Отправить расклад в удалённый API.
    /// </summary>
    /// <param name="json">json-объект с раскладом</param>
    public void sendRasklad(JSONObject json)
    {
        // Fire and forget: the result arrives only through OnPutReady.
        StartCoroutine(putData("cmd=send", json.ToString()));
    }

    /// <summary>
    /// Метод, вызываемый по завершении запроса к серверу
    /// </summary>
    /// <param name="request">выполненный запрос</param>
    public delegate void MethodOnPutReady(UnityWebRequest request);
    public delegate void MethodOnDownloadReady(UnityWebRequest request);

    /// <summary>
    /// Выполнение запроса PUT к серверу API и получение ответа.
    /// </summary>
    /// <param name="args">Строка запроса</param>
    /// <param name="data">Данные для отправки</param>
    private IEnumerator putData(string args, string data)
    {
        var url = API_url + "?" + args;

        var encoding = new System.Text.UTF8Encoding();        
        // The body is the Base64 text of the UTF-8 data, sent as that text's bytes.
        var bytes = encoding.GetBytes(Base64Encode(data));  

        var request = UnityWebRequest.Put(url, bytes);
        request.SetRequestHeader("content-type", "application/json; charset=UTF-8");
        yield return request.SendWebRequest();

        // Handlers receive the request whatever the outcome, errors included. They must read it
        // right away because it is disposed on the next line.
        if (OnPutReady != null){
            OnPutReady(request);
        }
        request.Dispose();
    }

    /// <summary>
    /// Скачиваем новый архив c раскладами для пасьянса 
    /// </summary>
    public IEnumerator DownloadRaskladsZip()
    {
        DebugLog.Log("DownloadRaskladsZip");

        //Запрашиваем md5 последнего ключа
        string filename = PlayerPrefs.GetString(PREFS_RASKLADS_KEY, SERVER_RASKLADS_FILE);
        string url = getRaskladsFileUrl(filename);
        // Asks for the hash file next to the archive, for example ".../raskladi/rasklads.zip.md5".
        UnityWebRequest request = UnityWebRequest.Get(url + ".md5");

        yield return request.SendWebRequest();

        // Response codes from 400 up are errors.
        if (request.isNetworkError || (request.responseCode >= 400))
        {
            DebugLog.Log("Network error: " + request.error);
        } else
        {
            string serverMd5 = request.downloadHandler.text;
            string prefsMd5 = PlayerPrefs.GetString(API_ARCHIVE_MD5_KEY);
            DebugLog.Log("server md5: " + serverMd5 + " prefs md5: " + prefsMd5);
            // Any difference starts a download, including an empty stored hash on first run. The
            // comparison is exact, so extra whitespace in the response also counts as a
            // difference.
            if(serverMd5 != prefsMd5)
            {
                //если новый ключ, значит качаем новый архив и распаковываем в кэш
                StartCoroutine(DownloadFile(filename, serverMd5));
            }
        }
        // This request is disposed as soon as the download coroutine starts; the download is not
        // awaited here.
        request.Dispose();
    }

    /// <summary>
    /// Скачиваем файл в кэш и проверяем md5
    /// </summary>
    /// <returns>The file.</returns>
    /// <param name="filename">Filename.</param>
    /// <param name="md5">md5</param>
    public IEnumerator DownloadFile(string filename, string md5)
    {
        DebugLog.Log("DownloadFile " + filename);

        var filePath = getRaskladsFolder() + filename;
        var url = getRaskladsFileUrl(filename);
        // Any file already at the target path is deleted first, so nothing from an earlier attempt
        // is kept.
        DiskUtils.DeleteFile(filePath);

        UnityWebRequest webRequest = new UnityWebRequest(url);
        webRequest.downloadHandler = new DownloadHandlerFileRange(filePath, webRequest);
        yield return webRequest.SendWebRequest();

        // Transport errors and HTTP status 400 or above skip verification, but still reach
        // OnDownloadReady below.
        if (webRequest.isNetworkError || (webRequest.responseCode >= 400))
        {
            DebugLog.Log("Network error: " + webRequest.error);
        }
        else
        {            
            DebugLog.Log("Response code: " + webRequest.responseCode);
            string localMd5 = Utility.FileMD5(filePath);
            DebugLog.Log("server md5: " + md5 + " local md5: " + localMd5);
            // The archive is extracted and its hash stored only when the MD5 matches. On a
            // mismatch the stored hash stays as it was, so the next check downloads again.
            if (md5 == localMd5)
            {
                extractRaskladsFromZip(filePath);
                PlayerPrefs.SetString(API_ARCHIVE_MD5_KEY, localMd5);
            }
            // The archive itself is removed whether or not it matched; only the per-entry zips
            // stay in the cache.
            DiskUtils.DeleteFile(filePath);
        }

        // Raised on both the failure path and the success path, with the request disposed right
        // after.
        if (OnDownloadReady != null)
        {
            OnDownloadReady(webRequest);
        }
        webRequest.Dispose();
    }

    /// <summary>
    /// Расскладываем json-и в zip-ы
    /// </summary>
    /// <param name="zipFile">полный путь к файлу архива</param>
    private void extractRaskladsFromZip(string zipFile)
    {
        string nextRasklad = string.Empty;
        int total = 0;
        // Names already in the index are skipped without being extracted, so re-extracting the
        // same archive adds nothing.
        Hashtable fileList = loadRaskladsList(); 
        using (ZipFile zip = Ionic.Zip.ZipFile.Read(zipFile))
        {
            foreach (ZipEntry entry in zip.Entries)
            {
                // For example, entry "123.json" is checked against the key "123.zip".
                if(fileList.ContainsKey(replaceJsonToZip(entry.FileName)))
                {
                    continue;
                }
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    entry.Extract(memoryStream);
                    nextRasklad = Encoding.UTF8.GetString(memoryStream.ToArray());
                    DebugLog.Log("Filename: " + entry.FileName + "\nContent: " + nextRasklad);
                    // The content of the "next" entry is the archive name to request next time. It
                    // is accepted only if it resolves to a path inside the cache folder.
                    if(entry.FileName == "next"){
                        if (isInsideRaskladsFolder(getRaskladsFolder() + nextRasklad))
                        {
                            PlayerPrefs.SetString(PREFS_RASKLADS_KEY, nextRasklad);
                        }
                    } else
                    {
                        // Only zips that were actually written are indexed and counted.
                        if (zipRasklad(entry.FileName, nextRasklad))
                        {
                            fileList[replaceJsonToZip(entry.FileName)] = 0;
                            total++;
                        }
                    }
                }
            }
        }
        // The index is rewritten even when no zip was added.
        saveRaskladsList(fileList);
        DebugLog.Log("Add new " + total + " rasklads");
    }

    /// <summary>
    /// Сохраняем расклад в отдельный zip файл 
    /// </summary>
    /// <param name="filename">json- файл</param>
    /// <param name="content">контент</param>
    private bool zipRasklad(string filename, string content)
    {
        bool result = false;
        // For example, "123.json" becomes persistentDataPath + "/123.zip".
        var zipFile = getRaskladsFolder() + replaceJsonToZip(filename);
        // Entry names whose ".." segments resolve outside the cache folder are refused and return
        // false.
        if (!isInsideRaskladsFolder(zipFile))
        {
            DebugLog.Log("Skip entry outside rasklads folder: " + filename);
            return result;
        }
        // An existing zip is not overwritten and returns false, so in that case it is not added to
        // the index.
        if (!File.Exists(zipFile))
        {
            try
            {
                using (ZipFile zip = new Ionic.Zip.ZipFile())
                {
                    zip.AddEntry(filename, content);
                    zip.Save(zipFile);
                    zip.Dispose();
                }
                result = true;
            }
            catch (Exception e)
            {
                // A failed write is only logged, and the method returns false.
                DebugLog.Log(e.Message);
            }
        }

        return result;
    }

    /// <summary>
    /// Загружаем случайный zip c кэша
    /// </summary>
    /// <returns>Json string</returns>
    public string loadRandomRasklad()
    {
        DebugLog.Log("loadRandomRasklad");
        string result = null;
        // The pick is drawn from the index, not from a directory listing, so only listed zips can
        // be chosen.
        ArrayList rasklads = getRaskladsList();
        if(rasklads.Count > 0)
        {
            // The integer Range excludes its upper bound, so index runs from 0 to Count-1. An
            // empty index returns null.
            int index = UnityEngine.Random.Range(0, rasklads.Count);
            result = loadRasklad((string)rasklads[index]);
        }
        return result;
    }
    public string loadRasklad(string zipFile)
    {
        DebugLog.Log("loadRasklad " + zipFile);

        string result = string.Empty;
        string filename = getRaskladsFolder() + zipFile;
        // zipRasklad writes one entry per zip, so the first entry holds the whole text.
        using (ZipFile zip = ZipFile.Read(filename))
        {
            IEnumerator<ZipEntry> enumerator = zip.Entries.GetEnumerator();
            enumerator.MoveNext();
            ZipEntry entry = enumerator.Current;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                entry.Extract(memoryStream);
                result = Encoding.UTF8.GetString(memoryStream.ToArray());
                DebugLog.Log("Filename: " + entry.FileName + "\nContent: " + result);
            }
        }

        return result;
    }
    
    /// <summary>
    /// Собираем список названий всех раскладов
    /// </summary>
    public ArrayList getRaskladsList()
    {
        // Hashtable key order is unspecified, so list order is arbitrary.
        return new ArrayList(loadRaskladsList().Keys);
    }

    public Hashtable loadRaskladsList()
    {
        Hashtable rasklads = new Hashtable();
        // A null result is treated as a missing file and gives an empty table.
        string list = DiskUtils.LoadTextFile(getRaskladsFolder() + RASKLADS_LIST_FILE);

        if(list != null){
            // Rows are saved joined with ",\n", and Trim removes the newline. "a.zip,\nb.zip"
            // gives keys "a.zip" and "b.zip". A duplicate row collapses into one key, and an empty
            // file gives none.
            var rows = list.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string raskladTitle in rows)
            {
                // The value 0 is a placeholder; only the keys are used.
                rasklads[raskladTitle.Trim()] = 0;
            }
        }
        return rasklads;
    }

    public void saveRaskladsList(Hashtable list)
    {
        // Key order is arbitrary, so the order of rows in the saved file can change between saves.
        ArrayList listArray = new ArrayList(list.Keys);
        string[] rows = new string[listArray.Count];
        int i;
        for (i = 0; i < listArray.Count; i++)
        {
            rows[i] = (string)listArray[i];
        }
        // The ",\n" separator matches the split in loadRaskladsList, which also trims the newline.
        string str = String.Join(",\n", rows);

        try
        {
            // A failed save is only logged, so the in-memory table and the file can differ
            // afterwards.
            DiskUtils.SaveTextFile(str, getRaskladsFolder() + RASKLADS_LIST_FILE);
        }
        catch (Exception e)
        {
            DebugLog.Log(e.Message);
        }
    }

    public void printRaskladsStats(){
        DebugLog.Log("printRaskladsStats");

        ArrayList list = getRaskladsList();
        DebugLog.Log("Total rasklads: " + list.Count);
    }

    private bool isInsideRaskladsFolder(string path)
    {
        try
        {
            string baseFull = Path.GetFullPath(getRaskladsFolder());
            string full = Path.GetFullPath(path);
            // Ordinal prefix test on normalized full paths. The base ends with a separator, so a
            // sibling folder such as "datax" next to "data/" does not match, and "/data/../etc/x"
            // normalizes to "/etc/x" and fails. The length check rejects the folder itself.
            return full.StartsWith(baseFull, StringComparison.Ordinal) && full.Length > baseFull.Length;
        }
        catch (Exception)
        {
            // Any path that cannot be normalized counts as outside.
            return false;
        }
    }

    public string Base64Encode(string plainText)
    {
        var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
        // For example, "ab" encodes to "YWI=".
        return System.Convert.ToBase64String(plainTextBytes);
    }

    public string Base64Decode(string base64EncodedData)
    {
        // Throws FormatException when the input is not valid Base64.
        var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
        return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
    }
}
