/*
 * Runs the login form: it restores the last username and sends the username and password to the
 * login endpoint. On a successful reply it copies the school's settings and module flags, and the
 * user's name and avatar, into the static data classes, then sends a login message through
 * SchoolEvents. While the request runs, the login button is disabled and a busy indicator is
 * shown. A failed request or rejected credentials hand the form back to the user. A toggle
 * switches the password field between masked and plain text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using Zenroro.SchoolMetaverse;
using Zenroro.SchoolMetaverse.Utility;
using Zenroro.UrlSystem.Runtime.Utility;

namespace Zenroro.SchoolMetaverse.StrutturaBase.Login
{
    public class LoginMaster : MonoBehaviour
    {
        private const string k_loginKey = "login";
        
        public TMP_InputField username;
        public TMP_InputField password;
        public Animator       _wrongCredentials;
        [SerializeField]
        private Toggle _showPassword;
        [SerializeField]
        private Button _loginButton;
        [SerializeField]
        private Button _quitButton;
        [SerializeField]
        private GameObject _logging;

        private GameObject _connecting;
        /// <summary>
        /// Created up front so it is never null; each deserialised reply replaces it.
        /// </summary>
        private Data       data = new();

        private void Start()
        {
            _showPassword.onValueChanged.AddListener(ShowPassword);

            // RemoveAllListeners clears listeners added from code but not ones set in the
            // Inspector, before the handler is added.
            _loginButton.onClick.RemoveAllListeners();
            _loginButton.onClick.AddListener(Login);

            _quitButton.onClick.RemoveAllListeners();
            _quitButton.onClick.AddListener(QuitApplication);

            GetCredentials();
        }

        private async void Login()
        {
            // Disabling the button first stops a second click from sending another request while
            // this one is pending.
            _loginButton.interactable = false;
            _logging.SetActive(true);

            string username = this.username.text;
            string password = this.password.text;

            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                {"username", username},
                {"password", password}
            };

            string response = null;
            try
            {
                // A request exception leaves response null, so the check below treats it the same
                // as a request that returned null.
                response = await CreateRequest.Request(Links.GetUrl(k_loginKey), parameters, null, "application/json");
            }
            catch (CreateRequest.UnityWebRequestException)
            {
                // Already logged by the exception; the form is given back below.
            }

            if (response == null)
            {
                _loginButton.interactable = true;
                _logging.SetActive(false);
                return;
            }

            data = JsonConvert.DeserializeObject<Data>(response);

            // An auth_response of false means the server rejected the credentials; the fade
            // animation signals this and the form becomes usable again.
            if (!data.auth_response)
            {
                _wrongCredentials.Play("FadeOutText");
                _loginButton.interactable = true;
                _logging.SetActive(false);
                return;
            }

            // Only the username is saved, and only after a successful login.
            SaveCredentials();
            _logging.SetActive(false);
            
            StaticSchoolData.id_scuola                         = data.school.id_scuola;
            Debug.Log($"School id is '{StaticSchoolData.id_scuola}'\n");
            StaticSchoolData.name_scuola                       = data.school.name_scuola;
            StaticSchoolData.link_sportello                    = data.school.link_sportello;
            StaticSchoolData.modulo_ingresso                   = data.school.modulo_ingresso;
            StaticSchoolData.modulo_comunicazione_multipla     = data.school.modulo_comunicazione_multipla;
            StaticSchoolData.modulo_personalizzato_apprendimento  = data.school.modulo_personalizzato_apprendimento;
            StaticSchoolData.modulo_ingresso                   = data.school.modulo_ingresso;
            StaticSchoolData.modulo_eventi                     = data.school.modulo_eventi;
            StaticSchoolData.modulo_segreteria                 = data.school.modulo_segreteria;
            StaticSchoolData.modulo_spazio_docenti             = data.school.modulo_spazio_docenti;
            StaticSchoolData.modulo_classi_innovative          = data.school.modulo_classi_innovative;
            // Maps each classroom id to its type. A repeated id makes ToDictionary throw, which
            // stops the method before the login message is sent.
            StaticSchoolData.aule                              = data.school.aule.ToDictionary(a => a.id, b => b.aulatype);
            StaticUserData.username                            = data.user.username;
            StaticUserData.avatar                              = data.user.avatar;
            
            SchoolEvents.SendLoginMessage(true);
        }

        public void QuitApplication()
        {
            Application.Quit();
        }
        
        private void SaveCredentials()
        {
            PlayerPrefs.SetString("Username", username.text);
        }

        private void GetCredentials()
        {
            // PlayerPrefs.GetString returns an empty string when no username was saved, which
            // leaves the field blank.
            username.text = PlayerPrefs.GetString("Username");
            // The password is never stored; drop one an earlier version kept in plain text.
            PlayerPrefs.DeleteKey("Password");
        }

        public void ShowPassword(bool isOn)
        {
            // ForceLabelUpdate redraws the field right away, so the masking change shows without
            // any further typing.
            password.contentType = isOn ? TMP_InputField.ContentType.Standard : TMP_InputField.ContentType.Password;
            password.ForceLabelUpdate();
        }
    }
}
