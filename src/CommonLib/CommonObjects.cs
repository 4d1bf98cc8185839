using System;
using System.Collections.Generic;

namespace CommonLib
{
    public enum MAN_TYPE
    {
        INVALID,
        SYSTEM,
        ARCHIVEING
    }

    /// <summary>
    /// Base of every item carried in the data list of a request or an event.
    /// </summary>
    public class BaseObj
    {
    }

    public class RequestObj
    {
        public Control.REQ_TYPE m_nCommand;
        public Control.SUB_REQ_TYPE m_nSubCommand;
        public List<BaseObj> m_lstData = new List<BaseObj>();

        // Senders push themselves on the way in; the answer is sent back to the one popped last.
        private Stack<KeyValuePair<MAN_TYPE, uint>> m_stackRequestor = new Stack<KeyValuePair<MAN_TYPE, uint>>();

        public void PushRequestor(MAN_TYPE nManType, uint nID)
        {
            m_stackRequestor.Push(new KeyValuePair<MAN_TYPE, uint>(nManType, nID));
        }

        /// <summary>
        /// Returns a negative number when no requestor is left.
        /// </summary>
        public int PopRequestor(ref MAN_TYPE nManType, ref uint nID)
        {
            if (m_stackRequestor.Count == 0)
            {
                return -1;
            }

            KeyValuePair<MAN_TYPE, uint> requestor = m_stackRequestor.Pop();
            nManType = requestor.Key;
            nID = requestor.Value;
            return 0;
        }
    }

    public class EventObj
    {
        public Control.EVENT_TYPE m_nCommand;
        public List<BaseObj> m_lstData = new List<BaseObj>();
    }

    public class MediaObj
    {
    }

    /// <summary>
    /// A camera's record files for one archiving task and date, and the archives made of them.
    /// </summary>
    public class RequestFileListObj : BaseObj
    {
        public uint nCameraUID;
        public uint nTaskUID;
        public DateTime dtTargetDate;
        public List<string> lstRecFilePath;
        public List<string> lstArchivedFilePath;

        public RequestFileListObj()
        {
            lstRecFilePath = new List<string>();
            lstArchivedFilePath = new List<string>();
        }
    }
}
