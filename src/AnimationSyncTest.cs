/*
 * Connects the assigned VehicleDatabase to the serialized room once, on Start.
 */
using SpacecraftAR;
using UnityEngine;

public class AnimationSyncTest : MonoBehaviour
{
    [SerializeField] private VehicleDatabase database;
    [SerializeField] private string room;

    private void Start()
    {
        database.ConnectToRoom( room, true );
    }
}
