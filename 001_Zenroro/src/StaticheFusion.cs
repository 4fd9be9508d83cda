using System.Collections.Generic;
using DaltaNia.Scripts;
using UnityEngine;

public static class StaticheFusion
{
    public static bool isMultiplayerActive;
    /// <summary>
    /// Null means no position is stored, so the spawner picks a random spawn point instead.
    /// </summary>
    public static Vector3? LastValidPosition { get; set; }
    public static List<PlayerControllerMultiplayer> ActivePlayers = new List<PlayerControllerMultiplayer>();
    public static string id_userChat;
    public static string uriLocalAvatar; // questa roba serve per mantenere l'uri e non riscaricare tutto ogni volta
}
