// Stand-in for macOS (AudioToolbox): the audio format codes the recorder settings name.
namespace AudioToolbox
{
    public enum AudioFormatType
    {
        LinearPCM = 0x6c70636d,  // 'lpcm'
        MPEG4AAC = 0x61616320,   // 'aac '
    }
}
