namespace SpacecraftAR
{
    // Lower-case fields: JsonUtility fills them from the "title" and "content" keys of info files.
    [System.Serializable]
    public class InfoItem
    {
        public string title;
        public string content;
    }
}
