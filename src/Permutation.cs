/// <summary>
/// Walks an index through a fixed mapping. SetIndex picks the start, taking the absolute value of a
/// negative index, and each GetNext step replaces the index with mapping[index] and returns it.
/// </summary>
public class Permutation
{
    private int[] _mapping;
    private int _index;

    public Permutation(params int[] mapping)
    {
        _mapping = mapping;
        _index = 0;
    }
    public void SetIndex(int index)
    {
        if(index < 0)
        {
            _index = -index;
        }
        else
        {
            _index = index;
        }
    }

    public int GetNext()
    {
        return _index = _mapping[_index];
    }

    public int GetNext(int steps)
    {
        if (steps < 0)
        {
            steps = -steps;
        }
        while (steps-- > 0)
            _index = _mapping[_index];
        return _index;
    }
}
