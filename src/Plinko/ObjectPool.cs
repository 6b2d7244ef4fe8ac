/*
 * Hands out reusable copies of Prefab. GetItem activates the first inactive item it made, or else
 * instantiates a new one under this object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SolreTec.Plinko {
    public class ObjectPool<T> : MonoBehaviour where T : Component {
        public T Prefab;

        private readonly List<T> items = new List<T>();

        public T GetItem() {
            T item = items.Find(x => !x.gameObject.activeSelf);
            if (item == null) {
                item = Instantiate(Prefab, transform);
                items.Add(item);
            }

            item.gameObject.SetActive(true);
            return item;
        }
    }
}
