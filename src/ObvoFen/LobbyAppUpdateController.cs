/*
 * Downloads and installs an Android app update. ShowUpdatePopup first sends a HEAD request to read
 * the package size, then shows an update popup. Pressing UPDATE creates the Java plugin bridge,
 * fades in the download panel and starts DownloadApk. DownloadApk buffers the whole file in
 * memory, writes it under persistentDataPath and asks the plugin to install it. Meanwhile
 * FixedUpdate's DownloadWatcher renders progress from shared fields and, once isDone is set,
 * reveals an install button that repeats the install.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace ObvoFen
{
  public class LobbyAppUpdateController : MonoBehaviour
  {
    [SerializeField] private Button btnInstall;
    [SerializeField] private Text txtProgress;
    [SerializeField] private CanvasGroup CG_DownloadPanel;

    /// <summary>
    /// Turned on by the first UPDATE press. DownloadWatcher shows no progress until then.
    /// </summary>
    private bool hasPreparedToDownloadAndroid = false;
    /// <summary>
    /// Ensures the install button's listener is added only once, even if DownloadWatcher sees
    /// isDone on many frames.
    /// </summary>
    private bool hasDisplayDownloadCompleted = false;
    
    private string downloadUrl;
    private string fileName;
    private string fullPath;
    private bool isDone;
    private float curProgress;

    /// <summary>
    /// Bytes received so far, copied from the request each frame. After success it is replaced by
    /// the header size so the display ends at 100%.
    /// </summary>
    private ulong downloadedBytes = 0;
    /// <summary>
    /// Content-Length string from the HEAD request. It stays null until GetUpdateFileSize finishes,
    /// which keeps DownloadWatcher from parsing it.
    /// </summary>
    private string updateFileSize;

    private AndroidJavaClass unityPlayerClass;
    private AndroidJavaObject currentActivity;
    private AndroidJavaObject ourTargetPluginJavaObject;
    private string targetPluginFQCN = "com.valbetia.utility.AppUpdater";

    #region METHODS

    private void AndroidSetup()
    {
      unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
      currentActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
      // The plugin object is built with the current activity, and InstallApk later calls it on
      // that activity's UI thread.
      ourTargetPluginJavaObject = new AndroidJavaObject(targetPluginFQCN, currentActivity);
    }

    private void FixedUpdate()
    {
      DownloadWatcher();
    }

    #endregion

    #region PUBLIC

    public void ShowUpdatePopup(string content)
    {
      StartCoroutine(GetUpdateFileSize(() =>
      {
        // The popup only appears after the HEAD request completes, so updateFileSize is already
        // set, or null if the header was absent.
        Singleton<LobbyPopupManager>.Instance.TriggerPopupPanel(PopupType.NORMAL, "A new update is available, download now!", string.Empty, content, "UPDATE", () =>
        {
          OnUpdateButtonClicked();
        });
      }));
    }

    public void SetupUpdater()
    {
      downloadedBytes = 0;
      
      AndroidSetup();
    }

    private void OnUpdateButtonClicked()
    {
      Debug.LogWarning("{LobbyAppUpdateController} Ready to download app");
      hasPreparedToDownloadAndroid = true;
      // Runs again on every RETRY from DownloadApk's error popup, which rebuilds the Java objects
      // and restarts the download.
      SetupUpdater();
      SetupForDownloadApp();
    }

    IEnumerator GetUpdateFileSize(Action update)
    {
      using (UnityWebRequest uwr = UnityWebRequest.Get(LobbyPropertiesManager.Instance.serverInfo.downloadUrl + LobbyPropertiesManager.Instance.serverInfo.appUrl + "?v=" + LobbyPropertiesManager.Instance.Timestamp))
      {
        // HEAD asks only for headers, so the size is read without downloading the package.
        uwr.method = "HEAD";
        uwr.SendWebRequest();
        
        while (!uwr.isDone)
        {
          yield return null;
        }

        updateFileSize = uwr.GetResponseHeader("Content-Length");
      }

      update?.Invoke();

      yield return null;
    }

    private void SetupForDownloadApp()
    {
      downloadedBytes = 0;
      isDone = false;

      Debug.LogWarning("{LobbyAppUpdateController} Run Android Download");
      downloadUrl = LobbyPropertiesManager.Instance.serverInfo.downloadUrl + LobbyPropertiesManager.Instance.serverInfo.appUrl;

      CG_DownloadPanel.blocksRaycasts = true;
      CG_DownloadPanel.DOKill();
      CG_DownloadPanel.DOFade(1, 0.3f);

      // A non-zero value lets DownloadWatcher's downloadedBytes > 0 guard pass before the request
      // reports any bytes.
      downloadedBytes = 100;
      StartCoroutine("DownloadApk");
    }
    public void DefaultDownload(string url)
    {
      Application.OpenURL(url);
    }

    private IEnumerator DownloadApk()
    {
      UnityWebRequest www = new UnityWebRequest(downloadUrl);
      www.downloadHandler = new DownloadHandlerBuffer();
      www.SendWebRequest();

      while (!www.isDone)
      {
        downloadedBytes = www.downloadedBytes;
        yield return null;
      }

      if (!string.IsNullOrEmpty(www.error))
      {
        Debug.LogError("<color=red> Download error code: " + www.responseCode + ", messages: " + www.error + "</color>");
        www.Dispose();
        Singleton<LobbyPopupManager>.Instance.TriggerPopupPanel(PopupType.ERROR, "NETWORK CONNECTION ERROR", string.Empty, "Please check your internet connection.", "RETRY", () =>
        {
          OnUpdateButtonClicked();
        });
        yield break;
      }

      isDone = true;
      // If the header is missing or not a number, TryParse leaves 0 and DownloadWatcher stops
      // refreshing the progress text.
      ulong.TryParse(updateFileSize, out downloadedBytes);

      // The file name is the text after the last slash, so "builds/app.apk" gives "app.apk". A
      // name with no slash gives index -1 + 1 = 0 and keeps the whole string.
      fileName = LobbyPropertiesManager.Instance.serverInfo.appUrl.Substring(LobbyPropertiesManager.Instance.serverInfo.appUrl.LastIndexOf("/") + 1);
      fullPath = Application.persistentDataPath + "/" + fileName;
      System.IO.File.WriteAllBytes(fullPath, www.downloadHandler.data);
      www.Dispose();

      InstallApk();
    }

    private void InstallApk()
    {
      currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
      {
        ourTargetPluginJavaObject.Call("install", "file://" + Application.persistentDataPath + "/", fileName);
      }));
    }

    private void DownloadWatcher()
    {
      if (hasPreparedToDownloadAndroid && downloadedBytes > 0 && updateFileSize != null)
      {
        double totalSize = ConvertToMBs(updateFileSize);
        double downloadedSize = ConvertToMBs(downloadedBytes);
        // Percent is clamped to 0-100, so 26,000,000 of 52,000,000 bytes shows 50%.
        int downloadProgess = (int)Mathf.Clamp(((float)downloadedBytes / float.Parse(updateFileSize) * 100), 0f, 100f);
        txtProgress.text =  "Current Progress: " + downloadProgess + "%" + "\n" + "Downloaded: " + "\n" + downloadedSize.ToString("F1") + "MB / " + totalSize.ToString("F1") + "MB";
      }

      if (!hasDisplayDownloadCompleted && isDone)
      {
        hasDisplayDownloadCompleted = true;
        btnInstall.onClick.AddListener(InstallApk);
        btnInstall.gameObject.SetActive(true);
      }
    }

    private double ConvertToMBs(string val)
    {
      // Uses decimal megabytes, so 52,000,000 bytes is shown as 52.0MB.
      return ((double.Parse(val)) / 1000.0d) / 1000.0d;
    }

    private double ConvertToMBs(ulong val)
    {
      // Divides in float before widening to double, matching the string overload's units.
      return ((float)val / 1000.0f) / 1000.0f;
    }

    #endregion
  }
}
