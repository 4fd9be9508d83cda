/*
 * On Awake, each listed object is shown or hidden according to StaticSchoolData.modulo_segreteria.
 */
using System.Collections.Generic;
using UnityEngine;

public class GestoreSegreteria : MonoBehaviour
{
    public List<GameObject> triggerSegreteria;
    private void Awake()
    {
        triggerSegreteria.ForEach(s => s.SetActive(StaticSchoolData.modulo_segreteria));
    }
}
