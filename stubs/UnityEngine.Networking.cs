// Stand-in for Unity's networking (UNet): one host, server and local client in one process, so commands and RPCs
// run where they are called and the host says which player is the local one.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isLocalPlayer { get; set; }
    }

    public static class NetworkServer
    {
        public static List<GameObject> spawned = new List<GameObject>();

        public static void Spawn(GameObject obj)
        {
            spawned.Add(obj);
        }

        public static void Destroy(GameObject obj)
        {
            Object.Destroy(obj, 0);
        }
    }

    public class ClientAttribute : Attribute
    {
    }

    public class CommandAttribute : Attribute
    {
    }

    public class ClientRpcAttribute : Attribute
    {
    }
}
