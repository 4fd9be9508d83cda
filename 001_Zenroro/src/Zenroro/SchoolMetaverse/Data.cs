/*
 * Plain classes that hold the login answer as it is deserialized: Data carries the auth flag with
 * the school and user, and the school lists its rooms as Aula items of id and room type.
 */
using System.Collections.Generic;

namespace Zenroro.SchoolMetaverse
{
    /// <summary>
    /// The login answer: auth_response is false for wrong credentials, and then nothing else is
    /// sent.
    /// </summary>
    public class Data
    {
        public bool auth_response;
        public SchoolData school;
        public UserData user;
    }

    public class SchoolData
    {
        public string id_scuola;
        public string name_scuola;
        public string link_sportello;
        public bool modulo_ingresso;
        public bool modulo_comunicazione_multipla;
        public bool modulo_personalizzato_apprendimento;
        public bool modulo_eventi;
        public bool modulo_segreteria;
        public bool modulo_spazio_docenti;
        public bool modulo_classi_innovative;
        /// <summary>
        /// Starts as an empty list rather than null, so code that reads it before or without rooms
        /// can still loop over it.
        /// </summary>
        public List<Aula> aule = new List<Aula>();
    }

    public class Aula
    {
        public int id;
        public string aulatype;
    }

    public class UserData
    {
        public string username;
        public string avatar;
    }
}
