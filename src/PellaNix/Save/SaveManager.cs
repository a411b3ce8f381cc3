/*
 * Empty component set to run early in the execution order, with no behaviour of its own.
 */
using UnityEngine;
using AYellowpaper.SerializedCollections;

namespace PellaNix.Save
{
    [DefaultExecutionOrder(-10)]
    public class SaveManager : MonoBehaviour
    {
        
    }
}
