/*
 * Checks that a Permutation built from the mapping 1, 2, 0 returns the expected values from
 * GetNext after SetIndex, both with positive and with negative arguments.
 */
using Xunit;

public class PermutationTests
{
    [Fact]
    public void StepsWalkTheMapping()
    {
        var permutation = new Permutation(1, 2, 0);
        permutation.SetIndex(0);
        Assert.Equal(1, permutation.GetNext());
        Assert.Equal(0, permutation.GetNext(2));
        Assert.Equal(0, permutation.GetNext(0));
    }

    [Fact]
    public void NegativeIndicesAndStepsCountAsPositive()
    {
        var permutation = new Permutation(1, 2, 0);
        permutation.SetIndex(-2);
        Assert.Equal(0, permutation.GetNext());
        Assert.Equal(2, permutation.GetNext(-2));
    }
}
