namespace GarroVik
{
    /// <summary>
    /// Error given when the mirror socket is closed for bad picture quality. Its number is not in
    /// this source; the close handler shows a failure only for its two socket codes.
    /// </summary>
    public enum AirCallbackError
    {
        RequestQualityError
    }
}
