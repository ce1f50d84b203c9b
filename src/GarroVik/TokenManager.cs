/*
 * Keeps one shared TokenInfo per mode type in a static list, created on first request.
 */
using System.Collections.Generic;
namespace GarroVik
{
    public class TokenManager
    {
        static List<TokenInfo> m_tokenCollections;

        /// <summary>
        /// Returns the existing entry whose Mode_Type matches, otherwise creates and stores a new
        /// one, so repeated calls share one instance.
        /// </summary>
        public static TokenInfo Item(string mode_Type)
        {
            TokenInfo model = m_tokenCollections.Find((aa) => { return aa.Mode_Type.Compare(mode_Type); });
            if (model == null)
            {
                model = new TokenInfo(mode_Type);
                m_tokenCollections.Add(model);
            }
            return model;
        }

        /// <summary>
        /// Resets each entry but keeps it in the list.
        /// </summary>
        public static void Clear()
        {
            if(m_tokenCollections != null)
            {
                m_tokenCollections.ForEach(obj => obj.Clear());
            }
        }
        public static TokenInfo Biz => Item(AirHelper.Biz_Mode_Type);

        public static TokenInfo RS => Item(AirHelper.RS_Mode_Type);


        static TokenManager() {
            m_tokenCollections = new List<TokenInfo>();
        }
    }
}
