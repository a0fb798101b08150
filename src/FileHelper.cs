/*
 * Packs a saved map into a tar.gz and posts it as a multipart form, downloads and unpacks maps by
 * id, and lists saved games from persistent storage. One component instance is reachable through
 * Instance. The asynchronous paths report progress and completion through events, not return
 * values. A download runs on the WebClient held in _webClient until it completes or is cancelled,
 * and uploads run as a coroutine on this component. Listing saved games first runs a one-time move
 * of save folders into a Creative folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Assets.Scripts.Tools.FileProcessing;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Хэлпер для архивации, разархивации и перемещения файлов
/// </summary>
public class FileHelper : MonoBehaviour
{
	public event Action DecompressProgressEvent;
	/// <summary>
	/// Raised only for a download that finished without cancellation or error, with the file it was
	/// saved to.
	/// </summary>
	public event Action<FileInfo> DownloadFileCompleted;
	public event Action<int> DownloadProgressChanged;
	public event Action FileUploadFail;
	public event Action FileUploadOk;

	public static FileHelper Instance { get; private set; }
    WebClient _webClient;

    /// <summary>
    /// Only one instance may exist; a second Awake throws.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
            Instance = this;
        else
            throw new InvalidOperationException();
    }

    void OnDestroy()
    {
        // Cancelling the client here stops a pending download from raising events on a destroyed
        // object.
        Instance = null;
        if(_webClient != null)
        {
            _webClient.CancelAsync();
            _webClient.Dispose();
        }
        _webClient = null;
    }

	void OnFileUploadFail()
	{
		if (FileUploadFail != null)
			FileUploadFail();
	}
	
	void OnFileUploadOk()
	{
		if (FileUploadOk != null)
			FileUploadOk();
	}

    void WebClientOnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
    {
        if (DownloadProgressChanged != null)
            DownloadProgressChanged(e.ProgressPercentage);
    }

    void WebClientOnDownloadDataCompleted(FileInfo downloadFileInfo)
    {
        if (DownloadFileCompleted != null)
            DownloadFileCompleted(downloadFileInfo);
    }

    /// <summary>
    /// Copies the map into Upload/game under persistent data and tars two files from that copy,
    /// level.dat and region/r.0.0.mcr. It then gzips the tar into a sibling .tar.gz and returns
    /// that file. The intermediate .tar file stays on disk.
    /// </summary>
    public FileInfo CompressMap(DirectoryInfo mapPath)
    {
       
	    DirectoryInfo uploadDir = new DirectoryInfo(string.Format("{0}/Upload/{1}", OptionsStorage.PersistentDataPath, "game"));

        mapPath.CopyTo(uploadDir, new[] {"r.0.0.mcr", ".dat"});
        
        string dirPath = uploadDir.FullName.Replace("\\", "/");

        FileInfo tar = new FileInfo(dirPath + ".tar");
        using (TarArchive tarArchive = TarArchive.CreateOutputTarArchive(tar.Create()))
        {
            string sourceDirectory = dirPath;

            // Entry names built from files have no leading slash, so the root is trimmed the same
            // way. RootPath can then strip it from them, leaving names such as level.dat and
            // region/r.0.0.mcr.
            if (sourceDirectory.StartsWith("/"))
                sourceDirectory = sourceDirectory.TrimStart('/');

            tarArchive.RootPath = sourceDirectory;

            TarEntry tarEntry = TarEntry.CreateEntryFromFile(dirPath + "/level.dat");
            tarArchive.WriteEntry(tarEntry, false);

			tarEntry = TarEntry.CreateEntryFromFile(string.Format("{0}/{1}/r.0.0.mcr", dirPath, "region"));
            tarArchive.WriteEntry(tarEntry, false);
        }

        FileInfo gzip = new FileInfo(tar.FullName + ".gz");
        using (Stream s = new GZipOutputStream(gzip.Create()))
        using (FileStream fs = tar.OpenRead())
        {
            byte[] writeData = new byte[4096];
            StreamUtils.Copy(fs, s, writeData);
        }
        return gzip;
    }

	/// <summary>
	/// Expands a downloaded .tar.gz into the folder that holds it and returns that folder, or null
	/// on failure. For a file D/x.tar.gz the tar goes to D/x.tar, and the target is the parent of
	/// D/x, which is D. Every entry is checked before anything is extracted. If any entry would
	/// land outside D, both archive files are deleted and nothing is extracted; on success they are
	/// deleted too.
	/// </summary>
	public DirectoryInfo DecompressMap(FileInfo gzipFile)
    {
        FileInfo tarFile = new FileInfo(Path.Combine(gzipFile.DirectoryName, Path.GetFileNameWithoutExtension(gzipFile.FullName)));
        DirectoryInfo decompressedMapDir = new DirectoryInfo(Path.Combine(tarFile.DirectoryName, Path.GetFileNameWithoutExtension(tarFile.FullName))).Parent;
        if(decompressedMapDir == null)
        {
            Debug.LogError("Exception: decompressedMapDir doesn't exist!");
            return null;
        }

        using (Stream s = new GZipInputStream(File.OpenRead(gzipFile.FullName)))
        using (FileStream fs = File.Create(tarFile.FullName))
        {
            byte[] writeData = new byte[4096];
            StreamUtils.Copy(s, fs, writeData);
        }

        bool entriesInside = true;
        using (TarInputStream tarInput = new TarInputStream(tarFile.OpenRead()))
        {
            TarEntry entry;
            while ((entry = tarInput.GetNextEntry()) != null)
            {
                if (!IsEntryInsideDirectory(decompressedMapDir.FullName, entry.Name))
                {
                    Debug.LogError("Archive entry points outside of the map directory: " + entry.Name);
                    entriesInside = false;
                    break;
                }
            }
        }
        if (!entriesInside)
        {
            gzipFile.Delete();
            tarFile.Delete();
            return null;
        }

        using (TarArchive tarArchive = TarArchive.CreateInputTarArchive(tarFile.OpenRead()))
        {
            // Files already in the target folder are overwritten, and bytes are extracted without
            // line-ending translation.
            tarArchive.SetKeepOldFiles(false); 
            tarArchive.AsciiTranslate = false;
            tarArchive.ProgressMessageEvent += TarArchiveOnProgressMessageEvent;
            tarArchive.ExtractContents(decompressedMapDir.FullName);
        }
        gzipFile.Delete();
        tarFile.Delete();
        return decompressedMapDir;
    }

    /// <summary>
    /// Resolves the entry against the destination and accepts it only if it is the destination
    /// itself or lies below it. A rooted entry such as /a/b is first cut to a/b. With destination
    /// D, the entry ../x resolves beside D and fails the prefix test. Comparing against root plus a
    /// separator keeps a sibling such as D2 from passing as inside D. A path that GetFullPath
    /// rejects with ArgumentException counts as outside.
    /// </summary>
    private static bool IsEntryInsideDirectory(string destinationDir, string entryName)
    {
        try
        {
            string name = entryName.Replace('/', Path.DirectorySeparatorChar);
            if (Path.IsPathRooted(name))
                name = name.Substring(Path.GetPathRoot(name).Length);
            string root = Path.GetFullPath(destinationDir).TrimEnd(Path.DirectorySeparatorChar);
            string full = Path.GetFullPath(Path.Combine(root, name)).TrimEnd(Path.DirectorySeparatorChar);
            return full == root || full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal);
        }
        catch (ArgumentException)
        {
            return false;
        }
    }
    
    /// <summary>
    /// Downloads map id into Downloaded/{id}/ under persistent data. The parent of that folder,
    /// Downloaded itself, is first deleted recursively, so only the latest download is kept. A
    /// failure there is logged and the download still starts.
    /// </summary>
    public void DownLoadMapFile(int id)
    {
        string fileName = string.Format("{0}/{1}", id, Constants.CompressedWorldName);

        FileInfo downloadFileInfo =
               new FileInfo(string.Format("{0}/Downloaded/{1}", OptionsStorage.PersistentDataPath, fileName));
        if (downloadFileInfo.Directory != null)
        {
            try
            {
                if (downloadFileInfo.Directory.Parent != null &&
                    downloadFileInfo.Directory.Parent.Exists)
                {
                    downloadFileInfo.Directory.Parent.Delete(true);
                }

                downloadFileInfo.Directory.Create();
            }
            catch (Exception e)
            {
				Debug.LogException(e);
            }
        }

        // Each call creates a new client; the completion handler disposes its own client and clears
        // the field if it still holds it, so StopDownloadMapFile is a no-op afterwards.
        _webClient = new WebClient();
        _webClient.DownloadProgressChanged += WebClientOnDownloadProgressChanged;
        _webClient.DownloadFileCompleted +=
            (sender, args) =>
                {
                    ((WebClient) sender).Dispose();
                    if (_webClient == sender)
                        _webClient = null;

                    // A cancelled or failed download raises no completion event.
                    if (!args.Cancelled && args.Error == null)
                        WebClientOnDownloadDataCompleted(downloadFileInfo);
                };

        _webClient.DownloadFileAsync(new Uri(Constants.WorldDownloadURL + fileName),
                                                     downloadFileInfo.FullName);
    }

    /// <summary>
    /// Cancels the current download if one is running; the completion handler then sees Cancelled
    /// and raises no event.
    /// </summary>
    public void StopDownloadMapFile()
    {
        if(_webClient == null) return;
        _webClient.CancelAsync();
    }

    /// <summary>
    /// Returns every saved game found under Saved, newest first, leaving out survival games when
    /// onlyCreative is set. While OptionsStorage.CreativeGamesMoved is false and save folders
    /// exist, it first moves top-level save folders under Saved/Creative. It then sets the flag, so
    /// the move happens once.
    /// </summary>
    public List<SavedGame> GetSavedGames(bool onlyCreative = false)
    {
		DirectoryInfo savedGamesDir = new DirectoryInfo(Path.Combine(OptionsStorage.PersistentDataPath, "Saved"));
        List<SavedGame> result = new List<SavedGame>();
        if (savedGamesDir.Exists)
        {
            var savedGames = savedGamesDir.GetDirectories();

            if (!OptionsStorage.CreativeGamesMoved && savedGames.Length > 0)
            {
                var creativeDirPath = new DirectoryInfo(Path.Combine(savedGamesDir.FullName, "Creative"));

                if (creativeDirPath.Exists)
                {
                    // When Creative is itself a saved game, it is moved into tmp together with the
                    // other folders. A fresh Creative is created and everything in tmp is moved
                    // into it, so the old save ends up as Creative/Creative, and the emptied tmp
                    // is removed.
                    if (SavedGame.CheckIsCorrect(creativeDirPath))
                    {
                        var directoryToMove = new DirectoryInfo(Path.Combine(savedGamesDir.ToString(), "tmp"));
                        MoveDirectories(directoryToMove, savedGames);
                        savedGames = directoryToMove.GetDirectories();

                        creativeDirPath.Create();

                        MoveDirectories(creativeDirPath, savedGames);
                        directoryToMove.Delete();

                        savedGames = savedGamesDir.GetDirectories();
                    }
                    else
                    {
                        // Otherwise Creative is a plain folder, and only the loose files directly
                        // inside it are deleted.
                        FileInfo[] files = creativeDirPath.GetFiles();
                        if (files.Length != 0)
                        {
                            foreach (FileInfo fileInfo in files)
                            {
                                fileInfo.Delete();
                            }
                        }
                    }
                }
                else
                {
                    creativeDirPath.Create();
                }

                var survivalDirPath = new DirectoryInfo(Path.Combine(savedGamesDir.FullName, "Survival"));
                // MoveDirectories skips any folder named Survival, so this is the only step that
                // moves it, and only when it is a valid save.
                if (survivalDirPath.Exists && SavedGame.CheckIsCorrect(survivalDirPath))
                {
                    survivalDirPath.MoveTo(Path.Combine(creativeDirPath.FullName, survivalDirPath.Name));
                }

                // Creative is skipped here as the destination and Survival by name, so the other
                // top-level saves move into Creative.
                MoveDirectories(creativeDirPath, savedGames);

                savedGames = savedGamesDir.GetDirectories();

                OptionsStorage.CreativeGamesMoved = true;
            }

            GetSavedGames(savedGames, result, onlyCreative);
        }

        return result.OrderByDescending(d => d.DateTime).ToList();
    }

    /// <summary>
    /// Moves each directory into destination under its own name, creating destination if needed.
    /// The destination itself and any folder named Survival are left in place. A name already
    /// present in destination makes MoveTo throw.
    /// </summary>
    public void MoveDirectories(DirectoryInfo destination, IEnumerable<DirectoryInfo> directories)
    {
        if (!destination.Exists)
            destination.Create();

        foreach (var directory in directories)
        {
            if (destination.FullName == directory.FullName) continue;

            if(directory.Name == "Survival") continue;

			var newPath = Path.Combine(destination.FullName, directory.Name);
			var newPathDirInfo = new DirectoryInfo(newPath);
			directory.MoveTo(newPathDirInfo.FullName);
        }
    }

    /// <summary>
    /// Walks folders depth first. A folder with a region subfolder and a level.dat is a saved game,
    /// and one with region but no level.dat is deleted. A folder without region is searched if it
    /// has subfolders; otherwise it is deleted with its files.
    /// </summary>
    static void GetSavedGames(IEnumerable<DirectoryInfo> savedGamesDirs, List<SavedGame> resultDirSet, bool onlyCreative)
    {
        foreach (var directory in savedGamesDirs)
        {
            var mapDir = new DirectoryInfo(string.Format("{0}/{1}/", directory.FullName, "region"));

            if (!mapDir.Exists)
            {
                var directories = directory.GetDirectories();
                if (directories.Count() > 0)
                {
                    GetSavedGames(directories, resultDirSet, onlyCreative);
                }
                else
                {
                    directory.Delete(true);
                }

                continue;
            }

            var dataFile = new FileInfo(string.Format("{0}/{1}", directory.FullName, "level.dat"));
            if (!dataFile.Exists)
            {
                directory.Delete(true);
                continue;
            }

            SavedGame savedGame = new SavedGame(directory, directory.Name);
            if (onlyCreative && savedGame.GameType == GameType.Survival)
                continue;
            
            resultDirSet.Add(savedGame);
        }
    }

    /// <summary>
    /// Sends a multipart/form-data POST: each nvc entry as a text field, then the file as the part
    /// paramName, then the closing boundary. The boundary is made per call from the current tick
    /// count in hex. The file goes out in 4096-byte chunks with a yield after each, so the copy
    /// spreads across frames. A failure to open the request stream, or any error while reading the
    /// response, raises FileUploadFail. A readable response is logged and raises FileUploadOk.
    /// </summary>
    IEnumerator HttpUploadFile(string url, string file, string paramName, string contentType, System.Collections.Specialized.NameValueCollection nvc)
    {
        string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
        byte[] boundarybytes = System.Text.Encoding.ASCII.GetBytes("--" + boundary + "\r\n");
        
        HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(url);
        wr.ContentType = "multipart/form-data; boundary=" + boundary;
        wr.Method = "POST";
        wr.KeepAlive = true;
        // -1 disables the request timeout, so a long upload is not cut off.
        wr.Timeout = -1;

        Stream stream;
        try
        {
            stream = wr.GetRequestStream();
        }
        catch (Exception)
        {
            OnFileUploadFail();
            yield break;
        }

        string formitem = "";
        foreach (string key in nvc.Keys)
        {
            formitem = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", boundary, key, nvc[key]);
            byte[] formitembytes = System.Text.Encoding.UTF8.GetBytes(formitem);
            stream.Write(formitembytes, 0, formitembytes.Length);
        }

        stream.Write(boundarybytes, 0, boundarybytes.Length);
        string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
        string header = string.Format(headerTemplate, paramName, file, contentType);
        byte[] headerbytes = System.Text.Encoding.UTF8.GetBytes(header);
        stream.Write(headerbytes, 0, headerbytes.Length);

        using (FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read))
        {
            byte[] buffer = new byte[4096];
            int bytesRead = 0;
            while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
            {
                System.Threading.Thread.Sleep(100);
                stream.Write(buffer, 0, bytesRead);
                yield return 0;
                stream.Flush();
            }
        }

        byte[] trailer = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
        stream.Write(trailer, 0, trailer.Length);
        stream.Close();

        WebResponse wresp = null;
        try
        {
            wresp = wr.GetResponse();
            Stream responseStream = wresp.GetResponseStream();
            StreamReader responseReader = new StreamReader(responseStream);
            string response = responseReader.ReadToEnd();
            Debug.Log(string.Format("File uploaded, server response is: {0}", response));
			OnFileUploadOk();
        }
        catch (Exception)
        {
			OnFileUploadFail();
        }
        finally
        {
            if (wresp != null)
            {
                wresp.Close();
            }
        }
    }

    /// <summary>
    /// Called by the extractor for each entry. Entry types other than regular files are logged as
    /// warnings, and so are entries that carry a message; any other entry raises
    /// DecompressProgressEvent.
    /// </summary>
    void TarArchiveOnProgressMessageEvent(TarArchive archive, TarEntry entry, string message)
    {
        if (entry.TarHeader.TypeFlag != TarHeader.LF_NORMAL && entry.TarHeader.TypeFlag != TarHeader.LF_OLDNORM)
            Debug.LogWarning("Entry type " + (char)entry.TarHeader.TypeFlag + " found!");

		if (message != null)
			Debug.LogWarning( entry.Name + " " + message);
		else if (DecompressProgressEvent != null) 
			DecompressProgressEvent ();
    }

	/// <summary>
	/// Posts the file to the world upload URL as form field file, with token sent as uploadToken;
	/// the result arrives through FileUploadOk or FileUploadFail.
	/// </summary>
	public void UploadMapfile(FileInfo file, string token)
	{
	    string url = Constants.WorldUploadURL;
		string filePath = file.FullName;
		string paramName = "file";
		string contentType = "gzip";
		System.Collections.Specialized.NameValueCollection nvc = new System.Collections.Specialized.NameValueCollection();
		nvc.Add("uploadToken", token);

		this.StartCoroutine(HttpUploadFile(url, filePath, paramName, contentType, nvc));
	}
}
