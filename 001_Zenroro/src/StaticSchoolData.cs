using System.Collections.Generic;

/// <summary>
/// The logged-in school as the login answered it; LoginMaster fills it and SettingsUI clears it on
/// logout.
/// </summary>
public static class StaticSchoolData
{
    public static string id_scuola;
    public static string name_scuola;
    public static string link_sportello;
    public static bool modulo_ingresso;
    public static bool modulo_comunicazione_multipla;
    public static bool modulo_personalizzato_apprendimento;
    public static bool modulo_eventi;
    public static bool modulo_segreteria;
    public static bool modulo_spazio_docenti;
    public static bool modulo_classi_innovative;
    /// <summary>
    /// Room id to room type.
    /// </summary>
    public static Dictionary<int, string> aule;
}
