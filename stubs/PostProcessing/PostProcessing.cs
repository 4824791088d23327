// Stand-in for Unity's Post Processing Stack v1: the camera behaviour holding a profile; nothing is drawn.
namespace UnityEngine.PostProcessing;

public class PostProcessingProfile : ScriptableObject
{
}

public class PostProcessingBehaviour : MonoBehaviour
{
    public PostProcessingProfile profile;
}
