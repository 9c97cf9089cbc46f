/*
 * Pairs every object it instantiates with its prefab. Spawn reuses an inactive copy of that prefab
 * if there is one, otherwise it instantiates and records a new one; either way it places and
 * activates the object. Despawn only deactivates, which leaves the object listed for reuse.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game {
    // Spawns a despawned instance of the prefab again before it instantiates a new one
    public static class SimplePool {
        static List<(GameObject prefab, GameObject obj)> pool = new List<(GameObject, GameObject)>();

        public static GameObject Spawn(GameObject prefab, Vector3 pos, Quaternion rot) {
            GameObject obj = pool.Find(p => p.prefab == prefab && !p.obj.activeSelf).obj;
            if (obj == null) {
                obj = Object.Instantiate(prefab, pos, rot);
                pool.Add((prefab, obj));
            }
            obj.transform.position = pos;
            obj.transform.rotation = rot;
            obj.SetActive(true);
            return obj;
        }

        public static void Despawn(GameObject obj) => obj.SetActive(false);
    }
}
