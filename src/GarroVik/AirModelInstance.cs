namespace GarroVik
{
    public static class AirModelInstance
    {
        /// <summary>
        /// The text an action-statistics field holds when it has no value: "0", the default the
        /// other copy of AirOperateActionInfo gives every such field.
        /// </summary>
        public const string INSTANCE_NULL = "0";
    }
}
