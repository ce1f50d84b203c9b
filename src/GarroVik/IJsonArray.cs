using System.Collections.Generic;

namespace GarroVik
{
    /// <summary>
    /// A JSON array is a list of JSON values.
    /// </summary>
    public interface IJsonArray : IJsonType, IList<IJsonType>
    {
    }
}
