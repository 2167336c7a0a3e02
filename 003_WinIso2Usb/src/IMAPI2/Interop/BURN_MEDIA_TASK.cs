/*
 * Labels the two burn phases, file-system creation and writing, as 0 and 1.
 */
namespace IMAPI2.Interop
{
    public enum BURN_MEDIA_TASK : int
    {
        BURN_MEDIA_TASK_FILE_SYSTEM = 0x0,
        BURN_MEDIA_TASK_WRITING = 0x1,
    }
}
