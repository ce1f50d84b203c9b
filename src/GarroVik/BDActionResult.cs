namespace GarroVik
{
    /// <summary>
    /// Outcome of fetching the deployment package.
    /// </summary>
    public enum BDActionResult
    {
        None,
        Succeed,
        Fail
    }
}
