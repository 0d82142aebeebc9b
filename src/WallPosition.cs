/// <summary>
/// The six sides of a cube, in CubeLayout's constructor order: Left -x, Right +x, Top +y,
/// Bottom -y, Front -z, Back +z. Opposite sides differ only in the lowest bit.
/// </summary>
public enum WallPosition : byte
{
    Left,
    Right,
    Top,
    Bottom,
    Front,
    Back
}
