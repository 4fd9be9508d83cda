/*
 * Fills the TMP_Text on the same object with the school name at Start, from StaticSchoolData when
 * logged in and from the loaded school list entry otherwise.
 */
using TMPro;
using UnityEngine;
using Zenroro.Orientamento;

namespace Zenroro.SchoolMetaverse.StrutturaBase
{
    public class SetSchoolName : MonoBehaviour
    {
        private TMP_Text schoolName;
        
        private void Start() 
        { 
            Apply();
        }
        private void Apply()
        {
            schoolName = GetComponent<TMP_Text>();
            schoolName.text = SchoolEvents.IsLoggedIn ? StaticSchoolData.name_scuola : SchoolListData.LoadedSchool.Nome;
        }
    }
}
