using System.Collections.Generic;
using UnityEngine;

namespace Game {
    // Keeps despawned objects to spawn them again instead of instantiating new ones
    public static class SimplePool {
        static Dictionary<GameObject, Stack<GameObject>> pools = new Dictionary<GameObject, Stack<GameObject>>();
        static Dictionary<GameObject, GameObject> prefabs = new Dictionary<GameObject, GameObject>();

        public static GameObject Spawn(GameObject prefab, Vector3 pos, Quaternion rot) {
            if (pools.TryGetValue(prefab, out Stack<GameObject> pool) && pool.Count > 0) {
                GameObject obj = pool.Pop();
                obj.transform.position = pos;
                obj.transform.rotation = rot;
                obj.SetActive(true);
                return obj;
            }
            GameObject spawned = Object.Instantiate(prefab, pos, rot);
            prefabs[spawned] = prefab;
            return spawned;
        }

        public static void Despawn(GameObject obj) {
            obj.SetActive(false);
            GameObject prefab = prefabs[obj];
            if (!pools.ContainsKey(prefab))
                pools[prefab] = new Stack<GameObject>();
            pools[prefab].Push(obj);
        }
    }
}
