namespace GarroVik
{
    /// <summary>
    /// HTTP methods, by name.
    /// </summary>
    public enum WebMethod
    {
        GET
    }
}
