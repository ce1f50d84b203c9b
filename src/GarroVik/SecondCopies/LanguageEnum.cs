/*
 * Language codes 0 to 9 in the listed order; PT_BR and the zh forms use underscores.
 */
namespace GarroVik
{
    //DE,EN,ES,FR,IT,JP,PT-BR,RU,zh-CN,zh-TW
    public enum LanguageEnum
    {
        DE = 0,
        EN,
        ES,
        FR,
        IT,
        JP,
        PT_BR,
        RU,
        zh_CN,
        zh_TW,
    }
}
