/*
 * Kinds of drawable control with fixed codes 0 to 4; Image is the default.
 */
namespace GarroVik
{
    public enum DrawControlTypeEnum
    {
        Image = 0,
        Text = 1,
        Button = 2,
        ProgressIndicator = 3,
        Gif = 4,
    }
}
