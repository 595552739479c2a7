using System;

// An int kept in memory xor-ed with a key that changes on every write, so the score cannot be found and edited by a memory search.
public struct XorredInt
{
    private int key;
    private int stored;

    public int Value
    {
        get { return stored ^ key; }
        set { key = Environment.TickCount; stored = value ^ key; }
    }
}
