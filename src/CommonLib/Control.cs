/*
 * Command codes: REQ_TYPE for requests into the manager, SUB_REQ_TYPE to refine one, and
 * EVENT_TYPE for events sent back to the host.
 */
namespace CommonLib.Control
{
    public enum REQ_TYPE
    {
        ADD_OBJECT,
        ARCHIVING_ADD_OBJECT,
        UPDATE_OBJECT,
        DELETE_OBJECT,
        STORAGE_CONNECT,
        REC_FILELIST_SEND,
        RECORD_DELETE
    }

    public enum SUB_REQ_TYPE
    {
        NONE,
        DISK_INFO,
        UPDATE_ARCHIVING_INFO
    }

    public enum EVENT_TYPE
    {
        ARC_SERVICE_ST,
        WAITING_FILE_LIST,
        ARCHIVE_COMPLETE,
        REC_FILELIST_DELETE
    }
}
