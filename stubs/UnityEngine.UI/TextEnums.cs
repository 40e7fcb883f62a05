// Stand-in for Unity's text enums FontStyle and HorizontalWrapMode (namespace UnityEngine).
namespace UnityEngine
{
    public enum FontStyle { Normal }

    public enum HorizontalWrapMode { Wrap, Overflow }
}
