/*
 * Two thin adapters mark themselves as the SYSTEM manager and pass each call straight to the
 * BaseMan given at construction, returning its int result unchanged. The sink forwards requests
 * toward the archiving manager, while the input forwards responses, events and media toward a
 * destination the caller picks.
 */
using CommonLib;

namespace DllArchivingControl
{
    /// <summary>
    /// SystemInputSink에서 INPUT만 따로 뽑아로 옴
    /// </summary>
    public class ISystemInputSink : CommonLib.IManager.IManInputSink
    {
        public ISystemInputSink(CommonLib.IManager.BaseMan baseMan)
        {
            m_nManType = MAN_TYPE.SYSTEM;
            // The destination is fixed here, unlike ISystemInput, which takes it as a constructor
            // argument.
            m_nDestManType = MAN_TYPE.ARCHIVEING;

            // Request calls through this field, so a null baseMan makes the first call throw.
            m_BaseMan = baseMan;
        }

        /// <summary>
        /// Request가 들어올 경우 basemanager의 Request 함수 호출
        /// 각 ctrl에 재정의해서 호출함
        /// </summary>
        public override int Request(CommonLib.RequestObj ReqObj)
        {
            return m_BaseMan.Request(ReqObj);
        }
    }

    public class ISystemInput : CommonLib.IManager.IManInput
    {
        public ISystemInput(CommonLib.IManager.BaseMan baseMan, MAN_TYPE nDestManType)
        {
            m_nManType = MAN_TYPE.SYSTEM;
            m_nDestManType = nDestManType;
            m_BaseMan = baseMan;
        }

        public override int OnResponse(CommonLib.RequestObj ResObj)
        {
            return m_BaseMan.OnResponse(ResObj);
        }


        public override int OnEvent(CommonLib.EventObj EvtObj)
        {
            return m_BaseMan.OnEvent(EvtObj);
        }

        public override int OnMedia(CommonLib.MediaObj MedObj)
        {
            return m_BaseMan.OnMedia(MedObj);
        }
    }
}
