using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps a room ID of at most four digits in sync with the touch keyboard and shifts the parent
/// panel up by the keyboard height every frame.
/// </summary>
public class GroupMissionRoomInput : MonoBehaviour
{
	private SpacecraftAR.GroupMissionRoomDigits digits;
	private SpacecraftAR.GroupMissionRoomError error;
	private TouchScreenKeyboard keyboard;

	public string RoomID { get; private set; }

	private void Awake()
	{
		digits = GetComponent<SpacecraftAR.GroupMissionRoomDigits>();
		error = GetComponent<SpacecraftAR.GroupMissionRoomError>();
	}

	public void OpenKeyboard()
	{
		if (keyboard != null && keyboard.status == TouchScreenKeyboard.Status.Visible)
		{
			return;
		}

		// Opens a number pad limited to four characters, seeded with the current room ID.
		keyboard = TouchScreenKeyboard.Open(RoomID, TouchScreenKeyboardType.NumberPad, false, false, false, false, string.Empty, 4);
	}

	public void CloseKeyboard()
	{
		if (keyboard == null)
		{
			return;
		}

		keyboard.active = false;
		keyboard = null;
	}

	private void OnEnable()
	{
		UpdateRoomID(string.Empty);
		OpenKeyboard();
	}

	private void OnDisable()
	{
		CloseKeyboard();
	}

	private void Update()
	{
		TouchKeyboardInput();
	}

	private void UpdateRoomID(string value)
	{
		// Longer input is cut to its first four characters, so "12345" becomes "1234".
		if (value.Length > 4)
		{
			value = value.Substring(0, 4);
		}

		// Skipping an unchanged value stops the digits display and error from being reset every
		// frame.
		if (RoomID == value)
		{
			return;
		}

		RoomID = value;

		if (digits)
		{
			digits.SetRoomID(value);
		}

		if (error)
		{
			error.ClearError();
		}
	}

	/// <summary>
	/// Builds each new value from the ID read before the loop, so within one frame only the last
	/// key typed takes effect.
	/// </summary>
	private void EditorKeyboardInput()
	{
		var roomID = RoomID;

		foreach (var c in Input.inputString)
		{
			// Check if the pressed key is a digit.
			switch (c)
			{
				case '0':
				case '1':
				case '2':
				case '3':
				case '4':
				case '5':
				case '6':
				case '7':
				case '8':
				case '9':
				{
					UpdateRoomID($"{roomID}{c}");
					break;
				}

				// Check if the pressed key is backspace.
				case '\b':
				{
					if (roomID.Length > 0)
					{
						UpdateRoomID(roomID.Substring(0, roomID.Length - 1));
					}
					break;
				}
			}
		}	
	}

	private void TouchKeyboardInput()
	{
		UpdateParentHeight();

		if (keyboard == null)
		{
			return;
		}

		// Once the keyboard is hidden or closed the reference is dropped, so OpenKeyboard can open
		// a fresh one.
		if (keyboard.status != TouchScreenKeyboard.Status.Visible)
		{
			keyboard = null;
			return;
		}

		UpdateRoomID(keyboard.text);
	}

	private void UpdateParentHeight()
	{
		var canvasScaler = GetComponentInParent<CanvasScaler>();
		var keyboardHeight = GetKeyboardHeight();
		var parentRectTransform = transform.parent as RectTransform;
		// Moves the panel by half the keyboard height, scaled by the reference height over screen
		// height: a 600 px keyboard on a 1920 px screen with a 1080 reference gives 168.75.
		var heightAdjust = 0.5f * keyboardHeight * (canvasScaler.referenceResolution.y / Screen.height);

		parentRectTransform.offsetMin = new Vector2(parentRectTransform.offsetMin.x, heightAdjust);
	}

	private int GetKeyboardHeight()
	{
		if (Application.platform != RuntimePlatform.Android)
		{
			return 0;
		}

		using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		using (var view = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity").Get<AndroidJavaObject>("mUnityPlayer").Call<AndroidJavaObject>("getView"))
		using (var frame = new AndroidJavaObject("android.graphics.Rect"))
		{
			view.Call("getWindowVisibleDisplayFrame", frame);
			// Keyboard height is the part of the screen outside the visible window frame; this
			// runs only on Android, elsewhere the height is 0.
			return Screen.height - frame.Call<int>("height");
		}
	}
}
