/*
 * Fires the Cut animator trigger whenever the linked cutting counter raises its cutting event,
 * once per event.
 */
using System;
using UnityEngine;

  public class CuttingCounterVisual : MonoBehaviour
{

    private const string CUT = "Cut";

    [SerializeField] private CuttingCounter cuttingCounter;

    private Animator animator;

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }
    private void Start()
    {
        // The Animator is cached in Awake, before this subscription.
        cuttingCounter.OnCutting += CuttingCounter_OnCutting;
    }

    private void CuttingCounter_OnCutting(object sender, System.EventArgs e)
    {
         animator.SetTrigger(CUT);
    }


}
