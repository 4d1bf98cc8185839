using System.Collections.Generic;
using CommonLib;
using CommonLib.Units;
using System.Threading;

namespace DllArchivingControl
{
    // 감시 영상 타입, 보안팀 영상 타입, 시스템 로그 영상 타입등의 Division Archiving을 위해 사용
    class ArchivingTaskThread
    {
        public Thread m_TaskThread;
        public Queue<RequestFileListObj> m_TaskQueue;
        public uint m_TaskUID;

        /// <summary>
        /// Starts with no thread and no task id; the caller must create the thread and set the id
        /// before any queued request gets served.
        /// </summary>
        public ArchivingTaskThread()
        {
            m_TaskThread = null;
            m_TaskQueue = new Queue<RequestFileListObj>();
            m_TaskUID = 0;
        }
    }
}
