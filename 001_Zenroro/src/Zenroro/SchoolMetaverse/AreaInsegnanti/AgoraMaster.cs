using System;
using System.Collections;
using Agora.Rtc;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Zenroro.SchoolMetaverse.AreaInsegnanti
{
    /// <summary>
    /// Drives the teacher video call: a token is fetched first, the engine is created only after
    /// that, and the UI buttons are wired only once the engine exists.
    /// </summary>
    public class AgoraMaster : MonoBehaviour
    {
        // Credenziali Agora VideoCall e Token (gestire le autorizzazioni, il certificato e i token sulla
        // dashboard di Agora)
        private string _appID = "YOUR_AGORA_APP_ID";
        private string _token = "";

        [SerializeField] private string apiUrl = "https://tokens.example/metaverso-scuole/test/service/app/getTokenAgora/index.php";

        private uint remoteUid = 0; // Uid dell'utente con cui si sta facendo la videochiamata
        private bool IsMuted; // Stato della videocamera

        private bool sharingScreen = false; // Stato della condivisione dello schermo
        private GameObject localRawImage;
        [SerializeField] private Button JoinBtn; // canale per entrare nella videochiamata dopo aver inserito il nome del canale
        [SerializeField] private Button LeaveBtn; // canale per uscire dalla videochiamata
        [SerializeField] private Button CamOffBtn; // button per disattivare la videocamera dell'utente locale
        [SerializeField] private Button MicOffBtn; // button per disattivare il mic dell'utente locale

        [SerializeField] private Button ShareScreenBtn; // Button per condividere o fermare la condivisione dello schermo
        // dell'utente locale

        private bool IsCameraOff;
        internal IRtcEngine RtcEngine; // Oggetto con cui si gestiscono i dettagli delle varie funzioni di libreria Agora.

        // Oggetti da modificare nell'interfaccia utente del gioco
        public Transform FaceContainer; // Oggetto Game Object che presenta agli angoli
                                        // l'immagine della video chiamata degli utenti che partecipano alla call.
        public GameObject CallView; // Canvas che contiene il container della immagini degli utenti(nella scena insegnantiLAb)
        public GameObject ChannelNameView; // Canvas per mostrare la view per inserire il nome del canale da inserire 
                                           // per iniziare la videochiamata(nella scena insegnantiLAb)
        public Button EnterBtn; // Button che aggancia evento per start della videcochiamata(nella scena insegnantiLAb)
        public TMP_InputField _channelNameIF;  // Canvas input field per l'inserimento del nome del canale da
                                               // inserire per iniziare la videochiamata(nella scena insegnantiLAb)
        public GameObject UserRawImagePrefab; // Prefabbricato dell'anteprima video dell'utente

        // Start is called before the first frame update
        void Start()
        {
            // Aggancio dell'evento al button EnterBtn per la join alla videochiamata
            EnterBtn.onClick.AddListener(() => { StartCoroutine(GetTokenAgora()); });

            // The participant count is static, so it is reset here to keep a count left over from
            // an earlier scene from inflating the grid layout.
            StaticheAgora.UserNumbers = 0; // Inizializzazion egli utenti con cui si sta facendo la videochiamata
        }


        // Update is called once per frame
        void Update()
        {
            CheckPermissions();
        }

        // Quando si esce dell'applicazione si dealloca la risorsa RtcEngine, ovvero l'SDK Agora.
        void OnApplicationQuit()
        {
            // Leave uses RtcEngine, so it only runs while the engine exists; the engine is
            // disposed afterwards and cleared so no later call reaches a disposed object.
            if (RtcEngine != null)
            {
                Leave();
                RtcEngine.Dispose(false);
                RtcEngine = null;
            }
        }

        // Al momento non si gestisce la permission Microfono -Camera per IPAD e AS web.
        private void CheckPermissions()
        {
        }

        /// <summary>
        /// Inizializzazione 
        /// </summary>
        private void InitEngine()
        {
            SetupVideoSDKEngine();
            InitEventHandler();
            SetupUI();
        }

        /// <summary>
        /// Inizializzazione variabili AppID, Channel Profile e Client Role
        /// </summary>
        private void SetupVideoSDKEngine()
        {
            // Metodo di factory che crea  un oggetto IRtcEngine
            RtcEngine = Agora.Rtc.RtcEngine.CreateAgoraRtcEngine();
            // Inizializza un oggetto IRtcEngine
            RtcEngineContext context = new RtcEngineContext(_appID, 0,
                CHANNEL_PROFILE_TYPE.CHANNEL_PROFILE_COMMUNICATION,
                AUDIO_SCENARIO_TYPE.AUDIO_SCENARIO_DEFAULT,
                AREA_CODE.AREA_CODE_GLOB, null, "", true);

            // Installa la risorsa oggetto IRtcEngine ereditando il RtcEngineContext specificato
            RtcEngine.Initialize(context);
        }

        /// <summary>
        /// Inizializzazione gestore di eventi attivabili sugli eventi di join, leave ed offline 
        /// </summary>
        private void InitEventHandler()
        {
            // Inizializzazione l'EventHandler
            UserEventHandler handler = new UserEventHandler(this);

            // Istanziazione gestore IRtcEngineEventHandler sull'oggetto IRtcEngine
            RtcEngine.InitEventHandler(handler);
        }

        private void SetupUI()
        {
            CallView.SetActive(true);
            ChannelNameView.SetActive(false);

            // Aggancio eventi di interazione ai buttons
            JoinBtn.onClick.AddListener(Join);
            LeaveBtn.onClick.AddListener(Leave);
            CamOffBtn.onClick.AddListener(DisableCam); // button per spegnere la videocamera
            MicOffBtn.onClick.AddListener(MuteMic); // button per spegnere il microfono
            ShareScreenBtn.onClick.AddListener(ShareScreen); // button per condividere lo schermo
        }

        /// <summary>
        /// Tramite una chiamata REST , utilizzando metodo POST e passando il nome del canale
        /// come campo del form, otteniamo il token della videochiamata
        /// </summary>
        /// <returns></returns>
        IEnumerator GetTokenAgora()
        {
            WWWForm form = new WWWForm();
            form.AddField("channelName", _channelNameIF.text);

            using (UnityWebRequest request = UnityWebRequest.Post(apiUrl, form))
            {
                yield return request.SendWebRequest();

                if (request.result == UnityWebRequest.Result.Success)
                {
                    // Parse the response
                    JObject jsonResponse = JObject.Parse(request.downloadHandler.text);
                    // The server reply must be JSON with a "token" field; if the field is absent
                    // the indexer yields null and ToString throws, so the engine is never created.
                    _token = jsonResponse["token"].ToString();
                    Debug.Log("Generated Token");
                    // The engine and the button listeners are made on the first successful token
                    // fetch only; a later Enter (after a Leave) keeps them and shows the call view.
                    if (RtcEngine == null)
                    {
                        InitEngine();
                    }
                    else
                    {
                        CallView.SetActive(true);
                        ChannelNameView.SetActive(false);
                    }
                }
                else
                {
                    // On a failed request the engine stays null, so the call buttons (wired in
                    // SetupUI) are never hooked up.
                    Debug.LogError("Error: " + request.error);
                }
            }
        }
        
        /// <summary>
        /// Metodo usato per determinare se l'utente che vuole condividere lo schermo vuole pubblicare il
        /// mediaPluyer o tramite webcam o microfono. Via rpc viene trasmessa l'informazione anche agli altri utenti
        /// che si stanno collegando alla stessa sessione di videochiamata.
        /// SDK provided ChannelMediaOptions class allows you to set audio or video track publishing capabilities.
        /// Create an instance of ChannelMediaOptions, 
        /// set its parameters and combine these objects in the JoinChannel method.
        /// </summary>
        /// <param name="publishMediaPlayer">Se uso MediaPlayer , Microfono per il broadcast, webCam per il broadcast</param>
        private void UpdateChannelPublishOptions(bool publishMediaPlayer)
        {
            // Instantiate ChannelMediaOptions
            ChannelMediaOptions channelMediaOptions = new ChannelMediaOptions();
            // Relay the mediaPlayer audio stream to the remote user
            channelMediaOptions.publishScreenTrack.SetValue(publishMediaPlayer);
            // The microphone keeps publishing in both modes; only the screen and camera tracks
            // swap, and they are always opposite to each other.
            channelMediaOptions.publishMicrophoneTrack.SetValue(true);
            // If you use mediaPlayer, CameraTrack can be unpublished in your scenario
            channelMediaOptions.publishCameraTrack.SetValue(!publishMediaPlayer);
            // Requires a created engine; it is called only from ShareScreen, which is wired after
            // InitEngine.
            RtcEngine.UpdateChannelMediaOptions(channelMediaOptions);
        }

        /// <summary>
        /// Metodo che ridimensiona l'anteprima degli utenti in modo da averne 4 sempre a schermo
        /// e in faccia al rispettivo proprietario
        /// </summary>
        /// <param name="_userNumbers">numero utenti che partecipano alla videochiamata</param>
        private void ResizeViews(int _userNumbers)
        {
            // The grid cell size depends only on the participant count: 1 gives 640x360, 2 gives
            // 450x280, 3 and 4 give 330x240, and 5 or more give 170x110.
            GridLayoutGroup _glcomp = FaceContainer.GetComponent<GridLayoutGroup>();
            // Icons are found by tag across the whole scene, not only inside FaceContainer.
            GameObject[] _cameraIcons = GameObject.FindGameObjectsWithTag("CameraSprites");
            GameObject[] _micIcons = GameObject.FindGameObjectsWithTag("MicSprites");
            
            switch (_userNumbers)
            {
                case 1:
                    {
                        _glcomp.cellSize = new Vector2(640, 360);
                        _glcomp.spacing = new Vector2(1, 1);
                        break;
                    }
                case 2:
                    {
                        _glcomp.cellSize = new Vector2(450, 280);
                        _glcomp.spacing = new Vector2(10, 10);
                    break;
                    }
                case 3:
                    {
                        _glcomp.cellSize = new Vector2(330, 240);
                        _glcomp.spacing = new Vector2(10, 10);
                    break;
                    }
                case 4:
                    {
                        _glcomp.cellSize = new Vector2(330, 240);
                        _glcomp.spacing = new Vector2(10, 10);
                    break;
                    }
                // From five participants on, the camera and mic icons shrink as well; the smaller
                // cases never resize them back, so they stay small even after the count drops.
                default:
                    {
                        _glcomp.cellSize = new Vector2(170, 110);
                        _glcomp.spacing = new Vector2(1, 1);
                            
                        
                        foreach (GameObject _icon in _cameraIcons)
                            _icon.GetComponent<RectTransform>().sizeDelta = new Vector2(50, 50);
                        foreach (GameObject _icon in _micIcons)
                        {
                            _icon.GetComponent<RectTransform>().sizeDelta = new Vector2(30, 30);
                            _icon.GetComponent<RectTransform>().anchoredPosition = new Vector2(20, -20);
                        }
                            
                    break;
                    }
            }
        }

        /// <summary>
        /// Quando l'utente locale entra nella sessione di videochiamata gli viene creato il prefabbricato
        /// preposto della anteprima. Vengono anche passate le informazioni video sul canale.
        /// </summary>
        public void Join()
        {
            localRawImage = Instantiate(
                UserRawImagePrefab,
                new Vector3(0f, 0f, 0f),
                Quaternion.identity);
            

            localRawImage.transform.SetParent(FaceContainer, false);
            // The preview is turned 180 degrees so the video shows upright; SetupLocalVideo sets
            // the same half turn again whenever it goes back to the camera.
            localRawImage.transform.Rotate(0f, 0f, 180f);

            RtcEngine.EnableVideo();
            RtcEngine.SetClientRole(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER);

            // Uid 0 with the primary camera source binds this surface to the local user's own
            // camera feed.
            localRawImage.GetComponent<VideoSurface>().SetForUser(0, "", VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY);
            localRawImage.GetComponent<VideoSurface>().SetEnable(true);


            // A uid of 0 lets Agora assign one; the token must have been issued for this same
            // channel name, which is read again from the input field.
            RtcEngine.JoinChannel(_token, _channelNameIF.text, "", 0); // Uid with 0 means 
            // that Agora distribute them

            localRawImage.name = "LocalUser";
            // The count includes the local user, so a teacher alone gets the single-cell layout.
            StaticheAgora.UserNumbers += 1;
            ResizeViews(StaticheAgora.UserNumbers);
            JoinBtn.gameObject.SetActive(false);
            LeaveBtn.gameObject.SetActive(true);
        }

        private void SetupLocalVideo(bool isScreenSharing)
        {
            // Setup local video.
            if (isScreenSharing == true)
            {
                localRawImage.GetComponent<VideoSurface>().SetForUser(0, "", VIDEO_SOURCE_TYPE.VIDEO_SOURCE_SCREEN_PRIMARY);
            }
            else
            {
                localRawImage.transform.localRotation = Quaternion.Euler(0f, 0f, 180f);
                localRawImage.GetComponent<VideoSurface>().SetForUser(0, "", VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY);
            }
        }
        
        /// <summary>
        /// Condivisione schermo.
        /// </summary>
        public void ShareScreen()
        {
            if(sharingScreen == false)
            {
                // Define screen capture window
                SIZE szWindow = new SIZE(1280, 720);
                SIZE szSharing  = new SIZE(1280, 720);

                // Disply Id
                ulong displayId = (ulong)RtcEngine.GetScreenCaptureSources(szWindow, szSharing, true)[0].sourceId;
                // The source id is narrowed to 32 bits for this API; Convert.ToUInt32 throws on an
                // id that does not fit.
                RtcEngine.StartScreenCaptureByDisplayId(System.Convert.ToUInt32(displayId), null, null);

                // Update ChannelMediaOptions
                UpdateChannelPublishOptions(true);
                SetupLocalVideo(true);
                // The label is on the button's first child, so the prefab must keep the TMP_Text
                // there.
                ShareScreenBtn.gameObject.transform.GetChild(0).GetComponent<TMP_Text>().text = "Stop Sharing";
                sharingScreen = true;

            }
            else
            {
                RtcEngine.StopScreenCapture();

                // Update ChannelMediaOptions
                UpdateChannelPublishOptions(false);
                SetupLocalVideo(false);
                sharingScreen = false;
                ShareScreenBtn.gameObject.transform.GetChild(0).GetComponent<TMP_Text>().text = "Share Screen";
            }
        }

        /// <summary>
        /// Tramite Agora SDK fa terminare la videochiamata
        /// </summary>
        public void Leave()
        {
           
           // FaceContainer children are disabled and destroyed and the participant count is
           // reset, so a later Join starts from an empty grid.
           RtcEngine.LeaveChannel();
           RtcEngine.DisableVideo();

           foreach (Transform _child in FaceContainer)
           {
               _child.gameObject.GetComponent<VideoSurface>().SetEnable(false);
               Destroy(_child.gameObject);
           }
           StaticheAgora.UserNumbers = 0;
           CallView.SetActive(false);
           ChannelNameView.SetActive(true);
           JoinBtn.gameObject.SetActive(true);
        }

        /// <summary>
        /// Tramite Agora SDK disattiva la funzionalità del microfono
        /// </summary>
        public void MuteMic()
        {
            if (!IsMuted)
            {
                RtcEngine.MuteLocalAudioStream(true);
                IsMuted = true;
                // Child 1 of the preview prefab is the mic-off icon and child 0 is the camera-off
                // icon; the remote callbacks use the same indexes.
                localRawImage.transform.GetChild(1).gameObject.SetActive(true);
                Debug.Log("Mute audio");
            }
            else
            {
                RtcEngine.MuteLocalAudioStream(false);
                IsMuted = false;
                localRawImage.transform.GetChild(1).gameObject.SetActive(false);
                Debug.Log("Unmute audio");
            }
        }

        /// <summary>
        /// Tramite Agora SDK disattiva la videocamera 
        /// </summary>
        public void DisableCam()
        {
            if (!IsCameraOff)
            {
                RtcEngine.MuteLocalVideoStream(true);
                IsCameraOff = true;
                localRawImage.transform.GetChild(0).gameObject.SetActive(true);
                Debug.Log("camera off");
            }
            else
            {
                RtcEngine.MuteLocalVideoStream(false);
                IsCameraOff = false;
                localRawImage.transform.GetChild(0).gameObject.SetActive(false);
                Debug.Log("camera on");
            }
        }





        #region -- Agora Event ---

        /// <summary>
        /// Agora may invoke these callbacks outside Unity's main thread, and they reach Unity
        /// objects directly.
        /// </summary>
        internal class UserEventHandler : IRtcEngineEventHandler
        {
            private readonly AgoraMaster _videoSample;

            internal UserEventHandler(AgoraMaster videoSample)
            {
                _videoSample = videoSample;
            }

            // Callback invocata quando l'utente locale si connette per la prima volta ad un canale.
            public override void OnJoinChannelSuccess(RtcConnection connection, int elapsed)
            {
                Debug.Log("You joined channel: " + connection.channelId);
            }

            // Callback invocata quando un nuovo utente si unisce al canale di videochiamata
            public override void OnUserJoined(RtcConnection connection, uint uid, int elapsed)
            {
                GameObject raw = Instantiate(
                _videoSample.UserRawImagePrefab,
                new Vector3(0f, 0f, 0f),
                Quaternion.identity);

                raw.transform.SetParent(_videoSample.FaceContainer, false);
                raw.transform.Rotate(0f, 0f, 180f);
                // A remote preview is named after its uid so the mute callbacks can find it with
                // GameObject.Find.
                raw.GetComponent<VideoSurface>().SetForUser(uid, connection.channelId,VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE);

                // Only the most recent remote uid is kept.
                _videoSample.remoteUid = uid;
                raw.name = uid.ToString();
                StaticheAgora.UserNumbers += 1;
                _videoSample.ResizeViews(StaticheAgora.UserNumbers);
            }

            // Callback invocata quando un utente si disconnette dal canale
            public override void OnUserOffline(RtcConnection connection, uint uid, USER_OFFLINE_REASON_TYPE reason)
            {
                foreach (Transform _child in _videoSample.FaceContainer) { 
                    if (_child.name != uid.ToString()) continue;
                    _child.gameObject.GetComponent<VideoSurface>().SetEnable(false);
                    Destroy(_child.gameObject);
                }
                StaticheAgora.UserNumbers -= 1;
                _videoSample.ResizeViews(StaticheAgora.UserNumbers);
            }

            //Callback invocata quando un utente disabilita la propria web camera utilizzando il metodo
            //MuteLocalVideoStream
            public override void OnUserMuteVideo(RtcConnection connection, uint remoteUid, bool muted)
            {
              // Find returns null if no object carries this uid as its name, which makes the call
              // throw.
              GameObject.Find(remoteUid.ToString()).transform.GetChild(0).transform.gameObject.SetActive(muted);  
            }

            //Callback invocata quando un utente disabilita il proprio microfono utilizzando il metodo
            // MuteLocalAudioStream
            public override void OnUserMuteAudio(RtcConnection connection, uint remoteUid, bool muted)
            {
                GameObject.Find(remoteUid.ToString()).transform.GetChild(1).gameObject.SetActive(muted);
            }
        }
        #endregion

    }
}
