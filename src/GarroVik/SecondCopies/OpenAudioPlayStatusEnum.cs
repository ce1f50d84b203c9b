/*
 * Progress of opening audio, with codes 0 to 2 in the order None, Opening, Opened.
 */
namespace GarroVik
{
    public enum OpenAudioPlayStatusEnum
    {
        None = 0,
        Opening = 1,
        Opened = 2,
    }
}
