using UnityEngine;


/// <summary>
/// Choose platform.  
/// 
/// purpose: this corrects an issue with running in both Android and iOS, but developing in Android.
/// the purpose of this file to select out the roots that are not needed and deactivate them on start during gameplay
/// </summary>
public class ChoosePlatform : MonoBehaviour
{
    [SerializeField] private GameObject ARCoreRoot;

    [SerializeField] private GameObject ARKitRoot;

    /// <summary>
    /// Any platform other than iPhone, including the Editor, activates the ARCore root.
    /// </summary>
    void Start ()
    {
        if(Application.platform == RuntimePlatform.IPhonePlayer)
        {
            ARCoreRoot.SetActive(false);
            ARKitRoot.SetActive(true);
        }
        else
        {
            ARCoreRoot.SetActive(true);
            ARKitRoot.SetActive(false);
        }
    }
}
