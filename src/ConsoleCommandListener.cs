#if __PUBLIC__ && __CONSOLE__
using UnityEngine;

public class ConsoleCommandListener : MonoBehaviour
{
    public void Update()
    {
        ConsoleCommands.Update();
    }
}
#endif
