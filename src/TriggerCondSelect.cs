namespace BeldeRio
{
    /// <summary>
    /// Indexes into TriggerSetting.ListtrCondSelect of the two combined trigger conditions.
    /// </summary>
    public enum TriggerCondSelect
    {
        comb_ClearEqualEdge = 3,    //满足条件A&&B
        comb_ClearAll = 4           //满足条件A||B
    }
}
