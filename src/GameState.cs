/// <summary>
/// The phases of one maze level, in the order the game passes through them.
/// </summary>
public enum GameState
{
    MazeGeneration,
    MazeChanging,
    PlayerMovement,
    InteriorGeneration,
    PlayerSpawned
}
