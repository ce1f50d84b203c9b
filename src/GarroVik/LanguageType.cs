/*
 * Language codes numbered from 0 in the listed order, so zh_CN is the default value.
 */
namespace GarroVik
{
    public enum LanguageType
    {
        zh_CN,
        en_US,
        vi_VN,
        th_TH,
        ringtone_en_US,
    }
}
