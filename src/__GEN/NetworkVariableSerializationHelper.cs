/*
 * Holds a static method with an empty body that Unity runs automatically on load.
 */
using System.Runtime.CompilerServices;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace __GEN;

internal class NetworkVariableSerializationHelper
{
    [RuntimeInitializeOnLoadMethod]
    internal static void InitializeSerialization()
    {
    }
}
