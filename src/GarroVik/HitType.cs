namespace GarroVik
{
    /// <summary>
    /// Kind of an analytics hit.
    /// </summary>
    public enum HitType
    {
        Event,
        PageView
    }
}
