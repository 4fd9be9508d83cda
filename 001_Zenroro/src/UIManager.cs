/*
 * Holds one scene-wide UIManager, reached through Instance, and groups inspector references for
 * the main menu, video wall, image info and FAQ panels. Its runtime behavior is a news toggle,
 * where ShowNewsButton switches between OpenNews and CloseNews by swapping its single script
 * listener, each setting the menu Animator's "go" bool, plus a quit action.
 */
using Zenroro.OnDemand.Runtime;
using Izinspector.Runtime.PropertyAttributes.Filters;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    private static UIManager _instance;
    public static UIManager Instance
    {
        get
        {
            return _instance;
        }
    }
    
    private void Awake()
    {
        // The first instance to wake keeps the slot, and any later copy destroys its whole
        // GameObject. Instance stays null until some Awake has run.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
    }

    [Group("MainMenu")]
    public Button ShowNewsButton;
    [Group("MainMenu")]
    public Animator MainMenuAnimator;

    [Group("VideoWall")]
    public Button LabelVideoButton;
    [Group("VideoWall")]
    public Button CloseInfoButton;
    [Group("VideoWall")]
    public TMP_Text VideoWallTitle;
    [Group("VideoWall")]
    public TMP_Text VideoWallInfo;
    [Group("VideoWall")]
    public GameObject VideoWallCanvas;

    [Group("ImageInfo")]
    public Button LabelImageButton;
    [Group("ImageInfo")]
    public Button CloseInfoButtonImage;
    [Group("ImageInfo")]
    public TMP_Text ImageWallTitle;
    [Group("ImageInfo")]
    public TMP_Text ImageWallInfo;
    [Group("ImageInfo")]
    public GameObject ImageWallCanvas;

    [Group("Faq")]
    public GameObject FaqCanvas;
    [Group("Faq")]
    public GameObject FaqQuestionPanel;
    [Group("Faq")]
    public RectTransform FaqQuestionContent;
    [Group("Faq")]
    public GameObject FaqAnswerPanel;
    [Group("Faq")]
    public TMP_Text FaqAnswerQuestionText;
    [Group("Faq")]
    public TMP_Text FaqAnswerText;

    void Start()
    {
        ShowNewsButton.onClick.AddListener(OpenNews);
    }

    public void OpenNews()
    {
        // RemoveAllListeners drops only listeners added from script, so listeners set in the
        // inspector stay. The swap keeps exactly one script handler, so each click flips the
        // state.
        ShowNewsButton.onClick.RemoveAllListeners();
        ShowNewsButton.onClick.AddListener(CloseNews);

        MainMenuAnimator.SetBool("go", true);
    }

    public void CloseNews()
    {
        ShowNewsButton.onClick.RemoveAllListeners();
        ShowNewsButton.onClick.AddListener(OpenNews);

        MainMenuAnimator.SetBool("go", false);
    }

    public void QuitGame()
    {
        Application.Quit();
    }
}
