/*
 * Shows one video's title on a clickable card and, when its Button is pressed, passes that card's
 * VideoInfo to any onClick listeners. Call SetVideo before the card is clicked so the click
 * carries a video.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Zenroro.Runtime.Agora.UI.Graphics
{
    [RequireComponent(typeof(Button))]
    public class LimVideoCardUI : UIBehaviour
    {
        [SerializeField] private TMP_Text m_titleText;
        [SerializeField] private Image m_previewImage;
        public event Action<VideoInfo> onClick;

        public VideoInfo Info { get; private set; }

        protected override void Awake()
        {
            GetComponent<Button>().onClick.AddListener(Click);
        }

        public void SetVideo(VideoInfo video)
        {
            Info = video;
            m_titleText.text = Info.Title;
            // The preview sprite is cleared on every assignment, so a reused card does not keep a
            // previous video's image.
            m_previewImage.sprite = null;
        }

        private void Click()
        {
            // select this video
            onClick?.Invoke(Info);
        }
    }
}
