/*
 * Passes this engine component to PlayerIO.UnityInit when the engine starts it.
 */
using PlayerIOClient;
using UnityEngine;

public class Initializer : MonoBehaviour
{
    public virtual void Start()
    {
        PlayerIO.UnityInit(this);
    }
}
