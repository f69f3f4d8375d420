// Stand-in for Prime31's P31Prefs: off iOS this store is PlayerPrefs.
namespace Prime31
{
    public static class P31Prefs
    {
        public static void removeAll() { UnityEngine.PlayerPrefs.DeleteAll(); }
        public static void synchronize() { UnityEngine.PlayerPrefs.Save(); }
    }
}
