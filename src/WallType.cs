/// <summary>
/// What one side of a cube holds. 16 bits wide, as CubeLayout masks with (WallType)0xFFF4.
/// </summary>
[System.Flags]
public enum WallType : ushort
{
    None = 0x0,
    Solid = 0x1,
    Stairs = 0x2,
    StairPart = 0x4,
    Hole = 0x8,
    All = 0xFFFF
}
