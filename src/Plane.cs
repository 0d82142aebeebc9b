/// <summary>
/// A plane of the maze grid; the Neg planes are the same planes seen from the other side.
/// Drawn at random as (Plane)Random.Range(0, 6), so the values stay 0 to 5.
/// </summary>
public enum Plane : byte
{
    XZ,
    XY,
    YZ,
    NegXZ,
    NegXY,
    NegYZ
}
