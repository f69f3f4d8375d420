// Stand-in for TextMesh Pro: a text component holding the shown text and the text as laid out in the scene.
namespace TMPro
{
    public class TextMeshPro : UnityEngine.MonoBehaviour
    {
        public string text = "";
        public string sceneText = "";
    }
}
