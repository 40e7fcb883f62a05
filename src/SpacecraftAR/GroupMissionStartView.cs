/*
 * Collects a room code from the user and checks through the VehicleDatabase that the room exists.
 * On success it replaces this view with navigateOnConnection and then connects to the room. It
 * toggles between a room-entry and a connecting state object, and every push resets it to room
 * entry. The database is found in Start and may stay null, in which case a connection attempt
 * shows an error instead of calling it.
 */
using System.Collections;
using UnityEngine;

namespace SpacecraftAR
{
    [RequireComponent(typeof(NavigationViewController))]
    [DisallowMultipleComponent]
    public class GroupMissionStartView : MonoBehaviour
    {
        #region Inspector Variables
        [Header("Object References")]
        [SerializeField] private GameObject roomEntryStateObject;
        [SerializeField] private GameObject connectingStateObject;
        [SerializeField] private GroupMissionRoomError errorObject;

        [Header("Navigation")]
        [SerializeField] private NavigationView navigateOnConnection;
        #endregion
        
        #region Private Variables
        private VehicleDatabase database;
        private NavigationViewController view;
        #endregion

        #region Monobehaviour Lifecycle
        
        void Awake()
        {
            view = GetComponent<NavigationViewController>();
        }
        
        void Start()
        {
            database = ServiceLocator.LocateService<VehicleDatabase>();
            Debug.Log("MELDETEC: in start");
            // The missing-database error is logged only in debug builds; otherwise the absence
            // surfaces only when a connection is attempted.
            if (database == null && Debug.isDebugBuild)
            {
                Debug.LogError("Unable to find an application database");
            }
        }
        
        void OnEnable()
        {
            view.Pushed += ViewPushedHandler;
        }
        
        void OnDisable()
        {
            view.Pushed -= ViewPushedHandler;
        }
        
        #endregion

        #region View Bindings
        
        private void ViewPushedHandler(object sender, NavigationArguments args)
        {
            ActivateStateObject(roomEntryStateObject);
        }
        
        private void ActivateStateObject(GameObject activeStateObject)
        {
            roomEntryStateObject.SetActive(roomEntryStateObject == activeStateObject);
            connectingStateObject.SetActive(connectingStateObject == activeStateObject);
        }
        
        #endregion

        #region UI Interface
        
        public void ConnectHandler(GroupMissionRoomInput input)
        {
            string roomID = input.RoomID;
            
            // Codes shorter than 4 characters are rejected with an error on the input's
            // GroupMissionRoomError; longer codes are neither trimmed nor rejected here.
            if (roomID.Length < 4)
            {
                input.GetComponent<GroupMissionRoomError>().ShowError("The code should be 4 numbers.");
                return;
            }
            Debug.Log("MELDETEC: inside ConnectHandler");
            StartCoroutine(ConnectCoroutine(roomID));
        }
        
        private IEnumerator ConnectCoroutine(string roomID)
        {
            ActivateStateObject(connectingStateObject);
            
            // With no database, room entry is shown again with the error.
            if (database == null)
            {
                ActivateStateObject(roomEntryStateObject);
                errorObject.ShowError("Unable to connect to internet");
                yield break;
            }

            // Yields until DoesRoomExist reports back; Result holds its answer.
            var exists = new WaitForCallback<bool>(done => database.DoesRoomExist(roomID, done));
            
            yield return exists;
 
            Debug.Log("MELDETEC: exists callback done");
            
            // The view is replaced before ConnectToRoom is called, and the connection starts
            // without waiting for any result. A missing room instead returns to room entry and
            // shows errorObject's message.
            if (exists.Result)
            {
                view.NavigateAndReplace(navigateOnConnection);
                database.ConnectToRoom(roomID, false);
            }
            else
            {
                ActivateStateObject(roomEntryStateObject);
                errorObject.ShowError("Code not found, try again.");
            }            
        }
        
        public void CancelButtonTapped()
        {
            view.NavigateBack();
        }
        #endregion
    }
}
