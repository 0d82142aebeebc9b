/// <summary>
/// Indexes Cube.kRotationPermutations, so the order is X, Y, Z.
/// </summary>
public enum RotationAxis
{
    X,
    Y,
    Z
}
