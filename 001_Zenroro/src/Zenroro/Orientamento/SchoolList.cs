/*
 * Data types for the school list JSON, with Newtonsoft mapping each snake_case key onto a field
 * through JsonProperty. GetGuidance fills SchoolList.Schools. GetGuidanceUI filters entries by
 * Segreteria for the premium list and by Orientamento for the standard one. GuidanceButtonUI shows
 * Nome and stores the chosen School for later requests.
 */
using Zenroro.SchoolMetaverse.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenroro.Orientamento
{
    [Serializable]
    public class SchoolList
    {
        [JsonProperty("schools")]
        [SerializeField] public List<School> Schools;
    }

    [Serializable]
    public class School
    {
        [JsonProperty("id_scuola")]
        [SerializeField] public string Id;
        [JsonProperty("name_scuola")]
        [SerializeField] public string Nome;
        [JsonProperty("tema")]
        [SerializeField] public string Tema;
        [JsonProperty("link_sportello")]
        [SerializeField] public string LinkSportello;
        [JsonProperty("modulo_orientamento")]
        [SerializeField] public bool Orientamento;
        [JsonProperty("modulo_ingresso")]
        [SerializeField] public bool Ingresso;
        [JsonProperty("modulo_comunicazione_multipla")]
        [SerializeField] public bool ComunicazioneMultipla;
        [JsonProperty("modulo_personalizzato_apprendimento")]
        [SerializeField] public bool PersonalizzatoApprendimento;
        [JsonProperty("modulo_eventi")]
        [SerializeField] public bool Eventi;
        [JsonProperty("modulo_segreteria")]
        [SerializeField] public bool Segreteria;
        [JsonProperty("modulo_spazio_docenti")]
        [SerializeField] public bool SpazioDocenti;
        [JsonProperty("modulo_classi_innovative")]
        [SerializeField] public bool ClassiInnovative;
        [JsonProperty("aule")]
        [SerializeField] public bool Aula;
        [JsonProperty("laboratori")]
        [SerializeField] public bool Laboratori;
    }
}
