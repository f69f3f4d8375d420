/// <summary>
/// Whether the player's input reaches the lander.
/// </summary>
public class GameInput : SingletonMonoBehaviour<GameInput>
{
    public bool Enabled = true;
}
