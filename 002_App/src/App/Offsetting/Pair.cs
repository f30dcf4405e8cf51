namespace App.Offsetting
{
    /// <summary>A value and the index it was found at.</summary>
    public readonly record struct Pair<T1, T2>(T1 Value, T2 Index);

    /// <summary>A strut's index and the slot of its end-id list where an id matched (-1: none).</summary>
    public readonly record struct SlotMatch<T1, T2>(T1 Index, T2 Slot);
}
