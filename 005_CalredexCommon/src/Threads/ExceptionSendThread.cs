/*
 * Sends an exception report on a new thread and reports the outcome through OnDone or OnError,
 * both raised on that worker thread.
 */
using Calredex.Common.Services;

namespace Calredex.Common.Threads
{
    public class ExceptionSendThread
    {
        public event OnDoneDelegate OnDone;
        public event OnErrorDelegate OnError;

        public delegate void OnDoneDelegate(object sender);

        public delegate void OnErrorDelegate(object sender, string args);

        private string _exceptionPayload = string.Empty;
        private string _programId = string.Empty;

        public ExceptionSendThread()
        {

        }

        public void Start(string exceptionPayload, string programId)
        {
            // The worker thread reads these fields, so they are set before it starts.
            _exceptionPayload = exceptionPayload;
            _programId = programId;

            Thread myThread = new Thread(DoSendException);
            myThread.Start();
        }

        private void DoSendException()
        {
            try
            {
                var exceptionService = new ExceptionService();
                // The program id is passed as the service's appVersion argument.
                exceptionService.SendException(_exceptionPayload, _programId);

                OnDone?.Invoke(this);
            }
            catch (Exception ex)
            {
                // Only the message reaches handlers, and an exception thrown by an OnDone handler
                // also lands here and is reported through OnError.
                OnError?.Invoke(this, ex.Message);
            }
        }
    }
}
