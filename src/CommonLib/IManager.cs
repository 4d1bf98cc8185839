using System.Collections.Generic;

namespace CommonLib.IManager
{
    /// <summary>
    /// A manager of the recorder's system: requests come in through its input sinks, and events
    /// and responses go out through them to the inputs linked to them.
    /// </summary>
    public abstract class BaseMan
    {
        protected MAN_TYPE m_nManType = MAN_TYPE.INVALID;
        protected List<IManInput> m_lstInput = new List<IManInput>();
        protected List<IManInputSink> m_lstInputSink = new List<IManInputSink>();

        /// <summary>
        /// The first sink that leads to a manager of the given type, else null.
        /// </summary>
        public IManInputSink GetInputSink(MAN_TYPE nDestManType)
        {
            return m_lstInputSink.Find(sink => sink.m_nDestManType == nDestManType);
        }

        public abstract int Request(RequestObj ReqObj);
        public abstract int StartService();
        public abstract int PauseService();
        public abstract int ContinueService();
        public abstract int StopService();
        public abstract int AcceptInput(IManInput Input);

        public virtual int OnResponse(RequestObj ResObj)
        {
            return 0;
        }

        public virtual int OnEvent(EventObj EvtObj)
        {
            return 0;
        }

        public virtual int OnMedia(MediaObj MedObj)
        {
            return 0;
        }
    }

    /// <summary>
    /// The manager's end of a link: requests arrive here from the linked input, and events and
    /// responses leave here for it.
    /// </summary>
    public abstract class IManInputSink
    {
        public MAN_TYPE m_nManType;
        public MAN_TYPE m_nDestManType;
        public BaseMan m_BaseMan;

        internal IManInput m_Input;

        public virtual int Request(RequestObj ReqObj)
        {
            return 0;
        }

        public void AcceptInput(IManInput Input)
        {
            m_Input = Input;
            Input.m_InputSink = this;
        }

        public int OnEvent(EventObj EvtObj)
        {
            return m_Input.OnEvent(EvtObj);
        }

        public int OnResponse(RequestObj ResObj)
        {
            return m_Input.OnResponse(ResObj);
        }
    }

    /// <summary>
    /// The other end of a link, implemented by whoever talks to a manager.
    /// </summary>
    public abstract class IManInput
    {
        public MAN_TYPE m_nManType;
        public MAN_TYPE m_nDestManType;
        public BaseMan m_BaseMan;

        internal IManInputSink m_InputSink;

        public abstract int OnResponse(RequestObj ResObj);
        public abstract int OnEvent(EventObj EvtObj);
        public abstract int OnMedia(MediaObj MedObj);

        public int Request(RequestObj ReqObj)
        {
            return m_InputSink.Request(ReqObj);
        }
    }
}
