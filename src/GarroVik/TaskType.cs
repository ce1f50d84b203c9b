/*
 * Unknow is -1, so File is 0 and the members run up to Event at 7.
 */
namespace GarroVik
{
    public enum TaskType
    {
        Unknow = -1,
        File,
        FolderStart,
        FolderTransfer,
        FolderEnd,
        Text,
        Verify,
        Batch,
        Event
    }
}
