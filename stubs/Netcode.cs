// Stand-in for the network library (Unity.Netcode): one peer per process, a host by default
// (server and client at once). Rpc messages are real bytes; an ended send is delivered to this
// peer's receive handler for its hash, which reads the arguments back and runs the method.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager
    {
        public delegate void RpcReceiveHandler(NetworkBehaviour target, FastBufferReader reader);

        /// <summary>Rpc hash to receive handler, filled by the [RuntimeInitializeOnLoadMethod] methods.</summary>
        public static readonly Dictionary<uint, RpcReceiveHandler> __rpc_func_table = new Dictionary<uint, RpcReceiveHandler>();

        public static NetworkManager Singleton { get; internal set; }

        /// <summary>
        /// Settable and true from the start; in Netcode these are read-only and become true only
        /// after a host or server starts.
        /// </summary>
        public bool IsServer { get; set; } = true;
        public bool IsClient { get; set; } = true;
        public bool IsHost => IsServer && IsClient;
        public bool IsListening { get; set; } = true;
        public readonly Dictionary<ulong, NetworkObject> SpawnedObjects = new Dictionary<ulong, NetworkObject>();
        public readonly List<GameObject> NetworkPrefabs = new List<GameObject>();
        internal ulong lastId;
    }

    public class NetworkObject : MonoBehaviour
    {
        public ulong NetworkObjectId { get; private set; }

        /// <summary>
        /// No server check and destroyWithScene is ignored: any peer gets the next id from lastId,
        /// while Netcode throws when a client spawns.
        /// </summary>
        public void Spawn(bool destroyWithScene = false)
        {
            NetworkObjectId = ++NetworkManager.Singleton.lastId;
            NetworkManager.Singleton.SpawnedObjects[NetworkObjectId] = this;
        }

        void OnDestroy() => NetworkManager.Singleton?.SpawnedObjects.Remove(NetworkObjectId);
    }

    public struct NetworkObjectReference
    {
        ulong id;

        /// <summary>
        /// An unspawned object gives id 0 here; Netcode's reference throws an ArgumentException for
        /// an object that is not spawned.
        /// </summary>
        public static implicit operator NetworkObjectReference(NetworkObject networkObject) => new NetworkObjectReference { id = networkObject.NetworkObjectId };

        public bool TryGet(out NetworkObject networkObject) => NetworkManager.Singleton.SpawnedObjects.TryGetValue(id, out networkObject);
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public enum __RpcExecStage { None, Server, Execute }

        public __RpcExecStage __rpc_exec_stage;

        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public NetworkObject NetworkObject => GetComponent<NetworkObject>();
        public ulong NetworkObjectId => NetworkObject.NetworkObjectId;
        public bool IsHost => NetworkManager.IsHost;
        public bool IsServer => NetworkManager.IsServer;
        public bool IsClient => NetworkManager.IsClient;

        public virtual void OnDestroy() { }

        protected FastBufferWriter __beginSendServerRpc(uint rpcMethodId, ServerRpcParams serverRpcParams, RpcDelivery rpcDelivery) => new FastBufferWriter(new MemoryStream());
        protected void __endSendServerRpc(ref FastBufferWriter bufferWriter, uint rpcMethodId, ServerRpcParams serverRpcParams, RpcDelivery rpcDelivery) => Deliver(bufferWriter, rpcMethodId);
        protected FastBufferWriter __beginSendClientRpc(uint rpcMethodId, ClientRpcParams clientRpcParams, RpcDelivery rpcDelivery) => new FastBufferWriter(new MemoryStream());
        /// <summary>
        /// Client rpc params are empty and ignored, so no target list can narrow who receives the
        /// call.
        /// </summary>
        protected void __endSendClientRpc(ref FastBufferWriter bufferWriter, uint rpcMethodId, ClientRpcParams clientRpcParams, RpcDelivery rpcDelivery) => Deliver(bufferWriter, rpcMethodId);

        void Deliver(FastBufferWriter message, uint rpcMethodId)
        {
            if (NetworkManager.__rpc_func_table.TryGetValue(rpcMethodId, out NetworkManager.RpcReceiveHandler handler))
            {
                handler(this, new FastBufferReader(message.stream.ToArray()));
            }
        }
    }

    public struct FastBufferWriter
    {
        public struct ForPrimitives { }

        internal readonly MemoryStream stream;
        internal readonly BinaryWriter writer;

        internal FastBufferWriter(MemoryStream stream)
        {
            this.stream = stream;
            writer = new BinaryWriter(stream);
        }

        public void WriteValueSafe(in Vector3 value)
        {
            writer.Write(value.x);
            writer.Write(value.y);
            writer.Write(value.z);
        }

        public void WriteValueSafe(in Quaternion value)
        {
            writer.Write(value.x);
            writer.Write(value.y);
            writer.Write(value.z);
            writer.Write(value.w);
        }

        public void WriteValueSafe<T>(in T value, ForPrimitives unused = default) where T : unmanaged =>
            writer.Write(MemoryMarshal.AsBytes(new ReadOnlySpan<T>(in value)));
    }

    public struct FastBufferReader
    {
        internal readonly BinaryReader reader;

        internal FastBufferReader(byte[] bytes) { reader = new BinaryReader(new MemoryStream(bytes)); }

        public void ReadValueSafe(out Vector3 value) => value = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

        public void ReadValueSafe(out Quaternion value) =>
            value = new Quaternion { x = reader.ReadSingle(), y = reader.ReadSingle(), z = reader.ReadSingle(), w = reader.ReadSingle() };

        public void ReadValueSafe<T>(out T value, FastBufferWriter.ForPrimitives unused = default) where T : unmanaged =>
            value = MemoryMarshal.Read<T>(reader.ReadBytes(Unsafe.SizeOf<T>()));
    }

    /// <summary>Variable-length (7 bits a byte) encoding; ints are zigzagged first.</summary>
    public static class BytePacker
    {
        public static void WriteValueBitPacked(FastBufferWriter writer, ulong value) => writer.writer.Write7BitEncodedInt64((long)value);
        public static void WriteValueBitPacked(FastBufferWriter writer, int value) => writer.writer.Write7BitEncodedInt((value << 1) ^ (value >> 31));
    }

    public static class ByteUnpacker
    {
        public static void ReadValueBitPacked(FastBufferReader reader, out ulong value) => value = (ulong)reader.reader.Read7BitEncodedInt64();

        public static void ReadValueBitPacked(FastBufferReader reader, out int value)
        {
            int zigzag = reader.reader.Read7BitEncodedInt();
            value = (int)((uint)zigzag >> 1) ^ -(zigzag & 1);
        }
    }

    public enum RpcDelivery { Reliable, Unreliable }

    public struct ServerRpcParams { }

    public struct ClientRpcParams { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }
}

namespace Unity.Collections
{
    // The plugin's generated serialization helper names this namespace; nothing in it is called.
    internal static class Placeholder { }
}
