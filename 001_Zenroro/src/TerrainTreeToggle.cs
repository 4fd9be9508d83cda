/*
 * While enabled, hides trees and foliage on loaded terrains and thins fog to 0.0001; disabling
 * shows them again and sets fog to 0.0005.
 */
using UnityEngine;

public class TerrainTreeToggle : MonoBehaviour
{
    private void OnEnable()
    {
        foreach (Terrain terrain in FindObjectsOfType<Terrain>())
        {
            terrain.drawTreesAndFoliage = false;
        }

        RenderSettings.fogDensity = 0.0001f;
    }

    private void OnDisable()
    {
        foreach (Terrain terrain in FindObjectsOfType<Terrain>())
        {
            terrain.drawTreesAndFoliage = true;
        }

        RenderSettings.fogDensity = 0.0005f;
    }
}
