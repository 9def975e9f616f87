/*
 * Draws the plate counter's stack: each spawn event adds a plate visual on top and each fetch
 * event removes the topmost one, with the list ordered bottom to top.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlatesCounterVisual : MonoBehaviour
{
    [SerializeField] private PlatesCounter plateCounter;
    [SerializeField] private Transform counterSpawningPoint;
    [SerializeField] private Transform platesVisualPrefab;
    [SerializeField] private float plateOffsetY = 0.1f;

    private List<GameObject> platesvisualGameObjectList;

    private void Awake()
    {
        platesvisualGameObjectList = new List<GameObject>();
    }

    private void Start()
    {
        plateCounter.OnPlateSpawn += PlateCounter_OnPlateSpawn;
        plateCounter.OnPlateFetched += PlateCounter_OnPlateFetched ;
    }

    private void PlateCounter_OnPlateFetched(object sender, EventArgs e)
    {
        // Takes the last entry, the top plate, so a fetch needs an earlier spawn in the list.
        GameObject plateGameObject = platesvisualGameObjectList[platesvisualGameObjectList.Count - 1];
        platesvisualGameObjectList.Remove(plateGameObject);
        Destroy(plateGameObject);
    }

    private void PlateCounter_OnPlateSpawn(object sender, EventArgs e)
    {
        Transform plateVisualTransform = Instantiate(platesVisualPrefab, counterSpawningPoint);
        // Height is the offset times plates already stacked: with 0.1 and two plates, the third
        // sits at y 0.2.
        plateVisualTransform.localPosition = new Vector3(0f, plateOffsetY * platesvisualGameObjectList.Count, 0f);
        platesvisualGameObjectList.Add(plateVisualTransform.gameObject);
    }
}
