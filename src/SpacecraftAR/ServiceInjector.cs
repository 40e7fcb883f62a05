/*
 * On Awake, registers each ScriptableObject in the serialized list that implements Service, in
 * list order, and skips any other entry.
 */
using UnityEngine;

namespace SpacecraftAR
{
    public class ServiceInjector : MonoBehaviour
    {
        [System.Serializable]
        private sealed class ServiceList : ReorderableList<ScriptableObject>
        {
        }

        [SerializeField]
        private ServiceList services;
        
        void Awake()
        {
            foreach (var item in services.Items)
            {
                if (item is Service)
                {
                    (item as Service).Register();
                }
            }
        }
    }
}
