/*
 * Lets a user host or join a shared group mission through the VehicleDatabase service, switching
 * among four state objects: disconnected, connecting, room entry and paired. Hosting connects to a
 * random room; joining first checks that the typed room exists and then connects. Both run as
 * coroutines that yield on the database's callbacks through WaitForCallback. Disconnect stops
 * those coroutines before disconnecting, and Cancel either leaves the view or disconnects,
 * depending on which state is showing. The database is looked up once in Awake and may be null, so
 * each path checks it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace SpacecraftAR
{
    [RequireComponent(typeof(NavigationViewController))]
    [DisallowMultipleComponent]
    public class GroupMissionShareView : MonoBehaviour
    {
        #region Inspector Bindings
        [Header("Object References")]
        [SerializeField] private GameObject disconnectedStateObject;
        [SerializeField] private GameObject connectingStateObject;
        [SerializeField] private GameObject roomEntryStateObject;
        [SerializeField] private GameObject pairedStateObject;
        [SerializeField] private GroupMissionRoomError errorObject;
        #endregion
        
        #region Private Variables
        private VehicleDatabase database;
        private NavigationViewController view;
        #endregion

        #region Monobehaviour Lifecycle
        void Awake()
        {
            view = GetComponent<NavigationViewController>();
            database = ServiceLocator.LocateService<VehicleDatabase>();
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
        
        void ViewPushedHandler(object sender, NavigationArguments args)
        {
            // Each push reflects the database's current connection, so returning to this view
            // while still connected shows the paired state.
            if (database && database.IsConnected)
            {
                ActivateStateObject(pairedStateObject);
            } 
            else
            {
                ActivateStateObject(disconnectedStateObject);
            }
        }
        
        private void ActivateStateObject(GameObject activeStateObject)
        {
            disconnectedStateObject.SetActive(disconnectedStateObject == activeStateObject);
            connectingStateObject.SetActive(connectingStateObject == activeStateObject);
            roomEntryStateObject.SetActive(roomEntryStateObject == activeStateObject);
            pairedStateObject.SetActive(pairedStateObject == activeStateObject);
        }
        
        #endregion

        #region UI Interface
        public void HostMissionHandler()
        {
            if (database)
            {
                StartCoroutine(HostCoroutine());
            }
        }
        
        private IEnumerator HostCoroutine()
        {
            ActivateStateObject(connectingStateObject);

            var start = Time.time;
            
            // WaitForCallback passes done into ConnectToRandomRoom, the coroutine resumes once
            // done is called, and Result holds the boolean it received.
            var connection = new WaitForCallback<bool>(done => database.ConnectToRandomRoom(this, done));

            yield return connection;

            // Time.time is scaled game time. For example, a connection that resolves after 0.3 s
            // waits another 0.7 s, while one that takes 1.5 s waits no longer.
            var elapsed = Time.time - start;
            
            // Show the 'working on it' state for at least 1 second, even if things resolve faster.
            if (elapsed < 1.0f)
            {
                yield return new WaitForSeconds(1.0f - elapsed);
            }

            if (connection.Result)
            {
                ActivateStateObject(pairedStateObject);
            }
            else
            {
                ActivateStateObject(disconnectedStateObject);
            }
        }
        
        public void JoinMissionHandler()
        {
            ActivateStateObject(roomEntryStateObject);
        }
        
        public void DisconnectHandler()
        {
            // A host or join still in progress ends here, so it cannot connect afterwards.
            StopAllCoroutines();
            if (database)
            {
                database.Disconnect();
            }
            
            ActivateStateObject(disconnectedStateObject);
        }
        
        public void ConnectHandler(GroupMissionRoomInput input)
        {
            string roomID = input.RoomID;
            
            // Only the length is checked: codes under 4 characters show the error on the input's
            // own GroupMissionRoomError, and longer codes pass through.
            if (roomID.Length < 4)
            {
                input.GetComponent<GroupMissionRoomError>().ShowError("The code should be 4 numbers.");
                return;
            }
            
            StartCoroutine(ConnectCoroutine(roomID));
        }
        
        private IEnumerator ConnectCoroutine(string roomID)
        {
            ActivateStateObject(connectingStateObject);
            
            if (database == null)
            {
                ActivateStateObject(roomEntryStateObject);
                errorObject.ShowError("Unable to connect to internet");
                yield break;
            }

            // ConnectToRoom is called only after DoesRoomExist reports true; a missing room
            // returns to room entry with the error shown on errorObject.
            var exists = new WaitForCallback<bool>(done => database.DoesRoomExist(roomID, done));
            
            yield return exists;
            
            if (exists.Result)
            {
                database.ConnectToRoom(roomID, true);
                ActivateStateObject(pairedStateObject);
            }
            else
            {
                ActivateStateObject(roomEntryStateObject);
                errorObject.ShowError("Code not found, try again.");
            }            
        }

        public void CancelHandler()
        {
            // From the disconnected state Cancel leaves the view. From any other state it acts
            // like Disconnect and returns to the disconnected state, so a second Cancel navigates
            // back.
            if (disconnectedStateObject.activeSelf)
            {
                view.NavigateBack();
            } 
            else
            {
                DisconnectHandler();
            }
        }
        #endregion
    }
}
