namespace GarroVik
{
    public static class XmlConfigConstant
    {
        /// <summary>
        /// The value sent for a missing field. Its text is not in this source: null, which the
        /// JSON request writes as null.
        /// </summary>
        public static string Null;

        /// <summary>
        /// The cloud type of the local (S3-style) storage: TaskAction's local cloud, "f".
        /// </summary>
        public const string AWS_LOCAL_CLOUD = TaskAction.LOCAL_CLOUD;
    }
}
