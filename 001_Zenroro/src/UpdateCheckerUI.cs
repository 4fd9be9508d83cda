using Zenroro.UrlSystem.Runtime.Utility;
using System;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public sealed class UpdateCheckerUI : UIBehaviour
{
    [Header("Settings")]
    [SerializeField] string m_updateLabelFormatted = "{0} -> {1}";

    [Header("References")]
    [SerializeField] GameObject m_panel;
    [SerializeField] Button m_downloadButton;
    [SerializeField] TMP_Text m_versionInfoText;

    string _targetUrl;

    // Doing the check asynchronusly could theoretically introduce some issues, but we're starting the routine earlier so
    // that the web request from UpdateChecker will add latency, which somewhat mitigates the issues
    protected override async void Awake()
    {
        // Polls once per frame until the URL table is loaded, because the checker builds its URLs
        // from Links.
        while (!Links.IsLoaded)
        {
            await Task.Yield();
        }

        // The panel stays hidden unless the check finds an update.
        m_panel.SetActive(false);

        m_downloadButton.onClick.AddListener(DownloadTargetVersion);

        Check();
    }

    private async void Check()
    {
        var (hasUpdates, targetUrl, targetVersion) = await UpdateChecker.CheckForUpdates();

        if (!hasUpdates)
        {
            return;
        }

        // With the default format, "1.0.0" and 1.1.0 give "1.0.0 -> 1.1.0".
        m_versionInfoText.text = string.Format(m_updateLabelFormatted, Application.version, targetVersion);
        m_panel.SetActive(true);
        // Set only when an update was found, so the button only works once the panel is shown.
        _targetUrl = targetUrl;
    }

    private void DownloadTargetVersion()
    {
        // Opens the download in the browser and then quits the app.
        Application.OpenURL(_targetUrl);
        m_panel.SetActive(false);
        Application.Quit();
    }
}
