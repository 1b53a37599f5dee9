using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace PlaguesOfDoom.src.Soul_Devourer
{
    /// <summary>
    /// Spawned by the host on each level; clients send their monster contacts through it, so the
    /// host spreads the plague as it does for its own contacts.
    /// </summary>
    public class PlagueNetRelay : NetworkBehaviour
    {
        [ServerRpc(RequireOwnership = false)]
        public void RelayCollisionServerRpc(ulong enemyNetworkId)
        {
            EnemyAI enemy = FindObjectsOfType<EnemyAI>().FirstOrDefault((e) => e.NetworkObjectId == enemyNetworkId);
            if (enemy != null)
            {
                Plugin.SpreadByContact(enemy);
            }
        }
    }
}
