/*
 * Runs the base initializer's startup first, then logs progress and sets a static VersionInfo
 * language flag.
 */
using UnityEngine;

public class HB_FullInit : Initializer
{
    public override void Start()
    {
        base.Start();
        Debug.Log("FullInit Start");
        Debug.Log("FullInit Start 2");
        VersionInfo.defaultLanguageForcedOnLoad = true;
        Debug.Log("FullInit Start 3");
    }
}
