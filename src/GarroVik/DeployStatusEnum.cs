namespace GarroVik
{
    /// <summary>
    /// AirUser.DeployStatus holds the code of the deployment reply; 1, the success code of every
    /// reply, means deployed.
    /// </summary>
    public enum DeployStatusEnum
    {
        Deployed = 1
    }
}
