/*
 * Wraps a serialized array so Unity can store a typed list. Count, the indexer and enumeration all
 * go straight to that array, and setting an index replaces that element in place. Subclasses only
 * fix T, as ServiceInjector's ServiceList does.
 */
using System.Collections;
using UnityEngine;

namespace SpacecraftAR
{
    public abstract class ReorderableListBase
    {
    }

    [System.Serializable]
    public abstract class ReorderableList<T> : ReorderableListBase, IEnumerable
    {
        [SerializeField]
        private T[] items;

        public int Count
        {
            get
            {
                return items.Length;
            }
        }

        public T[] Items
        {
            get
            {
                return items;
            }
        }

        public T this[int i]
        {
            get
            {
                return items[i];
            }

            set
            {
                items[i] = value;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
