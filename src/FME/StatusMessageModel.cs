using System;

namespace FME.Common.Model
{
    public enum MessageStatus
    {
        RunOK_Info,
        RunOK_Complete_Info,
        RunFailed_Complete_Error,
    };

    [Flags()]
    public enum MessageFlags
    {
        NoPreProcess = 1,
        NoPostProcess = 2,
    };

    /// <summary>
    /// A status message for the caller: where it comes from, its text, its outcome and how the
    /// caller should treat it.
    /// </summary>
    public class StatusMessageModel
    {
        private string _category;
        private string _message;
        private MessageStatus _status;
        private MessageFlags _flags;

        public string Category { get { return _category; } set { _category = value; } }
        public string Message { get { return _message; } set { _message = value; } }
        public MessageStatus Status { get { return _status; } set { _status = value; } }
        public MessageFlags Flags { get { return _flags; } set { _flags = value; } }
    }
}
