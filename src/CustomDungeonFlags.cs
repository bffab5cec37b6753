namespace SaveAPI
{
    /// <summary>
    /// The save flags this mod keeps; each is set once the Geneticist has killed the matching boss.
    /// </summary>
    public enum CustomDungeonFlags
    {
        GENEKILLED_DRAGUN,
        GENEKILLED_ABBEY,
        GENEKILLED_BOSSRUSH,
        GENEKILLED_RAT,
        GENEKILLED_LICH,
        GENEKILLED_ADVDRAGUN,
    }
}
