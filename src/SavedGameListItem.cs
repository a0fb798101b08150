/*
 * List row for one saved game. Init fills the name, date and type labels, stores the SavedGame as
 * the row value, and loads its screenshot in a coroutine. Delete and upload clicks are forwarded
 * with the row itself through the two events, and the owning window acts on them. Screenshots go
 * through a cache dictionary supplied by the caller and keyed by file URL, so rows for the same
 * file reuse one texture.
 */
using System;
using Assets.Scripts.Tools.FileProcessing;
using UnityEngine;

public class SavedGameListItem : ListItem
{
    public UIButtonAdv DeleteButton;
    public UIButtonAdv UploadOnlineButton;
    public UITexture ScreenshotTexture;
    public UILabel DateLabel;
    public UILabel GameTypeLbl;

    public event Action<SavedGameListItem> OnDeleteClick;
    public event Action<SavedGameListItem> OnUploadOnlineButtonClick;

    private void DeleteButtonOnClick()
    {
        if (OnDeleteClick != null)
        {
            OnDeleteClick(this);
        }
    }

    private void UploadOnlineButtonOnClick()
    {
        if (OnUploadOnlineButtonClick != null)
            OnUploadOnlineButtonClick(this);
    }

    protected override void Awake()
    {
        base.Awake();
        DeleteButton.Clicked += DeleteButtonOnClick;
        DeleteButton.Label.text = Language.Get("SinglePlayerWnd_DELETE");
        UploadOnlineButton.Clicked += UploadOnlineButtonOnClick;
        UploadOnlineButton.Label.text = Language.Get("SinglePlayerWnd_UPLOAD_ONLINE");
    }

    public void Init(SavedGame savedGame, System.Collections.Generic.Dictionary<string, Texture2D> screenshotCache)
    {
        Text = savedGame.GameName;
        DateLabel.text = savedGame.DateTime.ToString("dd/MM/yyyy hh:mm tt");
        GameTypeLbl.text = savedGame.GameType.ToString();
        // Survival saves get no upload button: its GameObject is destroyed.
        if (savedGame.GameType==GameType.Survival)
        {
            Destroy(UploadOnlineButton.gameObject);
        }
        SetValue(savedGame);

        if (!savedGame.Screenshot.Exists)
            return;
        // The path is percent-escaped for a file URL. Slashes and backslashes are then restored,
        // and '+', which EscapeURL uses for spaces, becomes '%20'.
        string imagePath =
            WWW.EscapeURL(savedGame.Screenshot.FullName, System.Text.Encoding.UTF8).
            Replace("%2f", "/").Replace("%5c", "\\").Replace("+", "%20");
        string fullImagePath = string.Format("file:///{0}", imagePath);
        StartCoroutine(LoadImageUrl(fullImagePath, screenshotCache));
    }

    private System.Collections.IEnumerator LoadImageUrl(string imagePath,
                                                    System.Collections.Generic.Dictionary<string, Texture2D> screenshotCache)
    {
        Texture2D screenshot;
        // On a cache miss the file is fetched with WWW and the resulting texture is cached before
        // the WWW is disposed.
        if (!screenshotCache.TryGetValue(imagePath, out screenshot))
        {
            WWW www = new WWW(imagePath);
            yield return www;
            screenshot = www.textureNonReadable;
            screenshotCache[imagePath] = screenshot;
            www.Dispose();
        }
        ScreenshotTexture.mainTexture = screenshot;

    }
}
