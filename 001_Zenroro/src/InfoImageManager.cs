/*
 * Lets the player open an image view by pointing at info points in the scene. On each physics
 * step, while no view is open, a ray from the mouse cursor looks for an InfoPoint and shows a
 * label button beside the cursor. Clicking the button calls ShowInfos, which freezes and hides the
 * player, turns on that point's virtual camera and fills the image-wall canvas. HideInfos, wired
 * to the close button, reverses this. The canShowInfo flag and _tempVideoCam carry the open view
 * from ShowInfos to HideInfos. Start must run first because it caches the UI, player and camera
 * references.
 */
using Zenroro.ReadyPlayerMe;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public class InfoImageManager : MonoBehaviour
{
    Animator infoCanvasAnim;
    private int layer_mask;
    // Start is called before the first frame update
    void Start()
    {
        // Only colliders on this layer are tested, so objects on other layers neither hit nor
        // block the ray.
        layer_mask = LayerMask.GetMask("InfoPoint");
        infoCanvasAnim = UIManager.Instance.ImageWallCanvas.GetComponent<Animator>();
        _player = GetComponent<DaltaNia.Scripts.PlayerController>();
        _playerMesh = AvatarLoader.Instance.playerAvatar;
        _additionalCameraData = Camera.main.GetComponent<UniversalAdditionalCameraData>();
    }

    void ShowLabel()
    {
        Ray ray = Camera.main.ScreenPointToRay(Mouse.current.position.ReadValue());
        RaycastHit hit;
        // The ray reaches at most 20 world units from the camera.
        if (Physics.Raycast(ray, out hit, 20, layer_mask))
        {
            // The label is rebuilt only when it is hidden or the cursor has moved to another
            // object. Otherwise the listeners stay as they are and only the position below is
            // updated.
            if (!UIManager.Instance.LabelImageButton.gameObject.activeInHierarchy || _tempInfoPoint != hit.transform.gameObject)
            {
                // An object on the layer without an InfoPoint ends the step early and leaves the
                // button unchanged, without repositioning it.
                if (!hit.transform.gameObject.GetComponent<InfoPoint>())
                {
                    return;
                }

                _tempInfoPoint = hit.transform.gameObject;
                InfoPoint tempInfo = hit.transform.gameObject.GetComponent<InfoPoint>();
                // The label text is taken from the button's third child, so this depends on the
                // order of the button's children.
                UIManager.Instance.LabelImageButton.transform.GetChild(2).GetComponent<TMP_Text>().text = tempInfo.labelText;
                // The previous point's listeners go first, so one click opens only this point.
                UIManager.Instance.LabelImageButton.onClick.RemoveAllListeners();
                UIManager.Instance.CloseInfoButtonImage.onClick.RemoveAllListeners();
                // The closure reads the captured point's fields when the button is clicked, not
                // when it is wired.
                UIManager.Instance.LabelImageButton.onClick.AddListener(() => ShowInfos(tempInfo.VideoCam, tempInfo.labelText, tempInfo.labelDescription, tempInfo.RemovePP));
                UIManager.Instance.CloseInfoButtonImage.onClick.AddListener(() => HideInfos());
                UIManager.Instance.LabelImageButton.gameObject.SetActive(true);
            }

            // The button follows the cursor in screen coordinates on every step while the ray
            // hits.
            UIManager.Instance.LabelImageButton.transform.position =
                Mouse.current.position.ReadValue();
        }
        else
        {
            // A miss clears everything, including the image-wall canvas. This branch runs only
            // while canShowInfo is true, so an open view is never closed from here.
            UIManager.Instance.LabelImageButton.gameObject.SetActive(false);
            UIManager.Instance.LabelImageButton.onClick.RemoveAllListeners();
            UIManager.Instance.CloseInfoButtonImage.onClick.RemoveAllListeners();
            UIManager.Instance.ImageWallCanvas.SetActive(false);
        }
    }

    private void FixedUpdate()
    {
        // ShowInfos sets this to false, so raycasting stops until HideInfos sets it back.
        if (canShowInfo)
        {
            ShowLabel();
        }
    }

    void ShowInfos(CinemachineVirtualCamera imageCam, string labelText, string labelDescription, bool removePP)
    {
        Debug.Log(imageCam.name);
        canShowInfo = false;
        UIManager.Instance.LabelImageButton.gameObject.SetActive(false);
        _player.enabled = false;
        _playerMesh.SetActive(false);
        UIManager.Instance.ImageWallCanvas.SetActive(true);
        // When removePP is false, post-processing is left in whatever state it is already in.
        if (removePP)
        {
            _additionalCameraData.renderPostProcessing = false;
        }
        imageCam.gameObject.SetActive(true);
        // The camera is stored so that HideInfos can turn it off again.
        _tempVideoCam = imageCam;
        UIManager.Instance.ImageWallTitle.text = labelText;
        UIManager.Instance.ImageWallInfo.text = labelDescription;
        infoCanvasAnim.SetTrigger("Open");

    }

    public void HideInfos()
    {
        _player.enabled = true;
        _playerMesh.SetActive(true);
        // Post-processing is turned back on only when a camera was stored, and then it is set to
        // true whether or not it was turned off.
        if (_tempVideoCam != null)
        {
            _tempVideoCam.gameObject.SetActive(false);
            _additionalCameraData.renderPostProcessing = true;
            _tempVideoCam = null;
        }

        infoCanvasAnim.SetTrigger("Close");
        canShowInfo = true;
    }

    private bool canShowInfo = true;
    private CinemachineVirtualCamera _tempVideoCam;
    private GameObject _tempInfoPoint;
    private DaltaNia.Scripts.PlayerController _player;
    private GameObject _playerMesh;
    private UniversalAdditionalCameraData _additionalCameraData;
}
